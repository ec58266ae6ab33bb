using CoreModels;

namespace CoreDLL
{
    /// <summary>系统配置模板</summary>
    [Table("_US", "bz_xtsz", "sjid", "yhid")]
    public partial class bBzxtsz : DbTable<bz_xtsz, bBzxtsz>
    {
    }
}
