using CoreModels;

namespace CoreDLL
{
    /// <summary>数据字典项目</summary>
    [Table("_US", "dm_sjzd_xm", "zdxmid", "yhid")]
    public partial class bDmsjzdxm : DbTable<dm_sjzd_xm, bDmsjzdxm>
    {
    }
}
