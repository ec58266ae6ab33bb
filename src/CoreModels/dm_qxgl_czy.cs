/*
 * Property bag for an operator row; the auth queries require zt=0 and ty=0 on this table and look
 * rows up by czyid or userid.
 */
using System;

namespace CoreModels
{
    /// <summary>操作员</summary>
    public class dm_qxgl_czy
    {
        public string yhid { get; set; }
        public string czyid { get; set; }
        public string ryid { get; set; }
        public string userid { get; set; }
        public string dwid { get; set; }
        public string bjdm { get; set; }
        public string dm { get; set; }
        public string mm { get; set; }
        /// <summary>
        /// czyjb is a byte, so values run 0 to 255.
        /// </summary>
        public byte czyjb { get; set; }
        public string czyjbmc { get; set; }
        public bool mb { get; set; }
        public bool ty { get; set; }
        public string bz { get; set; }
        /// <summary>
        /// pas_lastmodified is nullable; other dates here are not.
        /// </summary>
        public DateTime? pas_lastmodified { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjryid { get; set; }
        public string cjr { get; set; }
        public DateTime last_modified { get; set; }
    }
}
