using CoreModels;

namespace CoreDLL
{
    /// <summary>运维人员</summary>
    [Table("_US", "dm_yw_ywry", "yhid", "czyid")]
    public partial class bDmywywry : DbTable<dm_yw_ywry, bDmywywry>
    {
    }
}
