/*
 * Plain property bag for a student row that carries grade and class ids together with their names,
 * plus a ty flag and the detail fields that go with it.
 */
using System;

namespace CoreModels
{
    /// <summary>学生信息</summary>
    public class sj_xx_xsxx
    {
        public string yhid { get; set; }
        public string xsid { get; set; }
        public string dwid { get; set; }
        public string njid { get; set; }
        public string njmc { get; set; }
        public string bjid { get; set; }
        public string bjmc { get; set; }
        public string xh { get; set; }
        public string xm { get; set; }
        public bool ty { get; set; }
        /// <summary>
        /// This is the only nullable date here, so a row with no ty time can hold null;
        /// last_modified always holds a value.
        /// </summary>
        public DateTime? ty_sj { get; set; }
        public string ty_yy { get; set; }
        public string ty_sm { get; set; }
        public string ty_djr { get; set; }
        public string ty_djrid { get; set; }
        public int zt { get; set; }
        public string fdid { get; set; }
        public string pid { get; set; }
        public bool model { get; set; }
        public bool rlcj { get; set; }
        public DateTime last_modified { get; set; }
    }
}
