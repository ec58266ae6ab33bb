/*
 * Plain property bag for a knowledge-base article, with an integer xh, a copied group id and name,
 * publishing and creator fields, and tags held as text together with the tag ids and their parent
 * ids.
 */
using System;

namespace db
{
    /// <summary>知识库</summary>
    public class dm_zsk
    {
        public string yhid { get; set; }
        public string zsid { get; set; }
        public bool ty { get; set; }
        public string dwid { get; set; }
        public int zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public int xh { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string groupid { get; set; }
        public string groupname { get; set; }
        public string code { get; set; }
        public string badge { get; set; }
        public string liststyle { get; set; }
        public string keywords { get; set; }
        public string author { get; set; }
        public string tags { get; set; }
        /// <summary>
        /// tags, tags_id and tags_pid are plain strings; this class does not fix how several tags
        /// are joined inside them.
        /// </summary>
        public string tags_id { get; set; }
        public string tags_pid { get; set; }
        public string xqph { get; set; }
        public DateTime publistime { get; set; }
        public bool sfyc { get; set; }
        public string yc_author { get; set; }
        public string viewimgurl { get; set; }
        public string bz { get; set; }
        public DateTime last_modified { get; set; }
    }
}
