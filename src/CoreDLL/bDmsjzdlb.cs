using CoreModels;

namespace CoreDLL
{
    /// <summary>数据字典类别</summary>
    [Table("_US", "dm_sjzd_lb", "yhid", "zdlbid")]
    public partial class bDmsjzdlb : DbTable<dm_sjzd_lb, bDmsjzdlb>
    {
    }
}
