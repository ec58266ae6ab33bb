/*
 * Property bag for a dictionary category; sjzdDataLoad reads zdlbid, lb, fzlb, dm and mc from rows
 * with zt=0 and ty=0.
 */
using System;

namespace CoreModels
{
    /// <summary>数据字典类别</summary>
    public class dm_sjzd_lb
    {
        public string yhid { get; set; }
        public string zdlbid { get; set; }
        public string yyid { get; set; }
        public string yymc { get; set; }
        public string zdlbid_f { get; set; }
        public string lb { get; set; }
        public string fzlb { get; set; }
        public string dm { get; set; }
        public string mc { get; set; }
        public bool sd { get; set; }
        /// <summary>
        /// ty is a bool here and is read as the bit ty=0 in the dictionary queries.
        /// </summary>
        public bool ty { get; set; }
        public bool yz { get; set; }
        public string bzjb { get; set; }
        public string sm { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
