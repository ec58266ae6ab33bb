/*
 * Reads the system settings of a yhid with per-dwid local values laid over them, and picks insert
 * or update SQL when a local value is saved.
 */
using CoreModels;
using DBCore;
using Newtonsoft.Json.Linq;

namespace CoreDLL
{
    public partial class bDmxtszlocal
    {
        /// <summary>
        /// 单位的系统配置：用户组配置，本单位有本地配置时取本地值
        /// </summary>
        public static JArray XtszLoad(string yhid, string dwid)
        {
            // isnull takes loc.dqz when a local row exists for this dwid and its dqz is not null;
            // otherwise it takes the yhid-level dqz. For example, 10 with a local 20 gives 20, and
            // a local null gives 10.
            return DbHelper.QueryArr("select xtsz.sjid,xtsz.yyid,xtsz.yycx,xtsz.dm,xtsz.mc,xtsz.lx,xtsz.xs,isnull(loc.dqz,xtsz.dqz) as dqz,xtsz.mrz,xtsz.qzfw from " + bDmxtsz.TableName + " xtsz left join " + TableName + " loc on loc.yhid=xtsz.yhid and loc.sjid=xtsz.sjid and loc.dwid=" + SqlValue(dwid) + " and loc.zt=0 where xtsz.yhid=" + SqlValue(yhid) + " and xtsz.zt=0 order by xtsz.sjid asc");
        }

        /// <summary>
        /// 本地配置值的保存语句（无则插入，有则更新）
        /// </summary>
        public static string InsertUpdateSqlForValue(dm_xtsz_local model)
        {
            // The row is looked up by yhid, sjid and dwid. Only SQL text is returned; the lookup
            // and running the statement are separate steps.
            return GetModel(model.yhid, model.sjid, model.dwid) == null ? AddSql(model) : UpdateSql(model);
        }
    }
}
