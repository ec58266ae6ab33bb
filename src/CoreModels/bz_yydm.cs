/*
 * Property bag for an application row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>应用代码</summary>
    public class bz_yydm
    {
        public string yhid { get; set; }
        public string yyid { get; set; }
        public string yymc { get; set; }
        public string icon { get; set; }
        public string yysm { get; set; }
        public string yydzdx { get; set; }
        public string url { get; set; }
        /// <summary>
        /// yyzt is a string; dbSetting lists only rows where it is null or '0'.
        /// </summary>
        public string yyzt { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
