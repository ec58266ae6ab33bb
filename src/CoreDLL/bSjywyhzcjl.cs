using CoreModels;

namespace CoreDLL
{
    /// <summary>用户组注册记录</summary>
    [Table("_US", "sj_yw_yhzcjl", "yhid", "zcid")]
    public partial class bSjywyhzcjl : DbTable<sj_yw_yhzcjl, bSjywyhzcjl>
    {
    }
}
