using CoreModels;

namespace CoreDLL
{
    /// <summary>用户组</summary>
    [Table("_US", "dm_yhz", "yhid")]
    public partial class bDmyhz : DbTable<dm_yhz, bDmyhz>
    {
    }
}
