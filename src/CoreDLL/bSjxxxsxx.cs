using CoreModels;

namespace CoreDLL
{
    /// <summary>学生信息</summary>
    [Table("_EDU", "sj_xx_xsxx", "yhid", "xsid")]
    public partial class bSjxxxsxx : DbTable<sj_xx_xsxx, bSjxxxsxx>
    {
    }
}
