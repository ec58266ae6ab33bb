using CoreModels;

namespace CoreDLL
{
    /// <summary>量表项目评分项</summary>
    [Table("_EDU", "dm_lb_xmmx", "yhid", "pfxid")]
    public partial class bDmlbxmmx : DbTable<dm_lb_xmmx, bDmlbxmmx>
    {
    }
}
