/*
 * Plain property bag for a registration record with its date, the registrant's name and id, the
 * zcyhid it concerns and two serial-number strings y_xlh and x_xlh; it has no logic.
 */
using System;

namespace CoreModels
{
    /// <summary>用户组注册记录</summary>
    public class sj_yw_yhzcjl
    {
        public string yhid { get; set; }
        public string zcid { get; set; }
        public string zcyhid { get; set; }
        public DateTime zcrq { get; set; }
        public string zcr { get; set; }
        public string zcrid { get; set; }
        public string y_xlh { get; set; }
        public string x_xlh { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
