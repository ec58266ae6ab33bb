/*
 * Plain property bag linking a product user to one product by cpid, with the product name copied
 * alongside.
 */
using System;

namespace CoreModels
{
    /// <summary>产品用户使用的产品</summary>
    public class sj_yw_yhxx_cp
    {
        public string yhid { get; set; }
        public string dwid { get; set; }
        public string cpid { get; set; }
        public string cpmc { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
