/*
 * Property bag for a product row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>产品信息</summary>
    public class dm_yw_cpxx
    {
        public string yhid { get; set; }
        public string cpid { get; set; }
        public string cpmc { get; set; }
        public string cpsm { get; set; }
        /// <summary>
        /// cpjg is stored as a string, so nothing here parses or checks it as a number.
        /// </summary>
        public string cpjg { get; set; }
        public string yyms { get; set; }
        public string fmimg { get; set; }
        public string bz { get; set; }
        public bool ty { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }
}
