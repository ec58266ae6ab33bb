using CoreModels;

namespace CoreDLL
{
    /// <summary>系统配置</summary>
    [Table("_US", "dm_xtsz", "sjid", "yhid")]
    public partial class bDmxtsz : DbTable<dm_xtsz, bDmxtsz>
    {
    }
}
