using CoreModels;

namespace CoreDLL
{
    /// <summary>人员</summary>
    [Table("_US", "dm_dw_rydm", "yhid", "ryid")]
    public partial class bDmdwrydm : DbTable<dm_dw_rydm, bDmdwrydm>
    {
    }
}
