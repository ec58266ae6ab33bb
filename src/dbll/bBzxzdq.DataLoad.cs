/*
 * Loads administrative-region rows as JSON. xzdqDataLoad builds a nested tree by querying each
 * level separately and recursing into it, and xzdqListLoad returns a single level with a computed
 * isLeaf.
 */
using DBCore;
using Newtonsoft.Json.Linq;

namespace dbll
{
    public partial class bBzxzdq
    {
        /// <summary>
        /// 行政区划字典：dqid_f 以下至区县级的树（value、label、children）
        /// </summary>
        public static JArray xzdqDataLoad(string dqid_f, int xzjb, string yhid)
        {
            JArray ja = DbHelper.QueryArr("select dqid as value,dqmc as label,dqfhmc,xzjb from " + TableName + " where dqid_f=" + SqlValue(dqid_f) + " and zt=0 and ty=0 order by dqid asc");
            // xzjb counts depth from the caller, not from the rows: called with 1, it queries
            // three levels with one query per node, and a node with no children gets no children
            // key.
            if (xzjb < 3)
            {
                foreach (JObject dq in ja)
                {
                    JArray children = xzdqDataLoad(dq["value"].ToString(), xzjb + 1, yhid);
                    if (children.Count > 0)
                    {
                        dq.Add("children", children);
                    }
                }
            }
            return ja;
        }

        /// <summary>
        /// 下一级行政区划列表
        /// </summary>
        public static JArray xzdqListLoad(string dqid)
        {
            // isLeaf is 0 when any child row with zt=0 exists, and 1 otherwise.
            return DbHelper.QueryArr("select dqid as value,dqmc as label,dqid,dqid_f,dqmc,dqfhmc,xzjb,xzjbmc,lng,lat,case when exists(select 1 from " + TableName + " c where c.dqid_f=dq.dqid and c.zt=0) then convert(bit,0) else convert(bit,1) end as isLeaf from " + TableName + " dq where dqid_f=" + SqlValue(dqid) + " and zt=0 and ty=0 order by dqid asc");
        }
    }
}
