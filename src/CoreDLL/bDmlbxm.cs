using CoreModels;

namespace CoreDLL
{
    /// <summary>量表项目</summary>
    [Table("_EDU", "dm_lb_xm", "yhid", "xmid")]
    public partial class bDmlbxm : DbTable<dm_lb_xm, bDmlbxm>
    {
    }
}
