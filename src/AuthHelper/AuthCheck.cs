/*
 * Resolves the caller of an HTTP request from a token kept in Redis, and builds SQL that limits
 * applications by yhid licence rows. loginAuthorCheck reads the Authorization header and removes
 * an optional Bearer prefix. It then looks up TokenPrefix plus the token in Redis, parses the
 * stored JSON and returns a defaultParame holding yhid, userid, dwid and the request body. yyScope
 * wraps the subquery text from xlhYyid into a condition that other queries embed. xlhYylist and
 * czyYylist run complete queries and return their first table. Sql is the quote escaper that every
 * query in this namespace uses for values placed inside literals.
 */
using System;
using System.Data;
using DBCore;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using OtherHelper;
using StackExchange.Redis;

namespace AuthHelper
{
    /// <summary>
    /// 登录身份与许可应用
    /// </summary>
    public static class AuthCheck
    {
        /// <summary>Redis中令牌键的前缀，值为 {"yhid":..,"userid":..,"dwid":..}</summary>
        public const string TokenPrefix = "dmgl_token:";

        /// <summary>
        /// Doubles each single quote so a value can sit between quotes in SQL text, e.g. a'b
        /// becomes a''b; null becomes an empty string. It adds no surrounding quotes, so callers
        /// write them.
        /// </summary>
        internal static string Sql(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 按请求头Authorization（Bearer令牌或令牌本身）读取登录人，并读取请求体
        /// </summary>
        public static defaultParame loginAuthorCheck(HttpRequest hr)
        {
            // A null request gives an empty token, which then raises the not-logged-in exception
            // below.
            string token = hr == null ? string.Empty : hr.Headers["Authorization"].ToString().Trim();
            if (token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                // 7 is the length of "Bearer "; a header without that prefix is used whole as the
                // token.
                token = token.Substring(7).Trim();
            }
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("未登录或登录已失效，请重新登录");
            }
            RedisValue value = RedisHelper.Db.StringGet(TokenPrefix + token);
            if (value.IsNullOrEmpty)
            {
                throw new Exception("登录已失效，请重新登录");
            }
            // Parse throws if the Redis value is not JSON; a missing key casts to null and is
            // caught by the check below.
            JObject jo = JObject.Parse(value.ToString());
            defaultParame p = new defaultParame();
            p.author.yhid = (string)jo["yhid"];
            p.author.userid = (string)jo["userid"];
            p.author.dwid = (string)jo["dwid"];
            // dwid is not checked here, so it may be null in the returned author.
            if (string.IsNullOrEmpty(p.author.yhid) || string.IsNullOrEmpty(p.author.userid))
            {
                throw new Exception("登录已失效，请重新登录");
            }
            p._hr = hr;
            // The body is read only after the token has been accepted, so rejected requests never
            // load it.
            p.bodyinfo = Tools.BodyInfoLoad(hr);
            return p;
        }

        /// <summary>
        /// 用户组可使用的应用（SQL条件）：平台用户组000000不限，其他用户组为基础应用100及序列号许可且未过期的应用
        /// </summary>
        /// <param name="yhid">用户组（SQL表达式：列名或带引号的值）</param>
        /// <param name="yyid">应用ID（SQL表达式）</param>
        public static string yyScope(string yhid, string yyid)
        {
            // Both arguments are inserted verbatim, so literals must arrive quoted and escaped.
            // For example, yyScope("czy.yhid","dxlb.yyid") gives "(czy.yhid='000000' or
            // dxlb.yyid='100' or dxlb.yyid in (select mx.yyid ... where xlh.yhid=czy.yhid ...))".
            return "(" + yhid + "='000000' or " + yyid + "='100' or " + yyid + " in (" + xlhYyid(yhid) + "))";
        }

        /// <summary>
        /// 用户组序列号许可且未过期的应用ID（SQL子查询）
        /// </summary>
        /// <param name="yhid">用户组（SQL表达式：列名或带引号的值）</param>
        public static string xlhYyid(string yhid)
        {
            string us = ConfigSetting._US;
            // A licence counts only with an xlh row at zt=0 and an mx detail at zt=0 and ty=0
            // whose exptime is later than the database server's GETDATE(); yhid is inserted as
            // given.
            return "select mx.yyid from " + us + ".dbo.sj_xlh xlh inner join " + us + ".dbo.sj_xlh_yymx mx on mx.yhid=xlh.yhid and mx.zt=0 and mx.ty=0 and mx.exptime>GETDATE() where xlh.yhid=" + yhid + " and xlh.zt=0";
        }

        /// <summary>
        /// 用户组序列号许可且未过期的应用：yyid,yymc,yycx,exptime,icon,url,yysm
        /// </summary>
        public static DataTable xlhYylist(string yhid)
        {
            string us = ConfigSetting._US;
            // Unlike xlhYyid, this method quotes and escapes yhid itself. The inner join to
            // bz_yydm rows under '000000' drops any licensed yyid that has no active row there;
            // yycx repeats yymc.
            return DbHelper.Query("select mx.yyid,mx.yymc,mx.yymc as yycx,mx.exptime,yy.icon,yy.url,yy.yysm from " + us + ".dbo.sj_xlh xlh inner join "
                + us + ".dbo.sj_xlh_yymx mx on mx.yhid=xlh.yhid and mx.zt=0 and mx.ty=0 and mx.exptime>GETDATE() inner join "
                + us + ".dbo.bz_yydm yy on yy.yhid='000000' and yy.yyid=mx.yyid and yy.zt=0 where xlh.yhid='" + Sql(yhid) + "' and xlh.zt=0 order by mx.yyid").Tables[0];
        }

        /// <summary>
        /// 操作员所属角色关联的应用：yyid,yymc,yycx,icon,url,yysm
        /// </summary>
        public static DataTable czyYylist(string userid)
        {
            string us = ConfigSetting._US;
            // distinct collapses an application reached through several roles of the same
            // operator; each link in the czy, czyjs, js, glmk, bz_yydm chain must have zt=0, and
            // czy and js also ty=0.
            return DbHelper.Query("select distinct yy.yyid,yy.yymc,yy.yymc as yycx,yy.icon,yy.url,yy.yysm from " + us + ".dbo.dm_qxgl_czy czy inner join "
                + us + ".dbo.dm_qxgl_czyjs czyjs on czyjs.yhid=czy.yhid and czyjs.czyid=czy.czyid and czyjs.zt=0 inner join "
                + us + ".dbo.dm_qxgl_js js on js.yhid=czyjs.yhid and js.jsid=czyjs.jsid and js.zt=0 and js.ty=0 inner join "
                + us + ".dbo.dm_qxgl_js_glmk glmk on glmk.yhid=js.yhid and glmk.jsid=js.jsid and glmk.zt=0 inner join "
                + us + ".dbo.bz_yydm yy on yy.yhid='000000' and yy.yyid=glmk.yyid and yy.zt=0 where czy.userid='" + Sql(userid) + "' and czy.zt=0 and czy.ty=0 order by yy.yyid").Tables[0];
        }
    }
}
