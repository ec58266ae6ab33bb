using CoreModels;

namespace CoreDLL
{
    /// <summary>权限对象类别</summary>
    [Table("_US", "bz_qxgl_dxlb", "yhid", "dxlbid")]
    public partial class bBzqxgldxlb : DbTable<bz_qxgl_dxlb, bBzqxgldxlb>
    {
    }
}
