/*
 * Plain property bag for a work order. The submitting user group, unit and person are each kept as
 * an id plus a copied name, and there is a gdsl flag with its time, person and result fields.
 */
using System;

namespace db
{
    /// <summary>工单记录</summary>
    public class sj_yw_gdjl
    {
        public string yhid { get; set; }
        public string gdid { get; set; }
        public string dh { get; set; }
        public string gdlx { get; set; }
        public DateTime gdrq { get; set; }
        public string gdtitle { get; set; }
        public string gdlr { get; set; }
        public string tjyhid { get; set; }
        public string tjyhmc { get; set; }
        public string tjdwid { get; set; }
        public string tjdwmc { get; set; }
        public string tjr { get; set; }
        public string tjrid { get; set; }
        public bool gdsl { get; set; }
        /// <summary>
        /// Nullable, so an order without a gdsl step can leave it empty; gdrq and cjrq are not
        /// nullable.
        /// </summary>
        public DateTime? gdsl_sj { get; set; }
        public string gdsl_slr { get; set; }
        public string gdsl_slrid { get; set; }
        public string gdsl_sljg { get; set; }
        public string gdsl_sljgsm { get; set; }
        public string bz { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime last_modified { get; set; }
    }
}
