using CoreModels;

namespace CoreDLL
{
    /// <summary>序列号（许可）</summary>
    [Table("_US", "sj_xlh", "yhid")]
    public partial class bSjxlh : DbTable<sj_xlh, bSjxlh>
    {
    }
}
