/*
 * Builds menu trees as nested JArrays: each call queries one level, recurses on every row's cdid
 * and attaches a children array when that level is non-empty. The top level is cdid_f '-1' when
 * cdid_f is null or empty. menuLoad filters by yyScope and per-menu permission, then prunes
 * entries. ywMenusLoad returns every active row of one yyid unfiltered.
 */
using AuthHelper;
using DBCore;
using Newtonsoft.Json.Linq;

namespace CoreDLL
{
    public partial class bBzmenus
    {
        /// <summary>
        /// 登录人可用的菜单树：用户组可使用的应用中，有操作对象的菜单须为超级管理员或其角色拥有该对象的操作方式，无操作对象的分组菜单在有下级时显示
        /// </summary>
        public static JArray menuLoad(string yhid, string userid, string yyid, string cdid_f)
        {
            string us = ConfigSetting._US;
            // An empty yyid means no application filter. A row with a dxdm survives only if the
            // operator matched by yhid and userid holds role '000000' or an active role whose qx
            // row matches dxdm and czfs. Rows with an empty dxdm pass here and are pruned below.
            JArray ja = DbHelper.QueryArr("select m.*,m.cdid as [key],m.jc as title from " + TableName + " m where m.yhid='000000' and m.zt=0 and m.syzt=1 and m.cdid_f=" + SqlValue(string.IsNullOrEmpty(cdid_f) ? "-1" : cdid_f)
                + (string.IsNullOrEmpty(yyid) ? string.Empty : " and m.yyid=" + SqlValue(yyid)) + " and " + AuthCheck.yyScope(SqlValue(yhid), "m.yyid")
                + " and (isnull(m.dxdm,'')='' or exists (select 1 from " + us + ".dbo.dm_qxgl_czy czy inner join " + us + ".dbo.dm_qxgl_czyjs cj on cj.yhid=czy.yhid and cj.czyid=czy.czyid and cj.zt=0 inner join "
                + us + ".dbo.dm_qxgl_js js on js.yhid=cj.yhid and js.jsid=cj.jsid and js.zt=0 and js.ty=0 left join " + us + ".dbo.dm_qxgl_js_qx qx on qx.yhid=js.yhid and qx.jsid=js.jsid and qx.zt=0 and qx.dxlbdm=m.dxdm and qx.czdm=m.czfs"
                + " where czy.yhid=" + SqlValue(yhid) + " and czy.userid=" + SqlValue(userid) + " and czy.zt=0 and czy.ty=0 and (cj.jsid='000000' or qx.jsid is not null))) order by m.cdid asc");
            JArray menus = new JArray();
            foreach (JObject m in ja)
            {
                // Each row triggers its own query, so a tree of n rows costs n+1 queries.
                JArray children = menuLoad(yhid, userid, yyid, m["cdid"].ToString());
                if (children.Count > 0)
                {
                    m.Add("children", children);
                }
                // A row with empty dxdm and no surviving children is dropped, so a group whose
                // subgroups were all emptied disappears as well.
                if (children.Count > 0 || !string.IsNullOrEmpty(m["dxdm"]?.ToString()))
                {
                    menus.Add(m);
                }
            }
            return menus;
        }

        /// <summary>
        /// 应用的全部菜单树（运维维护用）
        /// </summary>
        public static JArray ywMenusLoad(string yyid, string cdid_f)
        {
            JArray ja = DbHelper.QueryArr("select *,cdid as [key],jc as title from " + TableName + " where yhid='000000' and zt=0 and yyid=" + SqlValue(yyid) + " and cdid_f=" + SqlValue(string.IsNullOrEmpty(cdid_f) ? "-1" : cdid_f) + " order by cdid asc");
            foreach (JObject m in ja)
            {
                // Recursion ends only at rows that have no children, so cdid_f links are expected
                // to form a tree.
                JArray children = ywMenusLoad(yyid, m["cdid"].ToString());
                if (children.Count > 0)
                {
                    m.Add("children", children);
                }
            }
            // The rows of ja are changed in place and returned as they are.
            return ja;
        }
    }
}
