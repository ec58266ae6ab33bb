/*
 * Implements the maintenance back-office endpoints as instance methods. Most of them parse the
 * JSON body that the constructor's login check stored in _p, check the operator's permission with
 * AppCheckOperator, and read or write rows through the b-prefixed data classes or raw SQL run by
 * DbHelper. The outcome travels in _p: code is set to StatusCode._ok on success, msg carries the
 * success text or a validation or exception message, and result carries the JSON payload that
 * Tools.HttpBackObj turns into the reply. Save methods follow one pattern: load by id, create a
 * row with a generated id when none is found, copy body fields, validate into _p.msg, then Add or
 * Update only while msg is still empty. Changes that touch several rows collect SQL strings and
 * hand them to DbHelper.ExecuteSqlTran in one call. A few static methods handle uploads and one
 * public list, and build their own defaultParame instead of using the instance's login context.
 */
using OtherHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreModels;
using CoreDLL;
using dbll;
using DBCore;
using db;
namespace dmglAction
{
    public class ywAction
    {
        /// <summary>
        /// Request context returned by the login check. bodyinfo is the raw JSON body, author
        /// identifies the caller, _hr is the HTTP request, and code, msg and result make up the
        /// reply. Methods treat an empty msg as meaning no check has failed yet, so a save runs
        /// only while msg stays empty.
        /// </summary>
        private defaultParame _p;

        /// <summary>
        /// Scratch holders for a method's payload before it is placed in _p.result. Their value
        /// matters across calls only in czlbList, where an empty search leaves ArrResult as it was.
        /// </summary>
        private JObject ObjResult;
        private JArray ArrResult;
        /// <summary>
        /// Operator loaded once in the constructor. Its czyid drives the instance permission
        /// checks, and xm, ryid, yhid, dwid and cjgly are copied into audit fields or compared in
        /// ownership rules.
        /// </summary>
        private loginCzy Czy;

        /// <summary>
        /// Paging inputs for DbHelper.PagerSearch. The paged methods overwrite them from the body's
        /// current and pageSize, falling back to 1 and 15 when a field is absent.
        /// </summary>
        private int _current = 1;
        private int _pageSize = 15;//分页处理

        /// <summary>
        /// Any exception from the login check or the operator lookup leaves the constructor, so the
        /// caller never gets an instance and no endpoint method runs.
        /// </summary>
        public ywAction(HttpRequest hr)
        {
            try
            {
                _p = AuthHelper.AuthCheck.loginAuthorCheck(hr);//操作员身份认证

                // The operator is resolved from the yhid and userid in the author data produced by
                // the login check, so it always matches the identity that was checked.
                Czy = bDmqxglczy.LoadCzy(_p.author.yhid, _p.author.userid);
            }
            catch (Exception s)
            {
                throw s;
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' literal in the SQL built
        /// here. Null is returned unchanged, and concatenating it adds nothing to the statement.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// Used only for filters passed to DbHelper.PagerSearch, whose filter text writes every
        /// literal quote as two quotes (''value''). Turning one quote into four keeps a user's
        /// quote at that same doubled level; for example a'b becomes a''''b. Null is returned
        /// unchanged.
        /// </summary>
        private static string FilterValue(string value)
        {
            return value == null ? value : value.Replace("'", "''''");
        }

        #region 工单提交
        /// <summary>
        /// Returns one page of sj_yw_gdjl rows that the operator may see: yhid '000000' rows whose
        /// gdlx occurs in the operator's category string, narrowed by gdFilter and ordered by gdrq,
        /// then gdlx.
        /// </summary>
        public string gdSearch()
        {
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_gdjl", "browse");
                // bodyinfo must be valid JSON; JObject.Parse throws otherwise, and the catch
                // returns the parser's message.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                // A non-numeric current or pageSize makes Convert.ToInt32 throw, which is reported
                // through the catch rather than falling back to the defaults.
                _current = ObjBody["current"] == null ? 1 : Convert.ToInt32(ObjBody["current"].ToString());
                _pageSize = ObjBody["pageSize"] == null ? 15 : Convert.ToInt32(ObjBody["pageSize"].ToString());
                StringBuilder _filter = new StringBuilder();
                // czyGdfl returns the operator's assigned categories as one string. gdSearch,
                // gdslState and gdSave all use it to limit which records the operator may see or
                // change.
                string gdlx = bDmywywry.czyGdfl(Czy.czyid);
                if (string.IsNullOrEmpty(gdlx))
                {
                    // With no categories the filter asks for yhid '-', while records created in
                    // this class use '000000', so the operator gets an empty page rather than an
                    // unfiltered one.
                    _filter.Append(" and yhid = ''-''");
                }
                else
                {
                    // CHARINDEX(gdlx, list) > 0 keeps rows whose own gdlx text occurs anywhere
                    // inside the operator's category string; with a list of 'A,B' a row of type
                    // 'B' matches.
                    _filter.Append(" and yhid = ''000000'' and CHARINDEX(gdlx,''" + gdlx + "'',0)>0");
                }
                // Search conditions are appended after the category rule, so they can only narrow
                // what the operator already may see.
                gdFilter(ObjBody, _filter);
                string keyName = "gdid";
                string _fieldshow = "gdid,gdlx,dh,gdrq,gdtitle,tjyhmc,tjyhid,tjdwmc,tjdwid,tjr,gdsl,gdsl_sj,gdsl_slr,gdsl_slrid,gdsl_sljg,gdsl_sljgsm";
                string _table = ConfigSetting._US + ".dbo.sj_yw_gdjl";
                string _order = " order by gdrq asc,gdlx asc";
                // PagerSearch takes the page number, page size, key column, shown columns, table,
                // a filter starting with ' and', and the order clause, and returns the page as a
                // JObject.
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, keyName, _fieldshow, _table, _filter.ToString(), _order);
                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception s)
            {
                // On an exception only msg is set; code is not moved to StatusCode._ok, so the
                // reply carries the exception text.
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// Adds one condition per usable body field; a field that is absent or has empty text adds
        /// nothing. dh, tjyhmc and tjdwmc match with LIKE '%value%', the other fields match
        /// exactly.
        /// </summary>
        private void gdFilter(JObject ObjBody, StringBuilder _filter)
        {
            if (ObjBody["gdrq"] != null)
            {
                // gdrq is expected as a JSON array [start, end]. An empty array falls back to the
                // last 15 days up to now; an array with one element throws at arr[1], and the
                // search fails with that message.
                ArrayList arr = JsonConvert.DeserializeObject<ArrayList>(ObjBody["gdrq"].ToString());
                DateTime JKSJQ = arr.Count > 0 ? Convert.ToDateTime(arr[0]) : DateTime.Now.AddDays(-15);
                DateTime JKSJZ = arr.Count > 0 ? Convert.ToDateTime(arr[1]) : DateTime.Now;
                // The upper bound is exclusive and set to the day after the end date, so for start
                // S and end E the test is gdrq >= S and gdrq < E plus one day, and records from
                // any time on E are included.
                _filter.Append(" and gdrq >=''" + JKSJQ.ToString("yyyy-MM-dd") + "'' and gdrq <''" + JKSJZ.AddDays(1).ToString("yyyy-MM-dd") + "''");
            }
            if (ObjBody["dh"] != null)
            {
                if (!string.IsNullOrEmpty(ObjBody["dh"].ToString()))
                {
                    _filter.Append(" and dh like ''%" + FilterValue(ObjBody["dh"].ToString()) + "%''");
                }
            }
            if (ObjBody["gdlx"] != null)
            {
                if (!string.IsNullOrEmpty(ObjBody["gdlx"].ToString()))
                {
                    _filter.Append(" and gdlx= ''" + FilterValue(ObjBody["gdlx"].ToString()) + "''");
                }
            }
            if (ObjBody["tjyhmc"] != null)
            {
                if (!string.IsNullOrEmpty(ObjBody["tjyhmc"].ToString()))
                {
                    _filter.Append(" and tjyhmc like ''%" + FilterValue(ObjBody["tjyhmc"].ToString()) + "%''");
                }
            }
            if (ObjBody["tjdwmc"] != null)
            {
                if (!string.IsNullOrEmpty(ObjBody["tjdwmc"].ToString()))
                {
                    _filter.Append(" and tjdwmc like ''%" + FilterValue(ObjBody["tjdwmc"].ToString()) + "%''");
                }
            }
            if (ObjBody["gdsl"] != null)
            {
                if (!string.IsNullOrEmpty(ObjBody["gdsl"].ToString()))
                {
                    // gdsl is compared as a quoted literal, so the value the client sends must be
                    // text the database can compare with that column.
                    _filter.Append(" and gdsl=''" + FilterValue(ObjBody["gdsl"]?.ToString()) + "''");
                }
            }
            if (ObjBody["gdsl_slrid"] != null)
            {
                if (!string.IsNullOrEmpty(ObjBody["gdsl_slrid"].ToString()))
                {
                    _filter.Append(" and gdsl_slrid= ''" + FilterValue(ObjBody["gdsl_slrid"].ToString()) + "''");
                }
            }
            if (ObjBody["gdsl_sljg"] != null)
            {
                if (!string.IsNullOrEmpty(ObjBody["gdsl_sljg"].ToString()))
                {
                    _filter.Append(" and gdsl_sljg= ''" + FilterValue(ObjBody["gdsl_sljg"].ToString()) + "''");
                }
            }
        }
        /// <summary>
        /// 工单内容详情读取
        /// </summary>
        /// <returns></returns>
        public string gdinfoLoad()
        {
            // Loads one record by gdid under yhid '000000' and returns it as JSON. For records of
            // type '注册' the gdlr field in the reply is replaced by a readable summary; the stored
            // record is not changed.
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_gdjl", "browse");
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                // A missing gdid becomes an empty string; GetModel then finds nothing and the
                // invalid-record message is returned.
                string gdid = ObjBody["gdid"] == null ? string.Empty : ObjBody["gdid"].ToString();
                sj_yw_gdjl model = bSjywgdjl.GetModel("000000", gdid);
                if (model != null)
                {
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(model));
                    if (model.gdlx == "注册")
                    {
                        StringBuilder sb = new StringBuilder();
                        try
                        {
                            // gdlr of this type holds an encrypted JSON document with zds, yxq and
                            // list. It is decrypted with SMCore._t4, the same key xlhSave uses on
                            // stored serials.
                            string str = SMHelper.SMCore.Decrypt(SMHelper.SMCore._t4, model.gdlr);
                            JObject zc = JObject.Parse(str);
                            sb.AppendLine("站点数：" + zc["zds"].ToString());
                            sb.AppendLine("有效期：" + zc["yxq"].ToString());
                            JArray arr = JArray.Parse(zc["list"].ToString());
                            string yyjm = string.Empty;
                            foreach (JObject item in arr)
                            {
                                // Each list entry adds its yymc followed by a full-width comma,
                                // and the trailing comma is trimmed, so names a and b give 'a，b'.
                                yyjm += item["yymc"].ToString() + "，";
                            }
                            sb.AppendLine("注册应用：" + yyjm.TrimEnd('，'));
                        }
                        catch (Exception)
                        {
                        }
                        // Any failure while decrypting or parsing is swallowed, so gdlr becomes
                        // whatever lines were built before the failure, possibly an empty string,
                        // instead of the encrypted text.
                        ObjResult["gdlr"] = sb.ToString();
                    }

                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "无效的的工单信息";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string gdslState()
        {
            // Applies one action, named by type, to an sj_yw_gdjl record after three gates: the
            // record exists, the operator has categories, and the record's gdlx occurs in them. An
            // unrecognised type matches no case, so nothing is written and code stays unset.
            try
            {
                // Every action here requires the 'permit' right on sj_yw_gdjl, including the
                // read-like ones.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_gdjl", "permit");
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string GDID = ObjBody["gdid"] == null ? string.Empty : ObjBody["gdid"].ToString();
                string _type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                sj_yw_gdjl gdjl = bSjywgdjl.GetModel("000000", GDID);
                // The operator's categories are fetched even when the record is missing; the first
                // failing gate in the chain below decides the message.
                string gdlx = bDmywywry.czyGdfl(Czy.czyid);
                if (gdjl == null)
                {
                    _p.msg = "无效的工单信息";
                }
                else if (string.IsNullOrEmpty(gdlx))
                {
                    _p.msg = "无可以处理的工单分类";
                }
                else if (gdlx.IndexOf(gdjl.gdlx) < 0)
                {
                    _p.msg = "无权受理当前工单";
                }
                else
                {
                    switch (_type)
                    {
                        // sl claims an unclaimed record: gdsl becomes true and the time and
                        // operator are stored as acceptor. A record that is already claimed is
                        // refused, and the message names its current acceptor.
                        case "sl"://工单受理
                            if (gdjl.gdsl)
                            {
                                _p.msg = "当前工单已经由" + gdjl.gdsl_slr + "受理";
                            }
                            else
                            {
                                gdjl.gdsl = true;
                                gdjl.gdsl_sj = DateTime.Now;
                                gdjl.gdsl_slr = Czy.xm;
                                gdjl.gdsl_slrid = Czy.ryid;
                                gdjl.last_modified = DateTime.Now;
                                bSjywgdjl.Update(gdjl);//更新数据
                                _p.code = StatusCode._ok;
                                _p.msg = "工单受理完成";
                            }
                            break;
                        // wj, cancel, zz and delete check in the same order: a non-empty reason
                        // yy, a gdsl_sljg that is not already '完成', '终止' or '取消', and an operator
                        // who is the acceptor or has cjgly. When all pass, the target state goes
                        // into gdsl_sljg and the reason into gdsl_sljgsm.
                        case "wj"://受理完成
                            string yy = ObjBody["yy"] == null ? string.Empty : ObjBody["yy"].ToString();
                            if (string.IsNullOrEmpty(yy))
                            {
                                _p.msg = "完成说明不能为空";
                            }
                            else if (gdjl.gdsl_sljg == "完成")
                            {
                                _p.msg = "当前工单已经是完成状态";
                            }
                            else if (gdjl.gdsl_sljg == "终止")
                            {
                                _p.msg = "当前工单是终止状态";
                            }
                            else if (gdjl.gdsl_sljg == "取消")
                            {
                                _p.msg = "当前工单是取消状态";
                            }
                            else if (gdjl.gdsl_slrid != Czy.ryid && !Czy.cjgly)
                            {
                                _p.msg = "非受理人不能标记";
                            }
                            else
                            {
                                gdjl.gdsl_sljg = "完成";
                                gdjl.gdsl_sljgsm = yy;
                                gdjl.last_modified = DateTime.Now;
                                bSjywgdjl.Update(gdjl);//更新数据
                                _p.code = StatusCode._ok;
                                _p.msg = "数据提交完成";
                            }
                            break;
                        // Same guards as wj; success stores '取消' with the given reason.
                        case "cancel"://工单取消
                            string cancelyy = ObjBody["yy"] == null ? string.Empty : ObjBody["yy"].ToString();
                            if (string.IsNullOrEmpty(cancelyy))
                            {
                                _p.msg = "取消原因不能为空";
                            }
                            else if (gdjl.gdsl_sljg == "完成")
                            {
                                _p.msg = "当前工单已经是完成状态";
                            }
                            else if (gdjl.gdsl_sljg == "终止")
                            {
                                _p.msg = "当前工单是终止状态";
                            }
                            else if (gdjl.gdsl_sljg == "取消")
                            {
                                _p.msg = "当前工单是取消状态";
                            }
                            else if (gdjl.gdsl_slrid != Czy.ryid && !Czy.cjgly)
                            {
                                _p.msg = "非受理人不能取消";
                            }
                            else
                            {
                                gdjl.gdsl_sljg = "取消";
                                gdjl.gdsl_sljgsm = cancelyy;
                                gdjl.last_modified = DateTime.Now;
                                bSjywgdjl.Update(gdjl);//更新数据
                                _p.code = StatusCode._ok;
                                _p.msg = "工单已取消完成";
                            }
                            break;
                        // back releases the claim: the acceptance fields are cleared so another
                        // operator can claim the record with sl, while gdsl_sljg and its note stay
                        // as they are. No reason is needed.
                        case "back"://受理回退
                            if (gdjl.gdsl_sljg == "完成")
                            {
                                _p.msg = "当前工单已经是完成状态";
                            }
                            else if (gdjl.gdsl_sljg == "终止")
                            {
                                _p.msg = "当前工单是终止状态";
                            }
                            else if (gdjl.gdsl_sljg == "取消")
                            {
                                _p.msg = "当前工单是取消状态";
                            }
                            else if (gdjl.gdsl_slrid != Czy.ryid && !Czy.cjgly)
                            {
                                _p.msg = "非受理人不能回退";
                            }
                            else
                            {
                                gdjl.gdsl = false;
                                // gdsl_sj is set to the null-date default from DefaultValue rather
                                // than left at the old acceptance time.
                                gdjl.gdsl_sj = DefaultValue.DefaultValueForNullDate;
                                gdjl.gdsl_slr = string.Empty;
                                gdjl.gdsl_slrid = string.Empty;
                                gdjl.last_modified = DateTime.Now;
                                bSjywgdjl.Update(gdjl);//更新数据
                                _p.code = StatusCode._ok;
                                _p.msg = "工单回退完成";
                            }
                            break;
                        // zz follows the wj guards and stores '终止' with its reason.
                        case "zz":
                            string zzyy = ObjBody["yy"] == null ? string.Empty : ObjBody["yy"].ToString();
                            if (string.IsNullOrEmpty(zzyy))
                            {
                                _p.msg = "终止原因不能为空";
                            }
                            else if (gdjl.gdsl_sljg == "完成")
                            {
                                _p.msg = "当前工单已经是完成状态";
                            }
                            else if (gdjl.gdsl_sljg == "终止")
                            {
                                _p.msg = "当前工单是终止状态";
                            }
                            else if (gdjl.gdsl_sljg == "取消")
                            {
                                _p.msg = "当前工单是取消状态";
                            }
                            else if (gdjl.gdsl_slrid != Czy.ryid && !Czy.cjgly)
                            {
                                _p.msg = "非受理人不能终止";
                            }
                            else
                            {
                                gdjl.gdsl_sljg = "终止";
                                gdjl.gdsl_sljgsm = zzyy;
                                gdjl.last_modified = DateTime.Now;
                                bSjywgdjl.Update(gdjl);//更新数据
                                _p.code = StatusCode._ok;
                                _p.msg = "工单已终止完成";
                            }
                            break;
                        // delete adds one more gate after the acceptor check: the operator must
                        // also be the submitter tjrid, unless cjgly. The row is kept; only
                        // gdsl_sljg becomes '删除'.
                        case "delete":
                            string deleteyy = ObjBody["yy"] == null ? string.Empty : ObjBody["yy"].ToString();
                            if (string.IsNullOrEmpty(deleteyy))
                            {
                                _p.msg = "删除原因不能为空";
                            }
                            else if (gdjl.gdsl_sljg == "完成")
                            {
                                _p.msg = "当前工单已经是完成状态";
                            }
                            else if (gdjl.gdsl_sljg == "终止")
                            {
                                _p.msg = "当前工单是终止状态";
                            }
                            else if (gdjl.gdsl_sljg == "取消")
                            {
                                _p.msg = "当前工单是取消状态";
                            }
                            else if (gdjl.gdsl_slrid != Czy.ryid && !Czy.cjgly)
                            {
                                _p.msg = "非受理人不能终止";
                            }
                            else if (gdjl.tjrid != Czy.ryid && !Czy.cjgly)
                            {
                                _p.msg = "非提交人人不能删除";
                            }
                            else
                            {
                                gdjl.gdsl_sljg = "删除";
                                gdjl.gdsl_sljgsm = deleteyy;
                                gdjl.last_modified = DateTime.Now;
                                bSjywgdjl.Update(gdjl);//更新数据
                                _p.code = StatusCode._ok;
                                _p.msg = "工单已删除";
                            }
                            break;
                        // reset is limited to cjgly and returns the record to an unclaimed,
                        // unresolved form whatever its state, clearing the acceptance fields,
                        // gdsl_sljg and gdsl_sljgsm.
                        case "reset"://重置受理状态
                            if (!Czy.cjgly)
                            {
                                _p.msg = "非超级管理员不能重置";
                            }
                            else
                            {
                                gdjl.gdsl = false;
                                gdjl.gdsl_sj = DefaultValue.DefaultValueForNullDate;
                                gdjl.gdsl_slr = string.Empty;
                                gdjl.gdsl_slrid = string.Empty;
                                gdjl.last_modified = DateTime.Now;
                                gdjl.gdsl_sljg = string.Empty;
                                gdjl.gdsl_sljgsm = string.Empty;
                                gdjl.last_modified = DateTime.Now;
                                bSjywgdjl.Update(gdjl);//更新数据
                                _p.code = StatusCode._ok;
                                _p.msg = "工单重置完成";
                            }
                            break;
                    }

                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 工单提交功能
        /// </summary>
        /// <returns></returns>
        public string gdSave()
        {
            // Creates or edits an sj_yw_gdjl record. A new record gets a server-generated number
            // and is submitted and accepted by the operator at once; an existing one may be
            // changed only by its submitter, only while its stored gdsl_sljg is empty, and only
            // with a type in the operator's categories.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string GDID = ObjBody["gdid"] == null ? string.Empty : ObjBody["gdid"].ToString();
                // The permission is 'add' when no gdid is sent and 'edit' otherwise; a gdid that
                // finds no record still creates a new one, under the edit permission.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_gdjl", string.IsNullOrEmpty(GDID) ? "add" : "edit");
                sj_yw_gdjl model = bSjywgdjl.GetModel("000000", GDID);
                bool add = false;
                if (model == null)
                {
                    model = new sj_yw_gdjl();
                    model.yhid = "000000";
                    model.gdid = Tools.GetTableid();
                    ///-------（dh）------服务器自动完成---------
                    object dhresult = DbHelper.GetSingle("select MAX(CONVERT(bigint,dh)) from " + ConfigSetting._US + ".dbo.sj_yw_gdjl where zt=0 and dh like '" + DateTime.Now.ToString("yyyyMMdd") + "%'");
                    // dh is the largest numeric dh among zt=0 rows starting with today's yyyyMMdd,
                    // plus one; when GetSingle returns null it starts at today's prefix followed
                    // by 000001. If today's largest is the prefix followed by 000007, the new one
                    // is the prefix followed by 000008.
                    if (dhresult != null)
                    {
                        long nowdh = Convert.ToInt64(dhresult);
                        nowdh++;
                        model.dh = nowdh.ToString();
                    }
                    else
                    {
                        model.dh = DateTime.Now.ToString("yyyyMMdd") + "000001";
                    }
                    model.gdrq = DateTime.Now;
                    model.tjr = Czy.xm;
                    model.tjrid = Czy.ryid;
                    // The submitter is recorded as acceptor straight away, so a record created
                    // here starts claimed by its own author.
                    model.gdsl = true;
                    model.gdsl_sj = DateTime.Now;
                    model.gdsl_slr = Czy.xm;
                    model.gdsl_slrid = Czy.ryid;
                    model.bz = "运维人员登记";
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    add = true;
                }
                // Body fields are copied for new and existing records alike; missing ones become
                // empty strings, which the checks below refuse.
                model.gdlx = ObjBody["gdlx"] == null ? string.Empty : Convert.ToString(ObjBody["gdlx"]);
                model.gdtitle = ObjBody["gdtitle"] == null ? string.Empty : Convert.ToString(ObjBody["gdtitle"]);
                model.gdlr = ObjBody["gdlr"] == null ? string.Empty : Convert.ToString(ObjBody["gdlr"]);
                model.tjyhid = ObjBody["tjyhid"] == null ? string.Empty : Convert.ToString(ObjBody["tjyhid"]);
                // tjyhmc and tjdwmc are not taken from the body but looked up: the user name from
                // dm_yhz by tjyhid, the unit name from dm_dwdm by that user's yhid and tjdwid. If
                // a lookup fails, a new record keeps an empty name and is refused, while an edit
                // keeps the stored name.
                dm_yhz yhxx = bDmyhz.GetModel(model.tjyhid);
                if (yhxx != null)
                {
                    model.tjyhmc = yhxx.yhzmc;
                    model.tjdwid = ObjBody["tjdwid"] == null ? string.Empty : Convert.ToString(ObjBody["tjdwid"]);
                    dm_dwdm dwxx = bDmdwdm.GetModel(yhxx.yhid, model.tjdwid);
                    if (dwxx != null)
                    {
                        model.tjdwmc = dwxx.dwmc;
                    }
                }
                // sljg holds the state before the body overwrites gdsl_sljg, so the lock below
                // tests the stored state, not the submitted one.
                string sljg = model.gdsl_sljg;
                model.gdsl_sljg = ObjBody["gdsl_sljg"] == null ? string.Empty : Convert.ToString(ObjBody["gdsl_sljg"]);
                model.gdsl_sljgsm = ObjBody["gdsl_sljgsm"] == null ? string.Empty : Convert.ToString(ObjBody["gdsl_sljgsm"]);
                model.last_modified = DateTime.Now;
                string gdfl = bDmywywry.czyGdfl(Czy.czyid);
                if (string.IsNullOrEmpty(model.tjyhmc))
                {
                    _p.msg = "无效的用户信息";
                }
                else if (string.IsNullOrEmpty(model.tjdwmc))
                {
                    _p.msg = "无效的企业信息";
                }
                else if (string.IsNullOrEmpty(model.gdlx))
                {
                    _p.msg = "工单类型不能为空";
                }
                else if (string.IsNullOrEmpty(model.gdtitle))
                {
                    _p.msg = "工单名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.gdlr))
                {
                    _p.msg = "工单内容不能为空";
                }
                else if (model.tjrid != Czy.ryid)
                {
                    _p.msg = "非提交人不能变更";
                }
                else if (gdfl.IndexOf(model.gdlx) < 0)
                {
                    _p.msg = "无权提交改类型的工单";
                }
                else if (!add && !string.IsNullOrEmpty(sljg))
                {
                    // Once a record has any resolution state, it can no longer be edited here;
                    // gdslState reset is the only path shown that clears that state.
                    _p.msg = "工单已是" + sljg + "状态";
                }
                // Only the first failing check in the chain sets msg; when none failed, the record
                // is added or updated and success is reported.
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bSjywgdjl.Add(model);
                    }
                    else //数据更新      
                    {
                        bSjywgdjl.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "工单提交完成";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 序列号管理
        public string xlhSave()
        {
            // Issues or renews a registration for a user group. It builds a permit from the
            // requested station count, expiry and application ids, has
            // SMHelper.licenseAgreement.permitCreate produce the serial, then writes the serial
            // row, one row per application and a log row through a single ExecuteSqlTran call.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string yhid = ObjBody["yhid"] == null ? string.Empty : ObjBody["yhid"].ToString();
                // Requires 'permit' on sj_xlh, and in addition the operator's category string must
                // contain '注册'.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");
                string gdfl = bDmywywry.czyGdfl(Czy.czyid);
                if (gdfl.IndexOf("注册") > -1)
                {
                    //获取许可的注册信息
                    dm_yhz yhz = bDmyhz.GetModel(yhid);//获取用户信息
                    // The user group is looked up by the body's yhid; an unknown one returns the
                    // invalid-user message and writes nothing.
                    if (yhz != null)
                    {
                        ArrayList List = new ArrayList();
                        // An existing sj_xlh row means renewal: its serial is kept in y_xlh for
                        // the log, and its stored payload is decrypted and parsed.
                        sj_xlh xlh = bSjxlh.GetModel(yhz.yhid);
                        int zds = 0;
                        DateTime yxq = DateTime.Now;
                        string y_xlh = string.Empty;
                        if (xlh != null)
                        {
                            y_xlh = xlh.xlh;
                            // The stored serial must decrypt to valid JSON; otherwise the request
                            // stops here with the exception message, before any statement is
                            // prepared.
                            string str = SMHelper.SMCore.Decrypt(SMHelper.SMCore._t4, xlh.xlh);
                            JObject xlhmodel = JObject.Parse(str);
                            zds = xlhmodel["zds"] == null ? 0 : Convert.ToInt32(xlhmodel["zds"].ToString());
                            yxq = xlhmodel["yxq"] == null ? DateTime.Now : Convert.ToDateTime(xlhmodel["yxq"].ToString());
                        }
                        // The request values take over from the decrypted ones. A missing zds
                        // becomes 0 and is refused, a missing yxq becomes one year from now, and a
                        // non-numeric zds or unparsable yxq throws and is reported.
                        zds = ObjBody["zds"] == null ? 0 : Convert.ToInt32(ObjBody["zds"].ToString());
                        yxq = ObjBody["yxq"] == null ? DateTime.Now.AddYears(1) : Convert.ToDateTime(ObjBody["yxq"].ToString());
                        string yylist = ObjBody["yylist"] == null ? string.Empty : ObjBody["yylist"].ToString();
                        if (string.IsNullOrEmpty(yylist))
                        {
                            _p.msg = "请勾选需要注册的应用";
                        }
                        else if (zds <= 0)
                        {
                            _p.msg = "请输入需要使用的站点树";
                        }
                        else if (DateTime.Compare(yxq, DateTime.Now.AddYears(1)) > -1)
                        {
                            _p.msg = "单次注册有效期不能超过1年";
                        }
                        else
                        {
                            // yylistLoad(true) supplies the applications that may be registered;
                            // requested ids are matched against it by yyid.
                            JArray yys = AuthHelper.dbSetting.yylist.yylistLoad(true);//获取所有有效应用列表

                            // yylist must be a JSON array of id strings. An id with no match is
                            // skipped without a message, and every matched application gets the
                            // same expiry yxq.
                            string[] yyarr = JsonConvert.DeserializeObject<string[]>(yylist);
                            JArray yyid_zc = new JArray();
                            foreach (string yyid in yyarr)
                            {
                                foreach (JObject yy in yys)
                                {
                                    if (yyid == yy["yyid"].ToString())
                                    {
                                        
                                        JObject ob= new JObject
                                        {
                                            { "yyid", yy["yyid"].ToString() },
                                            { "yymc", yy["yymc"].ToString() },
                                            { "expirestime", yxq }
                                        };
                                        yyid_zc.Add(ob);
                                        break;
                                    }
                                }
                            }
                            // If none of the requested ids matched, nothing is written and the
                            // no-application message is returned.
                            if (yyid_zc.Count > 0)
                            {
                                JObject xkxx = new JObject
                            {
                                { "yhid", yhz.yhid },
                                { "type", "pt" },
                                { "zds", zds },
                                { "yxq", yxq },
                                { "xksj", DateTime.Now },
                                { "xkr", Czy.xm },
                                { "list", yyid_zc }
                            };
                                // permitCreate returns xkxy, stored below as the new serial, and
                                // stoken; both are written to the sj_xlh row.
                                JObject zcxlh = SMHelper.licenseAgreement.permitCreate(xkxx);
                                bool add = false;
                                if (xlh == null)
                                {
                                    xlh = new sj_xlh();
                                    xlh.yhid = yhz.yhid;
                                    // dwid '000000' on a new serial row is copied into each
                                    // per-application row below.
                                    xlh.dwid = "000000";
                                    xlh.zt = 0;
                                    xlh.cjrq = DateTime.Now;
                                    add = true;
                                }
                                xlh.xlh = zcxlh["xkxy"].ToString();//最新的注册信息
                                xlh.stoken = zcxlh["stoken"].ToString();
                                xlh.exptime = yxq;
                                xlh.sy = false;
                                xlh.bz = Czy.xm + "注册";
                                xlh.last_modified = DateTime.Now;
                                if (add)
                                {
                                    // Statements are only collected here. Nothing reaches the
                                    // database until ExecuteSqlTran at the end, so an exception
                                    // before that point leaves every table untouched.
                                    List.Add(bSjxlh.AddSql(xlh));
                                }
                                else
                                {
                                    List.Add(bSjxlh.UpdateSql(xlh));
                                }
                                // Per-application rows are keyed by yhid and yyid: existing rows
                                // get the new expiry and note, missing ones are created active and
                                // not disabled.
                                foreach (JObject item in yyid_zc)
                                {
                                    bool yy_add = false;
                                    sj_xlh_yymx yymx = bSjxlhyymx.GetModel(xlh.yhid, item["yyid"].ToString());
                                    if (yymx == null)
                                    {
                                        yymx = new sj_xlh_yymx();
                                        yymx.yhid = xlh.yhid;
                                        yymx.yyid = item["yyid"].ToString();
                                        yymx.yymc = item["yymc"].ToString();
                                        yymx.ty = false;
                                        yymx.zt = 0;
                                        yymx.dwid = xlh.dwid;
                                        yymx.cjrq = DateTime.Now;
                                        yy_add = true;
                                    }
                                    yymx.exptime = xlh.exptime;
                                    yymx.bz = xlh.bz;
                                    yymx.last_modified = DateTime.Now;
                                    if (yy_add)
                                    {
                                        List.Add(bSjxlhyymx.AddSql(yymx));
                                    }
                                    else
                                    {
                                        List.Add(bSjxlhyymx.UpdateSql(yymx));
                                    }
                                }
                                string zcyy = ObjBody["zcyy"] == null ? string.Empty : ObjBody["zcyy"].ToString();
                                // The log row records who registered which user group, the
                                // previous serial (empty on a first registration) and the new one.
                                sj_yw_yhzcjl zc_model = new sj_yw_yhzcjl();
                                zc_model.yhid = "000000";
                                zc_model.zcid = Tools.GetTableid();
                                zc_model.zcrq = DateTime.Now;
                                zc_model.zcr = Czy.xm;
                                zc_model.zcrid = Czy.ryid;
                                zc_model.zcyhid = yhz.yhid;
                                zc_model.y_xlh = y_xlh;
                                zc_model.x_xlh = xlh.xlh;
                                zc_model.bz = ObjBody["bz"] == null ? string.Empty : Convert.ToString(ObjBody["bz"]);
                                zc_model.dwid = Czy.dwid;
                                zc_model.zt = 0;
                                zc_model.last_modified = DateTime.Now;
                                List.Add(bSjywyhzcjl.AddSql(zc_model));//注册记录
                                // The serial row, application rows and log row are passed to
                                // ExecuteSqlTran together as one list.
                                DbHelper.ExecuteSqlTran(List);
                                _p.code = StatusCode._ok;
                                _p.msg = "注册完成";
                            }
                            else
                            {
                                _p.msg = "未找到有效的应用";
                            }

                        }
                    }
                    else
                    {
                        _p.msg = "无效的用户信息";
                    }
                }
                else
                {
                    _p.msg = "用户注册无权运维";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        #endregion
        #region 产品信息
        //产品列表读取
        public string cpxxSearch()
        {
            // Returns every non-deleted product ordered by last change; the body must still be
            // valid JSON because it is parsed.
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_yw_cpxx", "browse");
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._US + ".dbo.dm_yw_cpxx where zt=0 order by last_modified asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string cpxxSave()
        {
            // Creates or edits a product in dm_yw_cpxx. Name, description, structure and
            // application mode are required, and the pair of name and structure must be unique
            // among active products other than this one.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cpid = ObjBody["cpid"] == null ? string.Empty : ObjBody["cpid"].ToString();
                // 'add' is required when no cpid is sent and 'edit' otherwise; an unknown cpid
                // still creates a new product.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_yw_cpxx", string.IsNullOrEmpty(cpid) ? "add" : "edit");
                dm_yw_cpxx model = bDmywcpxx.GetModel("000000", cpid);
                bool add = false;
                if (model == null)
                {
                    model = new dm_yw_cpxx();
                    model.yhid = "000000";
                    // A new product gets its cpid from Tools.GetTableid and is created active and
                    // not disabled, with the operator as creator.
                    model.cpid = Tools.GetTableid(string.Empty);
                    model.ty = false;
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.cjr = Czy.xm;
                    model.cjrid = Czy.ryid;
                    model.last_modified = DateTime.Now;
                    add = true;
                }
                // All six text fields are replaced on every save; a missing one becomes an empty
                // string.
                model.cpmc = ObjBody["cpmc"] == null ? string.Empty : Convert.ToString(ObjBody["cpmc"]);
                model.cpsm = ObjBody["cpsm"] == null ? string.Empty : Convert.ToString(ObjBody["cpsm"]);
                model.cpjg = ObjBody["cpjg"] == null ? string.Empty : Convert.ToString(ObjBody["cpjg"]);
                model.yyms = ObjBody["yyms"] == null ? string.Empty : Convert.ToString(ObjBody["yyms"]);
                model.fmimg = ObjBody["fmimg"] == null ? string.Empty : Convert.ToString(ObjBody["fmimg"]);
                model.bz = ObjBody["bz"] == null ? string.Empty : Convert.ToString(ObjBody["bz"]);
                if (string.IsNullOrEmpty(model.cpmc))
                {
                    _p.msg = "产品名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.cpsm))
                {
                    _p.msg = "产品说明不能为空";
                }
                else if (string.IsNullOrEmpty(model.cpjg))
                {
                    _p.msg = "产品架构不能为空";
                }
                else if (string.IsNullOrEmpty(model.yyms))
                {
                    _p.msg = "应用模式不能为空";
                }
                // The duplicate check runs even after a validation failure, so when both apply the
                // caller sees the duplicate message.
                List<dm_yw_cpxx> List = bDmywcpxx.GetModelFilter("000000", " and cpid<>'" + model.cpid + "' and cpmc='" + SqlValue(model.cpmc) + "' and cpjg='" + SqlValue(model.cpjg) + "' and zt=0");
                if (List.Count > 0)
                {
                    _p.msg = "已有相同名称的产品存在";
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bDmywcpxx.Add(model);
                    }
                    else //数据更新      
                    {
                        bDmywcpxx.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "产品信息提交成功";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string cpxxState()
        {
            // Applies one action to a product: ty toggles the disabled flag, delete sets zt=1 and
            // keeps the row, img replaces fmimg (empty when the field is absent). Other types
            // change nothing and leave code unset.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cpid = ObjBody["cpid"] == null ? string.Empty : ObjBody["cpid"].ToString();
                string _type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                // The permission asked is 'add' for an empty cpid, but an empty cpid finds no
                // product, so such calls end with the invalid-product message.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_yw_cpxx", string.IsNullOrEmpty(cpid) ? "add" : "edit");
                dm_yw_cpxx model = bDmywcpxx.GetModel("000000", cpid);
                if (model != null)
                {
                    switch (_type)
                    {
                        case "ty":
                            model.ty = !model.ty;
                            model.last_modified = DateTime.Now;
                            bDmywcpxx.Update(model);
                            _p.code = StatusCode._ok;
                            _p.msg = "停用状态变更完成";
                            break;
                        case "delete":
                            model.zt = 1;
                            model.last_modified = DateTime.Now;
                            bDmywcpxx.Update(model);
                            _p.code = StatusCode._ok;
                            _p.msg = "删除状态变更完成";
                            break;
                        case "img":
                            model.fmimg = ObjBody["fmimg"] == null ? string.Empty : ObjBody["fmimg"].ToString();
                            model.last_modified = DateTime.Now;
                            bDmywcpxx.Update(model);
                            _p.code = StatusCode._ok;
                            _p.msg = "封面更新完成";
                            break;
                    }
                }
                else
                {
                    _p.msg = "无效的产品信息";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public static string cpxxList()
        {
            // Being static, it uses a fresh defaultParame instead of the instance's login context,
            // and lists the id, name and description of active products.
            defaultParame _p = new defaultParame();
            try
            {
                JArray ObjResult = DbHelper.QueryArr("select cpid,cpmc,cpsm from " + ConfigSetting._US + ".dbo.dm_yw_cpxx where zt=0 order by last_modified asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ObjResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        #endregion
        #region 行政区划
        public string xzdqSave()
        {
            // Creates or edits a row in bz_xzdq whose code dqid is supplied by the caller rather
            // than generated. The level name sets xzjb and a short code bjdm cut from dqid, and
            // dqfhmc is built from the parent's dqfhmc.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string dqid = ObjBody["dqid"] == null ? string.Empty : ObjBody["dqid"].ToString();
                // Both creating and editing require only the 'edit' right on bz_xzdq.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_xzdq", "edit");
                bz_xzdq model = bBzxzdq.GetModel("000000", dqid);
                bool add = false;
                if (model == null)
                {
                    model = new bz_xzdq();
                    // A new row takes dqid from the body; an edit keeps the stored dqid, so the
                    // code cannot be changed here.
                    model.dqid = ObjBody["dqid"] == null ? model.dqid : Convert.ToString(ObjBody["dqid"]);
                    model.yhid = "000000";
                    model.zt = 0;
                    model.ty = false;
                    model.dwid = "000000";
                    add = true;
                }
               
                // dqid_f, dqmc, lng, lat and bz keep their stored values when missing from the
                // body; xzjbmc is the exception and becomes empty.
                model.dqid_f = ObjBody["dqid_f"] == null ? model.dqid_f : Convert.ToString(ObjBody["dqid_f"]);
                model.dqmc = ObjBody["dqmc"] == null ? model.dqmc : Convert.ToString(ObjBody["dqmc"]);
                // pybm is derived from the name with Tools.GetChineseSpell on every save.
                model.pybm = Tools.GetChineseSpell(model.dqmc);
                model.xzjbmc = ObjBody["xzjbmc"] == null ? string.Empty : Convert.ToString(ObjBody["xzjbmc"]);
                // Levels map to xzjb 1 to 6 in case order and any other name to 7. bjdm is a slice
                // of dqid for that level: '0' plus two digits for levels 2 to 4, three digits for
                // levels 5 to 7. For dqid '123456' at '区县' bjdm becomes '056'. A dqid too short
                // for its level keeps the previous bjdm, and a missing level name falls to the
                // default case and is refused below.
                switch (model.xzjbmc)
                {
                    case "全国":
                        model.xzjb = 1;
                        break;
                    case "省":
                        model.xzjb = 2;
                        model.bjdm = model.dqid.Length < 2 ? model.bjdm : "0" + model.dqid.Substring(0, 2);
                        break;
                    case "市地州":
                        model.xzjb = 3;
                        model.bjdm = model.dqid.Length < 4 ? model.bjdm : "0" + model.dqid.Substring(2, 2);
                        break;
                    case "区县":
                        model.xzjb = 4;
                        model.bjdm = model.dqid.Length < 6 ? model.bjdm : "0" + model.dqid.Substring(4, 2);
                        break;
                    case "乡镇/街道":
                        model.xzjb = 5;
                        model.bjdm = model.dqid.Length < 9 ? model.bjdm : model.dqid.Substring(6, 3);
                        break;
                    case "村/居委会":
                        model.xzjb = 6;
                        model.bjdm = model.dqid.Length < 12 ? model.bjdm : model.dqid.Substring(9, 3);
                        break;
                    default:
                        model.xzjb = 7;
                        model.bjdm = model.dqid.Length < 15 ? model.bjdm : model.dqid.Substring(12, 3);
                        break;
                }
                model.lng = ObjBody["lng"] == null ? model.lng : Convert.ToString(ObjBody["lng"]);
                model.lat = ObjBody["lat"] == null ? model.lat : Convert.ToString(ObjBody["lat"]);
                model.bz = ObjBody["bz"] == null ? model.bz : Convert.ToString(ObjBody["bz"]);
                model.last_modified = DateTime.Now;
                if (string.IsNullOrEmpty(model.dqid))
                {
                    _p.msg = "行政区划代码不能为空";
                }
                else if (string.IsNullOrEmpty(model.dqid_f))
                {
                    _p.msg = "父级行政区划不能为空";
                }
                else if (string.IsNullOrEmpty(model.dqmc))
                {
                    _p.msg = "地区名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.xzjbmc))
                {
                    _p.msg = "行政级别不能为空";
                }
                // The parent must exist even for a level 1 row. Its lookup runs after the
                // required-field checks and can replace their message.
                bz_xzdq pmodel = bBzxzdq.GetModel("000000", model.dqid_f);
                if (pmodel == null)
                {
                    _p.msg = "无效的父级行政区划";
                }
                else
                {
                    // Below level 1, dqfhmc is the parent's dqfhmc followed by this name, so each
                    // row carries its parent's full name plus its own; a level 1 row uses just its
                    // name.
                    if (model.xzjb > 1)
                    {
                        model.dqfhmc = pmodel.dqfhmc + model.dqmc;
                    }
                    else
                    {
                        model.dqfhmc = model.dqmc;
                    }
                }
                if (add)
                {
                    // On creation dqid is checked against existing rows once more before the
                    // insert.
                    bz_xzdq hasmodel = bBzxzdq.GetModel("000000", model.dqid);
                    if (hasmodel != null)
                    {
                        _p.msg = model.dqid + "行政区划代码已存在";
                    }
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bBzxzdq.Add(model);
                    }
                    else //数据更新      
                    {
                        bBzxzdq.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    // DicFileWrite is called for Czy.yhid with the XZDQ_CODE key only after a
                    // successful save, not when a check fails or an exception occurs.
                    userAction.DicFileWrite(Czy.yhid, "XZDQ_CODE");
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string xzdqState()
        {
            // Only type 'ty' is handled. It toggles the row's disabled flag, copies the new value
            // to every descendant, runs all updates through one ExecuteSqlTran call, then calls
            // DicFileWrite. Other types change nothing.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string dqid = ObjBody["dqid"] == null ? string.Empty : ObjBody["dqid"].ToString();
                string type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_xzdq", "edit");
                bz_xzdq model = bBzxzdq.GetModel("000000", dqid);
                if (model != null)
                {
                    switch (type)
                    {
                        case "ty":
                            ArrayList arrList = new ArrayList();
                            model.ty = !model.ty;
                            model.last_modified = DateTime.Now;
                            // The row's own update goes first in the list, followed by its
                            // descendants in depth-first order.
                            arrList.Add(bBzxzdq.UpdateSql(model));
                            childrenXzdqState(model, arrList, type);
                            DbHelper.ExecuteSqlTran(arrList);
                            _p.code = StatusCode._ok;
                            _p.msg = "停用属性变更完成";
                            userAction.DicFileWrite(Czy.yhid, "XZDQ_CODE");
                            break;

                    }
                }
                else
                {
                    _p.msg = "无效的行政区划";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// Depth-first walk over the rows whose dqid_f is the given row's dqid. Each child takes
        /// the parent's new ty rather than toggling its own, so after one toggle the whole subtree
        /// matches the top row. Rows are not filtered by zt, and the walk relies on dqid_f links
        /// forming a tree, since a cycle would recurse without end.
        /// </summary>
        private void childrenXzdqState(bz_xzdq pxzdq, ArrayList List, string type)
        {
            List<bz_xzdq> ArrList = bBzxzdq.GetModelFilter("000000", " and dqid_f='" + pxzdq.dqid + "'");
            foreach (bz_xzdq item in ArrList)
            {
                if (type == "ty")
                {
                    item.ty = pxzdq.ty;
                    item.last_modified = DateTime.Now;
                    List.Add(bBzxzdq.UpdateSql(item));
                }
                childrenXzdqState(item, List, type);

            }
        }

        #endregion

        #region 系统设置
        /// <summary>
        /// 系统参数系统配置树形列表
        /// </summary>
        /// <returns></returns>
        public string xtszTree()
        {
            // Builds a two-level tree: one root with key '-1' and one leaf per distinct yycx and
            // yyid pair in bz_xtsz for yhid '000000'. A leaf's key is its yyid, which xtszGrid
            // takes as its filter.
            try
            {
                ArrResult = new JArray();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_xtsz", "browse");
                JArray children = DbHelper.QueryArr("select distinct yycx as title,yyid as [key],convert(bit,1) as isLeaf,'-1' as pid from " + ConfigSetting._US + ".dbo.bz_xtsz xtsz where yhid='000000'");

                JObject arr = new JObject();
                arr.Add("key", "-1");
                arr.Add("title", "应用分类");
                arr.Add("pid", "0");
                arr.Add("isLeaf", false);
                // The leaves come straight from the query with isLeaf set to 1 and pid '-1', so
                // they attach to the fixed root.
                arr.Add("children", children);
                ArrResult.Add(arr);
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 功能描述:系统参数表格列表
        /// </summary>
        /// <returns></returns>
        public string xtszGrid()
        {
            // Pages the active settings of one application ordered by sjid. yyid is required:
            // without it ToString throws, and the catch reports the error.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                _current = ObjBody["current"] == null ? 1 : Convert.ToInt32(ObjBody["current"].ToString());
                _pageSize = ObjBody["pageSize"] == null ? 15 : Convert.ToInt32(ObjBody["pageSize"].ToString());
                string yyid = ObjBody["yyid"].ToString();
                StringBuilder _filter = new StringBuilder();
                // yyid is passed through FilterValue because this filter goes to PagerSearch with
                // doubled quotes.
                _filter.Append(" and xtsz.zt=0 and xtsz.yhid=''000000'' and xtsz.yyid=''" + FilterValue(yyid) + "''");
                string _primaryKey = "xtsz.sjid";
                string _fieldShow = "xtsz.*";
                string _fromSql = ConfigSetting._US + ".dbo.bz_xtsz xtsz";
                string _orderBySql = " order by xtsz.sjid asc";
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, _primaryKey, _fieldShow, _fromSql, _filter.ToString(), _orderBySql);
                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        ///  系统参数状态变更 
        /// </summary>
        /// <returns></returns>
        public string xtszStatus()
        {
            // Toggles ty or gd on one setting. Any other type adds no statement, yet
            // ExecuteSqlTran still runs with the empty list and the reply reports success with the
            // unchanged row.
            try
            {
                ArrayList List = new ArrayList();
                ArrResult = new JArray();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_xtsz", "edit");//权限验证               
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                // sjid and type are both required; a missing one throws on ToString.
                string sjid = ObjBody["sjid"].ToString();
                string _type = ObjBody["type"].ToString();
                bz_xtsz model = bBzxtsz.GetModel(sjid, "000000");
                if (model != null)
                {
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (_type == "ty")//停用
                        {
                            model.ty = !model.ty;
                            model.last_modified = DateTime.Now;
                            List.Add(bBzxtsz.UpdateSql(model));
                        }
                        if (_type == "gd")//是否高度
                        {
                            model.gd = !model.gd;
                            model.last_modified = DateTime.Now;
                            List.Add(bBzxtsz.UpdateSql(model));
                        }
                    }
                    DbHelper.ExecuteSqlTran(List);
                    _p.code = StatusCode._ok;
                    _p.msg = "状态更新成功";
                    // The reply carries the row as it stands after the toggle, serialised through
                    // Json.NET.
                    _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                }
                else
                {
                    _p.msg = "未找到对应的系统配置信息";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        ///  系统参数提交 
        /// </summary>
        /// <returns></returns>
        public string xtszSave()
        {
            // Creates or edits a setting in bz_xtsz. The insert or update statement is prepared
            // first; then the row is validated and its name and code are checked for uniqueness
            // within the same yyid, and the statement runs only if every check left msg empty.
            ArrayList List = new ArrayList();
            try
            {
                ArrResult = new JArray();
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string sjid = ObjBody["sjid"] == null ? "" : ObjBody["sjid"].ToString();
                // 'add' is required without an sjid and 'edit' with one; an sjid that finds
                // nothing still goes down the create path.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_xtsz", string.IsNullOrEmpty(sjid) ? "add" : "edit");//权限验证               
                bz_xtsz model = bBzxtsz.GetModel(sjid, "000000");
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (model == null)
                    {
                        model = new bz_xtsz();
                        model.yhid = "000000";
                        // A new setting needs yyid in the body; without it ToString throws. yycx
                        // copies the application name when bz_yydm has that yyid, and stays unset
                        // otherwise.
                        model.yyid = ObjBody["yyid"].ToString();
                        bz_yydm yy = CoreDLL.bBzyydm.GetModel("000000", model.yyid.ToString());
                        if (yy != null)
                        {
                            model.yycx = yy.yymc;
                        }
                        // The new sjid is the largest numeric sjid within the application plus
                        // one; when GetSingle returns null it is yyid followed by '001', so
                        // application '12' starts at '12001' and continues with '12002'. The
                        // lookup ignores zt, so numbers of deleted rows are not reused.
                        object objnum = DbHelper.GetSingle("select max(convert(int,sjid)) from " + ConfigSetting._US + ".dbo.bz_xtsz where yhid='000000' and yyid='" + SqlValue(ObjBody["yyid"].ToString()) + "'");
                        sjid = ObjBody["yyid"].ToString() + "001";
                        if (objnum != null)
                        {
                            int num = Convert.ToInt32(objnum);
                            num++;
                            sjid = num.ToString();
                        }
                        model.sjid = sjid;
                        // Convert.ToString turns a missing token into an empty string, so absent
                        // fields reach the checks below as empty values.
                        model.dm = Convert.ToString(ObjBody["dm"]);
                        model.mc = Convert.ToString(ObjBody["mc"]);
                        model.lx = Convert.ToString(ObjBody["lx"]);
                        model.dqz = Convert.ToString(ObjBody["dqz"]);
                        model.mrz = Convert.ToString(ObjBody["mrz"]);
                        model.qzfw = Convert.ToString(ObjBody["qzfw"]);
                        model.bz = Convert.ToString(ObjBody["bz"]);
                        model.ty = false;
                        model.xs = false;
                        model.gd = false;
                        model.zt = 0;
                        model.last_modified = DateTime.Now;
                        List.Add(bBzxtsz.AddSql(model));
                    }
                    else
                    {
                        // On an edit, fields missing from the body keep their stored values, and
                        // yyid and sjid cannot be changed.
                        model.dm = ObjBody["dm"] == null ? model.dm : ObjBody["dm"].ToString();
                        model.mc = ObjBody["mc"] == null ? model.mc : Convert.ToString(ObjBody["mc"]);
                        model.lx = ObjBody["lx"] == null ? model.lx : Convert.ToString(ObjBody["lx"]);
                        model.dqz = ObjBody["dqz"] == null ? model.dqz : Convert.ToString(ObjBody["dqz"]);
                        model.mrz = ObjBody["mrz"] == null ? model.mrz : Convert.ToString(ObjBody["mrz"]);
                        model.qzfw = ObjBody["qzfw"] == null ? model.qzfw : Convert.ToString(ObjBody["qzfw"]);
                        model.bz = ObjBody["bz"] == null ? model.bz : Convert.ToString(ObjBody["bz"]);
                        model.last_modified = DateTime.Now;
                        List.Add(bBzxtsz.UpdateSql(model));
                    }
                    if (List.Count > 0)
                    {
                        // A setting whose lx is 'combobox' must carry a non-empty qzfw; other
                        // types may leave it empty.
                        if (model.lx == "combobox" && string.IsNullOrEmpty(model.qzfw))
                        {
                            _p.msg = "取值范围不能为空";
                        }
                        else if (string.IsNullOrEmpty(model.mc))
                        {
                            _p.msg = "配置名称不能为空";
                        }
                        else if (string.IsNullOrEmpty(model.bz))
                        {
                            _p.msg = "备注说明不能为空";
                        }
                        else if (string.IsNullOrEmpty(model.mrz))
                        {
                            _p.msg = "默认值不能为空";
                        }
                        // Both duplicate checks run whatever happened before, so the last failing
                        // one decides the message. Neither filters on zt, so deleted settings also
                        // count.
                        List<bz_xtsz> ArrList = bBzxtsz.GetModelFilter("000000", " and yyid='" + SqlValue(model.yyid) + "' and mc='" + SqlValue(model.mc) + "' and sjid<>'" + model.sjid + "'");
                        if (ArrList.Count > 0)
                        {
                            _p.msg = "当前业务分类下已有相同名称的配置项存在";
                        }
                        ArrList = bBzxtsz.GetModelFilter("000000", " and yyid='" + SqlValue(model.yyid) + "' and dm='" + SqlValue(model.dm) + "' and sjid<>'" + model.sjid + "'");
                        if (ArrList.Count > 0)
                        {
                            _p.msg = "当前业务分类下已有相同代码的配置项存在";
                        }
                        if (string.IsNullOrEmpty(_p.msg))
                        {
                            // The single prepared statement is executed only here; a refused save
                            // writes nothing.
                            DbHelper.ExecuteSqlTran(List);
                            _p.code = StatusCode._ok;
                            _p.msg = "数据提交成功";
                        }
                    }
                    else
                    {
                        _p.msg = "没有需要处理的数据";
                    }
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);

        }

        #endregion

        #region 数据字典
        /// <summary>
        ///  数据字典类别树  
        /// </summary>
        /// <returns></returns>
        public string sjzdTree()
        {
            try
            {
                // The top level has one node per distinct yyid with active categories, titled with
                // yymc or a fixed fallback when yymc is null. Each node's children are that
                // application's categories, starting from parent '-1'.
                ArrResult = DbHelper.QueryArr("select distinct yyid as [key],yyid,isnull(yymc,'系统字典') as title,'-1' as pid from " + ConfigSetting._US + ".dbo.bz_sjzd_lb lb where lb.zt=0 and lb.yhid='000000'");//选择所有的节点
                foreach (JObject item in ArrResult)//遍历所有分类
                {
                    item.Add("children", sjzdTreeLeaf("-1", item["yyid"].ToString()));//获取该分类下的分类树
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        ///查询节点下一层节点列表，读取节点字典列表树
        /// </summary>
        /// <param name="dm"></param>
        /// <returns></returns>
        private JArray sjzdTreeLeaf(string dm, string yyid)
        {
            // Returns the categories under parent dm for one application, and recurses into each
            // one whose yz flag (returned as isLeaf) is false. sjzdLbSave sets a parent's yz to
            // false when a child is added under it, which is what makes the recursion reach that
            // child.
            JArray ArrNode = DbHelper.QueryArr("select zdlbid as [key],mc as title,yz as isLeaf,zdlbid_f as pid,zdlbid,zdlbid_f from " + ConfigSetting._US + ".dbo.bz_sjzd_lb where zt=0 and zdlbid_f='" + dm + "' and yyid='" + yyid + "' and yhid='000000'");
            foreach (JObject item in ArrNode)
            {
                if (!Convert.ToBoolean(item["isLeaf"].ToString()))
                {
                    item.Add("children", sjzdTreeLeaf(item["zdlbid"].ToString(), yyid));
                }
            }
            return ArrNode;
        }
        /// <summary>
        ///  数据字典详情列表 
        /// </summary>
        /// <returns></returns>
        public string sjzdGrid()
        {
            try
            {
                // Pages the active items of one category ordered by xh; zdlbid is required, and a
                // missing one throws.
                ObjResult = new JObject();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_sjzd", "browse");
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                //页码 条数
                _current = ObjBody["current"] == null ? 1 : Convert.ToInt32(ObjBody["current"].ToString());
                _pageSize = ObjBody["pageSize"] == null ? 15 : Convert.ToInt32(ObjBody["pageSize"].ToString());
                //查询条件
                StringBuilder _filter = new StringBuilder();
                string zdlbid = ObjBody["zdlbid"].ToString();
                _filter.Append(" and zt = 0 and yhid = ''000000''  and zdlbid=''" + FilterValue(zdlbid) + "''");
                string _primaryKey = "zdxmid";
                string _fieldShow = "*";
                string _fromSql = ConfigSetting._US + ".dbo.bz_sjzd_xm";
                string _orderBySql = " order by xh asc";
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, _primaryKey, _fieldShow, _fromSql, _filter.ToString(), _orderBySql);
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ObjResult;

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        ///  数据字典状态  
        /// </summary>
        /// <returns></returns>
        public string sjzdStatus()
        {
            // delete sets zt=1 on an item; ty and sd toggle their flags. type is required, and an
            // unknown type writes nothing but still reports success.
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_sjzd", "edit");//权限验证         
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string _type = ObjBody["type"].ToString();
                string zdxmid = ObjBody["zdxmid"] == null ? string.Empty : ObjBody["zdxmid"].ToString();
                string bz = ObjBody["bz"] == null ? "" : ObjBody["bz"].ToString();
                // The item is identified by zdxmid within yhid '000000'; a missing zdxmid becomes
                // empty and finds nothing.
                bz_sjzd_xm model = bBzsjzdxm.GetModel(zdxmid, "000000");
                bz_sjzd_xm dwxx = bBzsjzdxm.GetModel(zdxmid, "000000");
                if (model != null)
                {
                    if (_type == "delete")
                    {
                        model.zt = 1;
                        model.last_modified = DateTime.Now;
                        bBzsjzdxm.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据删除成功";
                    }
                    else
                    {
                        if (_type == "ty")//停用
                        {
                            model.ty = !model.ty;
                            model.last_modified = DateTime.Now;
                            bBzsjzdxm.Update(model);
                        }
                        if (_type == "sd")
                        {
                            model.sd = !model.sd;
                            model.last_modified = DateTime.Now;
                            bBzsjzdxm.Update(model);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "状态更新成功";
                    }
                }
                else
                {
                    _p.msg = "没有找到对应的字典";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        ///  数据字典提交  
        /// </summary>
        /// <returns></returns>
        public string sjzdSave()
        {
            // Creates or edits an item in bz_sjzd_xm. The item copies its category fields from the
            // bz_sjzd_lb row named by zdlbid, and a new item gets the next two-digit code in that
            // category.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string zdxmid = ObjBody["zdxmid"] == null ? string.Empty : ObjBody["zdxmid"].ToString();
                // Both creating and editing require the 'permit' right on bz_sjzd.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_sjzd", "permit");//权限验证
                bool add = false;
                bz_sjzd_xm model = bBzsjzdxm.GetModel(zdxmid, "000000");
                if (model == null)
                {
                    model = new bz_sjzd_xm();
                    model.yhid = "000000";
                    model.zdxmid = Tools.GetTableid();
                    model.zt = 0;
                    model.sd = false;
                    model.ty = false;
                    add = true;
                }
                // The name is replaced on every save and fzdm is derived from it with
                // Tools.GetChineseSpell.
                model.mc = ObjBody["mc"] == null ? string.Empty : ObjBody["mc"].ToString();
                model.fzdm = Tools.GetChineseSpell(model.mc);
                // zdlbid is required: a missing one throws on ToString. If it names no category, a
                // new item keeps an empty zdlbid and is refused, while an edit keeps its stored
                // category fields.
                bz_sjzd_lb sjzdlb = bBzsjzdlb.GetModel("000000", ObjBody["zdlbid"].ToString());
                if (sjzdlb != null)
                {
                    model.zdlbid = sjzdlb.zdlbid;
                    model.zdlb = sjzdlb.lb;
                    model.fzlb = sjzdlb.fzlb;
                    model.bzjb = sjzdlb.bzjb;
                }
                model.ptzd = ObjBody["ptzd"] != null && Convert.ToBoolean(ObjBody["ptzd"].ToString());
                // xh is converted to a byte, so it must lie between 0 and 255; other values throw
                // and are reported. A missing xh becomes 1.
                model.xh = ObjBody["xh"] == null ? Convert.ToByte(1) : Convert.ToByte(ObjBody["xh"]);
                //排序号
                model.sm = ObjBody["sm"] == null ? string.Empty : ObjBody["sm"].ToString();
                if (add)
                {
                    // The next code is the largest numeric dm among the category's active items
                    // plus one, padded to two digits: '07' gives '08', '09' gives '10', '99' gives
                    // '100'. An empty category starts at '01'. Deleted items are skipped, so their
                    // codes can be handed out again.
                    object objnum = DbHelper.GetSingle("select top 1 dm from " + ConfigSetting._US + ".dbo.bz_sjzd_xm where zdlbid='" + model.zdlbid + "' and yhid='000000' and zt=0 order by convert(int,dm) desc");
                    if (objnum != null)
                    {
                        int num = Convert.ToInt32(objnum);
                        num++;
                        if (num.ToString().Length == 1)
                        {
                            model.dm = "0" + num.ToString();
                        }
                        else
                        {
                            model.dm = num.ToString();
                        }
                    }
                    else
                    {
                        model.dm = "01";
                    }

                }
                model.last_modified = DateTime.Now;
                if (string.IsNullOrEmpty(model.mc))
                {
                    _p.msg = "项目名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.zdlbid))
                {
                    _p.msg = "项目类别不明确";
                }
                // Item names must be unique among active items of the same category, excluding
                // this item; the check also runs after an earlier failure and can replace its
                // message.
                object hasOne = DbHelper.GetSingle("select zdxmid from " + ConfigSetting._US + ".dbo.bz_sjzd_xm where zdlbid='" + model.zdlbid + "' and mc='" + SqlValue(model.mc) + "' and zt=0 and yhid='000000' and zdxmid<>'" + model.zdxmid + "'");
                if (hasOne != null)
                {
                    _p.msg = "已有相同名称的字典值存在";
                }

                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bBzsjzdxm.Add(model);
                    }
                    else //数据更新      
                    {
                        bBzsjzdxm.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        ///字典类别提交功能
        /// </summary>
        /// <returns></returns>
        public string sjzdLbSave()
        {
            // Creates or edits a dictionary category. A new id extends its parent's: the largest
            // active sibling id plus one, or else the parent id (or yyid at the top level)
            // followed by '001'. Under parent '101' the first child is '101001' and the next
            // '101002'.
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_sjzd", "permit");
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                bool add = false;
                string _zdlbid = ObjBody["zdlbid"] == null ? "" : ObjBody["zdlbid"].ToString();
                string _pzdlbid = ObjBody["zdlbid_f"] == null ? "" : ObjBody["zdlbid_f"].ToString();
                string yyid = ObjBody["yyid"] == null ? "" : ObjBody["yyid"].ToString();
                bz_sjzd_lb model = bBzsjzdlb.GetModel("000000", _zdlbid);//字典lb
                // The parent is looked up by zdlbid_f; an absent or unknown parent makes a new
                // category top-level.
                bz_sjzd_lb pmodel = bBzsjzdlb.GetModel("000000", _pzdlbid);//字典大类
                if (model == null)
                {
                    add = true;
                    // A top-level category is stored with zdlbid_f '-1', the same root value
                    // sjzdTree starts from.
                    string pzdlbid = pmodel == null ? "-1" : pmodel.zdlbid;
                    model = new bz_sjzd_lb();
                    model.yhid = "000000";
                    if(add)
                    {
                        //根据父级代码获取最新分类编码
                        object objnum = DbHelper.GetSingle("select top 1 zdlbid from " + ConfigSetting._US + ".dbo.bz_sjzd_lb where zdlbid_f='" + pzdlbid + "' and yhid='000000' and zt=0 order by convert(bigint,zdlbid) desc");
                        if (objnum != null)
                        {
                            long num = Convert.ToInt64(objnum);
                            num++;
                            model.zdlbid = num.ToString();
                        }
                        else
                        {
                            // Only active siblings are considered, so when the largest sibling is
                            // deleted its number can come back.
                            model.zdlbid = pmodel == null ? (yyid + "001") : (pmodel.zdlbid + "001");
                        }
                    }
                    // A child takes its parent's yyid; only top-level categories take yyid from
                    // the body.
                    model.yyid = pmodel == null ? yyid : pmodel.yyid;
                    //获取应用名称
                    bz_yydm yymodel = CoreDLL.bBzyydm.GetModel("000000", model.yyid);
                    if (yymodel != null)
                    {
                        model.yymc = yymodel.yymc;
                    }
                    // Below, dm is the id with the parent id text removed, so '101002' under '101'
                    // gives '002', while lb and fzlb both copy the id and bzjb is fixed to 'zdy'.
                    model.zdlbid_f = pzdlbid;
                    model.zt = 0;
                    model.sd = false;
                    model.ty = false;
                    // yz is true for categories created under a parent and false at the top level;
                    // sjzdTreeLeaf descends only into categories whose yz is false.
                    model.yz = pmodel == null ? false : true;
                    //字典lb
                    model.lb = model.zdlbid;
                    //字典分类
                    model.fzlb = model.zdlbid;
                    //系统字典代码
                    model.dm = model.zdlbid.Replace(model.zdlbid_f, "");
                    //系统字典/应用字典/自定义字典
                    model.bzjb = "zdy";
                }
                // ptzd and mc are read from the body on every save; a missing mc empties the name,
                // which is refused.
                model.ptzd = ObjBody["ptzd"] != null && Convert.ToBoolean(ObjBody["ptzd"].ToString());
                model.mc = ObjBody["mc"] == null ? "" : ObjBody["mc"].ToString();
                model.last_modified = DateTime.Now;
                if (string.IsNullOrEmpty(model.mc))
                {
                    _p.msg = "项目名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.yyid))
                {
                    _p.msg = "应用分类不能为空";
                }
                // Names must be unique among active categories of the same application, across all
                // levels.
                object hasOne = DbHelper.GetSingle("select zdlbid from " + ConfigSetting._US + ".dbo.bz_sjzd_lb where yyid='" + SqlValue(model.yyid) + "' and mc='" + SqlValue(model.mc) + "' and zt=0 and yhid='000000' and zdlbid<>'" + model.zdlbid + "'");
                if (hasOne != null)
                {
                    _p.msg = "已有相同名称的字典值存在";
                }


                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bBzsjzdlb.Add(model);
                    }
                    else //数据更新      
                    {
                        bBzsjzdlb.Update(model);
                    }
                    // After saving under a parent whose yz is still true, the parent is switched
                    // to yz=false so the tree loader starts descending into it. This update is a
                    // separate write after the category's own.
                    if (pmodel != null)
                    {
                        if (pmodel.yz)
                        {
                            pmodel.yz = false;
                            bBzsjzdlb.Update(pmodel);
                        }
                    }

                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 部门代码
        /// <summary>
        /// 部门代码树
        /// </summary>
        /// <returns></returns>
        public string bmdmTree()
        {
            // Groups active departments by hyfl: each distinct hyfl becomes a top node, and its
            // children come from arrTreeNode starting at parent '-1'.
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_dwbm", "browse");
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                ArrResult = DbHelper.QueryArr("select distinct hyfl as [key],hyfl as title,convert(bit,0) as isLeaf from " + ConfigSetting._US + ".dbo.bz_dwbm where zt=0");//行业分类树
                foreach (JObject item in ArrResult)//遍历生成树结构
                {
                    JArray children = arrTreeNode("-1", item["key"].ToString());
                    item.Add("children", children);
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 遍历节点
        /// </summary>
        /// <param name="bmid_f"></param>
        /// <param name="hyfl"></param>
        /// <returns></returns>
        private JArray arrTreeNode(string bmid_f, string hyfl)
        {
            // Loads the active children of bmid_f within one hyfl, ordered by bmid, and recurses
            // into every child whatever its isLeaf value. isLeaf is true exactly for rows whose
            // bmid_f is not '-1', so it marks depth rather than whether children exist.
            JArray nodes = DbHelper.QueryArr("select bmid as [key],bmmc as title,case when bmid_f='-1' then CONVERT(bit,0) else CONVERT(bit,1) end as isLeaf,bmxx,ty,hyfl,bz from " + ConfigSetting._US + ".dbo.bz_dwbm where zt=0 and yhid='000000' and bmid_f='" + bmid_f + "' and hyfl='" + SqlValue(hyfl) + "' order  by bmid asc");
            foreach (JObject item in nodes)
            {
                item.Add("children", arrTreeNode(item["key"].ToString(), hyfl));
            }
            return nodes;
        }
        /// <summary>
        /// 提交部门数据
        /// </summary>
        /// <returns></returns>
        public string bmdmSave()
        {
            try
            {
                // Creates or edits a department. bmid_f falls back to '-1', meaning top level,
                // when it is missing or empty.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                JArray childrenNodes = new JArray();
                string bmid = ObjBody["bmid"] == null ? "" : ObjBody["bmid"].ToString();
                string bmid_f = ObjBody["bmid_f"] == null ? "-1" : string.IsNullOrEmpty(ObjBody["bmid_f"].ToString()) ? "-1" : ObjBody["bmid_f"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_dwbm", string.IsNullOrEmpty(bmid) ? "add" : "edit");
                bz_dwbm model = bBzdwbm.GetModel("000000", bmid);
                // The parent is looked up up front; when bmid_f is not '-1' and no parent is
                // found, the save is refused.
                bz_dwbm pmodel = bBzdwbm.GetModel("000000", bmid_f);
                bool add = false;
                if (model == null)
                {
                    model = new bz_dwbm();
                    model.yhid = "000000";
                    // The new bmid is the largest numeric sibling id plus one. The query ignores
                    // zt and hyfl, so ids of deleted siblings are not reused. The first top-level
                    // id is '1', and the first child of '3' is '301', then '302'.
                    object num = DbHelper.GetSingle("select top 1 bmid from " + ConfigSetting._US + ".dbo.bz_dwbm where yhid='000000' and bmid_f='" + SqlValue(bmid_f) + "' order by CONVERT(bigint,bmid) desc");
                    if (num != null)
                    {
                        long _num = Convert.ToInt64(num);
                        _num++;
                        model.bmid = _num.ToString();
                    }
                    else
                    {
                        model.bmid = bmid_f == "-1" ? "1" : bmid_f + "01";
                    }
                    model.bmid_f = bmid_f;
                    // ty is a byte flag here, 0 meaning enabled, unlike the bool flags used
                    // elsewhere; bmdmStatus flips it.
                    model.ty = 0;
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.cjrid = Czy.ryid;
                    model.cjr = Czy.xm;
                    model.last_modified = DateTime.Now;
                    add = true;
                }
                model.bmmc = ObjBody["bmmc"] == null ? model.bmmc : Convert.ToString(ObjBody["bmmc"]);
                model.bmxx = ObjBody["bmxx"] == null ? model.bmxx : Convert.ToString(ObjBody["bmxx"]);
                // hyfl is replaced on every save and becomes empty when missing, which is refused;
                // bmmc, bmxx and bz keep stored values when missing.
                model.hyfl = ObjBody["hyfl"] == null ? string.Empty : Convert.ToString(ObjBody["hyfl"]);
                model.bz = ObjBody["bz"] == null ? model.bz : Convert.ToString(ObjBody["bz"]);
                if (string.IsNullOrEmpty(model.hyfl))
                {
                    _p.msg = "行业名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.bmmc))
                {
                    _p.msg = "部门名称不能为空";
                }
                else if (bmid_f != "-1" && pmodel == null)
                {
                    _p.msg = "上级部门不能为空";
                }
                // Names must be unique within the same hyfl among active departments other than
                // this one.
                List<bz_dwbm> List = bBzdwbm.GetModelFilter("000000", " and bmmc='" + SqlValue(model.bmmc) + "' and bmid<>'" + model.bmid + "' and hyfl='" + SqlValue(model.hyfl) + "' and zt=0");
                if (List.Count > 0)
                {
                    _p.msg = "已有相同名称的部门存在";
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bBzdwbm.Add(model);
                    }
                    else //数据更新      
                    {
                        bBzdwbm.Update(model);
                    }
                    // The reply is the saved row plus key and title, matching the node shape
                    // arrTreeNode returns.
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(model));
                    ObjResult.Add("key", model.bmid);
                    ObjResult.Add("title", model.bmmc);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ObjResult;
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string bmdmStatus()
        {
            try
            {

                // bmid and type are required. delete sets zt=1; ty flips the byte flag, turning 0
                // into 1 and any other value into 0. Other types leave code unset.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_dwbm", "permit");
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                bz_dwbm dwxx = bBzdwbm.GetModel("000000", (ObjBody["bmid"]).ToString());
                if (dwxx != null)
                {
                    string _type = ObjBody["type"].ToString();
                    if (_type == "delete")
                    {
                        dwxx.zt = 1;
                        dwxx.last_modified = DateTime.Now;
                        bBzdwbm.Update(dwxx);
                        _p.msg = "部门删除完成";
                        _p.code = StatusCode._ok;
                    }
                    else
                    {
                        if (_type == "ty")
                        {
                            dwxx.ty = dwxx.ty == 0 ? Convert.ToByte(1) : Convert.ToByte(0);
                            dwxx.last_modified = DateTime.Now;
                            bBzdwbm.Update(dwxx);
                            _p.code = StatusCode._ok;
                            _p.msg = "部门停用状态变更成功";
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的部门信息";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 菜单功能
        /// <summary>
        /// 全部菜单读取
        /// </summary>
        /// <returns></returns>
        public string menusList()
        {
            try
            {
                // Returns the menu tree built by menusLoad.
                _p.code = StatusCode._ok;
                _p.msg = "菜单读取成功";
                _p.result = menusLoad();
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        private JArray menusLoad()
        {
            // Builds one root per active application, shaped like a menu row: cdid and key are the
            // yyid, cdid_f is -1, and jc, qc, address and title all carry the application name.
            // The children come from bBzmenus.ywMenusLoad for that yyid. menusSave and menusStatus
            // return this tree after a change.
            JArray arr = new JArray();
            //获取所有的应用列表
            List<bz_yydm> ava_list = CoreDLL.bBzyydm.GetModelFilter("000000", " and zt=0");
            foreach (bz_yydm yy in ava_list)
            {
                JArray children = CoreDLL.bBzmenus.ywMenusLoad(yy.yyid.ToString(),string.Empty);
                JObject yyjm = new JObject
                {
                    { "cdid", yy.yyid },
                    { "cdid_f", -1 },
                    { "jc", yy.yymc },
                    { "qc", yy.yymc },
                    { "address", yy.yymc },
                    { "key", yy.yyid },
                    { "title", yy.yymc },
                    { "children", children }
                };
                arr.Add(yyjm);
            }
            return arr;
        }
        /// <summary>
        ///  菜单设置提交
        /// </summary>
        /// <returns></returns>
        public string menusSave()
        {
            // Creates or edits a menu entry. It is accepted only when the application exists, dxdm
            // names exactly one enabled object class of that application, no active sibling under
            // the same parent has the same jc, and czfs names exactly one enabled operation of
            // that class; entries with isParent must also carry dxdm, czfs and url.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cdid = ObjBody["cdid"] == null ? string.Empty : ObjBody["cdid"].ToString();
                string cdid_f = ObjBody["cdid_f"] == null ? "-1" : ObjBody["cdid_f"].ToString();
                // yyid falls back to '000' here, but only for building a new id; the model's own
                // yyid is read again further down.
                string yyid = ObjBody["yyid"] == null ? "000" : ObjBody["yyid"].ToString();
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_menus", string.IsNullOrEmpty(cdid) ? "add" : "edit");

                bz_menus model = CoreDLL.bBzmenus.GetModel("000000", cdid);
                bool add = false;
                if (model == null)
                {
                    model = new bz_menus();
                    string parent = model.isParent ? "1" : "0";
                    // The new cdid is the largest numeric sibling id plus one; the first child
                    // gets the yyid (at top level) or the parent id followed by '01', so parent
                    // '1201' gets '120101'. Deleted siblings count, so ids are not reused.
                    object objnum = DbHelper.GetSingle("select MAX(CONVERT(bigint,cdid)) from " + ConfigSetting._US + ".dbo.bz_menus where cdid_f='" + SqlValue(cdid_f) + "' and yhid='000000'");
                    if (objnum != null)
                    {
                        long num = Convert.ToInt64(objnum);
                        num++;
                        model.cdid = num.ToString();
                    }
                    else
                    {
                        model.cdid = cdid_f == "-1" ? (yyid + "01") : (cdid_f + "01");
                    }
                    model.yhid = "000000";
                    model.dwid = "000000";
                    model.syzt = true;
                    model.zt = 0;
                    add = true;
                }
                model.cdid_f = cdid_f;
                // isParent and isouter are true only when present, non-empty and parseable as a
                // boolean; a non-boolean text throws.
                model.isParent = ObjBody["isParent"] != null && (!string.IsNullOrEmpty(ObjBody["isParent"].ToString()) && Convert.ToBoolean(ObjBody["isParent"]));
                model.dm = ObjBody["dm"] == null ? string.Empty : Convert.ToString(ObjBody["dm"]);
                model.jc = ObjBody["jc"] == null ? string.Empty : Convert.ToString(ObjBody["jc"]);
                model.qc = ObjBody["qc"] == null ? string.Empty : Convert.ToString(ObjBody["qc"]);
                // address is the parent's jc and this jc joined by '＞', or just jc at the top
                // level, recomputed on every save from the parent's current jc.
                bz_menus mmodel = CoreDLL.bBzmenus.GetModel("000000", model.cdid_f);
                if (mmodel != null)
                {
                    model.address = mmodel.jc + "＞" + model.jc;
                }
                else
                {
                    model.address = model.jc;
                }
                model.icon = ObjBody["icon"] == null ? string.Empty : Convert.ToString(ObjBody["icon"]);
                model.dxdm = ObjBody["dxdm"] == null ? string.Empty : Convert.ToString(ObjBody["dxdm"]);
                model.czfs = ObjBody["czfs"] == null ? string.Empty : Convert.ToString(ObjBody["czfs"]);
                model.url = ObjBody["url"] == null ? string.Empty : Convert.ToString(ObjBody["url"]);
                model.isouter = ObjBody["isouter"] != null && (!string.IsNullOrEmpty(ObjBody["isouter"].ToString()) && Convert.ToBoolean(ObjBody["isouter"]));
                // yyid is re-read with an empty default, so a body without yyid fails the
                // application lookup below even though '000' prefixed the id.
                model.yyid = ObjBody["yyid"] == null ? string.Empty : Convert.ToString(ObjBody["yyid"]);
                model.extenddata = ObjBody["extenddata"] == null ? string.Empty : Convert.ToString(ObjBody["extenddata"]);
                model.last_modified = DateTime.Now;
                //判断是否是有效的应用
                bz_yydm yymodel = CoreDLL.bBzyydm.GetModel("000000", model.yyid);
                if (yymodel != null)
                {
                    bz_qxgl_czdx czxx = new bz_qxgl_czdx();
                    List<bz_menus> ywList = CoreDLL.bBzmenus.GetModelFilter("000000", " and yyid='" + SqlValue(model.yyid) + "' and jc='" + SqlValue(model.jc) + "' and cdid<>'" + model.cdid + "' and cdid_f='" + SqlValue(model.cdid_f) + "' and zt=0");
                    // The object class is matched on code, enabled state and application; its
                    // dxlbid is needed for the operation lookup below.
                    List<bz_qxgl_dxlb> dxlbList = CoreDLL.bBzqxgldxlb.GetModelFilter("000000", " and dxlbdm='" + SqlValue(model.dxdm) + "' and syzt=1 and yyid='" + SqlValue(model.yyid) + "'");
                    // Exactly one match is required; zero or several matching classes give the
                    // same message.
                    if (dxlbList.Count != 1)
                    {
                        _p.msg = "无效的操作对象代码,请确定代码有效或唯一";
                    }
                    else if (ywList.Count > 0)
                    {
                        _p.msg = "当前模块下已有相同名称的菜单存在";
                    }
                    else if (model.isParent && string.IsNullOrEmpty(model.dxdm))
                    {
                        _p.msg = "操作对象代码不能为空";
                    }
                    else if (model.isParent && string.IsNullOrEmpty(model.czfs))
                    {
                        _p.msg = "操作方式不能为空";
                    }
                    else if (model.isParent && string.IsNullOrEmpty(model.url))
                    {
                        _p.msg = "功能地址不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.yyid.ToString()))
                    {
                        _p.msg = "请选择菜单所属的应用";
                    }
                    else
                    {
                        // Runs only when every earlier check passed, using the single class found
                        // above.
                        List<bz_qxgl_czdx> czxxList = CoreDLL.bBzqxglczdx.GetModelFilter("000000", " and dxlbid='" + dxlbList[0].dxlbid + "' and dxdm='" + SqlValue(model.czfs) + "' and syzt=1");
                        if (czxxList.Count != 1)
                        {
                            _p.msg = "无效或不唯一的操作方式";
                        }
                    }
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (add)//数据插入
                        {
                            CoreDLL.bBzmenus.Add(model);
                        }
                        else //数据更新      
                        {
                            CoreDLL.bBzmenus.Update(model);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交完成";
                        // The reply carries the whole refreshed tree rather than the saved row.
                        _p.result = menusLoad();
                    }
                }
                else
                {
                    _p.msg = "请选择有效的应用信息";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 功能描述：菜单状态变更
        /// </summary>
        public string menusStatus()
        {
            try
            {
                ArrayList List = new ArrayList();
                // Both actions need the 'delete' right on bz_menus. ty toggles syzt and delete
                // sets zt=1. The refreshed tree is returned whenever the menu is found, but code
                // is set only for these two types.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_menus", "delete");

                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cdid = ObjBody["cdid"] == null ? string.Empty : ObjBody["cdid"].ToString();//菜单代码
                string _type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                bz_menus model = CoreDLL.bBzmenus.GetModel("000000", cdid);
                if (model != null)
                {
                    if (_type == "ty")
                    {
                        model.syzt = !model.syzt;
                        model.last_modified = DateTime.Now;
                        CoreDLL.bBzmenus.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "菜单停用状态变更完成";
                    }
                    else if (_type == "delete")
                    {
                        model.zt = 1;
                        model.last_modified = DateTime.Now;
                        CoreDLL.bBzmenus.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "菜单删除完成";
                    }
                    _p.result = menusLoad();
                }
                else
                {
                    _p.msg = "未找到对用的菜单信息";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 权限设置
        /// <summary>
        /// 对象类别读取
        /// </summary>
        /// <returns></returns>
        public string dxlbTree()
        {
            try
            {
                
                // Returns the application-to-class tree built by nodesLoad.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_qxgl_dxlb", "browse");
                ArrResult = nodesLoad();
                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        private JArray nodesLoad()
        {
            // The top level lists distinct applications that have active classes, titled with the
            // application name or a fixed fallback when the join finds no active application. Each
            // gets its classes as leaf children, with '[停用]' appended to the titles of disabled
            // classes.
            JArray arr = new JArray();
            JArray memu = new JArray();
            DataTable yydt = DbHelper.Query("select distinct isnull(yydm.yymc,'待维护') as title,dxlb.yyid as [key] from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb dxlb left join " + ConfigSetting._US + ".dbo.bz_yydm yydm on dxlb.yyid=yydm.yyid and yydm.zt=0  where dxlb.zt=0 and dxlb.yhid='000000'").Tables[0];
            DataTable dt = new DataTable();
            if (yydt.Rows.Count > 0)
            {
                // The DataTable is serialised with Json.NET into an array of row objects, which
                // then become the tree nodes.
                arr = JArray.Parse(JsonConvert.SerializeObject(yydt));
                foreach (JObject item in arr)
                {
                    dt = DbHelper.Query("select dxlbid as [key],dxlbdm,case when syzt=0 then dxlbmc+'[停用]' else dxlbmc end as title,dxlbmc,syzt,yyid,yyid as pid,convert(bit,1) as isLeaf from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb where zt=0 and yhid='000000' and yyid='" + SqlValue(item["key"]?.ToString()) + "'").Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        memu = JArray.Parse(JsonConvert.SerializeObject(dt));
                    }
                    item.Add("children", memu);
                }
            }
            yydt.Dispose();
            dt.Dispose();
            return arr;
        }
        /// <summary>
        /// 对象数据提交
        /// </summary>
        /// <returns></returns>
        public string dxlbSave()
        {
            try
            {
                // Creates or edits an object class. A new dxlbid is the largest numeric id across
                // all classes plus one, not per application; only when GetSingle returns null does
                // it fall back to yyid followed by '01'.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string yyid = ObjBody["yyid"] == null ? "000" : ObjBody["yyid"].ToString();
                string dxlbid = ObjBody["dxlbid"] == null ? string.Empty : ObjBody["dxlbid"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_qxgl_dxlb", string.IsNullOrEmpty(dxlbid) ? "add" : "edit");
                bool add = false;
                bz_qxgl_dxlb model = CoreDLL.bBzqxgldxlb.GetModel("000000", dxlbid);
                if (model == null)
                {
                    model = new bz_qxgl_dxlb();
                    model.yhid = "000000";
                    object objnum = DbHelper.GetSingle("select top 1 dxlbid from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb where yhid='000000' order by convert(bigint,dxlbid) desc");
                    if (objnum != null)
                    {
                        long num = Convert.ToInt64(objnum);
                        num++;
                        model.dxlbid = num.ToString();
                    }
                    else
                    {
                        model.dxlbid = yyid + "01";
                    }
                    model.syzt = true;
                    model.zt = 0;
                    model.last_modified = DateTime.Now;
                    add = true;
                }
                // Code and name are trimmed of spaces; a missing field keeps its stored value.
                model.dxlbdm = ObjBody["dxlbdm"] == null ? model.dxlbdm : ObjBody["dxlbdm"].ToString().Trim(' ');
                model.dxlbmc = ObjBody["dxlbmc"] == null ? model.dxlbmc : ObjBody["dxlbmc"].ToString().Trim(' ');
                // yyid is overwritten on every save, so an edit without yyid moves the class to
                // '000'.
                model.yyid = yyid;
                if (string.IsNullOrEmpty(model.dxlbmc))
                {
                    _p.msg = "对象名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.dxlbdm))
                {
                    _p.msg = "对象代码不能为空";
                }
                // dxlbdm must be unique among all active classes, whatever their application;
                // menusSave relies on finding exactly one class per code.
                List<bz_qxgl_dxlb> haslxList = CoreDLL.bBzqxgldxlb.GetModelFilter("000000", " and dxlbdm='" + SqlValue(model.dxlbdm) + "' and zt=0 and dxlbid<>'" + model.dxlbid + "'");
                if (haslxList.Count > 0)
                {
                    _p.msg = "对象代码重复";
                }

                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        CoreDLL.bBzqxgldxlb.Add(model);
                    }
                    else //数据更新      
                    {
                        CoreDLL.bBzqxgldxlb.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                    // The reply carries the refreshed tree from nodesLoad.
                    _p.result = nodesLoad();
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 对象状态变更
        /// </summary>
        /// <returns></returns>
        public string dxlbStatus()
        {
            try
            {
                // delete marks the class zt=1 together with all its operations and every role
                // permission row with the same dxlbdm; ty toggles syzt and copies it to all the
                // class's operations. All updates are gathered and run through one ExecuteSqlTran
                // call; an unknown type runs an empty list and still reports success.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_qxgl_dxlb", "permit");
                ArrayList List = new ArrayList();
                string dxlbid = ObjBody["dxlbid"] == null ? string.Empty : ObjBody["dxlbid"].ToString();
                string _type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                bz_qxgl_dxlb model = CoreDLL.bBzqxgldxlb.GetModel("000000", dxlbid);
                if (model != null)
                {
                    if (_type == "delete")
                    {
                        model.zt = 1;
                        model.last_modified = DateTime.Now;
                        List.Add(CoreDLL.bBzqxgldxlb.UpdateSql(model));
                        //同时更新关联表
                        List<bz_qxgl_czdx> dxList = CoreDLL.bBzqxglczdx.GetModelFilter("000000", " and dxlbid='" + SqlValue(model.dxlbid) + "'");
                        // Operations are selected by dxlbid without a zt filter, so already
                        // deleted ones are written again too.
                        if (dxList.Count > 0)
                        {
                            foreach (bz_qxgl_czdx item in dxList)
                            {
                                item.zt = 1;
                                item.last_modified = DateTime.Now;
                                List.Add(CoreDLL.bBzqxglczdx.UpdateSql(item));
                            }
                        }
                        //同时删除角色对应的菜单权限中的相关权限
                        List<dm_qxgl_js_qx> myList = CoreDLL.bDmqxgljsqx.GetModelFilter("000000", " and dxlbdm='" + SqlValue(model.dxlbdm) + "'");
                        // Role permission rows are matched by the class code dxlbdm, not by its
                        // id.
                        if (myList.Count > 0)
                        {
                            foreach (dm_qxgl_js_qx item in myList)
                            {
                                item.zt = 1;
                                item.last_modified = DateTime.Now;
                                List.Add(CoreDLL.bDmqxgljsqx.UpdateSql(item));
                            }
                        }
                    }
                    else if (_type == "ty")
                    {
                        // The new syzt is computed once and given to the class and to each of its
                        // operations, so they end up equal.
                        bool ty = !model.syzt;
                        model.syzt = ty;
                        model.last_modified = DateTime.Now;
                        List.Add(CoreDLL.bBzqxgldxlb.UpdateSql(model));
                        //同时更新关联表
                        List<bz_qxgl_czdx> dxList = CoreDLL.bBzqxglczdx.GetModelFilter("000000", " and dxlbid='" + SqlValue(model.dxlbid) + "'");
                        if (dxList.Count > 0)
                        {
                            foreach (bz_qxgl_czdx item in dxList)
                            {
                                item.syzt = ty;
                                item.last_modified = DateTime.Now;
                                List.Add(CoreDLL.bBzqxglczdx.UpdateSql(item));
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(_p.msg))
                    {

                        DbHelper.ExecuteSqlTran(List);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                    }
                }
                else
                {
                    _p.msg = "没有找到对应的操作类别";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 功能描述:操作代码保存
        /// </summary>
        /// <returns></returns>
        public string czdxSave()
        {
            try
            {
                // Adds one operation to a class by copying the code and name of a template row in
                // bz_qxgl_czlx chosen by lxid. The operation starts with the class's current syzt,
                // and a class may hold each code only once among its active operations.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string dxlbid = ObjBody["dxlbid"] == null ? string.Empty : ObjBody["dxlbid"].ToString();
                string lxid = ObjBody["lxid"] == null ? string.Empty : ObjBody["lxid"].ToString();
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_qxgl_czdx", "add");
                bz_qxgl_dxlb dxlb = CoreDLL.bBzqxgldxlb.GetModel("000000", dxlbid);
                if (dxlb != null)
                {
                    bz_qxgl_czdx model = new bz_qxgl_czdx();
                    model.yhid = "000000";
                    model.dxid = Tools.GetTableid("");
                    model.dxlbid = dxlb.dxlbid;
                    // If lxid finds no template, dxdm and dxmc keep the new model's defaults.
                    bz_qxgl_czlx czlxmodel = CoreDLL.bBzqxglczlx.GetModel("000000", lxid);
                    if (czlxmodel != null)
                    {
                        model.dxdm = czlxmodel.czdm;
                        model.dxmc = czlxmodel.czmc;
                    }
                    model.syzt = dxlb.syzt;
                    model.zt = 0;
                    model.last_modified = DateTime.Now;
                    List<bz_qxgl_czdx> List = CoreDLL.bBzqxglczdx.GetModelFilter("000000", " and dxlbid='" + SqlValue(model.dxlbid) + "' and dxdm='" + SqlValue(model.dxdm) + "' and zt=0");
                    if (List.Count > 0)
                    {
                        _p.msg = "操作代码重复";
                    }
                    else
                    {
                        CoreDLL.bBzqxglczdx.Add(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                    }
                }
                else
                {
                    _p.msg = "没有找到对象分类";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 功能描述:操作状态变更
        /// </summary>
        public string czdxStatus()
        {
            try
            {

                //..........................权限验证............
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_qxgl_dxlb", "permit");

                // The class must exist and be enabled before any action. delete and ty act on the
                // operation found by dxid, and edit renames it, keeping the old name when dxmc is
                // missing or empty; success is reported for any type once the operation is found.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string dxlbid = ObjBody["dxlbid"] == null ? string.Empty : ObjBody["dxlbid"].ToString();
                string __dxid = ObjBody["dxid"] == null ? string.Empty : ObjBody["dxid"].ToString();
                string __type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();

                bz_qxgl_dxlb lbmodel = CoreDLL.bBzqxgldxlb.GetModel("000000", dxlbid);
                if (lbmodel != null)
                {
                    if (!lbmodel.syzt)
                    {
                        _p.msg = "操作类别已停用,不能操作";
                    }
                    else
                    {
                        bz_qxgl_czdx model = CoreDLL.bBzqxglczdx.GetModel("000000", __dxid);
                        if (model != null)
                        {
                            if (__type == "delete")
                            {
                                model.zt = 1;
                                model.last_modified = DateTime.Now;
                                CoreDLL.bBzqxglczdx.Update(model);
                            }
                            else if (__type == "ty")
                            {
                                model.syzt = !model.syzt;
                                model.last_modified = DateTime.Now;
                                CoreDLL.bBzqxglczdx.Update(model);
                            }
                            else if (__type == "edit")
                            {
                                model.dxmc = ObjBody["dxmc"] == null ? model.dxmc : string.IsNullOrEmpty(ObjBody["dxmc"].ToString()) ? model.dxmc : ObjBody["dxmc"].ToString();
                                model.last_modified = DateTime.Now;
                                CoreDLL.bBzqxglczdx.Update(model);
                            }
                            _p.code = StatusCode._ok;
                            _p.msg = "数据提交成功";
                        }
                        else
                        {
                            _p.msg = "没有找到对应的操作对象";
                        }
                    }
                }
                else
                {
                    _p.msg = "没有找到对应的操作类别";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 功能描述：读取对应的类的操作项
        /// 功能id：bz_qxgl_dxlb
        /// </summary>
        /// <returns>表格的数据结构</returns>
        public string czdxLoad()
        {
            try
            {
                // Pages every active operation template and shows, for the class in dxlbid,
                // whether it is already assigned. The left join on code and yhid fills dxid and
                // syzt when an active operation exists, and czdx is 1 in that case, 0 otherwise.
                // Rows are ordered by the numeric value of sx.
                ObjResult = new JObject();
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                _current = ObjBody["current"] == null ? 1 : Convert.ToInt32(ObjBody["current"].ToString());
                _pageSize = ObjBody["pageSize"] == null ? 15 : Convert.ToInt32(ObjBody["pageSize"].ToString());
                //查询条件
                string _keyName = "czlx.lxid";
                string _fieldshow = "czlx.lxid,czlx.czdm,czlx.czmc,czlx.sx,czdx.dxid,czdx.syzt,case when czdx.dxid is null then convert(bit,0) else convert(bit,1) end as czdx";
                // dxlbid sits inside the join text passed to PagerSearch, so it goes through
                // FilterValue; a missing dxlbid throws on ToString.
                string _table = ConfigSetting._US + ".dbo.bz_qxgl_czlx czlx left join " + ConfigSetting._US + ".dbo.bz_qxgl_czdx czdx on czlx.czdm=czdx.dxdm and czlx.yhid=czdx.yhid and czdx.zt=0 and czdx.dxlbid=''" + FilterValue(ObjBody["dxlbid"].ToString()) + "''";
                string filter = " and czlx.zt = 0 and czlx.yhid = ''000000''";
                string _order = " order by convert(int,czlx.sx) asc";
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, _keyName, _fieldshow, _table, filter, _order);
                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 查询可用的操作代码列表
        /// </summary>
        /// <returns></returns>
        public string czlbList()
        {
            try
            {
                // Search for a picker: up to 20 enabled, active classes in yyid whose code or name
                // contains value, each with its enabled, active operations as children. An empty
                // value runs no query and returns ArrResult as it stands, which is null on a fresh
                // instance.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string yyid = ObjBody["yyid"] == null ? string.Empty : ObjBody["yyid"].ToString();
                string _value = ObjBody["value"] == null ? string.Empty : ObjBody["value"].ToString();
                if (!string.IsNullOrEmpty(_value))
                {
                    ArrResult = DbHelper.QueryArr("select top 20 dxlbid as value,dxlbmc as text,dxlbdm from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb where syzt=1 and yyid='" + SqlValue(yyid) + "' and (dxlbdm like '%" + SqlValue(_value) + "%' or dxlbmc like '%" + SqlValue(_value) + "%') and zt=0");
                    foreach (JObject item in ArrResult)
                    {
                        JArray czxx = DbHelper.QueryArr("select dxid,dxdm,dxmc,dxlbid from " + ConfigSetting._US + ".dbo.bz_qxgl_czdx where  dxlbid='" + item["value"].ToString() + "' and syzt=1 and zt=0");
                        item.Add("children", czxx);
                    }
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 查询操作代码列表
        /// </summary>
        /// <returns></returns>
        public string czdxList()
        {
            try
            {
                // Lists every active operation template with id, code and name.
                ArrResult = DbHelper.QueryArr("select lxid,czdm,czmc from " + ConfigSetting._US + ".dbo.bz_qxgl_czlx where zt=0");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 应用代码
        public string zyyList()
        {
            try
            {
                // Lists active applications, optionally filtered by partial name, partial id and
                // exact yyzt, ordered by yyid.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string yymc = ObjBody["yymc"] == null ? string.Empty : ObjBody["yymc"].ToString();
                string yyid = ObjBody["yyid"] == null ? string.Empty : ObjBody["yyid"].ToString();
                string yyzt = ObjBody["yyzt"] == null ? string.Empty : ObjBody["yyzt"].ToString();
                StringBuilder _filter = new StringBuilder();
                if (!string.IsNullOrEmpty(yymc))
                {
                    _filter.Append(" and yymc like '%" + SqlValue(yymc) + "%'");
                }
                if (!string.IsNullOrEmpty(yyid))
                {
                    _filter.Append(" and yyid like '%" + SqlValue(yyid) + "%'");
                }
                if (!string.IsNullOrEmpty(yyzt))
                {
                    _filter.Append(" and yyzt ='" + SqlValue(yyzt) + "'");
                }
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._US + ".dbo.bz_yydm where zt=0 " + _filter.ToString() + " order by yyid asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string zyySave()
        {
            try
            {
                // Creates or edits an application whose yyid is supplied by the caller and cannot
                // change. A new application starts with yyzt '0'.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string yyid = ObjBody["yyid"] == null ? string.Empty : ObjBody["yyid"].ToString();
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_yydm", "permit");

                bz_yydm model = CoreDLL.bBzyydm.GetModel("000000", yyid);
                bool add = false;
                if (model == null)
                {
                    model = new bz_yydm();
                    model.yhid = "000000";
                    model.zt = 0;
                    model.last_modified = DateTime.Now;
                    model.yyid = ObjBody["yyid"] == null ? string.Empty : ObjBody["yyid"].ToString();
                    model.yyzt = "0";
                    add = true;
                }
                model.yymc = ObjBody["yymc"] == null ? string.Empty : ObjBody["yymc"].ToString();
                model.icon = ObjBody["icon"] == null ? string.Empty : ObjBody["icon"].ToString();
                model.yysm = ObjBody["yysm"] == null ? string.Empty : ObjBody["yysm"].ToString();
                model.yydzdx = ObjBody["yydzdx"] == null ? string.Empty : ObjBody["yydzdx"].ToString();
                model.url = ObjBody["url"] == null ? string.Empty : ObjBody["url"].ToString();
                // All five fields are required; yymc, icon, yysm, yydzdx and url are replaced on
                // every save, so a missing one becomes empty.
                if (string.IsNullOrEmpty(model.yyid))
                {
                    _p.msg = "应用ID不能为空";
                }
                else if (string.IsNullOrEmpty(model.yymc))
                {
                    _p.msg = "应用名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.icon))
                {
                    _p.msg = "应用图标不能为空";
                }
                else if (string.IsNullOrEmpty(model.yysm))
                {
                    _p.msg = "应用说明不能为空";
                }
                else if (string.IsNullOrEmpty(model.url))
                {
                    _p.msg = "应用地址不能为空";
                }
                // The name must differ from every other application, deleted ones included; on
                // creation the id must not exist in any row.
                List<bz_yydm> List = CoreDLL.bBzyydm.GetModelFilter("000000", " and yymc='" + SqlValue(model.yymc) + "' and yyid<>'" + SqlValue(model.yyid) + "'");
                if (List.Count > 0)
                {
                    _p.msg = "已有相同名称的应用存在";
                }
                if (add)
                {
                    List = CoreDLL.bBzyydm.GetModelFilter("000000", " and yyid='" + SqlValue(model.yyid) + "'");
                    if (List.Count > 0)
                    {
                        _p.msg = "已有相同ID的应用存在";
                    }
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        CoreDLL.bBzyydm.Add(model);
                    }
                    else //数据更新      
                    {
                        CoreDLL.bBzyydm.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                    _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string zyyState()
        {
            try
            {
                // delete sets zt=1; ty swaps yyzt between '0' and '1', turning any value other
                // than '0' into '0'. Other types leave code unset.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string yyid = ObjBody["yyid"] == null ? string.Empty : ObjBody["yyid"].ToString();
                string _type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_yydm", "permit");

                bz_yydm model = CoreDLL.bBzyydm.GetModel("000000", yyid);
                if (model != null)
                {
                    if (_type == "delete")
                    {
                        model.zt = 1;
                        model.last_modified = DateTime.Now;
                        CoreDLL.bBzyydm.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                    }
                    else if (_type == "ty")
                    {
                        model.yyzt = model.yyzt == "0" ? "1" : "0";
                        model.last_modified = DateTime.Now;
                        CoreDLL.bBzyydm.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "状态变更成功";
                    }
                }
                else
                {
                    _p.msg = "无效的应用信息";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 产品用户信息
        public string cpyhxxList()
        {
            try
            {
                // Lists active product users with optional filters, ordered by dqid then creation
                // date. Each row gets a list of every active product, with isused set when an
                // active link row for that dwid exists in sj_yw_yhxx_cp.
                ObjResult = new JObject();
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_yhxx", "browse");//权限验证

                StringBuilder _filter = new StringBuilder();
                string dwid = ObjBody["dwid"] == null ? string.Empty : ObjBody["dwid"].ToString();
                string sjly = ObjBody["sjly"] == null ? string.Empty : ObjBody["sjly"].ToString();
                string dwmc = ObjBody["dwmc"] == null ? string.Empty : ObjBody["dwmc"].ToString();
                string dwlb = ObjBody["dwlb"] == null ? string.Empty : ObjBody["dwlb"].ToString();
                _filter.Append(" and zt = 0 and yhid = '000000'");
                if (!string.IsNullOrEmpty(dwid))
                {
                    _filter.Append(" and dwid ='" + SqlValue(dwid) + "'");
                }
                if (!string.IsNullOrEmpty(sjly))
                {
                    _filter.Append(" and sjly= '" + SqlValue(sjly) + "'");
                }
                if (!string.IsNullOrEmpty(dwmc))
                {
                    _filter.Append(" and dwmc like '%" + SqlValue(dwmc) + "%'");
                }
                if (!string.IsNullOrEmpty(dwlb))
                {

                    _filter.Append(" and dwlb ='" + SqlValue(dwlb) + "'");
                }
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._US + ".dbo.sj_yw_yhxx where 1=1 " + _filter.ToString() + " order by dqid,cjrq asc");
                foreach (JObject item in ArrResult)
                {
                    JArray arrList = DbHelper.QueryArr("select cpxx.cpid,cpxx.cpmc,cpxx.cpsm,cpxx.cpjg,cpxx.yyms,cpxx.ty,case when yh.cpid is null then CONVERT(bit,0) else CONVERT(bit,1) end as isused from " + ConfigSetting._US + ".dbo.dm_yw_cpxx cpxx left join " + ConfigSetting._US + ".dbo.sj_yw_yhxx_cp yh on cpxx.cpid=yh.cpid and yh.zt=0 and yh.dwid='" + SqlValue(item["dwid"].ToString()) + "' where cpxx.zt=0 order by cpxx.cpid asc");
                    item.Add("list", arrList);
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string cpyhxxSave()
        {
            try
            {
                // Creates or edits a product user keyed by the caller's dwid. gzznum uses
                // DefaultValue.DefaultValueForInt to mean "not given": missing or empty input
                // becomes that value and is refused.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string dwid = ObjBody["dwid"] == null ? string.Empty : ObjBody["dwid"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_yhxx", "permit");//权限验证
                sj_yw_yhxx model = bSjywyhxx.GetModel("000000", dwid);
                bool add = false;
                if (model == null)
                {
                    model = new sj_yw_yhxx();
                    model.yhid = "000000";
                    model.dwid = dwid;
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.cjr = Czy.xm;
                    model.cjrid = Czy.ryid;
                    model.ty = false;
                    add = true;
                }
                model.dwmc = ObjBody["dwmc"] == null ? string.Empty : ObjBody["dwmc"].ToString();
                model.sjly = ObjBody["sjly"] == null ? string.Empty : ObjBody["sjly"].ToString();
                model.txdz = ObjBody["txdz"] == null ? string.Empty : ObjBody["txdz"].ToString();
                model.dwlb = ObjBody["dwlb"] == null ? string.Empty : ObjBody["dwlb"].ToString();
                model.ywlx = ObjBody["ywlx"] == null ? string.Empty : ObjBody["ywlx"].ToString();
                // A non-numeric gzznum throws and is reported through the catch.
                model.gzznum = ObjBody["gzznum"] == null ? DefaultValue.DefaultValueForInt : string.IsNullOrEmpty(ObjBody["gzznum"].ToString()) ? DefaultValue.DefaultValueForInt : Convert.ToInt32(ObjBody["gzznum"].ToString());
                model.lxr = ObjBody["lxr"] == null ? string.Empty : ObjBody["lxr"].ToString();
                model.lxr_dh = ObjBody["lxr_dh"] == null ? string.Empty : ObjBody["lxr_dh"].ToString();
                model.bz = ObjBody["bz"] == null ? string.Empty : ObjBody["bz"].ToString();
                model.last_modified = DateTime.Now;
                if (string.IsNullOrEmpty(model.dwid))
                {
                    _p.msg = "产品用户单位ID不能为空";
                }
                else if (string.IsNullOrEmpty(model.dwmc))
                {
                    _p.msg = "产品用户单位名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.sjly))
                {
                    _p.msg = "数据来源不能为空";
                }
                else if (string.IsNullOrEmpty(model.dwlb))
                {
                    _p.msg = "产品用户单位类别名称不能为空";
                }
                else if (model.gzznum == DefaultValue.DefaultValueForInt)
                {
                    _p.msg = "工作站数量不能为空";
                }
                else if (string.IsNullOrEmpty(model.dwmc))
                {
                    _p.msg = "产品用户单位名称不能为空";
                }
                // dwmc must be unique against every other row, deleted or not; on creation dwid
                // must not exist in any row.
                List<sj_yw_yhxx> List = bSjywyhxx.GetModelFilter("000000", " and dwmc='" + SqlValue(model.dwmc) + "' and dwid<>'" + SqlValue(model.dwid) + "'");
                if (List.Count > 0)
                {
                    _p.msg = "已有相同名称的产品用户存在";
                }
                if (add)//新增时判断是否存在同dwid的数据
                {
                    List = bSjywyhxx.GetModelFilter("000000", " and dwid='" + SqlValue(model.dwid) + "'");
                    if (List.Count > 0)
                    {
                        _p.msg = "已有相同ID的产品用户存在";
                    }
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bSjywyhxx.Add(model);
                    }
                    else //数据更新      
                    {
                        bSjywyhxx.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                    _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string cpyhxxState()
        {
            try
            {
                // ty toggles the disabled flag, delete sets zt=1, and used switches one product on
                // or off for this user through its link row in sj_yw_yhxx_cp.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string dwid = ObjBody["dwid"] == null ? string.Empty : ObjBody["dwid"].ToString();
                string _type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_yhxx", "permit");//权限验证
                sj_yw_yhxx model = bSjywyhxx.GetModel("000000", dwid);
                if (model != null)
                {
                    if (_type == "ty")//停用启用
                    {
                        model.ty = !model.ty;
                        model.last_modified = DateTime.Now;
                        bSjywyhxx.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交完成";
                        _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                    }
                    else if (_type == "delete")
                    {
                        model.zt = 1;
                        model.last_modified = DateTime.Now;
                        bSjywyhxx.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据删除完成";
                    }
                    else if (_type == "used")
                    {
                        //查询产品信息
                        string cpid = ObjBody["cpid"] == null ? string.Empty : ObjBody["cpid"].ToString();
                        dm_yw_cpxx cpxx = bDmywcpxx.GetModel("000000", cpid);
                        if (cpxx != null)
                        {
                            bool add = false;
                            // A missing link row is created active; an existing one flips zt
                            // between 0 and 1, so calling used twice turns a product on and then
                            // off again.
                            sj_yw_yhxx_cp yhxx_cp = bSjywyhxxcp.GetModel("000000", model.dwid, cpid);
                            if (yhxx_cp == null)
                            {
                                yhxx_cp = new sj_yw_yhxx_cp();
                                yhxx_cp.yhid = model.yhid;
                                yhxx_cp.cpid = cpxx.cpid;
                                yhxx_cp.cpmc = cpxx.cpmc;
                                yhxx_cp.dwid = model.dwid;
                                yhxx_cp.zt = 0;
                                add = true;
                            }
                            else
                            {
                                yhxx_cp.zt = yhxx_cp.zt == 0 ? Convert.ToByte(1) : Convert.ToByte(0);
                            }
                            yhxx_cp.last_modified = DateTime.Now;
                            if (add)
                            {
                                bSjywyhxxcp.Add(yhxx_cp);
                            }
                            else
                            {
                                // The flip is written with a direct UPDATE keyed by yhid '000000',
                                // dwid and cpid rather than through Update.
                                DbHelper.ExecuteSql("update " + ConfigSetting._US + ".dbo.sj_yw_yhxx_cp set zt='" + yhxx_cp.zt.ToString() + "' where yhid='000000' and dwid='" + SqlValue(model.dwid) + "' and cpid='" + SqlValue(cpid) + "'");
                            }
                            _p.code = StatusCode._ok;
                            _p.msg = "数据提交完成";
                            // The reply is this user's product list, built with the same query
                            // cpyhxxList uses for each row's list.
                            ArrResult = DbHelper.QueryArr("select cpxx.cpid,cpxx.cpmc,cpxx.cpsm,cpxx.cpjg,cpxx.yyms,cpxx.ty,case when yh.cpid is null then CONVERT(bit,0) else CONVERT(bit,1) end as isused from " + ConfigSetting._US + ".dbo.dm_yw_cpxx cpxx left join " + ConfigSetting._US + ".dbo.sj_yw_yhxx_cp yh on cpxx.cpid=yh.cpid and yh.zt=0 and yh.dwid='" + SqlValue(model.dwid) + "' where cpxx.zt=0 order by cpxx.cpid asc");
                            _p.result = ArrResult;
                        }
                        else
                        {
                            _p.msg = "无效的产品信息";
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的产品用户信息";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 业务细项变更记录
        /// <summary>
        /// 提交一条数据到详项的记录表
        /// </summary>
        /// <returns></returns>
        public string yhywxxSave()
        {
            try
            {
                // Creates or edits a detail row for a product user. sjlb is fixed at creation and
                // sets xh: '服务器信息' 1, '数据库信息' 2, '工作站信息' 3, anything else 4, which orders the
                // categories. v1 to v3, ty, bz and sm are replaced on every save.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string dwid = ObjBody["dwid"] == null ? string.Empty : ObjBody["dwid"].ToString();
                string sjid = ObjBody["sjid"] == null ? string.Empty : ObjBody["sjid"].ToString();
                bool add = false;
                sj_yw_yhxx_ywxx model = bSjywyhxxywxx.GetModel("000000", sjid);
                if (model == null)
                {
                    model = new sj_yw_yhxx_ywxx();
                    model.yhid = "000000";
                    model.sjid = Tools.GetTableid("000000");
                    model.sjlb = ObjBody["sjlb"] == null ? string.Empty : Convert.ToString(ObjBody["sjlb"]);
                    switch (model.sjlb)
                    {
                        case "服务器信息":
                            model.xh = 1;
                            break;
                        case "数据库信息":
                            model.xh = 2;
                            break;
                        case "工作站信息":
                            model.xh = 3;
                            break;
                        default:
                            model.xh = 4;
                            break;
                    }
                    model.dwid = dwid;
                    model.zt = 0;
                    model.cjr = Czy.xm;
                    model.cjrid = Czy.ryid;
                    add = true;
                }
                model.v1 = ObjBody["v1"] == null ? string.Empty : Convert.ToString(ObjBody["v1"]);
                model.v2 = ObjBody["v2"] == null ? string.Empty : Convert.ToString(ObjBody["v2"]);
                model.v3 = ObjBody["v3"] == null ? string.Empty : Convert.ToString(ObjBody["v3"]);
                // ty is true only when present and convertible to true; a text that is not a
                // boolean throws.
                model.ty = ObjBody["ty"] != null && Convert.ToBoolean(ObjBody["ty"]);
                model.bz = ObjBody["bz"] == null ? string.Empty : Convert.ToString(ObjBody["bz"]);
                model.sm = ObjBody["sm"] == null ? string.Empty : Convert.ToString(ObjBody["sm"]);
                // cjrq is set only on creation; an edit keeps the stored creation time.
                model.cjrq = add ? DateTime.Now : model.cjrq;
                model.last_modified = DateTime.Now;
                if (add)
                {
                    bSjywyhxxywxx.Add(model);
                }
                else
                {
                    bSjywyhxxywxx.Update(model);
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据提交成功";
                ObjResult = JObject.Parse(JsonConvert.SerializeObject(model));
                _p.result = ObjResult;

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 软件版本管理
        /// <summary>
        /// 版本信息读取
        /// </summary>
        public string infoGroupload()
        {
            try
            {
                // Returns the distinct file groups of one product with their order number, sorted
                // by that number.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cpid = ObjBody["cpid"] == null ? string.Empty : ObjBody["cpid"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_yybbgl", "browse");
                ArrResult = DbHelper.QueryArr("select distinct wjfl,wjflxh from " + ConfigSetting._US + ".dbo.sj_yw_yybbgl where zt=0 and cpid='" + SqlValue(cpid) + "' order by wjflxh asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 更新列表读取
        /// </summary>
        public string infolistload()
        {
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cpid = ObjBody["cpid"] == null ? string.Empty : ObjBody["cpid"].ToString();
                string wjfl = ObjBody["wjfl"] == null ? string.Empty : ObjBody["wjfl"].ToString();
                // Lists active, unexpired files of one product and group, newest upload first. The
                // address is sent back blank and isused only says whether one exists; fileDownLoad
                // is the call that hands the address out and logs it.
                ArrResult = DbHelper.QueryArr("select sjid,wjfl,wjdx,scrq,scr,'' as wjdz,wjtitle,wjsm,yxq,case when wjdz is null then convert(bit,0) else convert(bit,1) end as isused from " + ConfigSetting._US + ".dbo.sj_yw_yybbgl where zt=0 and cpid='" + SqlValue(cpid) + "' and wjfl='" + SqlValue(wjfl) + "' and (yxq is null or yxq>=getdate()) order by scrq desc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string infoSave()
        {
            try
            {
                // Creates or edits a file entry. wjflxh follows wjfl: '应用更新包' 1, '数据库文件' 2, '其他文件'
                // 3, and another name leaves wjflxh as it was. The file itself is attached later
                // by FileUpload using this sjid.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string sjid = ObjBody["sjid"] == null ? string.Empty : ObjBody["sjid"].ToString();
                sj_yw_yybbgl model = bSjywyybbgl.GetModel("000000", sjid);
                bool add = false;
                if (model == null)
                {
                    model = new sj_yw_yybbgl();
                    model.yhid = "000000";
                    model.sjid = Tools.GetTableid("000000");
                    model.zt = 0;
                    model.last_modified = DateTime.Now;
                    add = true;
                }
                // cpid is replaced on every save; cpmc is refreshed only when the product is
                // found.
                model.cpid = ObjBody["cpid"] == null ? string.Empty : Convert.ToString(ObjBody["cpid"]);
                dm_yw_cpxx cpxx = bDmywcpxx.GetModel("000000", model.cpid);
                if (cpxx != null)
                {
                    model.cpmc = cpxx.cpmc;
                }
                model.wjfl = ObjBody["wjfl"] == null ? string.Empty : Convert.ToString(ObjBody["wjfl"]);
                switch (model.wjfl)
                {
                    case "应用更新包":
                        model.wjflxh = 1;
                        break;
                    case "数据库文件":
                        model.wjflxh = 2;
                        break;
                    case "其他文件":
                        model.wjflxh = 3;
                        break;
                }
                model.scr = ObjBody["scr"] == null ? string.Empty : Convert.ToString(ObjBody["scr"]);
                model.wjtitle = ObjBody["wjtitle"] == null ? string.Empty : Convert.ToString(ObjBody["wjtitle"]);
                model.wjsm = ObjBody["wjsm"] == null ? string.Empty : Convert.ToString(ObjBody["wjsm"]);
                // An empty or missing yxq is stored as DefaultValue.DefaultValueForNullDate; any
                // other text must parse as a date.
                model.yxq = ObjBody["yxq"] == null ? DefaultValue.DefaultValueForNullDate : string.IsNullOrEmpty(ObjBody["yxq"].ToString()) ? DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(ObjBody["yxq"].ToString());
                if (add)
                {
                    bSjywyybbgl.Add(model);
                }
                else
                {
                    bSjywyybbgl.Update(model);
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据提交完成";
                ObjResult = JObject.Parse(JsonConvert.SerializeObject(model));
                _p.result = ObjResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public static async Task<string> FileUpload(IFormFile file, HttpRequest Request)//异步上传
        {
            // Static upload entry. It reads root, fileNameEx and sjid from the query string,
            // stores the file through FileUploadSave, and writes the size label, absolute address
            // and upload time onto the existing entry.
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            JObject ObjResult = new JObject();
            try
            {
                // A missing or empty file is refused before any lookup.
                if (file == null || file.Length == 0)
                {
                    _p.msg = "没有接收到文件";
                }
                else
                {
                    string root = Request.Query["root"];
                    string folder = string.Empty;
                    string fileNameEx = Request.Query["fileNameEx"];
                    string sjid = Request.Query["sjid"];
                    sj_yw_yybbgl model = bSjywyybbgl.GetModel("000000", sjid);
                    if (model != null)
                    {
                        // The folder follows the entry's wjfl; another name leaves folder empty,
                        // so the file goes directly under root.
                        switch (model.wjfl)
                        {
                            case "应用更新包":
                                folder = "updatefiles";
                                break;
                            case "数据库文件":
                                folder = "dbfiles";
                                break;
                            case "其他文件":
                                folder = "otherfiles";
                                break;
                        }
                        // The stored name is the day as yyyyMMdd, an underscore and the entry's
                        // title, so a second upload on the same day with the same title replaces
                        // the earlier file.
                        JObject ObjData = await FileUploadSave(Request, file, root, DateTime.Now.ToString("yyyyMMdd") + "_" + model.wjtitle, folder, fileNameEx);
                        model.wjdx = ObjData["size"]?.ToString();
                        // wjdz joins the request's scheme and host with the relative url;
                        // FileDelete later strips this prefix again to find the file on disk.
                        model.wjdz = Request.Scheme + "://" + Request.Host.ToString() + "/" + ObjData["url"]?.ToString();
                        model.scrq = DateTime.Now;
                        model.last_modified = DateTime.Now;
                        bSjywyybbgl.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "文件上传成功";
                        _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                    }
                    else
                    {
                        _p.msg = "未找到有效的更新信息";
                    }
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 删除上传数据
        /// </summary>
        /// <returns></returns>
        public string FileDelete()
        {
            // Soft-deletes a file entry and then tries to remove the file. Only the uploader may
            // do it, compared by name: scr must equal the operator's xm.
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                // userid and sjid are required; a missing one throws on ToString.
                string userid = ObjBody["userid"].ToString();
                string username = Czy.xm;
                string sjid = ObjBody["sjid"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_yw_yybbgl", "browse");
                sj_yw_yybbgl model = bSjywyybbgl.GetModel("000000", sjid);
                if (model != null)
                {
                    if (username != model.scr)
                    {
                        _p.msg = "非上传人不能删除";
                    }
                    else
                    {
                        // The entry is marked zt=1 before the file is touched, so the entry stays
                        // deleted even if removing the file fails.
                        model.zt = 1;
                        bSjywyybbgl.Update(model);
                        try
                        {
                            string filepath = model.wjdz.Replace(_p._hr.Scheme + "://" + _p._hr.Host.ToString() + "/", "").Replace('/', Path.DirectorySeparatorChar);
                            if (File.Exists(filepath))
                            {
                                File.Delete(filepath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A file-system error is caught here and the soft delete stands; the
                            // success message set next replaces this text.
                            _p.msg = ex.Message.ToString();
                        }

                        _p.code = StatusCode._ok;
                        _p.msg = "数据删除完成"; 
                    }

                }
                else
                {
                    _p.msg = "未找到有效的信息";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 文件上传特殊处理
        /// </summary>
        /// <param name="request"></param>
        /// <param name="file"></param>
        /// <param name="root"></param>
        /// <param name="key"></param>
        /// <param name="FolderName"></param>
        /// <param name="fileNameEx"></param>
        /// <returns></returns>
        public static async Task<JObject> FileUploadSave(HttpRequest request, IFormFile file, string root, string key, string FolderName, string fileNameEx = "")
        {
            // Writes the upload to root/FolderName/key plus extension and returns its relative url
            // and a size label. The extension comes from fileNameEx or, when that is empty, from
            // the uploaded file name.
            string _url = string.Empty;
            string size = "0";
            if (string.IsNullOrEmpty(fileNameEx))
            {
                fileNameEx = Path.GetExtension(file.FileName);
            }
            // The extension must equal one of the listed ones exactly, so '.PNG' is refused. The
            // resolved full target path must also start with the full path of 'files' under the
            // current directory plus a separator, so a root, folder or key that leads elsewhere,
            // for example through '..', fails; zskFileUpload passes root 'files', while FileUpload
            // passes the query's root.
            if ((fileNameEx == ".png" || fileNameEx == ".jpg" || fileNameEx == ".jpeg" || fileNameEx == ".gif" || fileNameEx == ".txt" || fileNameEx == ".pdf" || fileNameEx == ".docx" || fileNameEx == ".xlsx" || fileNameEx == ".mp4" || fileNameEx == ".mp3" || fileNameEx == ".wav" || fileNameEx == ".wma" || fileNameEx == ".amr" || fileNameEx == ".zip" || fileNameEx == ".rar")
                && Path.GetFullPath(Path.Combine(root, FolderName, key + fileNameEx)).StartsWith(Path.GetFullPath("files") + Path.DirectorySeparatorChar))
            {
                //获取域名前缀
                _url = root + "/" + FolderName + "/";
                if (!Directory.Exists(Path.Combine(root, FolderName)))
                {
                    // The folder is created on first use.
                    Directory.CreateDirectory(Path.Combine(root, FolderName));                   
                }
                //生成文件名
                string fileName = key + fileNameEx;
                //你上传文件的物理路径
                string filePath = Path.Combine(Path.Combine(root, FolderName), fileName);
                // File.Create replaces an existing file with the same name.
                using (var stream = System.IO.File.Create(filePath))
                {
                    await file.CopyToAsync(stream);
                    // Size label: 1,048,576 bytes or more is shown in Mb, 1,024 or more in Kb,
                    // else in B, always with two decimals; 1,572,864 bytes gives '1.50Mb', 2,048
                    // gives '2.00Kb', 500 gives '500.00B'.
                    decimal sizenumber = file.Length >= (1024 * 1024) ? (file.Length / (1024m * 1024)) : (file.Length >= 1024 ? file.Length / 1024m : file.Length);
                    string sizeunit = file.Length >= (1024 * 1024) ? "Mb" : (file.Length >= 1024 ? "Kb" : "B");
                    size = sizenumber.ToString("0.00") + sizeunit;
                    // The url stays relative, root/FolderName/fileName with forward slashes;
                    // callers add the host where they need an absolute address.
                    _url = _url + fileName;
                }
            }
            else
            {
                // Any extension or path rule failure throws, and the caller's catch turns the
                // message into the reply.
                throw new Exception("非法文件");
            }
            JObject ObjData = new JObject
            {
                { "url", _url },
                { "size", size }
            };
            return ObjData;
        }
        /// <summary>
        /// 下载上传内容
        /// </summary>
        /// <returns></returns>
        public string fileDownLoad()
        {
            try
            {
                // Logs a download record for the entry, with the operator and an optional note,
                // then returns the stored address; no file is read here.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string sjid = ObjBody["sjid"] == null ? string.Empty : ObjBody["sjid"].ToString();
                sj_yw_yybbgl model = bSjywyybbgl.GetModel("000000", sjid);
                if (model != null)
                {
                    sj_yw_yyxzjl xzmodel = new sj_yw_yyxzjl();
                    xzmodel.yhid = "000000";
                    xzmodel.xzid = Tools.GetTableid("000000");
                    xzmodel.sjid = model.sjid;
                    xzmodel.xzrq = DateTime.Now;
                    xzmodel.xzr = Czy.xm;
                    xzmodel.xzrid = Czy.ryid;
                    xzmodel.bz = ObjBody["bz"] == null ? string.Empty : Convert.ToString(ObjBody["bz"]);
                    xzmodel.zt = 0;
                    xzmodel.last_modified = DateTime.Now;
                    // The log row is written before the address is returned, so each call is
                    // recorded even if the client never fetches the file.
                    bSjywyyxzjl.Add(xzmodel);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    ObjResult = new JObject
                    {
                        { "wjdz", model.wjdz }
                    };
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "未找到有效文件的信息";
                }



            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 下载记录分组查询
        /// </summary>
        /// <returns></returns>
        public string xzjlGroupload()
        {
            try
            {
                // Same grouping as infoGroupload, read from the view vw_bbgl_xzjl.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cpid = ObjBody["cpid"] == null ? string.Empty : ObjBody["cpid"].ToString();
                ArrResult = DbHelper.QueryArr("select distinct wjfl,wjflxh from " + ConfigSetting._US + ".dbo.vw_bbgl_xzjl where zt=0 and cpid='" + SqlValue(cpid) + "' order by wjflxh asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 下载记录json列表读取
        /// </summary>
        /// <returns></returns>
        public string xzjllistload()
        {
            try
            {
                // Lists active rows of vw_bbgl_xzjl for one product and group, most recent xzrq
                // first.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string cpid = ObjBody["cpid"] == null ? string.Empty : ObjBody["cpid"].ToString();
                string wjfl = ObjBody["wjfl"] == null ? string.Empty : ObjBody["wjfl"].ToString();
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._US + ".dbo.vw_bbgl_xzjl where zt=0 and cpid='" + SqlValue(cpid) + "' and wjfl='" + SqlValue(wjfl) + "'  order by xzrq desc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 运维人员
        public string ywryList()
        {
            try
            {
                // Lists active rows of vw_yw_ywry for the operator's own yhid, with optional exact
                // ryid, gh and bmid and partial xm filters, ordered by bmid then gh.
                ObjResult = new JObject();
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_yw_ywry", "browse");//权限验证
                StringBuilder _filter = new StringBuilder();
                string ryid = ObjBody["ryid"] == null ? string.Empty : ObjBody["ryid"].ToString();
                string gh = ObjBody["gh"] == null ? string.Empty : ObjBody["gh"].ToString();
                string xm = ObjBody["xm"] == null ? string.Empty : ObjBody["xm"].ToString();
                string bmid = ObjBody["bmid"] == null ? string.Empty : ObjBody["bmid"].ToString();
                _filter.Append(" and zt = 0 and yhid = '" + Czy.yhid + "'");                
                if (!string.IsNullOrEmpty(ryid))
                {
                    _filter.Append(" and ryid ='" + SqlValue(ryid) + "'");
                }
                if (!string.IsNullOrEmpty(gh))
                {
                    _filter.Append(" and gh ='" + SqlValue(gh) + "'");
                }
                if (!string.IsNullOrEmpty(xm))
                {
                    _filter.Append(" and xm like '%" + SqlValue(xm) + "%'");
                }
                if (!string.IsNullOrEmpty(bmid))
                {
                    
                    _filter.Append(" and bmid ='" + SqlValue(bmid) + "'");
                }
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._US + ".dbo.vw_yw_ywry where 1=1 " + _filter.ToString() + " order by bmid,gh asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string ywryState()
        {
            try
            {
                // Enables or disables an operator in dm_yw_ywry. qy creates the row when missing,
                // clears ty and replaces gdlx and bz, refusing an empty gdlx; ty sets ty to 1 on
                // an existing row.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_yw_ywry", "permit");//权限验证                
                string czyid = ObjBody["czyid"] == null ? string.Empty : ObjBody["czyid"].ToString();
                string _type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                // The operator is looked up in the caller's yhid, but the dm_yw_ywry row is read
                // and written under '000000'.
                dm_qxgl_czy czy = CoreDLL.bDmqxglczy.GetModel(Czy.yhid, czyid);
                if (czy!=null)
                {
                    dm_yw_ywry ywry = bDmywywry.GetModel("000000", czy.czyid);
                    if (_type == "qy")
                    {
                        bool add = false;
                        if (ywry == null)
                        {
                            ywry = new dm_yw_ywry();
                            ywry.yhid = "000000";
                            ywry.czyid = czy.czyid;
                            ywry.ty = 0;
                            ywry.zt = 0;
                            ywry.cjrq = DateTime.Now;
                            ywry.cjr = Czy.xm;
                            ywry.cjrid = Czy.ryid;
                            add = true;
                        }
                        // qy always re-enables, even when the row already existed in a disabled
                        // state.
                        ywry.ty = 0;
                        ywry.gdlx = ObjBody["gdlx"] == null ? string.Empty : ObjBody["gdlx"].ToString();
                        ywry.bz = ObjBody["bz"] == null ? string.Empty : ObjBody["bz"].ToString();
                        ywry.last_modified = DateTime.Now;
                        if (string.IsNullOrEmpty(ywry.gdlx))
                        {
                            _p.msg = "工单类型不能为空";
                        }
                        else
                        {
                            if (add)
                            {
                                bDmywywry.Add(ywry);
                            }
                            else
                            {
                                bDmywywry.Update(ywry);
                            }
                            _p.code = StatusCode._ok;
                            _p.msg = "运维人员启用完成";
                        }

                    }
                    else if (_type == "ty")
                    {
                        if (ywry != null)
                        {
                            ywry.ty = 1;
                            ywry.last_modified = DateTime.Now;
                            bDmywywry.Update(ywry);
                            _p.code = StatusCode._ok;
                            _p.msg = "运维人员停用完成";
                        }
                        else
                        {
                            _p.msg = "无效的运维人员信息";
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的操作员信息";
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        #endregion

        #region 知识库管理

        public string zskSearch()
        {
            try
            {
                // Reads from the database named by ConfigSetting._HT rather than _US: every active
                // entry for yhid and dwid '000000' in xh order, each with its content rows from
                // arrZskList.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_zsk", "browse");
                JArray lists = DbHelper.QueryArr("select * from " + ConfigSetting._HT + ".dbo.dm_zsk where zt=0 and yhid='000000' and dwid='000000' order by xh asc");
                foreach (JObject item in lists)
                {
                    string _zsid = item["zsid"].ToString();
                    item.Add("list", arrZskList("000000", _zsid));
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
                _p.result = lists;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        private JArray arrZskList(string yhid, string zsid)
        {
            // Active content rows of one entry ordered by xh; replies after a change use it so the
            // client receives the current order.
            return DbHelper.QueryArr($"select * from {ConfigSetting._HT}.dbo.dm_zsk_info where zt=0 and yhid='{yhid}' and zsid='{zsid}' order by xh asc");
        }
        public string zskSave()
        {
            try
            {
                // Creates or edits an entry in dm_zsk. Fields missing from the body keep their
                // stored values, several values are derived, and the entry is refused while
                // disabled.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string zsid = ObjBody["zsid"] == null ? string.Empty : ObjBody["zsid"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_zsk", string.IsNullOrEmpty(zsid) ? "add" : "edit");
                dm_zsk model = bDmzsk.GetModel("000000", zsid);
                bool add = false;
                if (model == null)
                {
                    model = new dm_zsk();
                    model.yhid = "000000";
                    // A new entry gets a GUID in 'N' form, 32 hex digits without hyphens, as its
                    // zsid.
                    model.zsid = Guid.NewGuid().ToString("N");
                    model.ty = false;
                    model.dwid = "000000";
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.cjr = Czy.xm;
                    model.cjrid = Czy.ryid;

                    // max(xh) counts deleted entries too, so numbers are not reused; when
                    // GetSingle returns null the first entry gets 1.
                    object objnum = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk where yhid='{model.yhid}' and dwid='{model.dwid}'");
                    if (objnum == null)
                    {
                        model.xh = 1;
                    }
                    else
                    {
                        int num = Convert.ToInt32(objnum);
                        model.xh = ++num;
                    }
                    add = true;
                }
                model.title = ObjBody["title"] == null ? model.title : Convert.ToString(ObjBody["title"]);
                model.description = ObjBody["description"] == null ? model.description : Convert.ToString(ObjBody["description"]);
                model.groupid = ObjBody["groupid"] == null ? model.groupid : Convert.ToString(ObjBody["groupid"]);
                // groupname is looked up from groupid. An unknown groupid leaves groupname as it
                // was, which for a new entry is empty and triggers the series check below.
                if (!string.IsNullOrEmpty(model.groupid))
                {
                    dm_zsk_group group = bDmzskgroup.GetModel(model.yhid, model.groupid);
                    if (group != null)
                    {
                        model.groupname = group.groupname;
                    }
                }
                // code is derived from the title with Tools.GetChineseSpell on every save.
                model.code = Tools.GetChineseSpell(model.title);
                model.badge = ObjBody["badge"] == null ? model.badge : Convert.ToString(ObjBody["badge"]);
                model.liststyle = ObjBody["liststyle"] == null ? model.liststyle : Convert.ToString(ObjBody["liststyle"]);
                // Separators are normalised to ';': full-width semicolons, commas and full-width
                // commas all become ';', so 'a，b,c；d' is stored as 'a;b;c;d'. xqph gets the same
                // treatment.
                model.keywords = ObjBody["keywords"] == null ? model.keywords : Convert.ToString(ObjBody["keywords"]).Replace("；", ";").Replace(",", ";").Replace("，", ";");
                model.author = ObjBody["author"] == null ? model.author : Convert.ToString(ObjBody["author"]);
                model.tags = ObjBody["tags"] == null ? model.tags : Convert.ToString(ObjBody["tags"]);
                model.tags_id = ObjBody["tags_id"] == null ? model.tags_id : Convert.ToString(ObjBody["tags_id"]);
                // A known tags_id overrides any tags text with the tag's name and records its
                // parent in tags_pid.
                if (!string.IsNullOrEmpty(model.tags_id))
                {
                    dm_zsk_tagtype tag_model = bDmzsktagtype.GetModel("000000", model.tags_id);
                    if (tag_model != null)
                    {
                        model.tags = tag_model.mc;
                        model.tags_pid = tag_model.pid;                      
                    }
                }
                model.xqph = ObjBody["xqph"] == null ? model.xqph : Convert.ToString(ObjBody["xqph"]).Replace("；", ";").Replace(",", ";").Replace("，", ";");
                // publistime becomes the current time whenever it is missing or empty, including
                // on edits.
                model.publistime = !(ObjBody["publistime"] != null && !string.IsNullOrEmpty(ObjBody["publistime"].ToString())) ? DateTime.Now : Convert.ToDateTime(ObjBody["publistime"].ToString());
                // sfyc keeps its stored value when missing; yc_author is read only while sfyc is
                // false, and is then required.
                model.sfyc = !(ObjBody["sfyc"] != null && !string.IsNullOrEmpty(ObjBody["sfyc"].ToString())) ? model.sfyc : Convert.ToBoolean(ObjBody["sfyc"]);
                if (!model.sfyc)
                {
                    model.yc_author = ObjBody["yc_author"] == null ? model.yc_author : Convert.ToString(ObjBody["yc_author"]);
                }
                model.bz = ObjBody["bz"] == null ? model.bz : Convert.ToString(ObjBody["bz"]);
                model.last_modified = DateTime.Now;
                if (string.IsNullOrEmpty(model.title))
                {
                    _p.msg = "标题不能为空";
                }
                else if (string.IsNullOrEmpty(model.description))
                {
                    _p.msg = "简介不能为空";
                }
                else if (string.IsNullOrEmpty(model.liststyle))
                {
                    _p.msg = "列表样式不能为空";
                }
                else if (string.IsNullOrEmpty(model.keywords))
                {
                    _p.msg = "关键字不能为空";
                }
                else if (string.IsNullOrEmpty(model.author))
                {
                    _p.msg = "作者不能为空";
                }
                else if (string.IsNullOrEmpty(model.tags))
                {
                    _p.msg = "知识库分类不能为空";
                }
                else if (!model.sfyc && string.IsNullOrEmpty(model.yc_author))
                {
                    _p.msg = "原创作者不能为空";
                }
                else if (model.ty)
                {
                    // A disabled entry cannot be edited; zskState with type ty has to re-enable it
                    // first.
                    _p.msg = "已停用数据不能变更";
                }
                else if (!string.IsNullOrEmpty(model.groupid) && string.IsNullOrEmpty(model.groupname))
                {
                    _p.msg = "无效的文章系列信息";
                }
                else
                {
                    // Titles must be unique within dwid among all other entries, deleted ones
                    // included; this runs only when every earlier check passed.
                    List<dm_zsk> List = bDmzsk.GetModelFilter(model.yhid, $" and title='{SqlValue(model.title)}' and dwid='{model.dwid}' and zsid<>'{model.zsid}'");
                    if (List.Count > 0)
                    {
                        _p.msg = "已有相同名称的标题存在";
                    }
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (add)//数据插入
                    {
                        bDmzsk.Add(model);
                    }
                    else //数据更新      
                    {
                        bDmzsk.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    // The reply is the entry together with its current content list.
                    JObject result = JObject.Parse(JsonConvert.SerializeObject(model));
                    result.Add("list", arrZskList(model.yhid, model.zsid));
                    _p.result = result;
                }
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 知识库内容变更
        /// </summary>
        /// <returns></returns>
        public string zskState()
        {
            try
            {
                // delete sets zt=1 and ty toggles the disabled flag. upload turns the base64 image
                // in imgBase into a URL with ImageHelper.Base64toHttpUrl, using the entry id and
                // 'ZSK', and stores it as viewimgurl; ty and upload return the entry with its
                // content list.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                //权限验证                
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_zsk", "edit");
                string zsid = ObjBody["zsid"] == null ? string.Empty : ObjBody["zsid"].ToString();
                string type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                dm_zsk model = bDmzsk.GetModel("000000", zsid);
                if (model != null)
                {
                    if (type == "delete")
                    {
                        model.zt = 1;
                        model.last_modified = DateTime.Now;
                        bDmzsk.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据删除完成";
                    }
                    else if (type == "ty")
                    {
                        model.ty = !model.ty;
                        model.last_modified = DateTime.Now;
                        bDmzsk.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据停用状态变更完成";
                        JObject result = JObject.Parse(JsonConvert.SerializeObject(model));
                        result.Add("list", arrZskList(model.yhid, model.zsid));
                        _p.result = result;
                    }
                    else if (type == "upload")
                    {
                        string imgBase = ObjBody["imgBase"] == null ? string.Empty : ObjBody["imgBase"].ToString();
                        string imgUrl = ImageHelper.Base64toHttpUrl(_p._hr, imgBase, model.zsid, "ZSK");
                        model.viewimgurl = imgUrl;
                        model.last_modified = DateTime.Now;
                        bDmzsk.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "图片上传完成";
                        JObject result = JObject.Parse(JsonConvert.SerializeObject(model));
                        result.Add("list", arrZskList(model.yhid, model.zsid));
                        _p.result = result;
                    }
                }
                else
                {
                    _p.msg = "无效的知识库信息";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 知识库详细更新
        /// </summary>
        /// <returns></returns>
        public string zskInfoState()
        {
            try
            {
                // Manages the ordered content rows of one entry: save creates or edits a row,
                // delete marks one zt=1, and index moves one to position xh. When the chosen xh is
                // already held by another active row, every other active row at or above it is
                // moved up by one in the same ExecuteSqlTran batch.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                //权限验证                
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_zsk", "edit");
                string zsid = ObjBody["zsid"] == null ? string.Empty : ObjBody["zsid"].ToString();
                string sjid = ObjBody["sjid"] == null ? string.Empty : ObjBody["sjid"].ToString();
                string type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                string indexTxt = ObjBody["xh"] == null ? string.Empty : ObjBody["xh"].ToString();
                dm_zsk model = bDmzsk.GetModel("000000", zsid);
                if (model != null)
                {
                    if (type == "save")
                    {
                        dm_zsk_info infomodel = bDmzskinfo.GetModel(model.yhid, sjid);
                        bool add = false;
                        if (infomodel == null)
                        {
                            infomodel = new dm_zsk_info();
                            infomodel.yhid = model.yhid;
                            // A new content row gets a GUID in 'N' form as its sjid.
                            infomodel.sjid = Guid.NewGuid().ToString("N");
                            infomodel.zsid = model.zsid;
                            infomodel.zt = 0;
                            add = true;
                        }
                        // A new row without xh goes after the current largest xh, deleted rows
                        // counted; an explicit xh is used as given, for new and existing rows; an
                        // edit without xh keeps its place.
                        if (add && string.IsNullOrEmpty(indexTxt))
                        {
                            object objnum = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk_info where yhid='{model.yhid}' and zsid='{model.zsid}'");
                            if (objnum == null)
                            {
                                infomodel.xh = 1;
                            }
                            else
                            {
                                int num = Convert.ToInt32(objnum);
                                infomodel.xh = num + 1;
                            }
                        }
                        else if (!string.IsNullOrEmpty(indexTxt))
                        {
                            infomodel.xh = Convert.ToInt32(indexTxt);
                        }
                        infomodel.infotype = ObjBody["infotype"] == null ? infomodel.infotype : Convert.ToString(ObjBody["infotype"]);
                        infomodel.pinfo = ObjBody["pinfo"] == null ? infomodel.pinfo : Convert.ToString(ObjBody["pinfo"]);
                        infomodel.info = ObjBody["info"] == null ? infomodel.info : Convert.ToString(ObjBody["info"]);
                        infomodel.bz = ObjBody["bz"] == null ? infomodel.bz : Convert.ToString(ObjBody["bz"]);
                        infomodel.last_modified = DateTime.Now;

                        ArrayList List = new ArrayList();
                        if (add)
                        {
                            List.Add(bDmzskinfo.AddSql(infomodel));
                        }
                        else
                        {
                            List.Add(bDmzskinfo.UpdateSql(infomodel));
                        }
                        // Worked case: rows at 1, 2 and 3 and a new row saved at 2 add an UPDATE
                        // that raises the old 2 and 3 to 3 and 4. The row itself is excluded by
                        // sjid, so it keeps 2, and the write and the shift go to ExecuteSqlTran
                        // together.
                        List<dm_zsk_info> zskList = bDmzskinfo.GetModelFilter(model.yhid, $" and yhid='{model.yhid}' and zsid='{model.zsid}' and xh={infomodel.xh} and zt=0 and sjid<>'{infomodel.sjid}'");
                        if (zskList.Count > 0)
                        {
                            zskList = bDmzskinfo.GetModelFilter(model.yhid, $" and yhid='{model.yhid}' and zsid='{model.zsid}' and xh>={infomodel.xh} and zt=0 and sjid<>'{infomodel.sjid}'");
                            if (zskList.Count > 0)
                            {
                                List.Add($"update {ConfigSetting._HT}.dbo.dm_zsk_info set xh=xh+1  where yhid='{model.yhid}' and zsid='{model.zsid}' and xh>={infomodel.xh} and zt=0 and sjid<>'{infomodel.sjid}'");
                            }
                        }
                        DbHelper.ExecuteSqlTran(List);
                        _p.code = StatusCode._ok;
                        _p.msg = "内容提交完成";
                        JObject result = JObject.Parse(JsonConvert.SerializeObject(model));
                        result.Add("list", arrZskList(model.yhid, model.zsid));
                        _p.result = result;
                    }
                    else if (type == "delete")
                    {
                        // Deleting leaves the other rows' numbers as they are, so a gap remains in
                        // the sequence.
                        dm_zsk_info infomodel = bDmzskinfo.GetModel(model.yhid, sjid);
                        if (infomodel != null)
                        {
                            infomodel.zt = 1;
                            infomodel.last_modified = DateTime.Now;
                            bDmzskinfo.Update(infomodel);
                            _p.code = StatusCode._ok;
                            _p.msg = "内容删除完毕";
                            JObject result = JObject.Parse(JsonConvert.SerializeObject(model));
                            result.Add("list", arrZskList(model.yhid, model.zsid));
                            _p.result = result;
                        }
                        else
                        {
                            _p.msg = "无效的知识库内容信息";
                        }
                    }
                    else if (type == "index")
                    {
                        // index requires an explicit xh; without one the invalid-number message is
                        // returned.
                        if (!string.IsNullOrEmpty(indexTxt))
                        {
                            dm_zsk_info infomodel = bDmzskinfo.GetModel(model.yhid, sjid);
                            if (infomodel != null)
                            {
                                ArrayList List = new ArrayList();
                                // A non-numeric xh throws on Convert.ToInt32 and is reported
                                // through the catch.
                                infomodel.xh = Convert.ToInt32(indexTxt);
                                infomodel.last_modified = DateTime.Now;
                                List.Add(bDmzskinfo.UpdateSql(infomodel));
                                List<dm_zsk_info> zskList = bDmzskinfo.GetModelFilter(model.yhid, $" and yhid='{model.yhid}' and zsid='{model.zsid}' and xh={infomodel.xh} and zt=0 and sjid<>'{infomodel.sjid}'");
                                if (zskList.Count > 0)
                                {
                                    zskList = bDmzskinfo.GetModelFilter(model.yhid, $" and yhid='{model.yhid}' and zsid='{model.zsid}' and xh>={infomodel.xh} and zt=0 and sjid<>'{infomodel.sjid}'");
                                    if (zskList.Count > 0)
                                    {
                                        // Moving a row to a higher number can leave a gap: moving
                                        // the row at 1 to 3 in 1, 2, 3 gives 2, 3 and 4.
                                        List.Add($"update {ConfigSetting._HT}.dbo.dm_zsk_info set xh=xh+1  where yhid='{model.yhid}' and zsid='{model.zsid}' and xh>={infomodel.xh} and zt=0 and sjid<>'{infomodel.sjid}'");
                                    }
                                }
                                DbHelper.ExecuteSqlTran(List);
                                _p.code = StatusCode._ok;
                                _p.msg = "顺序变更完毕";
                                JObject result = JObject.Parse(JsonConvert.SerializeObject(model));
                                result.Add("list", arrZskList(model.yhid, model.zsid));
                                _p.result = result;
                            }
                            else
                            {
                                _p.msg = "无效的知识库内容信息";
                            }
                        }
                        else
                        {
                            _p.msg = "无效的序号信息";
                        }
                    }

                }
                else
                {
                    _p.msg = "无效的知识库内容";
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 文件上传特殊处理
        /// </summary>
        /// <returns></returns>
        public static async Task<string> zskFileUpload(IFormFile file, HttpRequest Request)//异步上传
        {
            // Static upload for entry content. It authenticates from the request itself, checks
            // 'edit' on dm_zsk, and requires the entry to belong to the caller's dwid. The file is
            // stored under files/ZSK, named by day and the content row's sjid; its url goes into
            // info and its size label into bz, and the row is written with the same xh shifting as
            // zskInfoState.
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            JObject ObjResult = new JObject();
            try
            {
                if (file == null || file.Length == 0)
                {
                    _p.msg = "没有接收到文件";
                }
                else
                { 
                    // root is fixed to 'files', the directory FileUploadSave requires targets to
                    // lie in.
                    string root = "files";
                    string zsid = Request.Form["zsid"];
                    string sjid = Request.Form["sjid"];
                    string type = Request.Form["type"];
                    // The local reply is replaced by the login context here; if the check throws,
                    // the catch writes into the reply created above.
                    _p = AuthHelper.AuthCheck.loginAuthorCheck(Request);
                    AuthHelper.CheckOperator.AppCheckOperator(bDmqxglczy.LoadCzy(_p.author.yhid, _p.author.userid).czyid, "dm_zsk", "edit");
                    string yhid = _p.author.yhid;
                    string dwid = _p.author.dwid;
                    string folder = "ZSK";
                    string xh = Request.Form["xh"];
                    // The entry is looked up under the caller's own yhid, not the fixed '000000'
                    // used by the instance methods.
                    dm_zsk model = bDmzsk.GetModel(yhid, zsid);
                    if (model != null)
                    {
                        if (model.dwid != dwid)
                        {
                            _p.msg = "非本单位数据不能操作";
                        }
                        else
                        {
                            dm_zsk_info info = bDmzskinfo.GetModel(model.yhid, sjid);
                            bool b = false;
                            if (info == null)
                            {
                                info = new dm_zsk_info();
                                info.yhid = model.yhid;
                                info.sjid = Guid.NewGuid().ToString("N");
                                info.zsid = model.zsid;
                                info.zt = 0;
                                // A new row always goes after the current largest xh, deleted rows
                                // counted.
                                object objnum = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk_info where yhid='{model.yhid}' and zsid='{model.zsid}'");
                                if (objnum == null)
                                {
                                    info.xh = 1;
                                }
                                else
                                {
                                    int index = Convert.ToInt32(objnum);
                                    info.xh = index + 1;
                                }
                                b = true;
                            }
                            // infotype keeps its stored value when the form field is empty.
                            info.infotype = string.IsNullOrEmpty(Request.Form["infotype"]) ? info.infotype : Convert.ToString(Request.Form["infotype"]);
                            // The file name is the day as yyyyMMdd, an underscore and the row's
                            // sjid, so each content row has its own file and re-uploading the same
                            // row on the same day replaces it.
                            JObject ObjData = await FileUploadSave(Request, file, root, DateTime.Now.ToString("yyyyMMdd") + "_" + info.sjid, folder, "");
                            info.info = ObjData["url"] == null ? string.Empty : ObjData["url"].ToString();
                            info.bz = ObjData["size"] == null ? string.Empty : ObjData["size"].ToString();
                            info.last_modified = DateTime.Now;
                            ArrayList List = new ArrayList();
                            if (b)
                            {
                                List.Add(bDmzskinfo.AddSql(info));
                            }
                            else
                            {
                                List.Add(bDmzskinfo.UpdateSql(info));
                            }
                            // Same shift as zskInfoState: if another active row holds this xh,
                            // every other active row at or above it is moved up by one.
                            List<dm_zsk_info> zskList = bDmzskinfo.GetModelFilter(model.yhid, $" and yhid='{model.yhid}' and zsid='{model.zsid}' and xh={info.xh} and zt=0 and sjid<>'{info.sjid}'");
                            if (zskList.Count > 0)
                            {
                                zskList = bDmzskinfo.GetModelFilter(model.yhid, $" and yhid='{model.yhid}' and zsid='{model.zsid}' and xh>={info.xh} and zt=0 and sjid<>'{info.sjid}'");
                                if (zskList.Count > 0)
                                {
                                    List.Add($"update {ConfigSetting._HT}.dbo.dm_zsk_info set xh=xh+1  where yhid='{model.yhid}' and zsid='{model.zsid}' and xh>={info.xh} and zt=0 and sjid<>'{info.sjid}'");
                                }
                            }
                            DbHelper.ExecuteSqlTran(List);
                            _p.code = StatusCode._ok;
                            _p.msg = "内容提交完成";
                        }
                    }
                    else
                    {
                        _p.msg = "无效的知识库内容";
                    }
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        public string zskGroupList()
        {
            try
            {
                // Lists the active series for yhid and dwid '000000'.
                JArray list = DbHelper.QueryArr("select groupid,groupname,totalnum,groupinfo,bz from " + ConfigSetting._HT + ".dbo.dm_zsk_group where zt=0 and yhid='000000' and dwid='000000'");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = list;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        public string zskGroupState()
        {
            try
            {
                // save creates or edits a series with a GUID id, requiring a name and a
                // description and a name unique among other series; delete sets zt=1 on an
                // existing one. Both return the refreshed list, and any other type does nothing.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string groupid = ObjBody["groupid"] == null ? string.Empty : ObjBody["groupid"].ToString();
                string type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                dm_zsk_group model = bDmzskgroup.GetModel("000000", groupid);
                if (type == "save")
                {
                    bool add = false;
                    if (model == null)
                    {
                        model = new dm_zsk_group();
                        model.yhid = "000000";
                        model.groupid = Guid.NewGuid().ToString("N");
                        model.dwid = "000000";
                        model.zt = 0;
                        model.cjrq = DateTime.Now;
                        model.cjr = Czy.xm;
                        model.cjrid = Czy.ryid;
                        model.last_modified = DateTime.Now;
                        add = true;
                    }
                    model.groupname = ObjBody["groupname"] == null ? model.groupname : Convert.ToString(ObjBody["groupname"]);
                    // totalnum keeps its stored value when missing or empty; other text must be
                    // numeric.
                    model.totalnum = !(ObjBody["totalnum"] != null && !string.IsNullOrEmpty(ObjBody["totalnum"].ToString())) ? model.totalnum : Convert.ToInt32(ObjBody["totalnum"]);
                    model.groupinfo = ObjBody["groupinfo"] == null ? model.groupinfo : Convert.ToString(ObjBody["groupinfo"]);
                    model.bz= ObjBody["bz"] == null ? model.bz : Convert.ToString(ObjBody["bz"]);
                    if (string.IsNullOrEmpty(model.groupname))
                    {
                        _p.msg = "文章系列名称不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.groupinfo))
                    {
                        _p.msg = "文章系列介绍信息不能为空";
                    }
                    else
                    {
                        // The name check has no zt filter, so deleted series also block a name.
                        List<dm_zsk_group> List = bDmzskgroup.GetModelFilter("000000", $" and yhid='000000' and dwid='000000' and groupname='{SqlValue(model.groupname)}' and groupid<>'{model.groupid}'");
                        if (List.Count > 0)
                        {
                            _p.msg = "已有相同的名称存在";
                        }
                    }
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (add)//数据插入
                        {
                            bDmzskgroup.Add(model);
                        }
                        else //数据更新      
                        {
                            bDmzskgroup.Update(model);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交完成";
                        JArray list = DbHelper.QueryArr("select groupid,groupname,totalnum,groupinfo,bz from " + ConfigSetting._HT + ".dbo.dm_zsk_group where zt=0 and yhid='000000' and dwid='000000'");
                        _p.result = list;
                    }


                }
                else if (type == "delete")
                {
                    if (model != null)
                    {
                        model.zt = 1;
                        model.last_modified = DateTime.Now;
                        bDmzskgroup.Update(model);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据删除完成";
                        JArray list = DbHelper.QueryArr("select groupid,groupname,totalnum,groupinfo,bz from " + ConfigSetting._HT + ".dbo.dm_zsk_group where zt=0 and yhid='000000' and dwid='000000'");
                        _p.result = list;
                    }
                    else
                    {
                        _p.msg = "无效的文章信息分组信息";
                    }                    
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        #endregion
        #region 标签分类
        /// <summary>
        /// 知识库标签树
        /// </summary>
        /// <returns></returns>
        public string zskTagTree()
        {
            try
            {
                // Top-level tags (pid '-1') are always expanded through zskTagNode whatever their
                // stored isLeaf; a top tag with no active children is sent with isLeaf true.
                JArray Arr = new JArray();             
                {
                    //知识库分类标签转异步树
                    JArray families = DbHelper.QueryArr("select id as [key],id as value,mc as title,* from " + ConfigSetting._HT + ".dbo.dm_zsk_tagtype where yhid='000000' and pid='-1' and zt=0 order by xh asc");
                    foreach (JObject item in families)//遍历所有分类
                    {
                        JArray nodes = zskTagNode(item["key"].ToString());
                        if (nodes.Count > 0)
                        {
                            item.Add("children", nodes);
                        }
                        else
                        {
                            item["isLeaf"] = true;
                        }
                        Arr.Add(item);
                    }
                }
              
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = Arr;
            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 读取节点层级
        /// </summary>
        /// <param name="id">分类名称编码</param>
        /// <returns></returns>
        private JArray zskTagNode(string id)
        {
            // Returns the active child tags of id in xh order. The query's * keeps the stored
            // isLeaf, and only tags whose isLeaf is false are expanded; such a tag with no active
            // children is sent with isLeaf true.
            JArray nodes = DbHelper.QueryArr($"select id as [key],id as value,mc as title,* from {ConfigSetting._HT}.dbo.dm_zsk_tagtype where yhid='000000' and pid='{SqlValue(id)}' and zt=0 order by xh asc");
            foreach (JObject item in nodes)
            {
                bool isLeaf = Convert.ToBoolean(item["isLeaf"]);
                string key = item["key"].ToString();
                if (!isLeaf)
                {
                    JArray _arr = zskTagNode(key);
                    if (_arr.Count > 0)
                    {
                        item.Add("children", _arr);
                    }
                    else
                    {
                        item["isLeaf"] = true;
                    }

                }
            }
            return nodes;
        }
        public string zskTagState()
        {
            try
            {
                // ty and delete act on the tag found by id and throw when there is none, which the
                // catch reports; save creates or edits a tag.
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                string type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();
                string id = ObjBody["id"] == null ? string.Empty : ObjBody["id"].ToString();
                dm_zsk_tagtype model = bDmzsktagtype.GetModel("000000", id);
                if (type == "ty")
                {
                    model.ty = !model.ty;
                    model.last_modified = DateTime.Now;
                    bDmzsktagtype.Update(model);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                }
                else if (type == "delete")
                {
                    model.zt = 1;
                    model.last_modified = DateTime.Now;
                    bDmzsktagtype.Update(model);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据删除完成";
                }
                else if (type == "save")
                {
                    bool add = false;
                    if (model == null)
                    {
                        model = new dm_zsk_tagtype();
                        model.yhid = "000000";
                        model.ty = false;
                        model.zt = 0;
                        add = true;
                    }
                    // pid is taken from the body when present; a new tag without pid keeps the
                    // model's default parent.
                    model.pid = ObjBody["pid"] == null ? model.pid : Convert.ToString(ObjBody["pid"]);
                    if (add)
                    {
                        // A new id is the largest numeric id in the whole table plus one, across
                        // every yhid and including deleted tags; when GetSingle returns null it
                        // starts at '1'.
                        object objnum = DbHelper.GetSingle($"select max(convert(int,id)) from {ConfigSetting._HT}.dbo.dm_zsk_tagtype");
                        if (objnum == null)
                        {
                            model.id = "1";
                        }
                        else
                        {
                            int num = Convert.ToInt32(objnum);
                            num++;
                            model.id = num.ToString();
                        }

                    }
                    model.mc = ObjBody["mc"] == null ? model.mc : Convert.ToString(ObjBody["mc"]);
                    // code is derived from the name with Tools.GetChineseSpell on every save.
                    model.code = Tools.GetChineseSpell(model.mc);
                    // xh keeps its stored value when missing or empty; isLeaf keeps its value when
                    // missing and otherwise must parse as a boolean.
                    model.xh = !(ObjBody["xh"] != null && !string.IsNullOrEmpty(ObjBody["xh"].ToString())) ? model.xh : Convert.ToInt32(ObjBody["xh"]);
                    model.isLeaf = ObjBody["isLeaf"] == null ? model.isLeaf : Convert.ToBoolean(ObjBody["isLeaf"]);
                    model.bz = ObjBody["bz"] == null ? model.bz : Convert.ToString(ObjBody["bz"]);
                    model.last_modified = DateTime.Now;
                    if (string.IsNullOrEmpty(model.mc))
                    {
                        _p.msg = "名称不能为空";
                    }
                    else
                    {
                        // Names must be unique across all other tags, deleted ones included.
                        List<dm_zsk_tagtype> List = bDmzsktagtype.GetModelFilter("000000", $" and id<>'{SqlValue(model.id)}' and mc='{SqlValue(model.mc)}'");
                        if (List.Count > 0)
                        {
                            _p.msg = "已有相同名称的数据存在";
                        }
                    }
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (add)//数据插入
                        {
                            bDmzsktagtype.Add(model);
                        }
                        else //数据更新      
                        {
                            bDmzsktagtype.Update(model);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        JObject result = JObject.Parse(JsonConvert.SerializeObject(model));
                        _p.result = result;
                    }
                }

            }
            catch (Exception s)
            {
                _p.msg = s.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion
    }
}
