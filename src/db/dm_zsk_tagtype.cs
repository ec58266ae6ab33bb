/*
 * Plain property bag for a node in a tag-category tree, linked to its parent by pid, with a stored
 * isLeaf flag like the one xzdqListLoad computes for regions.
 */
using System;

namespace db
{
    /// <summary>知识库标签分类</summary>
    public class dm_zsk_tagtype
    {
        public string yhid { get; set; }
        public string id { get; set; }
        public string pid { get; set; }
        public string code { get; set; }
        public string mc { get; set; }
        public int xh { get; set; }
        public bool isLeaf { get; set; }
        public bool ty { get; set; }
        public int zt { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
