/*
 * Property bag for a grade row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>年级信息</summary>
    public class dm_xx_njxx
    {
        public string yhid { get; set; }
        public string njid { get; set; }
        public bool ty { get; set; }
        public int zt { get; set; }
        public string dwid { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        /// <summary>
        /// nj is an int while njmc is text; nothing here keeps the two consistent.
        /// </summary>
        public int nj { get; set; }
        public string njmc { get; set; }
        public string njlx { get; set; }
        public string njzzid { get; set; }
        public string njzz { get; set; }
        public string njsm { get; set; }
        public string bz { get; set; }
        public string mid { get; set; }
        public string fdid { get; set; }
        /// <summary>
        /// A non-nullable DateTime reads DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime last_modified { get; set; }
    }
}
