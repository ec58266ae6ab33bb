using CoreModels;

namespace CoreDLL
{
    /// <summary>数据字典项目模板</summary>
    [Table("_US", "bz_sjzd_xm", "zdxmid", "yhid")]
    public partial class bBzsjzdxm : DbTable<bz_sjzd_xm, bBzsjzdxm>
    {
    }
}
