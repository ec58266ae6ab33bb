/*
 * Property bag for a scale row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>量表</summary>
    public class dm_lb
    {
        public string yhid { get; set; }
        public string lbid { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public string lbfl { get; set; }
        public string lbmc { get; set; }
        public string lbdm { get; set; }
        public string jfsm { get; set; }
        public string pfsm { get; set; }
        public string zysx { get; set; }
        /// <summary>
        /// zf is an int; nothing here checks it against the item scores.
        /// </summary>
        public int zf { get; set; }
        public string bz { get; set; }
        /// <summary>
        /// A non-nullable DateTime reads DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime last_modified { get; set; }
    }
}
