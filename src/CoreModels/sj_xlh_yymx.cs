/*
 * Plain property bag for one application covered by a licence, holding its own exptime and a ty
 * flag; no validation or behaviour lives here.
 */
using System;

namespace CoreModels
{
    /// <summary>序列号许可的应用</summary>
    public class sj_xlh_yymx
    {
        public string yhid { get; set; }
        public string yyid { get; set; }
        public string yymc { get; set; }
        public DateTime exptime { get; set; }
        public bool ty { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
