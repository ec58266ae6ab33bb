using CoreModels;

namespace CoreDLL
{
    /// <summary>年级信息</summary>
    [Table("_EDU", "dm_xx_njxx", "yhid", "njid")]
    public partial class bDmxxnjxx : DbTable<dm_xx_njxx, bDmxxnjxx>
    {
    }
}
