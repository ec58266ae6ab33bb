/*
 * Property bag for a setting row; XtszLoad reads these columns, overlaying dqz with a per-dwid
 * local value.
 */
using System;

namespace CoreModels
{
    /// <summary>系统配置</summary>
    public class dm_xtsz
    {
        public string yhid { get; set; }
        public string sjid { get; set; }
        public string yyid { get; set; }
        public string yycx { get; set; }
        public string dm { get; set; }
        public string mc { get; set; }
        public bool ty { get; set; }
        public bool xs { get; set; }
        public bool gd { get; set; }
        public string lx { get; set; }
        /// <summary>
        /// dqz, mrz and qzfw are all strings, so any typed meaning depends on lx and is not checked
        /// here.
        /// </summary>
        public string dqz { get; set; }
        public string mrz { get; set; }
        public string qzfw { get; set; }
        public string bz { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
