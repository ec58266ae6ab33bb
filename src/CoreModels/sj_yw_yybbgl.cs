/*
 * Plain property bag for a product's version file; size and address are strings, and each file
 * carries a category with its own sort number wjflxh.
 */
using System;

namespace CoreModels
{
    /// <summary>应用版本文件</summary>
    public class sj_yw_yybbgl
    {
        public string yhid { get; set; }
        public string sjid { get; set; }
        public string cpid { get; set; }
        public string cpmc { get; set; }
        public string wjfl { get; set; }
        public int wjflxh { get; set; }
        public string wjtitle { get; set; }
        public string wjsm { get; set; }
        public string wjdx { get; set; }
        public string wjdz { get; set; }
        public string scr { get; set; }
        /// <summary>
        /// Nullable, unlike yxq, which always holds a value.
        /// </summary>
        public DateTime? scrq { get; set; }
        public DateTime yxq { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
