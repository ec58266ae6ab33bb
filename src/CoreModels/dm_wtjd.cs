/*
 * Property bag for a question row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>问题集锦</summary>
    public class dm_wtjd
    {
        public string yhid { get; set; }
        public string wtid { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public string wtfl { get; set; }
        /// <summary>
        /// xh is a plain int; no order is enforced here.
        /// </summary>
        public int xh { get; set; }
        public string wtlr { get; set; }
        public string wtda { get; set; }
        public string bz { get; set; }
        /// <summary>
        /// A non-nullable DateTime reads DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime last_modified { get; set; }
    }
}
