using CoreModels;

namespace CoreDLL
{
    /// <summary>问题集锦</summary>
    [Table("_EDU", "dm_wtjd", "yhid", "wtid")]
    public partial class bDmwtjd : DbTable<dm_wtjd, bDmwtjd>
    {
    }
}
