/*
 * Plain property bag for an article series, with a stored integer totalnum that nothing in this
 * class keeps in step with the articles referencing the groupid.
 */
using System;

namespace db
{
    /// <summary>知识库文章系列</summary>
    public class dm_zsk_group
    {
        public string yhid { get; set; }
        public string groupid { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public string groupname { get; set; }
        public int totalnum { get; set; }
        public string groupinfo { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
