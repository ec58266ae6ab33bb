using CoreModels;

namespace CoreDLL
{
    /// <summary>版本文件下载记录</summary>
    [Table("_US", "sj_yw_yyxzjl", "yhid", "xzid")]
    public partial class bSjywyyxzjl : DbTable<sj_yw_yyxzjl, bSjywyyxzjl>
    {
    }
}
