using CoreDLL;
using CoreModels;

namespace dbll
{
    /// <summary>行政区划</summary>
    [Table("_US", "bz_xzdq", "yhid", "dqid")]
    public partial class bBzxzdq : DbTable<bz_xzdq, bBzxzdq>
    {
    }
}
