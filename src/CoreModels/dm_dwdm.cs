/*
 * Property bag for a unit row; arrcomdwList and LoadCzy read its dwid, dwmc, dwjb and dqid
 * columns.
 */
using System;

namespace CoreModels
{
    /// <summary>单位（企业）</summary>
    public class dm_dwdm
    {
        public string yhid { get; set; }
        public string dwid { get; set; }
        /// <summary>
        /// arrcomdwList descends the unit tree by matching this column against the current dwid.
        /// </summary>
        public string dwid_f { get; set; }
        public string dwmc { get; set; }
        public string pybm { get; set; }
        public string dwxz { get; set; }
        /// <summary>
        /// dwjb is a byte, so levels run 0 to 255; arrcomdwList orders each level by it.
        /// </summary>
        public byte dwjb { get; set; }
        public string dwlb { get; set; }
        public string zzjhdm { get; set; }
        public string dqid { get; set; }
        public string txdz { get; set; }
        public string lng { get; set; }
        public string lat { get; set; }
        public string lxr { get; set; }
        public string lxr_dh { get; set; }
        public bool syzt { get; set; }
        public string syzt_sm { get; set; }
        public string bz { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }
}
