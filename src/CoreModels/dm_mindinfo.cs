/*
 * Property bag for a device row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>AI设备</summary>
    public class dm_mindinfo
    {
        public string yhid { get; set; }
        public string mid { get; set; }
        public string dwid { get; set; }
        public string mmc { get; set; }
        /// <summary>
        /// mip is a plain string; it is not parsed or validated here.
        /// </summary>
        public string mip { get; set; }
        public bool ty { get; set; }
        public int zt { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
