using CoreModels;

namespace CoreDLL
{
    /// <summary>文件信息</summary>
    [Table("_EDU", "sj_files_url", "yhid", "fileid")]
    public partial class bSjfilesurl : DbTable<sj_files_url, bSjfilesurl>
    {
    }
}
