/*
 * Property bag for role permissions; dxlbdm and czdm are matched against object class and
 * operation codes, or menu dxdm and czfs.
 */
using System;

namespace CoreModels
{
    /// <summary>角色权限（对象.操作）</summary>
    public class dm_qxgl_js_qx
    {
        public string yhid { get; set; }
        public string jsid { get; set; }
        public string dxlbdm { get; set; }
        public string czdm { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
