using db;

namespace CoreDLL
{
    /// <summary>知识库</summary>
    [Table("_HT", "dm_zsk", "yhid", "zsid")]
    public partial class bDmzsk : DbTable<dm_zsk, bDmzsk>
    {
    }
}
