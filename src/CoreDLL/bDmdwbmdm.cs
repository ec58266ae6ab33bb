using CoreModels;

namespace CoreDLL
{
    /// <summary>部门</summary>
    [Table("_US", "dm_dw_bmdm", "yhid", "bmid", "dwid")]
    public partial class bDmdwbmdm : DbTable<dm_dw_bmdm, bDmdwbmdm>
    {
    }
}
