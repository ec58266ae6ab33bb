using CoreModels;

namespace CoreDLL
{
    /// <summary>单位本地配置</summary>
    [Table("_US", "dm_xtsz_local", "yhid", "sjid", "dwid")]
    public partial class bDmxtszlocal : DbTable<dm_xtsz_local, bDmxtszlocal>
    {
    }
}
