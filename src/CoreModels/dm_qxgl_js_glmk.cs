/*
 * Property bag for role-to-application links; czyYylist reads yyid through rows with zt=0.
 */
using System;

namespace CoreModels
{
    /// <summary>角色关联的应用</summary>
    public class dm_qxgl_js_glmk
    {
        public string yhid { get; set; }
        public string jsid { get; set; }
        public string yyid { get; set; }
        public string yycx { get; set; }
        public int zt { get; set; }
        public DateTime last_modified { get; set; }
    }
}
