/*
 * Property bag for an administrative area row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>行政区划</summary>
    public class bz_xzdq
    {
        public string yhid { get; set; }
        public string dqid { get; set; }
        public string dqid_f { get; set; }
        public string dqmc { get; set; }
        public string pybm { get; set; }
        public int xzjb { get; set; }
        public string xzjbmc { get; set; }
        public string bjdm { get; set; }
        public string dqfhmc { get; set; }
        /// <summary>
        /// lng and lat are strings, so nothing here parses them or checks their range.
        /// </summary>
        public string lng { get; set; }
        public string lat { get; set; }
        public bool ty { get; set; }
        public string dwid { get; set; }
        public string bz { get; set; }
        /// <summary>
        /// zt is an int; the queries shown treat 0 as the active value.
        /// </summary>
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
