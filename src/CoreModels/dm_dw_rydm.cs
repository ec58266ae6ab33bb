/*
 * Property bag for a person row; LoadCzy reads xm and bmid from this table, joined by yhid and
 * ryid.
 */
using System;

namespace CoreModels
{
    /// <summary>人员</summary>
    public class dm_dw_rydm
    {
        public string yhid { get; set; }
        public string ryid { get; set; }
        public string ryid_f { get; set; }
        public string gh { get; set; }
        public string xm { get; set; }
        public string xb { get; set; }
        /// <summary>
        /// csrq is nullable, while rzsj below is not, so an unset rzsj reads DateTime.MinValue.
        /// </summary>
        public DateTime? csrq { get; set; }
        public string lxdh { get; set; }
        public string sfz_hm { get; set; }
        public string dzyx { get; set; }
        public string bmid { get; set; }
        public string bmmc { get; set; }
        /// <summary>
        /// bmgl is stored as a bool with no other rule here.
        /// </summary>
        public bool bmgl { get; set; }
        public string zw { get; set; }
        public string fjhm { get; set; }
        public string txdz { get; set; }
        public DateTime rzsj { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }
}
