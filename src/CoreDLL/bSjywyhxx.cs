using CoreModels;

namespace CoreDLL
{
    /// <summary>产品用户</summary>
    [Table("_US", "sj_yw_yhxx", "yhid", "dwid")]
    public partial class bSjywyhxx : DbTable<sj_yw_yhxx, bSjywyhxx>
    {
    }
}
