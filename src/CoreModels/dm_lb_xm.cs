/*
 * Property bag for a scale item row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>量表项目</summary>
    public class dm_lb_xm
    {
        public string yhid { get; set; }
        public string lbid { get; set; }
        public string xmid { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public int zt { get; set; }
        /// <summary>
        /// xh and xmfz are plain ints; no range or order is enforced here.
        /// </summary>
        public int xh { get; set; }
        public string xmmc { get; set; }
        public string xmlx { get; set; }
        public bool zdxm { get; set; }
        public int xmfz { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
