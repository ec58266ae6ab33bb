using CoreDLL;
using db;

namespace dbll
{
    /// <summary>工单记录</summary>
    [Table("_US", "sj_yw_gdjl", "yhid", "gdid")]
    public partial class bSjywgdjl : DbTable<sj_yw_gdjl, bSjywgdjl>
    {
    }
}
