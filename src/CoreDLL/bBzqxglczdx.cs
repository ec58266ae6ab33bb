using CoreModels;

namespace CoreDLL
{
    /// <summary>权限对象的操作项</summary>
    [Table("_US", "bz_qxgl_czdx", "yhid", "dxid")]
    public partial class bBzqxglczdx : DbTable<bz_qxgl_czdx, bBzqxglczdx>
    {
    }
}
