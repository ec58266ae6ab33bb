using CoreModels;

namespace CoreDLL
{
    /// <summary>单位（企业）</summary>
    [Table("_US", "dm_dwdm", "yhid", "dwid")]
    public partial class bDmdwdm : DbTable<dm_dwdm, bDmdwdm>
    {
    }
}
