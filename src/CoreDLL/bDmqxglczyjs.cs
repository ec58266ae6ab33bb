using CoreModels;

namespace CoreDLL
{
    /// <summary>操作员角色</summary>
    [Table("_US", "dm_qxgl_czyjs", "yhid", "czyid", "jsid")]
    public partial class bDmqxglczyjs : DbTable<dm_qxgl_czyjs, bDmqxglczyjs>
    {
    }
}
