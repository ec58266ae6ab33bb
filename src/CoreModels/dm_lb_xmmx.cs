/*
 * Property bag for a scoring option row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>量表项目评分项</summary>
    public class dm_lb_xmmx
    {
        public string yhid { get; set; }
        public string lbid { get; set; }
        public string xmid { get; set; }
        public string pfxid { get; set; }
        public int zt { get; set; }
        public int xh { get; set; }
        /// <summary>
        /// qz is kept as a string, while fz below is an int.
        /// </summary>
        public string qz { get; set; }
        public string pfsm { get; set; }
        public int fz { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
