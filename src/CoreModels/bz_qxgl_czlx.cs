/*
 * Property bag for an operation type row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>操作类型</summary>
    public class bz_qxgl_czlx
    {
        public string yhid { get; set; }
        public string lxid { get; set; }
        public string czdm { get; set; }
        public string czmc { get; set; }
        /// <summary>
        /// sx is a plain int; nothing here limits its range.
        /// </summary>
        public int sx { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
