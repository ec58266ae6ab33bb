/*
 * Plain property bag for a product user, holding region id, address, contact details, an integer
 * gzznum, a ty flag and creator fields; it has no behaviour.
 */
using System;

namespace CoreModels
{
    /// <summary>产品用户</summary>
    public class sj_yw_yhxx
    {
        public string yhid { get; set; }
        public string dwid { get; set; }
        public string dwmc { get; set; }
        public string sjly { get; set; }
        public string dqid { get; set; }
        public string txdz { get; set; }
        public string dwlb { get; set; }
        public string ywlx { get; set; }
        public int gzznum { get; set; }
        public string lxr { get; set; }
        public string lxr_dh { get; set; }
        public bool ty { get; set; }
        public string bz { get; set; }
        public int zt { get; set; }
        /// <summary>
        /// cjrq and last_modified are non-nullable, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }
}
