/*
 * Plain property bag for one detail row of a product user, with a category string sjlb, an integer
 * xh and three untyped text slots v1 to v3 whose meaning this class does not fix.
 */
using System;

namespace CoreModels
{
    /// <summary>产品用户业务细项</summary>
    public class sj_yw_yhxx_ywxx
    {
        public string yhid { get; set; }
        public string sjid { get; set; }
        public string dwid { get; set; }
        public string sjlb { get; set; }
        public int xh { get; set; }
        public string v1 { get; set; }
        public string v2 { get; set; }
        public string v3 { get; set; }
        public bool ty { get; set; }
        public string sm { get; set; }
        public string bz { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }
}
