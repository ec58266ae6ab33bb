/*
 * Property bag for a class row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>班级信息</summary>
    public class dm_xx_bjxx
    {
        public string yhid { get; set; }
        public string bjid { get; set; }
        public string njid { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public int zt { get; set; }
        public string dwid { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        /// <summary>
        /// bj is an int while bjmc is text; nothing here keeps the two consistent.
        /// </summary>
        public int bj { get; set; }
        public string bjmc { get; set; }
        public string bjlx { get; set; }
        public string bzrid { get; set; }
        public string bzr { get; set; }
        public string fbzrid { get; set; }
        public string fbzr { get; set; }
        public string bjsm { get; set; }
        public string bz { get; set; }
        /// <summary>
        /// A non-nullable DateTime reads DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime last_modified { get; set; }
    }
}
