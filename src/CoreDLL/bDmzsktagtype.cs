using db;

namespace CoreDLL
{
    /// <summary>知识库标签分类</summary>
    [Table("_HT", "dm_zsk_tagtype", "yhid", "id")]
    public partial class bDmzsktagtype : DbTable<dm_zsk_tagtype, bDmzsktagtype>
    {
    }
}
