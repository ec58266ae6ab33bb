using CoreModels;

namespace CoreDLL
{
    /// <summary>角色权限（对象.操作）</summary>
    [Table("_US", "dm_qxgl_js_qx", "jsid", "yhid", "dxlbdm", "czdm")]
    public partial class bDmqxgljsqx : DbTable<dm_qxgl_js_qx, bDmqxgljsqx>
    {
    }
}
