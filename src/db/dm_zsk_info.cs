/*
 * Plain property bag for one content piece of an article, linked by zsid, with an integer xh, and
 * with infotype, pinfo and info held as text.
 */
using System;

namespace db
{
    /// <summary>知识库内容</summary>
    public class dm_zsk_info
    {
        public string yhid { get; set; }
        public string sjid { get; set; }
        public string zsid { get; set; }
        public int zt { get; set; }
        public int xh { get; set; }
        public string infotype { get; set; }
        public string pinfo { get; set; }
        public string info { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
