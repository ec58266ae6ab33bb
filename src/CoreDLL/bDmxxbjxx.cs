using CoreModels;

namespace CoreDLL
{
    /// <summary>班级信息</summary>
    [Table("_EDU", "dm_xx_bjxx", "yhid", "bjid")]
    public partial class bDmxxbjxx : DbTable<dm_xx_bjxx, bDmxxbjxx>
    {
    }
}
