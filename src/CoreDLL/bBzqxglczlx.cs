using CoreModels;

namespace CoreDLL
{
    /// <summary>操作类型</summary>
    [Table("_US", "bz_qxgl_czlx", "yhid", "lxid")]
    public partial class bBzqxglczlx : DbTable<bz_qxgl_czlx, bBzqxglczlx>
    {
    }
}
