using CoreModels;

namespace CoreDLL
{
    /// <summary>角色</summary>
    [Table("_US", "dm_qxgl_js", "jsid", "yhid")]
    public partial class bDmqxgljs : DbTable<dm_qxgl_js, bDmqxgljs>
    {
    }
}
