/*
 * Loads the dictionary categories of a yhid with zt=0 and ty=0. To each one it attaches a list
 * array of its items, ordered by xh, at the cost of one extra query per category.
 */
using DBCore;
using Newtonsoft.Json.Linq;

namespace CoreDLL
{
    public partial class bDmsjzdlb
    {
        /// <summary>
        /// 用户组的数据字典：字典类别及其项目(list)
        /// </summary>
        public static JArray sjzdDataLoad(string yhid)
        {
            JArray ja = DbHelper.QueryArr("select zdlbid,lb,fzlb,dm,mc from " + TableName + " where yhid=" + SqlValue(yhid) + " and zt=0 and ty=0 order by zdlbid asc");
            foreach (JObject lb in ja)
            {
                // Items match on yhid and zdlbid and share the same zt and ty filter; value and
                // text repeat dm and mc under other names.
                lb.Add("list", DbHelper.QueryArr("select dm as value,mc as text,zdxmid,dm,mc,fzdm,xh from " + bDmsjzdxm.TableName + " where yhid=" + SqlValue(yhid) + " and zdlbid=" + SqlValue(lb["zdlbid"].ToString()) + " and zt=0 and ty=0 order by xh asc"));
            }
            return ja;
        }
    }
}
