/*
 * Property bag for an object operation row, with no behaviour of its own.
 */
using System;

namespace CoreModels
{
    /// <summary>权限对象的操作项</summary>
    public class bz_qxgl_czdx
    {
        public string yhid { get; set; }
        public string dxid { get; set; }
        public string dxlbid { get; set; }
        public string dxdm { get; set; }
        public string dxmc { get; set; }
        public bool syzt { get; set; }
        public int zt { get; set; }
        /// <summary>
        /// A non-nullable DateTime reads DateTime.MinValue when it is never set.
        /// </summary>
        public DateTime last_modified { get; set; }
    }
}
