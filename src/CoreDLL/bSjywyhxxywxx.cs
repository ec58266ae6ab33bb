using CoreModels;

namespace CoreDLL
{
    /// <summary>产品用户业务细项</summary>
    [Table("_US", "sj_yw_yhxx_ywxx", "yhid", "sjid")]
    public partial class bSjywyhxxywxx : DbTable<sj_yw_yhxx_ywxx, bSjywyhxxywxx>
    {
    }
}
