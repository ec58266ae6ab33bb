/*
 * Property bag for a department row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>部门</summary>
    public class dm_dw_bmdm
    {
        public string yhid { get; set; }
        public string bmid { get; set; }
        public string bmid_f { get; set; }
        public string bmmc { get; set; }
        public string bmxx { get; set; }
        /// <summary>
        /// ty is an int here, while most other classes declare ty as a bool.
        /// </summary>
        public int ty { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        /// <summary>
        /// cjrq is not nullable, so an unset value reads DateTime.MinValue.
        /// </summary>
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }
}
