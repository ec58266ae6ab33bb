using db;

namespace CoreDLL
{
    /// <summary>知识库文章系列</summary>
    [Table("_HT", "dm_zsk_group", "yhid", "groupid")]
    public partial class bDmzskgroup : DbTable<dm_zsk_group, bDmzskgroup>
    {
    }
}
