/*
 * Lists applications from active bz_yydm rows under yhid '000000' whose yyzt is null or '0'. The
 * list can be narrowed to those with an unexpired licence for a given yhid.
 */
using DBCore;
using Newtonsoft.Json.Linq;

namespace AuthHelper
{
    /// <summary>
    /// 平台配置
    /// </summary>
    public class dbSetting
    {
        public class yylist
        {
            /// <summary>平台全部有效应用</summary>
            public static JArray yylistLoad(bool ptyw)
            {
                // The empty yhid is never read, because ptyw true skips the licence filter.
                return yylistLoad(ptyw, string.Empty);
            }

            /// <summary>
            /// ptyw为true：平台全部有效应用（可注册的应用）；否则：用户组yhid序列号许可且未过期的应用
            /// </summary>
            public static JArray yylistLoad(bool ptyw, string yhid)
            {
                string sql = "select yyid,yymc,icon,url,yysm,yyzt from " + ConfigSetting._US + ".dbo.bz_yydm where yhid='000000' and zt=0 and isnull(yyzt,'0')='0'";
                if (!ptyw)
                {
                    // yhid is quoted and escaped here because xlhYyid inserts its argument
                    // verbatim.
                    sql += " and yyid in (" + AuthCheck.xlhYyid("'" + AuthCheck.Sql(yhid) + "'") + ")";
                }
                return DbHelper.QueryArr(sql + " order by yyid");
            }
        }
    }
}
