/*
 * Flattens all units below dwid into one list in depth-first preorder, each row followed by its
 * descendants. It runs one query per unit, recursing on the value column.
 */
using DBCore;
using Newtonsoft.Json.Linq;

namespace CoreDLL
{
    public partial class bDmdwdm
    {
        /// <summary>
        /// 下级单位（逐级展开为单层列表）
        /// </summary>
        public static JArray arrcomdwList(string dwid, string yhid, string where)
        {
            JArray list = new JArray();
            // where is appended raw after zt=0, so it must be empty, null or start with " and". It
            // applies at every level, so a unit it excludes also hides that unit's descendants.
            JArray ja = DbHelper.QueryArr("select dwid as value,dwmc as label,dwid as [key],dwmc as title,dwjb,'dw' as sjlx from " + TableName + " where yhid=" + SqlValue(yhid) + " and dwid_f=" + SqlValue(dwid) + " and zt=0 " + where + " order by dwjb asc");
            foreach (JObject dw in ja)
            {
                list.Add(dw);
                // JArray.Merge concatenates arrays by default, so the descendants follow their
                // parent in order.
                list.Merge(arrcomdwList(dw["value"].ToString(), yhid, where));
            }
            return list;
        }
    }
}
