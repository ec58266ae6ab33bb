using CoreModels;

namespace CoreDLL
{
    /// <summary>产品用户使用的产品</summary>
    [Table("_US", "sj_yw_yhxx_cp", "yhid", "dwid", "cpid")]
    public partial class bSjywyhxxcp : DbTable<sj_yw_yhxx_cp, bSjywyhxxcp>
    {
    }
}
