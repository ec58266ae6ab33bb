/*
 * Loads one operator's login record by yhid and userid, joined with unit, person and role data. It
 * maps the first row to loginCzy, or returns null when no operator row with zt=0 matches.
 */
using CoreModels;
using DBCore;
using Newtonsoft.Json.Linq;

namespace CoreDLL
{
    public partial class bDmqxglczy
    {
        /// <summary>
        /// 登录操作员信息（含单位、人员及是否超级管理员），用户组尚未建立时返回null
        /// </summary>
        public static loginCzy LoadCzy(string yhid, string userid)
        {
            // Left joins keep the operator when unit or person rows are absent, leaving those
            // columns null. cjgly is true when an active czyjs row with jsid '000000' exists. Only
            // czy.zt is checked, not ty.
            JArray ja = DbHelper.QueryArr("select czy.yhid,czy.dwid,czy.czyid,czy.czyjb,dw.dqid,dw.dwmc,dw.dwjb,ry.xm,czy.ryid,case when js.jsid is null then convert(bit,0) else convert(bit,1) end as cjgly,ry.bmid,czy.userid from " + TableName + " czy left join " + ConfigSetting._US + ".dbo.dm_dwdm dw on dw.yhid=czy.yhid and dw.dwid=czy.dwid left join " + ConfigSetting._US + ".dbo.dm_dw_rydm ry on ry.yhid=czy.yhid and ry.ryid=czy.ryid left join " + bDmqxglczyjs.TableName + " js on js.yhid=czy.yhid and js.czyid=czy.czyid and js.jsid='000000' and js.zt=0 where czy.yhid=" + SqlValue(yhid) + " and czy.userid=" + SqlValue(userid) + " and czy.zt=0");
            // If several rows match, for example duplicate role rows, only the first one is
            // mapped.
            return ja.Count == 0 ? null : ja[0].ToObject<loginCzy>();
        }
    }
}
