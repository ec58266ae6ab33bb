/*
 * Plain property bag for a serial-number licence record; exptime and last_modified are
 * non-nullable, so an unset value reads as DateTime.MinValue rather than null.
 */
using System;

namespace CoreModels
{
    /// <summary>序列号（许可）</summary>
    public class sj_xlh
    {
        public string yhid { get; set; }
        public string xlh { get; set; }
        public string stoken { get; set; }
        public DateTime exptime { get; set; }
        public bool sy { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
