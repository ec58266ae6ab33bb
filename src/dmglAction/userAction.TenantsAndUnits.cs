/*
 * Serves JSON request handlers for a tenant's user group and its tree of units. The constructor
 * authenticates the request into _p and loads the operator record Czy. Each public handler then
 * parses _p.bodyinfo as JSON, reads or writes through the b* data classes or raw SQL via DbHelper,
 * fills _p.code, _p.msg and _p.result, and returns Tools.HttpBackObj(_p). Exceptions are caught
 * inside each handler, which then only sets _p.msg and leaves _p.code as it was. yhzSave creates
 * the first group together with its top unit, administrator, role and copied template data in one
 * batch of SQL, while the unit handlers keep the tree linked through dwid_f and dwjb and walk it
 * with arrDwList or arrcomdwList.
 */
using System;
using OtherHelper;
using AuthHelper;
using DBCore;
using Microsoft.AspNetCore.Http;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreDLL;
using System.Text;
using SMHelper;

namespace dmglAction
{

    public partial class userAction
    {
        /// <summary>
        /// Request context from the constructor's auth check; every handler reads bodyinfo and
        /// author from it and writes code, msg and result back into it for the response.
        /// </summary>
        defaultParame _p;
        /// <summary>
        /// Result holders shared by the handlers; a handler that finds nothing leaves ObjResult as
        /// it was, null on a fresh instance, and that value is sent as the result.
        /// </summary>
        JObject ObjResult;
        JArray ArrResult;

        /// <summary>
        /// Operator record for this login, loaded in the constructor; yhzSave accepts it as null,
        /// while the other handlers read its ids, level and unit directly.
        /// </summary>
        loginCzy Czy;
        /// <summary>
        /// Paging defaults, replaced by yhzSearch with current and pageSize from the body.
        /// </summary>
        int _current = 1;
        int _pageSize = 15;


        /// <summary>
        /// Authenticates the request and loads the operator by the author's yhid and userid; any
        /// failure is rethrown, so no instance is created for a request that fails the check.
        /// </summary>
        public userAction(HttpRequest hr)
        {
            try
            {
                _p = AuthCheck.loginAuthorCheck(hr);
                Czy = bDmqxglczy.LoadCzy(_p.author.yhid, _p.author.userid);
            }
            catch (Exception s)
            {

                throw s;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, and passes null
        /// through unchanged; for example it's becomes it''s.
        /// </summary>
        static string sqlStr(string v)
        {
            return v == null ? v : v.Replace("'", "''");
        }

        /// <summary>
        /// 根据登录人的权限加载当前用户家在的菜单信息
        /// </summary>
        /// <returns></returns>
        public string menusLoad()
        {
            try
            {
                // yyid and cdid_f are optional; a missing key is passed on as an empty string, and
                // bBzmenus.menuLoad builds the menu array for this login's yhid and userid.
                JObject jo = JObject.Parse(_p.bodyinfo);
                string yyid = jo["yyid"] == null ? string.Empty : jo["yyid"].ToString();
                string cdid_f = jo["cdid_f"] == null ? string.Empty : jo["cdid_f"].ToString();
                JArray ja = bBzmenus.menuLoad(_p.author.yhid, _p.author.userid, yyid, cdid_f);
                _p.code = StatusCode._ok;
                _p.msg = "菜单读取完成";
                _p.result = ja;
            }
            catch (Exception s)
            {

                _p.msg = s.Message.ToString();
            }

            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 用户组的信息读取,一个订户只能登记一个用户组
        /// </summary>
        /// <returns></returns>
        public string yhzInfo()
        {
            try
            {
                JObject jo = JObject.Parse(_p.bodyinfo);
                // The group is looked up only by the login's yhid and GetModel returns a single
                // record; when none exists the call still reports success with whatever ObjResult
                // held.
                dm_yhz yi = bDmyhz.GetModel(_p.author.yhid);
                if (yi != null)
                {
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(yi));
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
                _p.result = ObjResult;
            }
            catch (Exception s)
            {

                _p.msg = s.Message.ToString();
            }

            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 用户组的信息维护
        /// </summary>
        /// <returns></returns>
        public string yhzSave()
        {
            try
            {
                // Only a login whose operator record is null, such as before this method first
                // creates one, or whose operator has cjgly set may write the group.
                if (Czy == null || Czy.cjgly)
                {
                    JObject jo = JObject.Parse(_p.bodyinfo);
                    dm_yhz yi = bDmyhz.GetModel(_p.author.yhid);
                    // Every write is collected as SQL text in als and executed only by
                    // DbHelper.ExecuteSqlTran at the end, so an exception while building the
                    // statements leaves the database unwritten.
                    ArrayList als = new ArrayList();
                    bool newMark = false;
                    // No record for this yhid means a first save: the group gets dwid 000000 and
                    // zt 0, and newMark triggers the setup block below.
                    if (yi == null)
                    {
                        yi = new dm_yhz();
                        yi.yhid = _p.author.yhid;
                        yi.dwid = "000000";
                        yi.zt = 0;

                        newMark = true;
                    }
                    // Each field is overwritten from the body; a key left out of the body clears
                    // that field to an empty string rather than keeping the stored value.
                    yi.yhzmc = jo["yhzmc"] == null ? string.Empty : Convert.ToString(jo["yhzmc"]);
                    yi.yhzfl = jo["yhzfl"] == null ? string.Empty : Convert.ToString(jo["yhzfl"]);
                    yi.yhzlx = jo["yhzlx"] == null ? string.Empty : Convert.ToString(jo["yhzlx"]);
                    yi.fzr = jo["fzr"] == null ? string.Empty : Convert.ToString(jo["fzr"]);
                    yi.fzr_dh = jo["fzr_dh"] == null ? string.Empty : Convert.ToString(jo["fzr_dh"]);
                    yi.fzr_yx = jo["fzr_yx"] == null ? string.Empty : Convert.ToString(jo["fzr_yx"]);
                    yi.last_modified = DateTime.Now;


                    if (newMark)
                    {
                        als.Add(bDmyhz.AddSql(yi));

                    }
                    else
                    {

                        als.Add(bDmyhz.UpdateSql(yi));
                    }
                    // Unit id returned to the caller: it starts as the token's dwid, becomes the
                    // new top unit's id on a first save, and Czy.dwid on an update.
                    string dwidnew = _p.author.dwid;
                    if (newMark)
                    {
                        #region 初始化生成相关数据

                        #region 企业信息
                        // The top unit has dwid_f -1 and dwjb 0, which the unit handlers treat as
                        // the root: dwinfoSave skips the parent check for -1 and dwinfoState
                        // refuses to delete level 0. Its id comes from Tools.GetTableid over the
                        // current time.
                        dm_dwdm di = new dm_dwdm();
                        di.yhid = yi.yhid;
                        di.dwid = Tools.GetTableid(Tools.ConvertDateTimeLong(DateTime.Now).ToString());
                        di.dwid_f = "-1";
                        di.dwmc = yi.yhzmc;
                        di.pybm = Tools.GetChineseSpell(di.dwmc, false);
                        di.dwxz = yi.yhzlx;
                        di.dwjb = 0;
                        di.dwlb = "总公司";
                        di.zzjhdm = "-";
                        di.lxr = yi.fzr;
                        di.lxr_dh = yi.fzr_dh;
                        di.dqid = "000000";
                        di.syzt = true;
                        di.bz = jo["bz"] == null ? string.Empty : Convert.ToString(jo["bz"]);
                        di.zt = 0;
                        di.cjrq = DateTime.Now;
                        di.cjr = yi.fzr;
                        di.cjrid = _p.author.userid;
                        di.last_modified = DateTime.Now;
                        als.Add(bDmdwdm.AddSql(di));
                        dwidnew = di.dwid;
                        // Copies the department templates from bz_dwbm whose hyfl equals the
                        // group's yhzfl into dm_dw_bmdm, stamped with the new yhid and dwid; a
                        // yhzfl with no template rows copies nothing.
                        als.Add("insert into " + ConfigSetting._US + ".dbo.dm_dw_bmdm select '" + yi.yhid + "' as yhid,bmid,bmid_f,bmmc,bmxx,ty,bz,'" + di.dwid + "' as dwid,0 as zt,GETDATE() as cjrq,'" + sqlStr(yi.fzr) + "' as cjr,'" + _p.author.userid + "' as cjrid,GETDATE() as last_modified from " + ConfigSetting._US + ".dbo.bz_dwbm where hyfl='" + sqlStr(yi.yhzfl) + "' and zt=0 and ty=0");
                        #endregion
                        #region 默认的用户信息
                        // Person record for the logged-in user, using the login userid as ryid so
                        // the operator and role link below can refer to it.
                        dm_dw_rydm drdm = new dm_dw_rydm();
                        drdm.yhid = yi.yhid;
                        drdm.ryid = _p.author.userid;
                        drdm.ryid_f = "-1";
                        drdm.gh = "1";
                        drdm.xm = "管理员";
                        drdm.xb = "男";
                        drdm.lxdh = "-";
                        drdm.bmid = "-";
                        drdm.bmmc = "-";
                        drdm.zw = "无";
                        drdm.rzsj = DateTime.Now;
                        drdm.ty = false;
                        drdm.bz = "初始化自动建立";

                        drdm.dwid = di.dwid;
                        drdm.zt = 0;
                        drdm.cjrq = DateTime.Now;
                        drdm.cjr = "管理员";
                        drdm.cjrid = drdm.ryid;
                        drdm.last_modified = DateTime.Now;

                        als.Add(bDmdwrydm.AddSql(drdm));

                        #endregion
                        #region 默认角色
                        // Fixed super administrator role with jsid 000000 for this group; the
                        // operator role link further down points at this jsid.
                        dm_qxgl_js djs = new dm_qxgl_js();
                        djs.yhid = yi.yhid;
                        djs.jsid = "000000";
                        djs.jsdm = "CJGLY";
                        djs.jsmc = "超级管理员";
                        djs.sm = "初始角色";
                        djs.jsjb = 0;
                        djs.jsjbmc = "0.超级管理员";
                        djs.ty = false;
                        djs.gd = true;
                        djs.zt = 0;
                        djs.cjrq = DateTime.Now;
                        djs.cjrid = drdm.ryid;
                        djs.cjr = drdm.xm;
                        djs.last_modified = DateTime.Now;
                        als.Add(bDmqxgljs.AddSql(djs));
                        #endregion
                        #region 默认的操作员信息
                        // Looks up this user's active registration row. The phone number is
                        // preferred as login name with the e-mail as fallback, and a stored
                        // password is kept while an empty one is replaced by the configured
                        // default encrypted with SMCore. With no row, both stay empty strings.
                        DataTable dt = DbHelper.Query("select * from " + ConfigSetting._AU + ".dbo.sj_registerinfo where zt=0 and yhid='" + yi.yhid + "' and userid='" + drdm.ryid + "'").Tables[0];
                        dt.Dispose();

                        string dm = string.Empty;//登录名
                        string mm = string.Empty; ;//登录密码
                        if (dt.Rows.Count > 0)
                        {
                            dm = string.IsNullOrEmpty(dt.Rows[0]["userphone"].ToString()) ? dt.Rows[0]["useremail"].ToString() : dt.Rows[0]["userphone"].ToString();
                            mm = string.IsNullOrEmpty(dt.Rows[0]["userpassword"].ToString()) ? SMCore.Encrypt(SMCore._t2, ConfigSetting.Settings["Operator:DefaultPassword"]) : dt.Rows[0]["userpassword"].ToString(); ;
                        }
                        // Level 0 operator bound to the new unit; its czyid, ryid and userid all
                        // equal the login userid.
                        dm_qxgl_czy dczy = new dm_qxgl_czy();
                        dczy.yhid = yi.yhid;
                        dczy.czyid = drdm.ryid;
                        dczy.ryid = drdm.ryid;
                        dczy.userid = drdm.ryid;
                        dczy.bjdm = "001";
                        dczy.dm = dm;
                        dczy.mm = mm;
                        dczy.czyjbmc = "0.超级管理员";
                        dczy.czyjb = 0;
                        dczy.mb = false;
                        dczy.ty = false;
                        dczy.bz = "初始化自动创建";
                        dczy.zt = 0;
                        dczy.dwid = di.dwid;
                        dczy.cjrq = DateTime.Now;
                        dczy.cjryid = drdm.ryid;
                        dczy.cjr = drdm.xm;
                        dczy.last_modified = DateTime.Now;

                        als.Add(bDmqxglczy.AddSql(dczy));

                        // Links the new operator to the role above within the new unit.
                        dm_qxgl_czyjs czjs = new dm_qxgl_czyjs();
                        czjs.yhid = dczy.yhid;
                        czjs.czyid = dczy.czyid;
                        czjs.jsid = djs.jsid;
                        czjs.cjrq = DateTime.Now;
                        czjs.cjrid = drdm.ryid;
                        czjs.cjr = drdm.xm;
                        czjs.dwid = di.dwid;
                        czjs.zt = 0;
                        czjs.last_modified = DateTime.Now;
                        als.Add(bDmqxglczyjs.AddSql(czjs));

                        #endregion
                        #region 默认的系统结构信息
                        // Builds a quoted, comma separated list of yyid values from
                        // AuthCheck.xlhYylist, for example 'a','b', and copies the bz_xtsz rows
                        // for those apps; with no rows the list becomes '' so the insert matches
                        // nothing.
                        DataTable dtXlh = AuthCheck.xlhYylist(yi.yhid);
                        string yyInStr = string.Empty;
                        foreach (DataRow dr in dtXlh.Rows)
                        {
                            yyInStr += "'" + dr["yyid"].ToString() + "',";
                        }
                        als.Add("insert into " + ConfigSetting._US + ".dbo.dm_xtsz select '" + yi.yhid + "' as yhid,sjid,yyid,yycx,dm,mc,ty,xs,gd,lx,dqz,mrz,qzfw,bz,zt,GETDATE() from " + ConfigSetting._US + ".dbo.bz_xtsz where yyid in (" + (string.IsNullOrEmpty(yyInStr) ? "''" : yyInStr.TrimEnd(',')) + ") and zt=0");
                        #endregion
                        #region 数据字典
                        // Copies the template dictionary categories and items with ptzd, zt and ty
                        // all 0 into the group's own tables.
                        als.Add("insert into " + ConfigSetting._US + ".dbo.dm_sjzd_lb select '" + yi.yhid + "' as yhid,zdlbid,yyid,yymc,zdlbid_f,lb,fzlb,dm,mc,sd,ty,yz,bzjb,sm,zt,GETDATE() as last_modified from " + ConfigSetting._US + ".dbo.bz_sjzd_lb where ptzd=0 and zt=0 and ty=0");
                        als.Add("insert into " + ConfigSetting._US + ".dbo.dm_sjzd_xm select '" + yi.yhid + "' as yhid,zdxmid,zdlbid,zdlb,fzlb,dm,mc,fzdm,sd,ty,bzjb,xh,sm,zt,GETDATE() as last_modified from " + ConfigSetting._US + ".dbo.bz_sjzd_xm where ptzd=0 and zt=0 and ty=0");
                        #endregion
                        #endregion
                    }
                    else
                    {
                        // On update the returned dwid is the operator's unit rather than the
                        // token's.
                        dwidnew = Czy.dwid;
                    }
                    // Runs every collected statement through ExecuteSqlTran; a first save then
                    // gets a different success message that asks for the unit and personal details
                    // to be completed.
                    DbHelper.ExecuteSqlTran(als);
                    _p.code = StatusCode._ok;
                    if (newMark)
                    {
                        _p.msg = "数据提交完成,请尽快完善企业和个人信息";
                    }
                    else
                    {
                        _p.msg = "数据提交完成";
                    }
                    ObjResult = new JObject()
                    {
                        { "yhid",yi.yhid},
                        { "dwid",dwidnew}
                    };
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "用户组信息只有首次进入或超级管理员才能维护";
                }
            }
            catch (Exception s)
            {

                _p.msg = s.Message.ToString();
            }

            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 用户组搜索
        /// </summary>
        /// <returns></returns>
        public string yhzSearch()
        {
            try
            {
                // Requires browse permission on dm_yhz; the return value is not used, so a refusal
                // only takes effect if the call throws, which the catch reports as the message.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_yhz", "browse");

                JObject jo = JObject.Parse(_p.bodyinfo);
                // current and pageSize default to 1 and 15 when absent; a non-numeric value throws
                // and is reported through the catch.
                _current = jo["current"] == null ? 1 : Convert.ToInt32(jo["current"].ToString());
                _pageSize = jo["pageSize"] == null ? 15 : Convert.ToInt32(jo["pageSize"].ToString());
                // The where text uses doubled quotes and escapes each value twice, so one quote
                // typed in yhzmc appears as four in the text handed to DbHelper.PagerSearch.
                StringBuilder sbWhere = new StringBuilder();//剩余条件
                sbWhere.Append(" and zt = 0 ");
                if (jo["yhzmc"] != null) { if (!string.IsNullOrEmpty(jo["yhzmc"].ToString())) { sbWhere.Append(" and yhzmc like ''%" + sqlStr(sqlStr(jo["yhzmc"].ToString())) + "%''"); } }

                if (jo["yhzfl"] != null) { if (!string.IsNullOrEmpty(jo["yhzfl"].ToString())) { sbWhere.Append(" and yhzfl =''" + sqlStr(sqlStr(jo["yhzfl"].ToString())) + "''"); } }

                if (jo["yhzlx"] != null) { if (!string.IsNullOrEmpty(jo["yhzlx"].ToString())) { sbWhere.Append(" and yhzlx =''" + sqlStr(sqlStr(jo["yhzlx"].ToString())) + "''"); } }

                // Pages over dm_yhz keyed by yhid, returning the listed columns in ascending
                // last_modified order.
                string KeyField = "yhid";
                string ShowField = "yhid,yhzmc,yhzfl,yhzlx,fzr,fzr_dh,fzr_yx";
                string fromStr = ConfigSetting._US + ".dbo.dm_yhz";
                string orderstr = " order by last_modified asc";


                ObjResult = DbHelper.PagerSearch(_current, _pageSize, KeyField, ShowField, fromStr, sbWhere.ToString(), orderstr);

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
        /// 单位列表树
        /// </summary>
        /// <returns></returns>
        public string dwlistLoad()
        {
            try
            {
                // A group record must exist for the operator's yhid before the tree is built;
                // otherwise only the not-found message is set.
                dm_yhz yhzM = bDmyhz.GetModel(Czy.yhid);
                if (yhzM != null)
                {
                    ArrResult = new JArray();
                    // The tree is rooted at the operator's own unit, not at the group's top unit,
                    // so only that unit and its descendants are shown; if the unit is missing the
                    // call still succeeds with an empty array.
                    dm_dwdm ddwM = bDmdwdm.GetModel(Czy.yhid, Czy.dwid);
                    if (ddwM != null)
                    {
                        JArray jaChild = arrDwList(ddwM.dwid);
                        // Nodes carry key, title and isLeaf; children is added only when the unit
                        // has active sub-units.
                        JObject KeyI = new JObject()
                    {
                        {"key",ddwM.dwid},
                        {"title", ddwM.dwmc},
                        {"isLeaf", jaChild.Count>0?false:true}
                    };
                        if (jaChild.Count > 0)
                        {
                            KeyI.Add("children", jaChild);
                        }
                        ArrResult.Add(KeyI);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ArrResult;
                }
                else
                {
                    _p.msg = "未找到用户信息";
                }
            }
            catch (Exception s)
            {

                _p.msg = s.Message.ToString();
            }

            return Tools.HttpBackObj(_p);


        }

        /// <summary>
        /// Builds the nested tree below dwid recursively, one query per node, taking active units
        /// whose dwid_f is dwid in dwjb order and appending [停用] to titles of units whose syzt is
        /// not 1. A unit with children B and C, and D under B, gives [B with children [D], C].
        /// </summary>
        JArray arrDwList(string dwid)
        {
            JArray ja = DbHelper.QueryArr("select dwid as [key],case when syzt=1 then dwmc else dwmc+'[停用]' end as title,dwjb from " + ConfigSetting._US + ".dbo.dm_dwdm where yhid='" + Czy.yhid + "' and dwid_f='" + dwid + "' and zt=0 order by dwjb asc");
            foreach (JObject ko in ja)
            {
                JArray jaChild = arrDwList(ko["key"].ToString());
                ko.Add("isLeaf", jaChild.Count > 0 ? false : true);
                if (jaChild.Count > 0)
                {
                    ko.Add("children", jaChild);
                }
            }
            return ja;
        }

        /// <summary>
        /// 读取单位信息
        /// </summary>
        /// <returns></returns>
        public string dwinfoLoad()
        {
            try
            {
                JObject jo = JObject.Parse(_p.bodyinfo);
                string dwid = jo["dwid"] == null ? string.Empty : jo["dwid"].ToString();
                if (string.IsNullOrEmpty(dwid))
                {
                    _p.msg = "请选择需要查看的企业";
                }
                else
                {
                    // Reading another unit requires edit permission on dm_dwdm; dwid is non-empty
                    // here, so the add branch of the condition is not taken. The operator's own
                    // unit needs no check.
                    if (dwid != Czy.dwid)
                    {
                        CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", string.IsNullOrEmpty(dwid) ? "add" : "edit");
                    }
                    // The lookup is limited to the operator's yhid, so a dwid from another group
                    // is reported as not found.
                    dm_dwdm M = bDmdwdm.GetModel(Czy.yhid, dwid);
                    if (M != null)
                    {
                        ObjResult = JObject.Parse(JsonConvert.SerializeObject(M));
                        _p.code = StatusCode._ok;
                        _p.msg = "数据读取成功";
                        _p.result = ObjResult;
                    }
                    else
                    {
                        _p.msg = "未找到有效的企业信息";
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
        /// 维护企业信息
        /// </summary>
        /// <returns></returns>
        public string dwinfoSave()
        {
            try
            {
                JObject jo = JObject.Parse(_p.bodyinfo);
                string dwid = jo["dwid"] == null ? string.Empty : jo["dwid"].ToString();
                // An empty or missing dwid checks add permission, anything else edit.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", string.IsNullOrEmpty(dwid) ? "add" : "edit");
                // A dwid that matches no unit of this group also creates a new unit, with a fresh
                // id from the current time rather than the requested dwid.
                dm_dwdm M = bDmdwdm.GetModel(Czy.yhid, dwid);
                bool newMark = false;
                if (M == null)
                {
                    M = new dm_dwdm();
                    M.yhid = Czy.yhid;
                    M.dwid = Tools.GetTableid(Tools.ConvertDateTimeLong(DateTime.Now).ToString());
                    M.zt = 0;
                    M.cjrq = DateTime.Now;
                    M.cjr = Czy.xm;
                    M.cjrid = Czy.ryid;
                    M.last_modified = DateTime.Now;
                    newMark = true;
                }
                // The parent is taken from the body only for units other than the operator's own;
                // a missing dwid_f places the unit under the operator's unit, while the operator's
                // own unit keeps its stored parent.
                if (M.dwid != Czy.dwid)
                {
                    M.dwid_f = jo["dwid_f"] == null ? Czy.dwid : Convert.ToString(jo["dwid_f"]);
                }
                M.dwmc = jo["dwmc"] == null ? string.Empty : Convert.ToString(jo["dwmc"]);
                M.pybm = Tools.GetChineseSpell(M.dwmc, false);
                M.dwxz = jo["dwxz"] == null ? string.Empty : Convert.ToString(jo["dwxz"]);
                // dwjb is a byte, defaulting to 99 when missing or empty; smaller numbers are
                // higher levels, 0 being the top unit.
                M.dwjb = jo["dwjb"] == null ? Convert.ToByte(99) : string.IsNullOrEmpty(jo["dwjb"].ToString()) ? Convert.ToByte(99) : Convert.ToByte(jo["dwjb"]);
                M.dwlb = jo["dwlb"] == null ? string.Empty : Convert.ToString(jo["dwlb"]);
                M.zzjhdm = jo["zzjhdm"] == null ? string.Empty : Convert.ToString(jo["zzjhdm"]);
                M.txdz = jo["txdz"] == null ? string.Empty : Convert.ToString(jo["txdz"]);
                M.lng = jo["lng"] == null ? string.Empty : Convert.ToString(jo["lng"]);
                M.lat = jo["lat"] == null ? string.Empty : Convert.ToString(jo["lat"]);
                M.lxr = jo["lxr"] == null ? string.Empty : Convert.ToString(jo["lxr"]);
                M.lxr_dh = jo["lxr_dh"] == null ? string.Empty : Convert.ToString(jo["lxr_dh"]);
                M.dqid = jo["dqid"] == null ? string.Empty : Convert.ToString(jo["dqid"]);
                M.bz = jo["bz"] == null ? string.Empty : Convert.ToString(jo["bz"]);
                // New units must pass xlhCheck; its message goes into _p.msg and blocks the save,
                // so a new unit is only written when the check returns empty, with syzt true.
                if (newMark)
                {
                    string strXlhError = xlhCheck(M.yhid);//序列号检测
                    _p.msg = strXlhError;
                    M.syzt = string.IsNullOrEmpty(strXlhError) ? true : false;

                }

                // _p.msg serves as the error flag: each check below sets it, a later failing check
                // replaces an earlier message, and the unit is written only if it stays empty.
                if (string.IsNullOrEmpty(_p.msg))
                {
                    // With the operator's unit at dwjb 2, a submitted dwjb of 1 is refused unless
                    // the unit being saved is the operator's own. The credit code must be present
                    // and pass Tools.ValidateUnifiedSocialCreditIdentifier, and dqid must be set.
                    if (M.dwjb < Czy.dwjb && M.dwid != Czy.dwid) { _p.msg = "维护的单位级别不能高于本单位的级别"; }
                    else if (string.IsNullOrEmpty(M.dwlb)) { _p.msg = "单位类别不能为空"; }
                    else if (string.IsNullOrEmpty(M.zzjhdm)) { _p.msg = "一社会信用代码不能为空"; }
                    else if (!Tools.ValidateUnifiedSocialCreditIdentifier(M.zzjhdm)) { _p.msg = "统一社会信用代码无效"; }
                    else if (string.IsNullOrEmpty(M.dqid)) { _p.msg = "企业所在地不能为空"; }

                    #region 检测管理企业ID

                    // Any unit other than a root must name an existing parent in the group whose
                    // dwjb is not greater than its own: parent 1 with child 2 passes, parent 3
                    // with child 2 fails. The parent may not be the unit itself or any unit
                    // arrcomdwList finds below it, which keeps the tree free of cycles.
                    if (M.dwid_f != "-1")
                    {
                        dm_dwdm dwM = bDmdwdm.GetModel(Czy.yhid, M.dwid_f);
                        if (dwM == null)
                        {
                            _p.msg = "上级管理企业不能为空";
                        }
                        else
                        {
                            if (dwM.dwjb > M.dwjb)
                            {
                                _p.msg = "当前企业的级别不能高于管理企业的级别";
                            }
                            else if (dwM.dwid == M.dwid || arrcomdwList(M.dwid, M.yhid, string.Empty).Any(d => d["value"].ToString() == dwM.dwid))
                            {
                                _p.msg = "上级管理企业不能是本企业或下级企业";
                            }
                        }
                    }
                    #endregion

                    #region 检查统一社会信用代码
                    // The credit code must be unique among the group's other units, with the
                    // unit's own dwid excluded from the search.
                    List<dm_dwdm> ldw = bDmdwdm.GetModelFilter(M.yhid, " and dwid<>'" + sqlStr(M.dwid) + "' and zzjhdm='" + sqlStr(M.zzjhdm) + "'");
                    if (ldw.Count > 0) { _p.msg = "当前统一社会信用代码已被使用"; }
                    #endregion
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        // Writes directly through Add or Update rather than in a batch, then
                        // echoes the stored model as the result.
                        if (newMark)
                        {

                            bDmdwdm.Add(M);
                        }
                        else
                        {

                            bDmdwdm.Update(M);
                        }
                        ObjResult = JObject.Parse(JsonConvert.SerializeObject(M));
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;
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
        /// Validates the group's sj_xlh record before a new unit is added and returns an empty
        /// string when it passes. The xlh value is decrypted with SMCore into JSON holding zds and
        /// yxq; a missing zds counts as 0 and a missing yxq as yesterday, so it is treated as
        /// expired. The count compared is the stored units with syzt 1, with strict greater-than:
        /// zds 3 with three active units passes, four fail. No record returns the registration
        /// message.
        /// </summary>
        string xlhCheck(string yhid)
        {
            string strMsg = string.Empty;
            sj_xlh xlhM = bSjxlh.GetModel(yhid);
            if (xlhM != null)
            {
                List<dm_dwdm> ldw = bDmdwdm.GetModelFilter(yhid, " and syzt=1");//现有站点数
                JObject jo = JObject.Parse(SMCore.Decrypt(SMCore._t4, xlhM.xlh));
                int zds = jo["zds"] == null ? 0 : Convert.ToInt32(jo["zds"].ToString());
                DateTime yxq = jo["yxq"] == null ? DateTime.Now.AddDays(-1) : Convert.ToDateTime(jo["yxq"].ToString());
                if (DateTime.Compare(DateTime.Now, yxq) > 0)
                {
                    strMsg = "序列号已过期,请及时进行激活";
                }
                else if (ldw.Count > zds)
                {
                    strMsg = "激活站点数已达到注册最大数,请停用部分站点或变更最大站点数后重新激活";
                }
            }
            else
            {
                strMsg = "未注册的用户信息，请及时进行注册";
            }
            return strMsg;
        }
        /// <summary>
        /// 企业信息处理
        /// </summary>
        /// <returns></returns>
        public string dwinfoState()
        {
            try
            {
                JObject jo = JObject.Parse(_p.bodyinfo);
                string dwid = jo["dwid"] == null ? string.Empty : jo["dwid"].ToString();
                // type is delete or ty; delete needs delete permission and any other value edit. A
                // type matching neither case changes nothing and leaves code and msg unset by this
                // method.
                string type = jo["type"] == null ? string.Empty : jo["type"].ToString();//ty,delete
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", type == "delete" ? type : "edit");
                dm_dwdm M = bDmdwdm.GetModel(Czy.yhid, dwid);

                if (M != null)
                {
                    switch (type)
                    {
                        case "delete":
                            // Deletion is refused for level 0 units, for units already disabled,
                            // and for units that are neither the operator's own unit nor a direct
                            // child of it.
                            if (M.dwjb == 0)
                            {
                                _p.msg = "最高级企业不能删除,只能停用";
                            }
                            else if (!M.syzt)
                            {
                                _p.msg = "企业已停用,不能删除";
                            }
                            else if (M.dwid != Czy.dwid && M.dwid_f != Czy.dwid)
                            {
                                _p.msg = "非本单位管理员或上级管理员不能删除";
                            }
                            else
                            {
                                ArrayList als = new ArrayList();
                               

                                // Deletion is soft and done in one batch: the unit gets zt 1, its
                                // direct children move up to its parent keeping their own dwjb,
                                // and its persons, departments and operators get zt 1.
                                M.zt = 1;
                                M.last_modified = DateTime.Now;
                                als.Add(bDmdwdm.UpdateSql(M));
                                als.Add("update " + ConfigSetting._US + ".dbo.dm_dwdm set dwid_f='" + M.dwid_f + "' where dwid_f='" + M.dwid + "'");

                                als.Add("update " + ConfigSetting._US + ".dbo.dm_dw_rydm set zt=1 where dwid='" + M.dwid + "'");
                                als.Add("update " + ConfigSetting._US + ".dbo.dm_dw_bmdm set zt=1 where dwid='" + M.dwid + "'");

                                als.Add("update " + ConfigSetting._US + ".dbo.dm_qxgl_czy set zt=1 where dwid='" + M.dwid + "'");
                                DbHelper.ExecuteSqlTran(als);

                                _p.code= StatusCode._ok;
                                _p.msg = "数据删除完成";
                            }
                            break;
                        case "ty":
                            // ty toggles syzt on each call, so the same request enables a disabled
                            // unit and disables an enabled one; syzt_sm stores the given note or
                            // an empty string.
                            M.syzt = !M.syzt;
                            M.syzt_sm = jo["syzt_sm"] == null ? string.Empty : jo["syzt_sm"].ToString();
                            M.last_modified = DateTime.Now;
                            bDmdwdm.Update(M);

                            _p.code = StatusCode._ok;
                            _p.msg = "数据处理完成";
                            ObjResult = JObject.Parse(JsonConvert.SerializeObject(M));
                            _p.result= ObjResult;
                            break;
                    }
                }
                else
                {
                    _p.msg = "未找到有效的企业信息";
                }

            }
            catch (Exception s)
            {

                _p.msg = s.Message.ToString();
            }

            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 通用的单位单层级列表
        /// </summary>
        /// <returns></returns>
        public string commdwlist()
        {
            try
            {
                JObject jo = JObject.Parse(_p.bodyinfo);
                string dqid = jo["dqid"] == null ? string.Empty : jo["dqid"].ToString();
                string dwid = jo["dwid"] == null ? Czy.dwid : jo["dwid"].ToString();
                string filter = string.Empty;
                // A dqid narrows results to units whose dqid starts with it; since the filter is
                // applied at every level of arrcomdwList, a non-matching unit also hides every
                // unit below it.
                if (!string.IsNullOrEmpty(dqid))
                {
                    filter += " and dqid like '" + sqlStr(dqid) + "%'";
                }
                // The operator's own unit is always the first entry, unfiltered, followed by the
                // flattened descendants.
                ArrResult = new JArray();
                JObject di = new JObject();
                di.Add("value", Czy.dwid);
                di.Add("label", Czy.dwmc);
                di.Add("dwjb", Czy.dwjb);
                ArrResult.Add(di);

                ArrResult.Merge(arrcomdwList(Czy.dwid, Czy.yhid, filter));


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
        /// Flattens the active descendants of dwid in depth-first pre-order, each unit followed
        /// directly by its own descendants: children B and C, with D under B, yield [B, D, C].
        /// Entries carry value, label and dwjb, and labels of units whose syzt is not 1 get [停用].
        /// The query has no order by, so siblings come in whatever order the database returns.
        /// dwinfoSave uses it for its cycle check.
        /// </summary>
        static JArray arrcomdwList(string dwid, string yhid, string filter)
        {
            JArray ArrR = new JArray();
            JArray ja = DbHelper.QueryArr("select dwid as value,case when syzt=1 then dwmc else dwmc+'[停用]' end as label,dwjb from " + ConfigSetting._US + ".dbo.dm_dwdm where yhid='" + yhid + "' and dwid_f='" + dwid + "' " + filter + " and zt=0");
            foreach (JObject ko in ja)
            {
                JArray jaChild = arrcomdwList(ko["value"].ToString(), yhid, filter);
                ArrR.Add(ko);
                if (jaChild.Count > 0) { ArrR.Merge(jaChild); }
            }
            return ArrR;
        }
        /// <summary>
        /// 授权API平台的共用方法
        /// </summary>
        /// <param name="yhid">当前用户组的ID</param>
        /// <param name="dwid">当前登录企业的ID</param>
        /// <param name="dwjb">当前登录企业的级别</param>
        /// <param name="dwmc">当前登录企业的名称信息</param>
        /// <returns></returns>
        public static JArray gxdwList(string yhid, string dwid, string dwjb, string dwmc)
        {
            // Builds the same list as commdwlist without a dqid filter, for callers that supply
            // the unit details themselves; dwjb is stored as the given string.
            JArray ArrR = new JArray();
            JObject jo = new JObject();
            jo.Add("value", dwid);
            jo.Add("label", dwmc);
            jo.Add("dwjb", dwjb);
            
            ArrR.Add(jo);//把当前企业的信息加入
            JArray jaChild = arrcomdwList(dwid, yhid, string.Empty);
            ArrR.Merge(jaChild);
            return ArrR;
        }
    }
}
