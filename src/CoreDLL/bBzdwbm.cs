using CoreModels;

namespace CoreDLL
{
    /// <summary>部门模板（按行业分类）</summary>
    [Table("_US", "bz_dwbm", "yhid", "bmid")]
    public partial class bBzdwbm : DbTable<bz_dwbm, bBzdwbm>
    {
    }
}
