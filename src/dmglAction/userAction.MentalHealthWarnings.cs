/*
 * Handles two requests that read filters from the JSON body in _p.bodyinfo and call proc_xsxx_xljk
 * with a fixed argument order: user id, dwid, njid, bjid, xm, fxfl, fxdj, then a mode string.
 * xsxljkTotal builds a summary: per-category counts with a computed share and nested per-level
 * rows, plus the qxtotal and fxdjtotal sets. xsxljkSearch returns detail rows. Both check browse
 * rights on sj_report first, fill _p, and serialize it with Tools.HttpBackObj.
 */
using System;
using OtherHelper;
using DBCore;
using CoreDLL;
using CoreModels;
using AuthHelper;
using SMHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;

namespace dmglAction
{
    #region 学生行为
    /// <summary>
    /// 学生行为
    /// </summary>
    public partial class userAction
    {
        #region 学业心理健康预警风险

        /// <summary>
        /// 学业心理健康预警风险总数展示
        /// </summary>
        /// <returns></returns>
        public string xsxljkTotal()
        {
            try
            {
                // ObjResult is a shared field, so it is replaced on each call; JObject.Add throws
                // on a duplicate key, so reusing a filled object would fail.
                ObjResult = new JObject();
                // 验证操作权限
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_report", "browse");
                JObject jj = JObject.Parse(_p.bodyinfo);
                // A missing key becomes an empty string, and single quotes are doubled because
                // each value is placed inside a quoted literal in the exec text.
                string dwid = jj["dwid"] == null ? string.Empty : jj["dwid"].ToString().Replace("'", "''");
                string njid = jj["njid"] == null ? string.Empty : jj["njid"].ToString().Replace("'", "''");
                string bjid = jj["bjid"] == null ? string.Empty : jj["bjid"].ToString().Replace("'", "''");
                string xm = jj["xm"] == null ? string.Empty : jj["xm"].ToString().Replace("'", "''");
                // Mode xltotal leaves fxfl and fxdj blank and returns one row per category, each
                // with fxfl and num.
                JArray jaXljkTotal = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','xltotal'");
                int countTotal = 0;
                //把总数相加以便计算百分比
                foreach (JObject jo in jaXljkTotal)
                {
                    // Each num must parse as an integer; a missing or non-numeric value throws and
                    // ends in the catch below.
                    int num = Convert.ToInt32(jo["num"].ToString());
                    countTotal += num;
                }
                //在原先数组中插入总数百分比
                foreach (JObject jo in jaXljkTotal)
                {
                    int num = Convert.ToInt32(jo["num"].ToString());
                    string fxfl = jo["fxfl"].ToString().Replace("'", "''");
                    // Skipping GetPercent when the total is zero avoids dividing by zero. With
                    // nums 3 and 1, countTotal is 4 and GetPercent gets "3","4" and "1","4".
                    if (num == 0 || countTotal == 0)
                    {
                        jo.Add("zb", "0%");
                    }
                    else
                    {
                        jo.Add("zb", Tools.GetPercent(num.ToString(), countTotal.ToString()));
                    }
                    // One extra query runs per category row, passing that row's fxfl with mode
                    // xldjtotal, and its rows are nested under children.
                    JArray jaXljkDj = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','" + fxfl + "','','xldjtotal'");
                    jo.Add("children", jaXljkDj);
                }
                JArray jaQxTotal = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','qxtotal'");
                //专门获取飞线数据等级
                JArray jaQxDj = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','fxdjtotal'");
                // The client reads the three sets by the keys djdata, xldata and qxdata.
                ObjResult.Add("djdata", jaQxDj);
                ObjResult.Add("xldata", jaXljkTotal);
                ObjResult.Add("qxdata", jaQxTotal);
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
                _p.result = ObjResult;
            }
            catch (Exception ex)
            {
                // Only the message is set here, so _p.code does not become _ok on failure.
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 学业心理健康预警风险条件查询
        /// </summary>
        /// <returns></returns>
        public string xsxljkSearch()
        {
            try
            {
                ObjResult = new JObject();
                // 验证操作权限
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_report", "browse");
                JObject jj = JObject.Parse(_p.bodyinfo);
                string dwid = jj["dwid"] == null ? string.Empty : jj["dwid"].ToString().Replace("'", "''");
                string njid = jj["njid"] == null ? string.Empty : jj["njid"].ToString().Replace("'", "''");
                string bjid = jj["bjid"] == null ? string.Empty : jj["bjid"].ToString().Replace("'", "''");
                string xm = jj["xm"] == null ? string.Empty : jj["xm"].ToString().Replace("'", "''");
                string type = jj["type"] == null ? string.Empty : jj["type"].ToString().Replace("'", "''");
                string fxfl = jj["fxfl"] == null ? string.Empty : jj["fxfl"].ToString().Replace("'", "''");
                string fxdj = jj["fxdj"] == null ? string.Empty : jj["fxdj"].ToString().Replace("'", "''");
                // Mode xlmx ignores fxfl and fxdj and expects the procedure to return two result
                // sets.
                if (type == "xlmx")
                {
                    DataSet ds = DbHelper.Query("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','" + type + "'");
                    ds.Dispose();
                    // Each DataTable serializes to an array of row objects; if the second table is
                    // absent, Tables[1] throws and the catch reports it.
                    JArray xllist = JArray.Parse(JsonConvert.SerializeObject(ds.Tables[0]));
                    JArray qxlist = JArray.Parse(JsonConvert.SerializeObject(ds.Tables[1]));
                    ObjResult.Add("xllist", xllist);
                    ObjResult.Add("qxlist", qxlist);
                    _p.result = ObjResult;
                }
                else
                {
                    // Other modes pass every filter, and the array becomes the result directly,
                    // without the ObjResult wrapper.
                    JArray ja = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','" + fxfl + "','" + fxdj + "','" + type + "'");
                    _p.result = ja;
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
            }
            catch (Exception ex)
            {
                // As above, the exception message is reported while _p.code keeps its earlier
                // value.
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion
    }
    #endregion
}
