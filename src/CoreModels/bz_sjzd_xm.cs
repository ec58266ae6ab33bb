/*
 * Property bag for a dictionary item template row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>数据字典项目模板</summary>
    public class bz_sjzd_xm
    {
        public string yhid { get; set; }
        public string zdxmid { get; set; }
        public string zdlbid { get; set; }
        public string zdlb { get; set; }
        public string fzlb { get; set; }
        public string dm { get; set; }
        public string mc { get; set; }
        public string fzdm { get; set; }
        public bool sd { get; set; }
        public bool ty { get; set; }
        public string bzjb { get; set; }
        /// <summary>
        /// xh is a byte, so positions are limited to 0 to 255; sjzdDataLoad orders items by xh.
        /// </summary>
        public byte xh { get; set; }
        public string sm { get; set; }
        public bool ptzd { get; set; }
        public int zt { get; set; }
        /// <summary>
        /// A non-nullable DateTime reads DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime last_modified { get; set; }
    }
}
