/*
 * Plain property bag for one download of a version file, tying a download id to the file's sjid,
 * with the date and the downloader; it has no logic.
 */
using System;

namespace CoreModels
{
    /// <summary>版本文件下载记录</summary>
    public class sj_yw_yyxzjl
    {
        public string yhid { get; set; }
        public string xzid { get; set; }
        public string sjid { get; set; }
        public DateTime xzrq { get; set; }
        public string xzr { get; set; }
        public string xzrid { get; set; }
        public string bz { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
