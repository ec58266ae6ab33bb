using CoreModels;

namespace CoreDLL
{
    /// <summary>应用代码</summary>
    [Table("_US", "bz_yydm", "yhid", "yyid")]
    public partial class bBzyydm : DbTable<bz_yydm, bBzyydm>
    {
    }
}
