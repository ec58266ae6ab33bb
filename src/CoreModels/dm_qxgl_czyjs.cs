/*
 * Property bag linking czyid to jsid; CheckOperator and menuLoad require zt=0 and treat jsid
 * '000000' as passing every permission check.
 */
using System;

namespace CoreModels
{
    /// <summary>操作员角色</summary>
    public class dm_qxgl_czyjs
    {
        public string yhid { get; set; }
        public string czyid { get; set; }
        public string jsid { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjrid { get; set; }
        public string cjr { get; set; }
        public DateTime last_modified { get; set; }
    }
}
