/*
 * Handlers here parse a JSON body from _p.bodyinfo, check the operator's rights through
 * CheckOperator, load or create rows through the business objects, and return whatever
 * Tools.HttpBackObj makes of _p. dm_lb_xmmx, dm_lb_xmfz and dm_wtjd rows are saved, soft-deleted
 * by setting zt to 1, and read back with zt=0 filters. The dm_wtjd rows are served as a unit,
 * category and question tree whose key and title shape matches what wtjdSave returns. The face
 * handlers walk student rows that have a photo url, then register or refresh faces and store the
 * returned pid or model flag. facePlCreate unpacks an uploaded zip of photos, links each photo to
 * a student by name and number, and then starts a background task that registers the new faces.
 */
using AuthHelper;
using CoreDLL;
using CoreModels;
using DBCore;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using static HKISAPI.ISAPI;

namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in the concatenated SQL
        /// text: a'b becomes a''b. Null is returned unchanged, and string concatenation then treats
        /// it as an empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        #region 量表明细save
        /// <summary>
        /// Saves a JSON array of dm_lb_xmmx rows as one batch. Each element is validated, and its
        /// insert or update SQL is collected in arrList. The collected statements run in a single
        /// DbHelper.ExecuteSqlTran call, and only when no element produced a message.
        /// </summary>
        public string lbxmmxPlSave()
        {
            try
            {
                //参数
                JArray jb = JArray.Parse(_p.bodyinfo);

                //业务处理
                //存储sql相关
                ArrayList arrList = new ArrayList();
                // This runs before the loop, so the dm_lb edit right is checked once for the whole
                // array rather than per element.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", "edit");
                // Each element must be a JSON object. _p.msg doubles as the batch's error flag,
                // and a later failing element overwrites the message of an earlier one, so only
                // the last error is reported.
                foreach (JObject oj in jb)
                {
                    string lbid = oj["lbid"] == null ? string.Empty : oj["lbid"].ToString();
                    string xmid = oj["xmid"] == null ? string.Empty : oj["xmid"].ToString();
                    string pfxid = oj["pfxid"] == null ? string.Empty : oj["pfxid"].ToString();
                    dm_lb olb = bDmlb.GetModel(Czy.yhid, lbid);
                    dm_lb_xm oxm = bDmlbxm.GetModel(Czy.yhid, xmid);
                    if (olb != null && oxm != null)
                    {
                        // When no row comes back for pfxid, a new one is built under the loaded
                        // lbid and xmid with an id from Tools.GetTableid and zt 0. xznbs then
                        // switches the later SQL from UpdateSql to AddSql.
                        dm_lb_xmmx om = bDmlbxmmx.GetModel(Czy.yhid, pfxid);
                        bool xznbs = false;
                        if (om == null)
                        {
                            om = new dm_lb_xmmx();
                            om.yhid = Czy.yhid;
                            om.lbid = olb.lbid;
                            om.xmid = oxm.xmid;
                            om.pfxid = Tools.GetTableid(Czy.dwid);
                            om.zt = 0;
                            xznbs = true;
                        }
                        // xh falls back to 1 when absent, so the sentinel check below fires only
                        // if the client itself sends DefaultValue.DefaultValueForInt. fz falls
                        // back to the sentinel, so a missing fz is reported. Convert.ToInt32 on a
                        // non-numeric token throws, and the outer catch then ends the whole batch.
                        om.xh = oj["xh"] == null ? 1 : Convert.ToInt32(oj["xh"]);
                        om.qz = oj["qz"] == null ? string.Empty : Convert.ToString(oj["qz"]);
                        om.pfsm = oj["pfsm"] == null ? string.Empty : Convert.ToString(oj["pfsm"]);
                        om.fz = oj["fz"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(oj["fz"]);
                        om.bz = oj["bz"] == null ? string.Empty : Convert.ToString(oj["bz"]);
                        om.last_modified = DateTime.Now;
                        // Messages are appended with no separator, so several failures arrive as
                        // one run-on string.
                        StringBuilder sbinfo = new StringBuilder();
                        if (om.xh == DefaultValue.DefaultValueForInt)
                        {
                            sbinfo.Append("序号不能为空!");
                        }
                        if (om.fz == DefaultValue.DefaultValueForInt)
                        {
                            sbinfo.Append("分值不能为空!");
                        }
                        if (string.IsNullOrEmpty(om.pfsm))
                        {
                            sbinfo.Append("评分项不能为空!");
                        }
                        // fz may not exceed xmfz of the element's dm_lb_xm row. With xmfz 10, fz
                        // 10 passes and fz 12 adds the message.
                        if (om.fz > oxm.xmfz)
                        {
                            sbinfo.Append("分值不能超过该项的总分值!");
                        }
                        if (string.IsNullOrEmpty(sbinfo.ToString()))
                        {
                            if (xznbs)
                            {
                                // Only SQL text is collected here. Nothing reaches the database
                                // until the transaction after the loop.
                                arrList.Add(bDmlbxmmx.AddSql(om));
                            }
                            else
                            {
                                arrList.Add(bDmlbxmmx.UpdateSql(om));
                            }
                        }
                        else
                        {
                            _p.msg = sbinfo.ToString();
                        }
                    }
                    else
                    {
                        _p.msg = "无效的量表或项目信息";
                    }
                }
                // The batch runs only if at least one statement was collected and no element set a
                // message. An empty array, or any failing element, leaves _p.code unset and writes
                // nothing, so one bad element also holds back the valid ones.
                if (arrList.Count > 0 && string.IsNullOrEmpty(_p.msg))
                {
                    //采用事物批量提交
                    DbHelper.ExecuteSqlTran(arrList);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, the rights check or the transaction end up only as the
                // message. _p.code is not set on this path.
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 量表明细state
        /// <summary>
        /// Applies a state change to one dm_lb_xmmx row after confirming that its dm_lb and
        /// dm_lb_xm rows exist. Only type delete acts: it sets zt to 1 instead of removing the row,
        /// which hides the row from lbxmmxlist.
        /// </summary>
        public string lbxmmxState()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理
                //参数判断            
                string lbid = jb["lbid"] == null ? string.Empty : jb["lbid"].ToString();
                string xmid = jb["xmid"] == null ? string.Empty : jb["xmid"].ToString();
                string pfxid = jb["pfxid"] == null ? string.Empty : jb["pfxid"].ToString();
                string type = jb["type"] == null ? string.Empty : jb["type"].ToString();
                // Type delete requires the delete right. Any other type, including a missing one,
                // checks the edit right.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", type == "delete" ? type : "edit");
                dm_lb olb = bDmlb.GetModel(Czy.yhid, lbid);
                dm_lb_xm oxm = bDmlbxm.GetModel(Czy.yhid, xmid);
                if (olb != null && oxm != null)
                {
                    dm_lb_xmmx om = bDmlbxmmx.GetModel(Czy.yhid, pfxid);
                    if (om != null)
                    {
                        // A type other than delete matches no case, so the row is left unchanged
                        // and neither code nor message is set.
                        switch (type)
                        {
                            case "delete":
                                om.zt = 1;
                                om.last_modified = DateTime.Now;
                                bDmlbxmmx.Update(om);
                                _p.code = StatusCode._ok;
                                _p.msg = "量表评分项删除完成";
                                break;
                        }
                    }
                    else
                    {
                        _p.msg = "无效的量表评分项信息";
                    }
                }
                else
                {
                    _p.msg = "无效的量表或项目信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 量表明细list
        /// <summary>
        /// Lists the dm_lb_xmmx rows of one lbid and xmid that still have zt 0, ordered by xh, as a
        /// JArray in _p.result. Missing ids become empty strings and are compared as such in the
        /// filter.
        /// </summary>
        public string lbxmmxlist()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理
                //参数判断          
                string lbid = jb["lbid"] == null ? string.Empty : jb["lbid"].ToString();
                string xmid = jb["xmid"] == null ? string.Empty : jb["xmid"].ToString();
                // The database name comes from ConfigSetting._EDU, so the table is reached by a
                // three-part name.
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._EDU + ".dbo.dm_lb_xmmx where yhid='" + Czy.yhid + "' and lbid='" + EscapeSqlValue(lbid) + "' and xmid='" + EscapeSqlValue(xmid) + "' and zt=0 order by xh asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 量表评分save
        /// <summary>
        /// Creates or updates one dm_lb_xmfz row for a dm_lb row and returns the saved row as JSON.
        /// The row holds a band from fz1 to fz2 that must lie between 0 and the zf of the dm_lb
        /// row.
        /// </summary>
        public string lbpfSave()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理
                //参数判断            
                string lbid = jb["lbid"] == null ? string.Empty : jb["lbid"].ToString();
                string pgid = jb["pgid"] == null ? string.Empty : jb["pgid"].ToString();
                // An empty pgid is checked against the add right, and a given one against edit. A
                // pgid that matches no row still leads to an insert, and that insert uses a new
                // pgid from Tools.GetTableid rather than the one sent.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", string.IsNullOrEmpty(pgid) ? "add" : "edit");
                dm_lb olb = bDmlb.GetModel(Czy.yhid, lbid);
                if (olb != null)
                {
                    dm_lb_xmfz ofz = bDmlbxmfz.GetModel(Czy.yhid, pgid);
                    bool xznbs = false;
                    if (ofz == null)
                    {
                        ofz = new dm_lb_xmfz();
                        ofz.yhid = Czy.yhid;
                        ofz.lbid = olb.lbid;
                        ofz.pgid = Tools.GetTableid(Czy.dwid);
                        ofz.zt = 0;
                        xznbs = true;
                    }
                    // A missing fz1 or fz2 keeps the DefaultValueForInt sentinel, so the checks
                    // below can report it.
                    ofz.fz1 = jb["fz1"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(jb["fz1"]);
                    ofz.fz2 = jb["fz2"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(jb["fz2"]);
                    ofz.fzsm = jb["fzsm"] == null ? string.Empty : Convert.ToString(jb["fzsm"]);
                    ofz.jkjy = jb["jkjy"] == null ? string.Empty : Convert.ToString(jb["jkjy"]);
                    ofz.bz = jb["bz"] == null ? string.Empty : Convert.ToString(jb["bz"]);
                    ofz.last_modified = DateTime.Now;
                    StringBuilder sbinfo = new StringBuilder();
                    if (ofz.fz1 == DefaultValue.DefaultValueForInt)
                    {
                        sbinfo.Append("最小分值不能为空!");
                    }
                    if (ofz.fz2 == DefaultValue.DefaultValueForInt)
                    {
                        sbinfo.Append("最大分值不能为空!");
                    }
                    if (string.IsNullOrEmpty(ofz.fzsm))
                    {
                        sbinfo.Append("分值说明不能为空!");
                    }
                    // Worked case with zf 100: fz1 0 and fz2 20 pass, fz2 120 adds the zf message,
                    // and fz1 -5 adds the below-zero message. Only fz2 is compared with zf.
                    if (ofz.fz1 < 0 || ofz.fz2 < 0)
                    {
                        sbinfo.Append("分值不能小于0!");
                    }
                    if (ofz.fz2 > olb.zf)
                    {
                        sbinfo.Append("分值不能大于量表总分!");
                    }
                    if (string.IsNullOrEmpty(sbinfo.ToString()))
                    {

                        if (xznbs)
                        {
                            // Add and Update write immediately. lbxmmxPlSave, by contrast,
                            // collects SQL for one transaction.
                            bDmlbxmfz.Add(ofz);
                        }
                        else
                        {
                            bDmlbxmfz.Update(ofz);
                        }
                        // The model is serialized and re-parsed so the reply carries every
                        // property, including a newly made pgid that later edit and delete calls
                        // must send.
                        ObjResult = JObject.Parse(JsonConvert.SerializeObject(ofz));
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;
                    }
                    else
                    {
                        _p.msg = sbinfo.ToString();
                    }

                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 量表评分state
        /// <summary>
        /// Works like lbxmmxState but for dm_lb_xmfz rows, and only the dm_lb row is checked. Type
        /// delete sets zt to 1, so lbpflist stops returning the row. Other types change nothing and
        /// leave the code unset.
        /// </summary>
        public string lbpfState()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理
                //参数判断            
                string lbid = jb["lbid"] == null ? string.Empty : jb["lbid"].ToString();
                string pgid = jb["pgid"] == null ? string.Empty : jb["pgid"].ToString();
                string type = jb["type"] == null ? string.Empty : jb["type"].ToString();
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", type == "delete" ? type : "edit");
                dm_lb olb = bDmlb.GetModel(Czy.yhid, lbid);
                if (olb != null)
                {
                    dm_lb_xmfz ofz = bDmlbxmfz.GetModel(Czy.yhid, pgid);
                    if (ofz != null)
                    {
                        switch (type)
                        {
                            case "delete":
                                ofz.zt = 1;
                                ofz.last_modified = DateTime.Now;
                                bDmlbxmfz.Update(ofz);
                                _p.code = StatusCode._ok;
                                _p.msg = "量表评分删除完成";
                                break;
                        }
                    }
                    else
                    {
                        _p.msg = "无效的量表评分项信息";
                    }
                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 量表评分list
        /// <summary>
        /// Lists the zt 0 dm_lb_xmfz rows of one lbid ordered by fz1, so bands come back from the
        /// lowest lower bound upward.
        /// </summary>
        public string lbpflist()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理
                //参数判断          
                string lbid = jb["lbid"] == null ? string.Empty : jb["lbid"].ToString();
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._EDU + ".dbo.dm_lb_xmfz where yhid='" + Czy.yhid + "' and lbid='" + EscapeSqlValue(lbid) + "'  and zt=0 order by fz1 asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 问题集锦
        #region 问题集锦树型数据
        /// <summary>
        /// Builds a three-level tree of key, title and isLeaf nodes. The top level holds unit
        /// nodes, under each unit come the distinct wtfl values of its live dm_wtjd rows, and under
        /// each wtfl come the rows ordered by xh. One query runs per unit plus one per category, so
        /// 3 units with 2 categories each run 3 + 6 = 9 queries after the unit list.
        /// </summary>
        public string wtjdTree()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理  
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_wtjd", "browse");
                // where limits the unit list to this yhid. When Tools.GetDqid_xq returns a value,
                // where also keeps only dqid values that start with it.
                string where = " and yhid='" + Czy.yhid + "' ";
                string dqid = Tools.GetDqid_xq(Czy.czyjb, Czy.dqid);
                if (!string.IsNullOrEmpty(dqid))
                {
                    where += " and dqid like '" + dqid + "%'";
                }
                ArrResult = new JArray();
                // The operator's own unit is the first node. JArray.Merge with default settings
                // appends the units from arrcomdwList after it.
                JObject dwobj = new JObject {
                        { "value", Czy.dwid},
                        { "label", Czy.dwmc},
                        {"key",Czy.dwid },
                        {"title",Czy.dwmc},
                        {"dwjb",Czy.dwjb},
                        {"sjlx","dw" }
                };
                ArrResult.Add(dwobj);
                ArrResult.Merge(bDmdwdm.arrcomdwList(Czy.dwid, Czy.yhid, where));
                StringBuilder sbInfo = new StringBuilder();
                // An optional non-empty wtfl in the body narrows both the category query and the
                // question query, so each unit then holds at most that one category.
                if (jb["wtfl"] != null)
                {
                    if (!string.IsNullOrEmpty(jb["wtfl"].ToString()))
                    {
                        sbInfo.Append(" and wtfl='" + EscapeSqlValue(jb["wtfl"].ToString()) + "'");
                    }
                }
                // Every node, including those from arrcomdwList, must carry a key, whose value is
                // used as dwid in both queries. A node without a key throws, and the whole tree
                // request fails with that message.
                foreach (JObject item in ArrResult)
                {
                    //问题分类
                    JArray arrwtfl = DbHelper.QueryArr("select distinct wtfl as title,wtfl as [key],convert(bit,0) as isLeaf from " + ConfigSetting._EDU + ".dbo.dm_wtjd where yhid='" + Czy.yhid + "' and dwid='" + EscapeSqlValue(item["key"].ToString()) + "' and zt=0" + sbInfo.ToString());
                    //分类下的问题
                    foreach (JObject itemx in arrwtfl)
                    {
                        // Categories are cast to bit 0 and questions to bit 1 so that isLeaf comes
                        // out as false and true in the JSON. A category's key is the wtfl text
                        // itself, and the question query filters on that text.
                        string wtfl = itemx["key"].ToString();
                        JArray arrwt = DbHelper.QueryArr("select wtid as [key],wtlr as title,wtda,xh,convert(bit,1) as isLeaf from " + ConfigSetting._EDU + ".dbo.dm_wtjd where yhid='" + Czy.yhid + "' and wtfl='" + EscapeSqlValue(wtfl) + "' and dwid='" + EscapeSqlValue(item["key"].ToString()) + "' and zt=0" + sbInfo.ToString() + " order by xh asc");
                        // Children are attached in place. These JObjects are the same instances
                        // held by ArrResult, so the nesting shows up in _p.result without a copy.
                        itemx.Add("children", arrwt);
                    }

                    item.Add("children", arrwtfl);
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion
        #region 问题集锦save
        /// <summary>
        /// Creates or updates one dm_wtjd row. A new row is stamped with the operator's unit, name,
        /// ryid and the current time. The reply adds key and title so it has the same shape as a
        /// question node from wtjdTree.
        /// </summary>
        public string wtjdSave()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_wtjd", "edit");
                string wtid = jb["wtid"] == null ? string.Empty : jb["wtid"].ToString();
                // A wtid that matches no row, or an absent one, gives a new row with a fresh wtid
                // from Tools.GetTableid.
                dm_wtjd om = bDmwtjd.GetModel(Czy.yhid, wtid);
                bool xznbs = false;
                if (om == null)
                {
                    om = new dm_wtjd();
                    om.yhid = Czy.yhid;
                    om.wtid = Tools.GetTableid(Czy.dwid);
                    om.dwid = Czy.dwid;
                    om.zt = 0;
                    om.cjrq = DateTime.Now;
                    om.cjr = Czy.xm;
                    om.cjrid = Czy.ryid;
                    xznbs = true;
                }
                // xh falls back to the sentinel here, so unlike lbxmmxPlSave a missing xh is
                // reported.
                om.wtfl = jb["wtfl"] == null ? string.Empty : Convert.ToString(jb["wtfl"]);
                om.xh = jb["xh"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(jb["xh"]);
                om.wtlr = jb["wtlr"] == null ? string.Empty : Convert.ToString(jb["wtlr"]);
                om.wtda = jb["wtda"] == null ? string.Empty : Convert.ToString(jb["wtda"]);
                om.bz = jb["bz"] == null ? string.Empty : Convert.ToString(jb["bz"]);
                om.last_modified = DateTime.Now;
                StringBuilder sbInfo = new StringBuilder();
                // New rows take the operator's dwid and so pass this check. An existing row from
                // another unit is refused, so operators can change only their own unit's
                // questions.
                if (om.dwid != Czy.dwid)
                {
                    sbInfo.Append("非本单位数据不能操作");
                }
                if (string.IsNullOrEmpty(om.wtda))
                {
                    sbInfo.Append("问题答案不能为空!");
                }
                if (string.IsNullOrEmpty(om.wtfl))
                {
                    sbInfo.Append("问题分类，学生安全/学校教育不能为空!");
                }
                if (string.IsNullOrEmpty(om.wtid))
                {
                    sbInfo.Append("wtid不能为空!");
                }
                if (string.IsNullOrEmpty(om.wtlr))
                {
                    sbInfo.Append("问题内容不能为空!");
                }
                if (om.xh == DefaultValue.DefaultValueForInt)
                {
                    sbInfo.Append("序号不能为空!");
                }
                if (string.IsNullOrEmpty(sbInfo.ToString()))
                {
                    if (xznbs)
                    {
                        bDmwtjd.Add(om);
                    }
                    else
                    {
                        bDmwtjd.Update(om);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(om));
                    // key carries wtid and title carries wtlr, matching the [key] and title
                    // columns of wtjdTree's question query.
                    ObjResult.Add("key", om.wtid);
                    ObjResult.Add("title", om.wtlr);
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = sbInfo.ToString();
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion
        #region 问题集锦删除数据
        /// <summary>
        /// Soft-deletes one dm_wtjd row of the operator's own unit by setting zt to 1. Rows of
        /// other units are refused, an unknown wtid gives an error message, and types other than
        /// delete change nothing and set no code.
        /// </summary>
        public string wtjdState()
        {
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);

                //业务处理
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_wtjd", (string)jb["type"] == "delete" ? "delete" : "edit");
                // The rights check above reads type with an explicit string cast, which yields
                // null when type is missing, so a missing type checks the edit right. type is read
                // again here for the switch.
                string wtid = jb["wtid"] == null ? string.Empty : jb["wtid"].ToString();
                dm_wtjd om = bDmwtjd.GetModel(Czy.yhid, wtid);
                string type = jb["type"] == null ? string.Empty : jb["type"].ToString();

                if (om != null)
                {
                    if (om.dwid != Czy.dwid)
                    {
                        _p.msg = "非本单位数据不能操作";
                    }
                    else
                    {
                        switch (type)
                        {
                            case "delete":
                                om.zt = 1;
                                om.last_modified = DateTime.Now;
                                bDmwtjd.Update(om);
                                _p.code = StatusCode._ok;
                                _p.msg = "数据删除完成";
                                break;
                        }
                    }

                }
                else
                {
                    _p.msg = "无效的文件信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion
        #endregion

        /// <summary>
        /// Runs a batch face job over the operator's students selected from vw_xx_xsxx. modelUpdate
        /// calls faceModel for students that already have a pid and sets model when it succeeds.
        /// modelCreate calls xsFaceAdd for students without a pid and stores the pid it returns.
        /// Each student runs in its own try, so a failure is counted and the loop goes on.
        /// </summary>
        public string facePlState()
        {//人脸处理
            try
            {
                //参数
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_face", "edit");
                JObject jb = JObject.Parse(_p.bodyinfo);
                //相关对象
                string yhid = Czy.yhid;
                string dwid = Czy.dwid;
                //业务处理
                string bjid = jb["bjid"] == null ? string.Empty : jb["bjid"].ToString();
                string njid = jb["njid"] == null ? string.Empty : jb["njid"].ToString();
                string type = jb["type"] == null ? string.Empty : jb["type"].ToString();
                StringBuilder sbInfo = new StringBuilder();
                // The unit filter is always added. njid and bjid are added only when non-empty, so
                // a body without them covers the whole unit.
                sbInfo.Append(" and dwid='" + Czy.dwid + "'");
                if (!string.IsNullOrEmpty(njid))
                {
                    sbInfo.Append(" and njid='" + EscapeSqlValue(njid) + "'");
                }
                if (!string.IsNullOrEmpty(bjid))
                {
                    sbInfo.Append(" and bjid='" + EscapeSqlValue(bjid) + "'");
                }
                // fileurl values are relative paths with forward slashes. They are converted to
                // platform separators and resolved against the process working directory, so the
                // File.Exists checks depend on where the process was started.
                string currentDir = Directory.GetCurrentDirectory();
                DataTable dt = new DataTable();
                // sl counts students whose call succeeded and sbl counts rows that threw. Rows
                // skipped for a missing student, pid or file, or whose call returned false or
                // empty, add to neither. With 10 rows, 6 successes, 1 exception and 3 missing
                // files, the message reports 6 and 1.
                int sl = 0, sbl = 0;
                // A type other than the two cases runs no query, leaves the empty DataTable, and
                // sets neither code nor message.
                switch (type)
                {
                    case "modelUpdate":
                        #region 批量刷新最新学生模型
                        {
                            // The view already requires pid, fdid and fileurl. Each row is
                            // reloaded as a sj_xx_xsxx model, and the pid and fileurl checks are
                            // repeated against it.
                            dt = DbHelper.Query("select * from " + ConfigSetting._EDU + ".dbo.vw_xx_xsxx where 1=1 " + sbInfo.ToString() + " and pid is not null and fdid is not null and fileurl is not null order by njid,bjid,xh asc").Tables[0];
                            foreach (DataRow dr in dt.Rows)
                            {
                                try
                                {
                                    sj_xx_xsxx osj = bSjxxxsxx.GetModel(yhid, dr["xsid"].ToString());
                                    if (osj != null)
                                    {
                                        if (!string.IsNullOrEmpty(osj.pid) && !string.IsNullOrEmpty(dr["fileurl"].ToString()))
                                        {
                                            {
                                                // A missing dm_xx_njxx row leaves onj null. Reading
                                                // onj.mid then throws, and the student counts in
                                                // sbl.
                                                dm_xx_njxx onj = bDmxxnjxx.GetModel(yhid, osj.njid);
                                                string path = Path.Combine(currentDir, dr["fileurl"].ToString().Replace('/', Path.DirectorySeparatorChar));
                                                if (File.Exists(path))
                                                {
                                                    // faceModel receives the student's yhid, the mid of
                                                    // the njid row, fdid and pid. Only a true result
                                                    // sets model and saves the student.
                                                    bool res = faceModel(osj.yhid, onj.mid, osj.fdid, osj.pid);
                                                    if (res)
                                                    {
                                                        osj.model = true;
                                                        bSjxxxsxx.Update(osj);
                                                        sl++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    sbl++;
                                    continue;
                                }
                            }
                            _p.msg = "处理完成,成功" + sl.ToString() + "条,失败" + sbl.ToString() + "条";
                            _p.code = StatusCode._ok;
                            break;
                        }
                        #endregion
                    case "modelCreate":
                        #region 批量刷新学生人脸
                        {
                            // This mirrors modelUpdate: the view must report pid as null, and the
                            // reloaded model is checked again for an empty pid. Students already
                            // holding a pid are therefore not added again.
                            dt = DbHelper.Query("select * from " + ConfigSetting._EDU + ".dbo.vw_xx_xsxx where 1=1 " + sbInfo.ToString() + " and pid is null and fdid is not null and fileurl is not null order by njid,bjid,xh asc").Tables[0];
                            foreach (DataRow dr in dt.Rows)
                            {
                                try
                                {
                                    sj_xx_xsxx osj = bSjxxxsxx.GetModel(yhid, dr["xsid"].ToString());
                                    if (osj != null)
                                    {
                                        if (string.IsNullOrEmpty(osj.pid) && !string.IsNullOrEmpty(dr["fileurl"].ToString()))
                                        {
                                            {
                                                dm_xx_njxx onj = bDmxxnjxx.GetModel(yhid, osj.njid);
                                                string path = Path.Combine(currentDir, dr["fileurl"].ToString().Replace('/', Path.DirectorySeparatorChar));
                                                if (File.Exists(path))
                                                {
                                                    {
                                                        // xsFaceAdd receives the relative fileurl, not the
                                                        // resolved path. A non-empty pid is stored on the
                                                        // student, so a later modelCreate run skips that
                                                        // student.
                                                        string pid = xsFaceAdd(osj.yhid, onj.mid, osj.fdid, dr["fileurl"].ToString(), osj.xsid);
                                                        if (!string.IsNullOrEmpty(pid))
                                                        {
                                                            osj.pid = pid;
                                                            bSjxxxsxx.Update(osj);
                                                            sl++;
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    sbl++;
                                    continue;
                                }
                            }
                            _p.msg = "处理完成,成功" + sl.ToString() + "条,失败" + sbl.ToString() + "条";
                            _p.code = StatusCode._ok;
                            break;
                        }
                        #endregion
                }
                // The DataTable is disposed whether or not a case filled it. An exception thrown
                // before this line skips the disposal.
                dt.Dispose();
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Static upload endpoint with no instance state: it builds its own _p, authenticates from
        /// the HttpRequest and loads the operator with bDmqxglczy.LoadCzy before checking the
        /// dm_face edit right. The zip is saved through FileUploadSave. Its callback unpacks the
        /// zip, matches each photo to a student of bjid and writes file rows. It then starts an
        /// unawaited task that registers faces for that bjid.
        /// </summary>
        public static string facePlCreate(IFormFile file, HttpRequest _hr)
        {
            defaultParame _p = new defaultParame();
            try
            {
                _p._hr = _hr;
                //登录操作员的人脸采集权限
                defaultParame login = AuthCheck.loginAuthorCheck(_hr);
                loginCzy Czy = bDmqxglczy.LoadCzy(login.author.yhid, login.author.userid);
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_face", "edit");
                #region 学生数据
                try
                {
                    if (file == null || file.Length == 0)
                    {
                        _p.msg = "没有接收到文件";
                    }
                    else
                    {
                        string currentDir = Directory.GetCurrentDirectory();
                        // root and folder come from the query string and default to files and zip.
                        // bjid has no default: an absent one becomes null, EscapeSqlValue passes
                        // it through, and the filters then compare against an empty string.
                        string root = string.IsNullOrEmpty(_p._hr.Query["root"]) ? "files" : (string)_p._hr.Query["root"];
                        string folder = string.IsNullOrEmpty(_p._hr.Query["folder"]) ? "zip" : (string)_p._hr.Query["folder"];
                        string extendName = Path.GetExtension(file.FileName);
                        string bjid = _p._hr.Query["bjid"];
                        string yhid = Czy.yhid;
                        string dwid = Czy.dwid;
                        // The saved name is prefixed with a new GUID in N form plus an underscore.
                        // The callback receives the saved file's details as JSON and reads its
                        // url.
                        FileUploadSave(file, root, Guid.NewGuid().ToString("N") + "_", folder, extendName, (info) =>
                        {
                            // GBK is not built into .NET Core, so the code-page provider must be
                            // registered before Encoding.GetEncoding("GBK") below.
                            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                            JObject oj = JObject.Parse(info);
                            string url = oj["url"].ToString();
                            string zippath = Path.Combine(currentDir, url.Replace('/', Path.DirectorySeparatorChar));
                            // The extraction folder always lies under files/zip/Temp, named after
                            // the zip without its extension, whatever root and folder were given.
                            // It is removed recursively after the loop.
                            string tempzippath = Path.Combine(currentDir, "files", "zip", "Temp", Path.GetFileNameWithoutExtension(zippath));
                            if (!Directory.Exists(tempzippath))
                            {
                                Directory.CreateDirectory(tempzippath);
                            }
                            // Entry names are decoded as GBK, and the final true overwrites files
                            // left in the folder by an earlier extraction.
                            ZipFile.ExtractToDirectory(zippath, tempzippath, Encoding.GetEncoding("GBK"), true);
                            List<FileInfo> Files = Tools.GetFilesByDir(tempzippath);
                            //循环检测每张人脸并写入
                            string path1 = Path.Combine(currentDir, "files", "XSXX");
                            Directory.CreateDirectory(path1);

                            // Each photo is handled in its own try. A failure is logged with the
                            // file name under facePlCreate, and the loop moves to the next file.
                            foreach (FileInfo fi in Files)
                            {
                                try
                                {
                                    //copy到学生存储目录下
                                    string houzhui = Path.GetExtension(fi.Name);
                                    string fname = fi.Name;
                                    string fullname = fi.FullName;
                                    // A name must look like name_number or name-number plus an
                                    // extension. abc-12.jpg becomes abc_12.jpg, splits into abc
                                    // and 12.jpg, and removing .jpg leaves 12. A name with neither
                                    // separator has no second part, so it throws and is logged.
                                    string[] fnameArr = fname.Replace("-", "_").Split('_');
                                    string xm = fnameArr[0];//获取姓名
                                    string xhs = fnameArr[1].Replace(houzhui, "");//获取学号
                                    // The photo is moved into files/XSXX, overwriting any file of
                                    // the same name, before the student lookup. Files with no
                                    // matching student are therefore still moved.
                                    File.Move(fullname, Path.Combine(path1, fname), true);
                                    #region 数据库写入
                                    ArrayList arrlist = new ArrayList();
                                    // Students are matched by bjid, xm and xh together. When
                                    // several match, only the first is linked.
                                    List<sj_xx_xsxx> Xsxx = bSjxxxsxx.GetModelFilter(yhid, " and bjid='" + EscapeSqlValue(bjid) + "' and xm='" + EscapeSqlValue(xm) + "' and xh='" + EscapeSqlValue(xhs) + "'");
                                    if (Xsxx.Count > 0)
                                    {
                                        sj_xx_xsxx ox = Xsxx[0];
                                        //文件写入
                                        sj_files_url ou = new sj_files_url();
                                        ou.yhid = yhid;
                                        ou.fileid = Tools.GetTableid(dwid);
                                        ou.dwid = dwid;
                                        ou.zt = 0;
                                        ou.last_modified = DateTime.Now;
                                        //文件归属
                                        ou.dyb = "sj_xx_xsxx";
                                        ou.dybid = ox.xsid;
                                        //文件属性
                                        ou.filetype = houzhui;
                                        ou.filename = fname;
                                        // The size text uses the largest unit the length reaches
                                        // and keeps two decimals: 500 bytes gives 500.00B, 1536
                                        // gives 1.50Kb and 2097152 gives 2.00Mb.
                                        decimal s = fi.Length >= (1024 * 1024) ? fi.Length / (1024m * 1024m) : fi.Length >= 1024 ? (fi.Length / 1024m) : fi.Length;
                                        string mk = fi.Length >= (1024 * 1024) ? "Mb" : fi.Length >= 1024 ? "Kb" : "B";
                                        string ssize = s.ToString("0.00") + mk;
                                        ou.filesize = ssize;
                                        // The url uses forward slashes, like the fileurl values
                                        // that facePlState and the background task below resolve
                                        // against the working directory.
                                        ou.fileurl = "files/XSXX/" + fname;
                                        ou.last_modified = DateTime.Now;
                                        arrlist.Add(bSjfilesurl.AddSql(ou));
                                        // rlcj is written only when it changes, so replacing an
                                        // existing photo adds no student update.
                                        if (!ox.rlcj)
                                        {
                                            ox.rlcj = true;
                                            ox.last_modified = DateTime.Now;
                                            arrlist.Add(bSjxxxsxx.UpdateSql(ox));
                                        }
                                        // After the new file row is added, every other
                                        // sj_files_url row for this student is deleted, so each
                                        // student keeps only the newest photo record. All
                                        // collected statements commit together.
                                        arrlist.Add("delete " + ConfigSetting._EDU + ".dbo.sj_files_url where yhid='" + ou.yhid + "' and dyb='sj_xx_xsxx' and dybid='" + ou.dybid + "' and fileid<>'" + ou.fileid + "'");
                                        DbHelper.ExecuteSqlTran(arrlist);
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    LogWrite.LogCreate(fi.Name + "：" + ex.Message.ToString(), "facePlCreate");
                                    continue;
                                }
                            }
                            //删除临时文件
                            if (File.Exists(zippath))
                            {
                                File.Delete(zippath);
                            }
                            // Removes the temporary folder recursively. The uploaded zip was
                            // deleted just before this.
                            Directory.Delete(tempzippath, true);
                            // new Task plus Start runs the registration on the thread pool without
                            // awaiting it, so the reply can return first. Exceptions are dropped
                            // per student, and no counts are kept.
                            Task t = new Task(() =>
                            {
                                #region 人脸接口刷新最新数据
                                {
                                    // Same selection as modelCreate in facePlState, limited to
                                    // bjid, so only students of the uploaded bjid that still lack
                                    // a pid are registered.
                                    DataTable dt = DbHelper.Query("select * from " + ConfigSetting._EDU + ".dbo.vw_xx_xsxx where 1=1 and bjid='" + EscapeSqlValue(bjid) + "' and pid is null and fdid is not null and fileurl is not null order by njid,bjid,xh asc").Tables[0];
                                    foreach (DataRow dr in dt.Rows)
                                    {
                                        try
                                        {
                                            sj_xx_xsxx osj = bSjxxxsxx.GetModel(yhid, dr["xsid"].ToString());
                                            if (osj != null)
                                            {
                                                if (string.IsNullOrEmpty(osj.pid) && !string.IsNullOrEmpty(dr["fileurl"].ToString()))
                                                {
                                                    {
                                                        dm_xx_njxx onj = bDmxxnjxx.GetModel(yhid, osj.njid);
                                                        string path = Path.Combine(currentDir, dr["fileurl"].ToString().Replace('/', Path.DirectorySeparatorChar));
                                                        if (File.Exists(path))
                                                        {
                                                            string pid = xsFaceAdd(osj.yhid, onj.mid, osj.fdid, dr["fileurl"].ToString(), osj.xsid);
                                                            if (!string.IsNullOrEmpty(pid))
                                                            {
                                                                osj.pid = pid;
                                                                bSjxxxsxx.Update(osj);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                #endregion
                            });
                            t.Start();

                        });
                        // These are set once FileUploadSave returns without throwing. The face
                        // registration task may still be running at that point.
                        _p.code = StatusCode._ok;
                        _p.msg = "上传完成，已转入后台处理";

                    }
                }
                catch (Exception ex)
                {
                    // This inner catch covers saving and unpacking. The outer catch below covers
                    // the login and rights checks.
                    _p.msg = ex.Message.ToString();
                }
                #endregion
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
    }
}
