/*
 * Plain property bag describing one stored file, with no logic; the size is kept as text rather
 * than a number, and zt and last_modified are carried as raw values.
 */
using System;

namespace CoreModels
{
    /// <summary>文件信息</summary>
    public class sj_files_url
    {
        public string yhid { get; set; }
        public string fileid { get; set; }
        public string dwid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string filetype { get; set; }
        public string filename { get; set; }
        public string filesize { get; set; }
        public string fileurl { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
