/*
 * Property bag for a yhid group row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>用户组</summary>
    public class dm_yhz
    {
        public string yhid { get; set; }
        public string yhzmc { get; set; }
        public string yhzfl { get; set; }
        public string yhzlx { get; set; }
        public string fzr { get; set; }
        public string fzr_dh { get; set; }
        public string fzr_yx { get; set; }
        public string dwid { get; set; }
        /// <summary>
        /// zt is an int; the queries shown treat 0 as the active value.
        /// </summary>
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
