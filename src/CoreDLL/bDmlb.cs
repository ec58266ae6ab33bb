using CoreModels;

namespace CoreDLL
{
    /// <summary>量表</summary>
    [Table("_EDU", "dm_lb", "yhid", "lbid")]
    public partial class bDmlb : DbTable<dm_lb, bDmlb>
    {
    }
}
