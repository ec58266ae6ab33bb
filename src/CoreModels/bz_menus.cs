/*
 * Property bag with one property per menu column; the menu queries in bBzmenus filter on the same
 * names.
 */
using System;

namespace CoreModels
{
    /// <summary>菜单</summary>
    public class bz_menus
    {
        public string yhid { get; set; }
        public string cdid { get; set; }
        /// <summary>
        /// The menu queries use '-1' here for top-level rows.
        /// </summary>
        public string cdid_f { get; set; }
        public string yyid { get; set; }
        public string dm { get; set; }
        public string jc { get; set; }
        public string qc { get; set; }
        public string address { get; set; }
        public string icon { get; set; }
        /// <summary>
        /// menuLoad matches dxdm against a role's qx dxlbdm and czfs against qx czdm; an empty dxdm
        /// keeps a row only while it has children.
        /// </summary>
        public string dxdm { get; set; }
        public string czfs { get; set; }
        public string url { get; set; }
        public bool isParent { get; set; }
        public bool isouter { get; set; }
        public string extenddata { get; set; }
        public string dwid { get; set; }
        /// <summary>
        /// menuLoad lists only rows whose syzt is 1.
        /// </summary>
        public bool syzt { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
