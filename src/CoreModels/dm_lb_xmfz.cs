/*
 * Property bag for a score evaluation row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>量表分值评估</summary>
    public class dm_lb_xmfz
    {
        public string yhid { get; set; }
        public string lbid { get; set; }
        public string pgid { get; set; }
        public int zt { get; set; }
        /// <summary>
        /// fz1 and fz2 are two ints; nothing here checks how they relate to each other.
        /// </summary>
        public int fz1 { get; set; }
        public int fz2 { get; set; }
        public string fzsm { get; set; }
        public string jkjy { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
