/*
 * Serves requests that list dm_dwdm records and maintain the dm_dw_bmdm and dm_dw_rydm rows under
 * one dwid. Each public method follows the same path: it parses the JSON in _p.bodyinfo, runs
 * CheckOperator.AppCheckOperator, loads the dm_dwdm record for the requested dwid (or Czy.dwid),
 * writes _p.code, _p.msg and _p.result, and returns Tools.HttpBackObj(_p). Any exception is
 * caught, and its message goes into _p.msg. The save and state methods remove rows by setting zt =
 * 1, and the readers only select zt = 0 rows. The recursive helpers arrbmlist, arrrylist and
 * arrbmryList turn the bmid_f and ryid_f parent links into the nested key/title/isLeaf/children
 * arrays that the list methods return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AuthHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DBCore;
using CoreModels;
using CoreDLL;
using OtherHelper;

namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static string SqlValue(string value)
        {
            // Doubles every single quote so the value can sit inside a '...' SQL literal, for
            // example a'b becomes a''b. Null is returned as null, which string concatenation then
            // treats as empty text.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 搜索企业列表
        /// </summary>
        /// <returns></returns>
        public string dwdmSearch()
        {
            try
            {
                // The permission check runs before the body is parsed, so it applies no matter
                // what the request contains.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", "browse");
                JObject jodata = JObject.Parse(_p.bodyinfo);
                // The page number defaults to 1 and the page size to 15 when the key is missing.
                // Non-numeric text makes Convert.ToInt32 throw, and that message is what the
                // caller gets back.
                _current = jodata["current"] == null ? 1 : Convert.ToInt32(jodata["current"].ToString());
                _pageSize = jodata["pageSize"] == null ? 15 : Convert.ToInt32(jodata["pageSize"].ToString());
                StringBuilder sbwhere = new StringBuilder();
                // The zt = 0 clause is always present. Each optional clause below begins with "
                // and " so it can be appended after it.
                sbwhere.Append(" and zt = 0 ");
                if (jodata["yhid"] != null)
                {
                    if (!string.IsNullOrEmpty(jodata["yhid"].ToString()))
                    {
                        // The value is escaped twice and its delimiters are written as two quotes,
                        // so O'Neil is emitted as ''O''''Neil''. The same scheme is used for dwmc
                        // and dwxz. A present but empty value adds no clause.
                        sbwhere.Append(" and yhid =''" + SqlValue(SqlValue(jodata["yhid"].ToString())) + "''");
                    }
                }
                if (jodata["dwmc"] != null)
                {
                    if (!string.IsNullOrEmpty(jodata["dwmc"].ToString()))
                    {
                        // dwmc is a substring match, since the escaped text is wrapped in % on
                        // both sides.
                        sbwhere.Append(" and dwmc like ''%" + SqlValue(SqlValue(jodata["dwmc"].ToString())) + "%''");
                    }
                }
                if (jodata["dwxz"] != null)
                {
                    if (!string.IsNullOrEmpty(jodata["dwxz"].ToString()))
                    {
                        sbwhere.Append(" and dwxz =''" + SqlValue(SqlValue(jodata["dwxz"].ToString())) + "''");
                    }
                }
                // PagerSearch gets dwid as the primary key, the column list, a table name
                // qualified with the ConfigSetting._US prefix, and an ordering by dwjb and then
                // dqid.
                string primary = "dwid";
                string fields = "yhid,dwid,dwmc,dwxz,dwlb,zzjhdm,txdz,lxr,lxr_dh,lng,lat,dqid";
                string tabname = ConfigSetting._US + ".dbo.dm_dwdm";
                string strOder = " order by dwjb asc,dqid asc";
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, primary, fields, tabname, sbwhere.ToString(), strOder);
                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception ex)
            {
                // Only the message is set here. _p.code keeps whatever value it had before the
                // exception.
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 获取部门列表
        /// </summary>
        /// <returns></returns>
        public string bmlistLoad()
        {
            try
            {
                JObject jodata = JObject.Parse(_p.bodyinfo);
                // Falls back to the operator's own dwid only when the key is absent. A key sent
                // with an empty value is used as it is.
                string _dwid = jodata["dwid"] == null ? Czy.dwid : jodata["dwid"].ToString();
                dm_dwdm dwobj = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (dwobj != null)
                {
                    // "-1" is the bmid_f value that marks top-level rows, so the tree is built
                    // from the root.
                    ArrResult = arrbmlist(dwobj.yhid,_dwid, "-1");
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ArrResult;
                }
                else
                {
                    _p.msg = "未找到单位信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 递归获取部门信息
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dwid"></param>
        /// <param name="bmid"></param>
        /// <returns></returns>
        public static JArray arrbmlist(string yhid, string dwid, string bmid)
        {
            // Selects the zt = 0 children of bmid and aliases bmid as key. title is bmmc, with a
            // suffix added when ty = 1. Every column is also returned. Each row then triggers
            // another query for its own children, so a tree of N rows costs N + 1 queries.
            // bminfoSave refuses parent changes that would create a loop, and this recursion
            // depends on that to end.
            JArray arrResult = DbHelper.QueryArr("select bmid as [key],case when ty=1 then bmmc+'[停用]' else bmmc end as title,* from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where zt=0 and yhid='" + SqlValue(yhid) + "' and dwid='" + SqlValue(dwid) + "' and bmid_f='" + SqlValue(bmid) + "'");
            foreach (JObject joItem in arrResult)
            {
                JArray arrBm = arrbmlist(yhid, dwid, joItem["bmid"].ToString());
                // Example: A with bmid_f = -1 and B with bmid_f = A gives A with isLeaf false and
                // children [B]. B gets isLeaf true and no children key at all.
                joItem.Add("isLeaf", arrBm.Count > 0 ? false : true);
                if (arrBm.Count > 0)
                {
                    joItem.Add("children", arrBm);
                }
            }
            return arrResult;
        }
        /// <summary>
        /// 部门信息保存
        /// </summary>
        /// <returns></returns>
        public string bminfoSave()
        {
            try
            {
                JObject jodata = JObject.Parse(_p.bodyinfo);
                string bmid = jodata["bmid"] == null ? string.Empty : jodata["bmid"].ToString();
                string _dwid = jodata["dwid"] == null ? Czy.dwid : jodata["dwid"].ToString();
                // An empty bmid needs add permission and any other value needs edit, but the add
                // or update decision itself is made later by the lookup result.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_bmdm", string.IsNullOrEmpty(bmid) ? "add" : "edit");
                dm_dwdm dwobj = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (dwobj != null)
                {
                    // Any bmid that finds no row under this dwid, not only an empty one, leads to
                    // an add with a freshly generated bmid.
                    dm_dw_bmdm bmobj = bDmdwbmdm.GetModel(Czy.yhid, bmid, dwobj.dwid);
                    bool isadd = false;
                    if (bmobj == null)
                    {
                        bmobj = new dm_dw_bmdm();
                        bmobj.bmid = Tools.GetTableid(string.Empty);
                        bmobj.yhid = Czy.yhid;
                        bmobj.ty = 0;
                        bmobj.dwid = dwobj.dwid;
                        bmobj.zt = 0;
                        bmobj.cjrq = DateTime.Now;
                        bmobj.cjr = Czy.xm;
                        bmobj.cjrid = Czy.ryid;
                        isadd = true;
                    }
                    // These fields are set on both add and edit. An edit request without bmid_f
                    // sets the row back to top level ("-1").
                    bmobj.bmid_f = jodata["bmid_f"] == null ? "-1" : Convert.ToString(jodata["bmid_f"]);
                    bmobj.bmmc = jodata["bmmc"] == null ? string.Empty : Convert.ToString(jodata["bmmc"]);
                    bmobj.bmxx = jodata["bmxx"] == null ? string.Empty : Convert.ToString(jodata["bmxx"]);
                    bmobj.bz = jodata["bz"] == null ? string.Empty : Convert.ToString(jodata["bz"]);
                    bmobj.last_modified = DateTime.Now;
                    // Looks for another row in the same dwid with the same bmmc. The bmid<> clause
                    // stops a row from matching itself on edit.
                    List<dm_dw_bmdm> ldmbm = bDmdwbmdm.GetModelFilter(Czy.yhid, " and dwid='" + SqlValue(_dwid) + "' and bmmc='" + SqlValue(bmobj.bmmc) + "' and bmid<>'" + SqlValue(bmobj.bmid) + "'");
                    // Checks run in this order, and the first failure fixes the message returned.
                    if (ldmbm.Count > 0)
                    {
                        _p.msg = "已有相同名称的部门存在";
                    }
                    else if (!dwobj.syzt)
                    {
                        _p.msg = "企业已停用,不能维护";
                    }
                    else if (bmobj.dwid != Czy.dwid && dwobj.dwid_f != Czy.dwid)
                    {
                        _p.msg = "非本企业或上级管理企业不能操作";
                    }
                    else if (bmobj.bmid_f == bmobj.bmid || arrbmlist(bmobj.yhid, bmobj.dwid, bmobj.bmid).SelectTokens("$..bmid").Any(t => t.ToString() == bmobj.bmid_f))
                    {
                        _p.msg = "上级部门不能是本部门或下级部门";
                    }
                    // Saves only when none of the checks above set _p.msg.
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (isadd)
                        {
                            bDmdwbmdm.Add(bmobj);
                        }
                        else
                        {
                            bDmdwbmdm.Update(bmobj);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        // Returns the saved model by serializing it and parsing the JSON back into
                        // a JObject.
                        _p.result = JObject.Parse(JsonConvert.SerializeObject(bmobj));
                    }
                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 部门状态变更
        /// </summary>
        /// <returns></returns>
        public string bmState()
        {
            try
            {
                JObject jodata = JObject.Parse(_p.bodyinfo);
                string _bmid = jodata["bmid"] == null ? string.Empty : jodata["bmid"].ToString();
                string _dwid = jodata["dwid"] == null ? Czy.dwid : jodata["dwid"].ToString();
                string _type = jodata["type"] == null ? string.Empty : jodata["type"].ToString();
                // Only the "delete" type needs delete permission. "ty", "download", "copy" and any
                // other value are checked as edit.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_bmdm", _type == "delete" ? "delete" : "edit");
                dm_dwdm dwobj = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (dwobj != null)
                {
                    // Here the dwid ownership check comes before the syzt check, the opposite of
                    // bminfoSave, so an operator outside the dwid sees that message first.
                    if (dwobj.dwid != Czy.dwid && dwobj.dwid_f != Czy.dwid)
                    {
                        _p.msg = "非本企业或上级管理企业不能操作";
                    }
                    else if (!dwobj.syzt)
                    {
                        _p.msg = "企业已停用,不能维护";
                    }
                    else
                    {
                        // Looked up for every type, but only "delete" and "ty" use it.
                        dm_dw_bmdm bmobj = bDmdwbmdm.GetModel(Czy.yhid, _bmid, dwobj.dwid);
                        // A type matching no case changes nothing and leaves _p.code and _p.msg as
                        // they were.
                        switch (_type)
                        {
                            case "delete":
                                if (bmobj == null)
                                {
                                    _p.msg = "无效的部门信息";
                                    break;
                                }
                                // Soft delete: the row stays, and the zt = 0 filters hide it. Its
                                // child rows are not changed, but arrbmlist walks from the root
                                // through zt = 0 rows only, so it no longer reaches them.
                                bmobj.zt = 1;
                                bmobj.last_modified = DateTime.Now;
                                bDmdwbmdm.Update(bmobj);
                                _p.code = StatusCode._ok;
                                _p.msg = "部门删除完成";
                                break;
                            case "ty":
                                if (bmobj == null)
                                {
                                    _p.msg = "无效的部门信息";
                                    break;
                                }
                                // Toggles ty: 0 becomes 1, and any other value becomes 0.
                                bmobj.ty = bmobj.ty == 0 ? Convert.ToByte(1) : Convert.ToByte(0);
                                bmobj.last_modified = DateTime.Now;
                                bDmdwbmdm.Update(bmobj);
                                _p.code = StatusCode._ok;
                                _p.msg = "状态变更完成";
                                _p.result = JObject.Parse(JsonConvert.SerializeObject(bmobj));
                                break;
                            case "download":
                                // Copies the zt = 0, ty = 0 rows of bz_dwbm whose hyfl equals the
                                // yhzfl of the operator's dm_yhz into this dwid. bmid and bmid_f
                                // are kept, so the tree shape carries over. Skipping bmids already
                                // present means a repeated download inserts only missing rows.
                                dm_yhz yhzobj = bDmyhz.GetModel(Czy.yhid);
                                if (yhzobj != null)
                                {
                                    DbHelper.ExecuteSql("insert into " + ConfigSetting._US + ".dbo.dm_dw_bmdm select '" + dwobj.yhid + "' as yhid,bmid,bmid_f,bmmc,bmxx,ty,bz,'" + dwobj.dwid + "' as dwid,0 as zt,GETDATE() as cjrq,'" + Czy.xm + "' as cjr,'" + Czy.ryid + "' as cjrid,GETDATE() as last_modified from " + ConfigSetting._US + ".dbo.bz_dwbm where hyfl='" + yhzobj.yhzfl + "' and zt=0 and ty=0 and bmid not in (select bmid from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where yhid='" + dwobj.yhid + "' and dwid='" + dwobj.dwid + "')");
                                    _p.code = StatusCode._ok;
                                    _p.msg = "数据下载完毕";
                                }
                                else
                                {
                                    _p.msg = "无效的用户组信息";
                                }
                                break;
                            case "copy":
                                // Copies the source dwid's active, non-stopped rows into the
                                // target ndwid, keeping bmid and bmid_f. Rows whose bmid already
                                // exists in the target are skipped.
                                string ndwid = jodata["ndwid"] == null ? string.Empty : jodata["ndwid"].ToString();
                                dm_dwdm dwdm = bDmdwdm.GetModel(Czy.yhid, ndwid);
                                // && binds tighter than ||, so this reads: dwdm is null, or the
                                // operator is neither in dwdm nor its dwid_f.
                                if (dwdm == null || dwdm.dwid != Czy.dwid && dwdm.dwid_f != Czy.dwid)
                                {
                                    _p.msg = dwdm == null ? "无效的企业信息" : "非本企业或上级管理企业不能操作";
                                    break;
                                }
                                // The new rows take dwobj.yhid (the source's), while the existence
                                // subquery filters on dwdm.yhid.
                                DbHelper.ExecuteSql("insert into " + ConfigSetting._US + ".dbo.dm_dw_bmdm select '" + dwobj.yhid + "' as yhid,bmid,bmid_f,bmmc,bmxx,ty,bz,'" + dwdm.dwid + "' as dwid,0 as zt,GETDATE() as cjrq,'" + Czy.xm + "' as cjr,'" + Czy.ryid + "' as cjrid,GETDATE() as last_modified from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where dwid='" + dwobj.dwid + "' and yhid='" + dwobj.yhid + "' and zt=0 and ty=0 and bmid not in (select bmid from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where yhid='" + dwdm.yhid + "' and dwid='" + dwdm.dwid + "')");
                                _p.code = StatusCode._ok;
                                _p.msg = "数据复制完毕";
                                break;
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 获取部门线路人员信息
        /// </summary>
        /// <returns></returns>
        public string bmrylist()
        {
            try
            {
                JObject jodata = JObject.Parse(_p.bodyinfo);
                string _dwid = jodata["dwid"] == null ? Czy.dwid : jodata["dwid"].ToString();
                dm_dwdm dwobj = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (dwobj != null)
                {
                    // Builds from the root "-1" for the requested _dwid.
                    ArrResult = arrrylist(_dwid, "-1");
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ArrResult;
                }
                else
                {
                    _p.msg = "未找到有效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 递归人员信息
        /// </summary>
        /// <param name="dwid"></param>
        /// <param name="bmid"></param>
        /// <returns></returns>
        JArray arrrylist(string dwid, string bmid)
        {
            JArray arrjo = new JArray();
            // Unlike arrbmlist, this returns a flat list: each dm_dw_bmdm row at any depth is
            // appended with its zt = 0 dm_dw_rydm rows, ordered by gh, as children. Its sub-rows'
            // results follow it. Example: A with child B gives [A(A's people), B(B's people)].
            // Rows get isLeaf 0 and people get isLeaf 1.
            JArray arrbm = DbHelper.QueryArr("select bmid as [key],case when ty=1 then bmmc+'[停用]' else bmmc end as title,convert(bit,0) as isLeaf from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where zt=0 and dwid='" + SqlValue(dwid) + "' and bmid_f='" + SqlValue(bmid) + "'");
            foreach (JObject joBm in arrbm)
            {
                JArray arry = DbHelper.QueryArr("select ryid as [key],case when ty=1 then xm+'[停用]' else xm end as title,convert(bit,1) as isLeaf,* from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + Czy.yhid + "' and dwid='" + SqlValue(dwid) + "' and bmid='" + joBm["key"].ToString() + "' and zt=0 order by gh asc");
                joBm.Add("children", arry);
                arrjo.Add(joBm);
                JArray arrbmry = arrrylist(dwid, joBm["key"].ToString());
                if (arrbmry.Count > 0)
                {
                    // JArray.Merge uses concatenation by default, so the descendants are appended
                    // after joBm.
                    arrjo.Merge(arrbmry);
                }
            }
            return arrjo;
        }
        /// <summary>
        /// 递归部门人员列表
        /// </summary>
        /// <param name="dwid"></param>
        /// <param name="bmid"></param>
        /// <param name="ryid"></param>
        JArray arrbmryList(string dwid, string bmid,string ryid)
        {
            // Returns the people in this dwid and bmid whose ryid_f is ryid, leaving out bmgl = 1
            // rows and the ryid itself. Each one is then expanded the same way, so the ryid_f
            // chain becomes nested children. A person with no subordinates gets isLeaf true and no
            // children key.
            JArray arrjo = DbHelper.QueryArr("select ryid as [key],case when ty=1 then xm+'[停用]' else xm end as title,* from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + Czy.yhid + "' and dwid='" + SqlValue(dwid) + "' and bmid='" + SqlValue(bmid) + "' and bmgl=0 and ryid_f='" + SqlValue(ryid) + "' and ryid<>'" + SqlValue(ryid) + "' and zt=0 order by gh asc");
            foreach (JObject joItem in arrjo)
            {
                string _ryid = joItem["key"].ToString();
                JArray arrryjo = arrbmryList(dwid, bmid, _ryid);
                if (arrryjo.Count > 0)
                {
                    joItem.Add("isLeaf", false);
                    joItem.Add("children", arrryjo);
                }
                else
                {
                    joItem.Add("isLeaf", true);
                }
            }
            return arrjo;
        }
        /// <summary>
        /// 部门人员信息保存
        /// </summary>
        /// <returns></returns>
        public string bmrySave()
        {
            try
            {
                JObject jodata = JObject.Parse(_p.bodyinfo);
                string _dwid = jodata["dwid"] == null ? Czy.dwid : jodata["dwid"].ToString();
                string ryid = jodata["ryid"] == null ? string.Empty : jodata["ryid"].ToString();
                // An empty ryid needs add permission. A ryid that finds no row also leads to an
                // add, with a new ryid.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_rydm", string.IsNullOrEmpty(ryid) ? "add" : "edit");
                dm_dwdm dwobj = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (dwobj != null)
                {
                    // Looked up by yhid and ryid only. The dwid check further down rejects a row
                    // from another dwid.
                    dm_dw_rydm ryobj = bDmdwrydm.GetModel(Czy.yhid, ryid);
                    bool isadd = false;
                    if (ryobj == null)
                    {
                        ryobj = new dm_dw_rydm();
                        ryobj.yhid = dwobj.yhid;
                        ryobj.ryid = Tools.GetTableid();
                        // gh is the largest numeric gh in this yhid/dwid plus one. For example, a
                        // maximum of 7 gives "8", and a null result starts at "1". A gh value that
                        // SQL Server can't convert to int makes the query fail, and that error
                        // comes back as the message.
                        object objgh = DbHelper.GetSingle("select max(convert(int,gh)) from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + dwobj.yhid + "' and dwid='" + dwobj.dwid + "'");
                        if (objgh == null)
                        {
                            ryobj.gh = "1";
                        }
                        else
                        {
                            ryobj.gh = (Convert.ToInt32(objgh) + 1).ToString();
                        }
                        ryobj.ty = false;
                        ryobj.dwid = dwobj.dwid;
                        ryobj.zt = 0;
                        ryobj.cjrq = DateTime.Now;
                        ryobj.cjr = Czy.xm;
                        ryobj.cjrid = Czy.ryid;
                        ryobj.last_modified = DateTime.Now;
                        isadd = true;
                    }
                    // On add, a missing ryid_f means top level ("-1"). On edit, a missing ryid_f
                    // keeps the stored value. The check below then turns an empty value into "-1"
                    // in both cases.
                    if (isadd)
                        ryobj.ryid_f = jodata["ryid_f"] == null ? "-1" : Convert.ToString(jodata["ryid_f"]);
                    else
                        ryobj.ryid_f = jodata["ryid_f"] == null ? ryobj.ryid_f : Convert.ToString(jodata["ryid_f"]);
                    if (string.IsNullOrEmpty(ryobj.ryid_f))
                    {
                        ryobj.ryid_f = "-1";
                    }
                    ryobj.xm = jodata["xm"] == null ? string.Empty : Convert.ToString(jodata["xm"]);
                    ryobj.xb = jodata["xb"] == null ? string.Empty : Convert.ToString(jodata["xb"]);
                    // A missing or empty csrq becomes DefaultValue.DefaultValueForNullDate. Text
                    // Convert.ToDateTime can't parse throws. rzsj below works the same way and is
                    // then required by comparison with that value.
                    ryobj.csrq = jodata["csrq"] == null ? DefaultValue.DefaultValueForNullDate : string.IsNullOrEmpty(jodata["csrq"].ToString()) ? DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(jodata["csrq"].ToString());
                    ryobj.lxdh = jodata["lxdh"] == null ? string.Empty : Convert.ToString(jodata["lxdh"]);
                    ryobj.sfz_hm = jodata["sfz_hm"] == null ? string.Empty : Convert.ToString(jodata["sfz_hm"]);
                    ryobj.dzyx = jodata["dzyx"] == null ? string.Empty : Convert.ToString(jodata["dzyx"]);
                    ryobj.bmid = jodata["bmid"] == null ? string.Empty : Convert.ToString(jodata["bmid"]);
                    // bmmc is refreshed only when bmid matches a row in this dwid. Otherwise bmmc
                    // is not reassigned, so an edit keeps the old name while bmid changes.
                    dm_dw_bmdm bmobj = bDmdwbmdm.GetModel(ryobj.yhid, ryobj.bmid, dwobj.dwid);
                    if (bmobj != null)
                    {
                        ryobj.bmmc = bmobj.bmmc;
                    }
                    ryobj.zw = jodata["zw"] == null ? string.Empty : Convert.ToString(jodata["zw"]);
                    ryobj.fjhm = jodata["fjhm"] == null ? string.Empty : Convert.ToString(jodata["fjhm"]);
                    ryobj.txdz = jodata["txdz"] == null ? string.Empty : Convert.ToString(jodata["txdz"]);
                    ryobj.rzsj = jodata["rzsj"] == null ? DefaultValue.DefaultValueForNullDate : string.IsNullOrEmpty(jodata["rzsj"].ToString()) ? DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(jodata["rzsj"].ToString());
                    ryobj.bz = jodata["bz"] == null ? string.Empty : Convert.ToString(jodata["bz"]);
                    // Required fields are checked in this order, and the first empty one decides
                    // the message.
                    if (string.IsNullOrEmpty(ryobj.xm))
                    {
                        _p.msg = "姓名不能为空";
                    }
                    else if (string.IsNullOrEmpty(ryobj.lxdh))
                    {
                        _p.msg = "联系电话不能为空";
                    }
                    else if (string.IsNullOrEmpty(ryobj.dzyx))
                    {
                        _p.msg = "邮箱不能为空";
                    }
                    else if (string.IsNullOrEmpty(ryobj.bmmc))
                    {
                        _p.msg = "所属部门不能为空";
                    }
                    else if (string.IsNullOrEmpty(ryobj.zw))
                    {
                        _p.msg = "职务不能为空";
                    }
                    else if (ryobj.rzsj == DefaultValue.DefaultValueForNullDate)
                    {
                        _p.msg = "入职时间不能为空";
                    }
                    else if (!dwobj.syzt)
                    {
                        _p.msg = "已停用的企业不能维护";
                    }
                    else if (ryobj.dwid != dwobj.dwid || ryobj.dwid != Czy.dwid && dwobj.dwid_f != Czy.dwid)
                    {
                        _p.msg = "非本单位管理员或上级管理员不能维护";
                    }
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (isadd)
                        {
                            //往部门里添加人员
                            List<dm_dw_rydm> bmryall = bDmdwrydm.GetModelFilter(ryobj.yhid, " and dwid='" + ryobj.dwid + "' and bmid='" + SqlValue(ryobj.bmid) + "'");
                            // The first dm_dw_rydm row added under a bmid is flagged bmgl.
                            if (bmryall.Count == 0)
                            {
                                ryobj.bmgl = true;
                            }
                            bDmdwrydm.Add(ryobj);
                        }
                        else
                        {
                            bDmdwrydm.Update(ryobj);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交完成";
                        _p.result = JObject.Parse(JsonConvert.SerializeObject(ryobj));
                    }
                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 部门人员状态变更
        /// </summary>
        /// <returns></returns>
        public string bmryState()
        {
            try
            {
                JObject jodata = JObject.Parse(_p.bodyinfo);
                string _dwid = jodata["dwid"] == null ? Czy.dwid : jodata["dwid"].ToString();
                string _type = jodata["type"] == null ? string.Empty : jodata["type"].ToString();
                string ryid = jodata["ryid"] == null ? string.Empty : jodata["ryid"].ToString();
                // Only "delete" needs delete permission. "ty", "top" and any unknown type are
                // checked as edit.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_rydm", _type == "delete" ? "delete" : "edit");
                dm_dwdm dwobj = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (dwobj != null)
                {
                    if (dwobj.dwid != Czy.dwid && dwobj.dwid_f != Czy.dwid)
                    {
                        _p.msg = "非本单位管理员或上级管理员不能操作";
                    }
                    else
                    {
                        dm_dw_rydm ryobj = bDmdwrydm.GetModel(dwobj.yhid, ryid);
                        // The person must belong to the same dwid as the dm_dwdm record that
                        // passed the check above.
                        if (ryobj != null && ryobj.dwid == dwobj.dwid)
                        {
                            // Only the "top" case uses this list.
                            ArrayList arrsql = new ArrayList();
                            switch (_type)
                            {
                                case "ty":
                                    // Flips ty in either direction and overwrites ty_sm, which
                                    // becomes empty when the key is missing.
                                    ryobj.ty = ryobj.ty == true ? false : true;
                                    ryobj.ty_sm = jodata["ty_sm"] == null ? string.Empty : jodata["ty_sm"].ToString();
                                    ryobj.last_modified = DateTime.Now;
                                    bDmdwrydm.Update(ryobj);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "数据提交完成";
                                    _p.result = JObject.Parse(JsonConvert.SerializeObject(ryobj));
                                    break;
                                case "delete":
                                    // Soft delete. The readers filter zt = 0, so the row
                                    // disappears from all lists.
                                    ryobj.zt = 1;
                                    ryobj.last_modified = DateTime.Now;
                                    bDmdwrydm.Update(ryobj);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "数据删除完成";
                                    break;
                                case "top":
                                    // "top" makes this person the only bmgl row in their
                                    // yhid/dwid/bmid.
                                    if (ryobj.bmgl)
                                    {
                                        _p.msg = "当前人员已是部门最高级管理人员";
                                    }
                                    else
                                    {
                                        // The clearing update is added before this person's own
                                        // update, so running them in list order leaves only this
                                        // row flagged. The reverse order would clear the new flag
                                        // too.
                                        arrsql.Add(new object[] { "update " + ConfigSetting._US + ".dbo.dm_dw_rydm set bmgl=0 where yhid=@p0 and dwid=@p1 and bmid=@p2", ryobj.yhid, ryobj.dwid, ryobj.bmid });
                                        ryobj.bmgl = true;
                                        ryobj.last_modified = DateTime.Now;
                                        arrsql.Add(bDmdwrydm.UpdateSql(ryobj));
                                        DbHelper.ExecuteSqlTran(arrsql);
                                        _p.code = StatusCode._ok;
                                        _p.msg = "数据提交完成";
                                        _p.result = JObject.Parse(JsonConvert.SerializeObject(ryobj));
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            _p.msg = "无效的人员信息";
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 搜索组织结构
        /// </summary>
        /// <returns></returns>
        public string zzjgList()
        {
            try
            {
                JObject jodata = JObject.Parse(_p.bodyinfo);
                // An unknown type matches no case, so only the permission check and lookup run.
                string _type = jodata["type"] == null ? string.Empty : jodata["type"].ToString();
                string _dwid = jodata["dwid"] == null ? Czy.dwid : jodata["dwid"].ToString();
                // bmid falls back to the operator's own Czy.bmid. It is used only by the "ry"
                // case.
                string bmid = jodata["bmid"] == null ? Czy.bmid : jodata["bmid"].ToString();
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_zzjg", "browse");
                dm_dwdm dwobj = bDmdwdm.GetModel(Czy.yhid, _dwid);
                switch (_type)
                {
                    case "dw":
                        if (dwobj == null)
                        {
                            _p.msg = "未找到有效的企业信息";
                            break;
                        }
                        // Passes the dm_dwdm record's dwid_f to arrDwList rather than its own
                        // dwid.
                        _p.result = arrDwList(dwobj.dwid_f);
                        _p.code = StatusCode._ok;
                        _p.msg = "企业组织结构关系读取完成";
                        break;
                    case "bm":
                        if (dwobj == null)
                        {
                            _p.msg = "未找到有效的企业信息";
                            break;
                        }
                        _p.result = arrbmlist(dwobj.yhid, dwobj.dwid, "-1");
                        _p.code = StatusCode._ok;
                        _p.msg = "部门组织结构关系读取完成";
                        break;
                    case "ry":
                        // "ry" reads _dwid directly and doesn't need dwobj. This first query
                        // returns the people with ryid_f = "-1" and bmgl = 0, each marked as a
                        // leaf without expansion.
                        JArray arrry = DbHelper.QueryArr("select ryid as [key],case when ty=1 then xm+'[停用]' else xm end as title,convert(bit,1) as isLeaf,* from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + Czy.yhid + "' and dwid='" + SqlValue(_dwid) + "' and bmid='" + SqlValue(bmid) + "' and ryid_f='-1' and bmgl=0 and zt=0 order by gh asc");
                        // Only the first bmgl = 1 row is used. Its subordinates come from
                        // arrbmryList, and it is appended after the top-level people. Example: P
                        // (bmgl 1), Q (ryid_f P) and R (ryid_f -1) give [R, P(children [Q])].
                        List<dm_dw_rydm> bmlist = bDmdwrydm.GetModelFilter(Czy.yhid, " and dwid='" + SqlValue(_dwid) + "' and bmid='" + SqlValue(bmid) + "' and bmgl=1");
                        if (bmlist.Count > 0)
                        {
                            JObject joItem = JObject.Parse(JsonConvert.SerializeObject(bmlist[0]));
                            joItem.Add("key", bmlist[0].ryid);
                            joItem.Add("title", bmlist[0].ty == true ? bmlist[0].xm + "[停用]" : bmlist[0].xm);
                            JArray arrbmry = arrbmryList(_dwid, bmid, bmlist[0].ryid);
                            joItem.Add("isLeaf", arrbmry.Count > 0 ? false : true);
                            if (arrbmry.Count > 0)
                            {
                                joItem.Add("children", arrbmry);
                            }
                            arrry.Add(joItem);
                        }
                        _p.result = arrry;
                        _p.code = StatusCode._ok;
                        _p.msg = "人员组织结构关系读取完成";
                        break;
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
    }
}
