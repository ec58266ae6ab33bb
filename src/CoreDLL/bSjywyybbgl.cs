using CoreModels;

namespace CoreDLL
{
    /// <summary>应用版本文件</summary>
    [Table("_US", "sj_yw_yybbgl", "yhid", "sjid")]
    public partial class bSjywyybbgl : DbTable<sj_yw_yybbgl, bSjywyybbgl>
    {
    }
}
