using CoreModels;

namespace CoreDLL
{
    /// <summary>AI设备</summary>
    [Table("_EDU", "dm_mindinfo", "yhid", "mid")]
    public partial class bDmmindinfo : DbTable<dm_mindinfo, bDmmindinfo>
    {
    }
}
