using CoreModels;

namespace CoreDLL
{
    /// <summary>操作员</summary>
    [Table("_US", "dm_qxgl_czy", "yhid", "czyid")]
    public partial class bDmqxglczy : DbTable<dm_qxgl_czy, bDmqxglczy>
    {
    }
}
