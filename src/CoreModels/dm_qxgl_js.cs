/*
 * Property bag for a role row; role queries require zt=0 and ty=0.
 */
using System;

namespace CoreModels
{
    /// <summary>角色</summary>
    public class dm_qxgl_js
    {
        public string yhid { get; set; }
        public string jsid { get; set; }
        public string jsdm { get; set; }
        public string jsmc { get; set; }
        /// <summary>
        /// jsjb is a byte, so values run 0 to 255.
        /// </summary>
        public byte jsjb { get; set; }
        public string jsjbmc { get; set; }
        public string sm { get; set; }
        public bool ty { get; set; }
        public bool gd { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjrid { get; set; }
        public string cjr { get; set; }
        public DateTime last_modified { get; set; }
    }
}
