/*
 * Decides whether an operator may perform operation czdm on object class dxdm by counting matching
 * rows in a single query, and throws when the count is zero.
 */
using System;
using DBCore;

namespace AuthHelper
{
    /// <summary>
    /// 操作权限检查
    /// </summary>
    public static class CheckOperator
    {
        /// <summary>
        /// 超级管理员（角色000000）或所属角色拥有 对象dxdm 的 操作czdm，且对象属于用户组可使用的应用时通过，否则抛出异常
        /// </summary>
        public static void AppCheckOperator(string czyid, string dxdm, string czdm)
        {
            string us = ConfigSetting._US;
            // Passes when the active operator row either has role '000000' or an active role with
            // an active qx row for dxdm and czdm, and its yhid is '000000' or the active dxlb row
            // for dxdm has a yyid inside yyScope; the left join lets role '000000' pass without a
            // js row.
            object count = DbHelper.GetSingle("select count(1) from " + us + ".dbo.dm_qxgl_czy czy inner join "
                + us + ".dbo.dm_qxgl_czyjs czyjs on czyjs.yhid=czy.yhid and czyjs.czyid=czy.czyid and czyjs.zt=0 left join "
                + us + ".dbo.dm_qxgl_js js on js.yhid=czyjs.yhid and js.jsid=czyjs.jsid and js.zt=0 and js.ty=0"
                + " where czy.czyid='" + AuthCheck.Sql(czyid) + "' and czy.zt=0 and czy.ty=0 and (czyjs.jsid='000000' or (js.jsid is not null and exists (select 1 from "
                + us + ".dbo.dm_qxgl_js_qx qx where qx.yhid=js.yhid and qx.jsid=js.jsid and qx.dxlbdm='" + AuthCheck.Sql(dxdm) + "' and qx.czdm='" + AuthCheck.Sql(czdm) + "' and qx.zt=0)))"
                + " and (czy.yhid='000000' or exists (select 1 from " + us + ".dbo.bz_qxgl_dxlb dxlb where dxlb.yhid='000000' and dxlb.zt=0 and dxlb.dxlbdm='" + AuthCheck.Sql(dxdm) + "' and " + AuthCheck.yyScope("czy.yhid", "dxlb.yyid") + "))");
            // Null or zero both reject; the message embeds the raw dxdm and czdm.
            if (count == null || Convert.ToInt32(count) == 0)
            {
                throw new Exception("当前操作员无【" + dxdm + "." + czdm + "】操作权限");
            }
        }
    }
}
