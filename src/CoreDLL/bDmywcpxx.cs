using CoreModels;

namespace CoreDLL
{
    /// <summary>产品信息</summary>
    [Table("_US", "dm_yw_cpxx", "yhid", "cpid")]
    public partial class bDmywcpxx : DbTable<dm_yw_cpxx, bDmywcpxx>
    {
    }
}
