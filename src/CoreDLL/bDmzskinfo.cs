using db;

namespace CoreDLL
{
    /// <summary>知识库内容</summary>
    [Table("_HT", "dm_zsk_info", "yhid", "sjid")]
    public partial class bDmzskinfo : DbTable<dm_zsk_info, bDmzskinfo>
    {
    }
}
