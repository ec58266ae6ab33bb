/*
 * Property bag for a maintenance staff row; czyGdfl reads gdlx from rows under yhid '000000' with
 * zt=0.
 */
using System;

namespace CoreModels
{
    /// <summary>运维人员</summary>
    public class dm_yw_ywry
    {
        public string yhid { get; set; }
        public string czyid { get; set; }
        public string gdlx { get; set; }
        /// <summary>
        /// ty is an int here, and czyGdfl requires it to be 0.
        /// </summary>
        public int ty { get; set; }
        public string bz { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }
}
