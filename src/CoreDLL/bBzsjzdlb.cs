using CoreModels;

namespace CoreDLL
{
    /// <summary>数据字典类别模板</summary>
    [Table("_US", "bz_sjzd_lb", "yhid", "zdlbid")]
    public partial class bBzsjzdlb : DbTable<bz_sjzd_lb, bBzsjzdlb>
    {
    }
}
