using CoreModels;

namespace CoreDLL
{
    /// <summary>序列号许可的应用</summary>
    [Table("_US", "sj_xlh_yymx", "yhid", "yyid")]
    public partial class bSjxlhyymx : DbTable<sj_xlh_yymx, bSjxlhyymx>
    {
    }
}
