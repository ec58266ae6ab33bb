/*
 * Property bag for an object class row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>权限对象类别</summary>
    public class bz_qxgl_dxlb
    {
        public string yhid { get; set; }
        public string dxlbid { get; set; }
        /// <summary>
        /// CheckOperator passes this column to yyScope, so a class is usable only inside the
        /// operator's application scope.
        /// </summary>
        public string yyid { get; set; }
        /// <summary>
        /// CheckOperator matches its dxdm argument against this column on rows under yhid '000000'
        /// with zt=0.
        /// </summary>
        public string dxlbdm { get; set; }
        public string dxlbmc { get; set; }
        public bool syzt { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
