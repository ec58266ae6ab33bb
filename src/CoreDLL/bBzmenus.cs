using CoreModels;

namespace CoreDLL
{
    /// <summary>菜单</summary>
    [Table("_US", "bz_menus", "yhid", "cdid")]
    public partial class bBzmenus : DbTable<bz_menus, bBzmenus>
    {
    }
}
