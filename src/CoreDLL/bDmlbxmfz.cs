using CoreModels;

namespace CoreDLL
{
    /// <summary>量表分值评估</summary>
    [Table("_EDU", "dm_lb_xmfz", "yhid", "pgid")]
    public partial class bDmlbxmfz : DbTable<dm_lb_xmfz, bDmlbxmfz>
    {
    }
}
