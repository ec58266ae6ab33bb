/*
 * Handles the organisation and role screens: moving a company, department or person under a new
 * parent, listing department members and operators, and creating, changing and granting
 * permissions to roles. Every public method writes its outcome into _p.code, _p.msg and _p.result,
 * catches any exception into _p.msg, and returns _p through Tools.HttpBackObj; most of them first
 * parse their JSON input from _p.bodyinfo and call CheckOperator.AppCheckOperator. The operator
 * context Czy supplies the tenant yhid, the level czyjb and the super-admin flag cjgly, which
 * scope the queries and gate the changes. jsInfoLoad and jsqxSave both build their reply with
 * objQxinfoData, and czyList walks the department tree through the recursive arrczylist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OtherHelper;
using DBCore;
using CoreModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreDLL;
using System.Data;
using System.Linq;
using AuthHelper;
namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// 组织结构关系变更保存
        /// </summary>
        /// <returns></returns>
        public string zzjgSave()
        {
            try
            {
                // type picks the level to re-parent: dw for companies, bm for departments, ry for
                // persons. Absent keys become empty strings. dwid is read only by the bm and ry
                // branches, and bmid only by ry.
                JObject info = JObject.Parse(_p.bodyinfo);
                string type= info["type"] == null ? string.Empty : info["type"].ToString();
                string pid = info["pid"] == null ? string.Empty : info["pid"].ToString();//上级
                string cid = info["cid"] == null ? string.Empty : info["cid"].ToString();//下级
                string dwid = info["dwid"] == null ? string.Empty : info["dwid"].ToString();//当前企业id
                string bmid = info["bmid"] == null ? string.Empty : info["bmid"].ToString();//当前部门id
                // The dm_zzjg edit right is checked before any input is validated or any record is
                // read.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_zzjg", "edit");
                // Every type needs both ids; if either is empty, the switch is skipped and only
                // the message below is set.
                if (!string.IsNullOrEmpty(pid) && !string.IsNullOrEmpty(cid))
                {
                    // Any other type value matches no case, so nothing is changed and this method
                    // sets no message.
                    switch (type)
                    {
                        case "dw":
                            // Both companies are looked up inside the operator's own tenant yhid,
                            // so ids from another tenant come back null and reach the "does not
                            // exist" branch.
                            dm_dwdm pModel = bDmdwdm.GetModel(Czy.yhid, pid);
                            dm_dwdm cModel = bDmdwdm.GetModel(Czy.yhid, cid);
                            if (pModel != null && cModel != null)
                            {
                                // Rejects the move when the new parent is the child itself, or
                                // when its dwid appears, by the value field, in the list
                                // arrcomdwList returns for the child. Without this check, putting
                                // A under B while B already sits under A would make the company
                                // tree a loop.
                                if (pModel.dwid == cModel.dwid || arrcomdwList(cModel.dwid, cModel.yhid, string.Empty).Any(d => d["value"].ToString() == pModel.dwid))
                                {
                                    _p.msg = "上级企业不能是本企业或下级企业";
                                }
                                else if (pModel.syzt && cModel.syzt)
                                {
                                    // Both companies must have syzt set. Only the child's dwid_f
                                    // and timestamp change; the parent record is not written.
                                    cModel.dwid_f = pModel.dwid;
                                    cModel.last_modified = DateTime.Now;
                                    bDmdwdm.Update(cModel);
                                    // Only the company branch sends back a refreshed tree, rebuilt
                                    // for the operator's own dwid; the bm and ry branches return
                                    // no result.
                                    _p.result = arrDwList(Czy.dwid);
                                    _p.code = StatusCode._ok;
                                    _p.msg = pModel.dwmc + "与" + cModel.dwmc + "组织结构关系变更完成";
                                }
                                else
                                {
                                    _p.msg = "请确认上级或下级企业是否都是正常使用状态";
                                }
                            }
                            else
                            {
                                _p.msg = "请确认上级或下级企业是否存在";
                            }
                            break;
                        case "bm":
                            // For departments, the company comes from dwid rather than from pid or
                            // cid, and it must exist and have syzt set before either department is
                            // read.
                            dm_dwdm dwModel= bDmdwdm.GetModel(Czy.yhid, dwid);
                            if (dwModel != null)
                            {
                                if(dwModel.syzt)
                                {
                                    // Both departments are fetched within that same company, so
                                    // parent and child must share one dwid to be found.
                                    dm_dw_bmdm pbModel = bDmdwbmdm.GetModel(Czy.yhid, pid, dwModel.dwid);
                                    dm_dw_bmdm cbModel = bDmdwbmdm.GetModel(Czy.yhid, cid, dwModel.dwid);
                                    if(pbModel!=null && cbModel!=null)
                                    {
                                        // arrbmlist returns the nested department tree under the
                                        // child. The JSONPath $..bmid collects every bmid at any
                                        // depth, so a parent found anywhere below the child is
                                        // rejected, as is the child itself.
                                        if (pbModel.bmid == cbModel.bmid || arrbmlist(cbModel.yhid, cbModel.dwid, cbModel.bmid).SelectTokens("$..bmid").Any(t => t.ToString() == pbModel.bmid))
                                        {
                                            _p.msg = "上级部门不能是本部门或下级部门";
                                        }
                                        else if(pbModel.ty==0 && cbModel.ty==0)
                                        {
                                            // Departments use a numeric ty flag, where 0 means in
                                            // use, and both must be 0. Only the child's bmid_f is
                                            // repointed.
                                            cbModel.bmid_f = pbModel.bmid;
                                            cbModel.last_modified = DateTime.Now;
                                            bDmdwbmdm.Update(cbModel);
                                            _p.code = StatusCode._ok;
                                            _p.msg = pbModel.bmmc + "与" + cbModel.bmmc + "组织结构关系变更完成";
                                        }
                                        else
                                        {
                                            _p.msg = "请确定上级和下级部门是否正常使用";
                                        }
                                    }
                                    else
                                    {
                                        _p.msg = "请确定上级和下级部门是否存在";
                                    }
                                }
                                else
                                {
                                    _p.msg = "请确认企业是否都是正常使用状态";
                                }
                            }
                            else
                            {
                                _p.msg = "请确认企业是否存在";
                            }
                            break;
                        case "ry":
                            // A person move first checks, in order, that the company exists and
                            // has syzt set, then that the department bmid exists in that company
                            // and has ty 0. Any failure stops at the first message.
                            dm_dwdm dwryModel = bDmdwdm.GetModel(Czy.yhid, dwid);
                            if (dwryModel != null)
                            {
                                if (dwryModel.syzt)
                                {
                                    dm_dw_bmdm bmryModel = bDmdwbmdm.GetModel(Czy.yhid, bmid, dwryModel.dwid);
                                    if(bmryModel!=null)
                                    {
                                        if(bmryModel.ty==0)
                                        {
                                            // The two persons are looked up by yhid and id only.
                                            // Their ty is a bool, and false means in use.
                                            dm_dw_rydm prModel = bDmdwrydm.GetModel(Czy.yhid, pid);
                                            dm_dw_rydm crModel = bDmdwrydm.GetModel(Czy.yhid,  cid);
                                            if (prModel != null && crModel != null)
                                            {
                                                if (prModel.ty == false && crModel.ty == false)
                                                {
                                                    // Only the child person's ryid_f and timestamp
                                                    // change, which makes the parent person the child's
                                                    // superior.
                                                    crModel.ryid_f = prModel.ryid;
                                                    crModel.last_modified = DateTime.Now;
                                                    bDmdwrydm.Update(crModel);
                                                    _p.code = StatusCode._ok;
                                                    _p.msg = prModel.xm + "与" + crModel.xm + "组织结构关系变更完成";
                                                }
                                                else
                                                {
                                                    _p.msg = "请确定上级和下级人员是否正常使用";
                                                }
                                            }
                                            else
                                            {
                                                _p.msg = "请确定上级和下级人员是否存在";
                                            }
                                        }
                                        else
                                        {
                                            _p.msg = "请确定部门是否正常使用";
                                        }
                                    }
                                    else
                                    {
                                        _p.msg = "请确定部门是否存在";
                                    }
                                }
                                else
                                {
                                    _p.msg = "请确认企业是否都是正常使用状态";
                                }
                            }
                            else
                            {
                                _p.msg = "请确认企业是否存在";
                            }
                            break;
                    }
                }
                else
                {
                    _p.msg = "上下级ID不能为空";
                }
            }
            catch (Exception ex)
            {

                // A thrown exception, including a JSON parse failure of the body, leaves only its
                // message. _p.code is set to StatusCode._ok on success paths only.
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 部门成员列表
        /// </summary>
        /// <returns></returns>
        public string zzjgRyList()
        {
            try
            {
                // Reads no request body. The tree is always built from the operator's own yhid,
                // dwid and bmid.
                JArray bmArr= arrbmlist(Czy.yhid, Czy.dwid, Czy.bmid);
                _p.code = StatusCode._ok;
                _p.result = bmArr;
            }
            catch (Exception ex)
            {

                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

         /// <summary>
        /// 角色列表
        /// </summary>
        /// <returns></returns>
        public string jsList()
        {
            try
            {
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "browse");
                // Lists the tenant's roles that are not deleted (zt=0) and whose jsjb is at least
                // the operator's czyjb. A smaller jsjb is the higher rank, as jsSave shows, so an
                // operator at level 2 sees roles of level 2, 3 and lower rank, but not level 1.
                ArrResult = DbHelper.QueryArr("select jsid,jsdm,jsmc,sm,jsjb,jsjbmc,ty,gd from " + ConfigSetting._US + ".dbo.dm_qxgl_js where jsjb>='" + Czy.czyjb.ToString() + "' and zt=0 and yhid='" + Czy.yhid + "'");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {

                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 角色信息读取
        /// </summary>
        /// <returns></returns>
        public string jsInfoLoad()
        {
            try
            {
                // Reading a role needs only the browse right. The role is matched by jsid within
                // the operator's tenant, and an empty or unknown jsid gives the invalid-role
                // message.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "browse");
                JObject info = JObject.Parse(_p.bodyinfo);
                string jsid = info["jsid"] == null ? string.Empty : info["jsid"].ToString();
                dm_qxgl_js jsModel = bDmqxgljs.GetModel(jsid, Czy.yhid);
                if(jsModel!=null)
                {
                    _p.result = objQxinfoData(jsModel);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                }
                else
                {
                    _p.msg = "无效的角色信息";
                }
            }
            catch (Exception ex)
            {

                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 组装权限json
        /// </summary>
        /// <param name="js"></param>
        /// <returns></returns>
        private JObject objQxinfoData(dm_qxgl_js js)
        {
            // The reply has the role's identity fields, then yylist, the apps with a checked flag,
            // then qxlist, the permission categories of those apps, each holding its operations
            // with their own checked flags.
            JObject px = new JObject();
            px.Add("jsid", js.jsid);
            px.Add("jsmc", js.jsmc);
            px.Add("jsjb", js.jsjb);
            px.Add("jsjbmc", js.jsjbmc);
            // The candidate apps are those of the whole tenant for a super admin (xlhYylist by
            // yhid), otherwise those of the current user (czyYylist by userid). The role can only
            // be shown as holding apps from this list.
            DataTable alldt = Czy.cjgly == true ? AuthCheck.xlhYylist(Czy.yhid) : AuthCheck.czyYylist(Czy.userid);
            alldt.Dispose();
            // dm_qxgl_js_glmk holds one row per app linked to the role, and is used below to mark
            // which candidate apps are checked.
            DataTable qxGntable = DbHelper.Query("select * from " + ConfigSetting._US + ".dbo.dm_qxgl_js_glmk where yhid='"+js.yhid+"' and jsid='"+js.jsid+"'").Tables[0];
            qxGntable.Dispose();
            string jsyyids = string.Empty;
            JArray alldtarr= JArray.Parse(JsonConvert.SerializeObject(alldt));
            foreach(JObject o in alldtarr)
            {
                // checked is true only when the role's link table has a row with this yyid, found
                // with a DataTable.Select filter.
                o.Add("checked", qxGntable !=null && qxGntable.Rows.Count > 0 && qxGntable.Select(" yyid='" + o["yyid"].ToString() + "'").Length > 0? true : false);
                // Builds a quoted, comma-separated id list for the IN clause below. For apps a and
                // b it becomes 'a','b', and the trailing comma is trimmed at use.
                jsyyids += "'" + o["yyid"].ToString() + "',";
            }
            px.Add("yylist", alldtarr);
            // When there are no apps, IN ('') is used so that the SQL stays valid and matches no
            // category. Categories are limited to those in use (zt=0, syzt=1) and are ordered by
            // yyid, then dxlbid.
            JArray qxarr = DbHelper.QueryArr("select * from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb where zt=0 and syzt=1 and yyid in (" + (string.IsNullOrEmpty(jsyyids) ? "''" : jsyyids.TrimEnd(',')) + ") order by yyid,dxlbid asc");
            foreach(JObject o in qxarr)
            {
                // For one category, lists every active operation and left-joins the role's granted
                // permissions on operation code and category code. checked is bit 1 only where a
                // live grant (qx.zt=0) exists for this jsid and yhid. The category code is
                // repeated on each row so that jsqxSave can read it back.
                JArray qxarr_cz = DbHelper.QueryArr("select '" + o["dxlbdm"]?.ToString() + "' as dxlbdm,czdx.dxdm as czdm,czdx.dxmc as czmc,case when qx.czdm is null then CONVERT(bit,0) else CONVERT(bit,1) end as checked " +
                    " from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb dxlb inner join " +
                    "  " + ConfigSetting._US + ".dbo.bz_qxgl_czdx czdx on dxlb.dxlbid=czdx.dxlbid left join " + ConfigSetting._US + ".dbo.dm_qxgl_js_qx qx " +
                    "  on czdx.dxdm=qx.czdm and qx.dxlbdm=dxlb.dxlbdm and qx.jsid='" + js.jsid + "' and qx.yhid='"+js.yhid+"' and qx.zt=0 where dxlb.syzt=1 and czdx.syzt=1 and czdx.zt=0 and dxlb.dxlbid='"+o["dxlbid"].ToString()+"' order by dxlb.dxlbid asc");
                // The operations become the category's children, which is the same shape jsqxSave
                // expects back in qxlist.
                o.Add("children", qxarr_cz);
            }
            px.Add("qxlist", qxarr);
            return px;
        }

        /// <summary>
        /// 角色保存
        /// </summary>
        /// <returns></returns>
        public string jsSave()
        {
            try
            {
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "edit");
                JObject info = JObject.Parse(_p.bodyinfo);
                string jsid = info["jsid"] == null ? string.Empty : info["jsid"].ToString();
                // An unknown or empty jsid means a new role. Matching is scoped to the operator's
                // tenant.
                dm_qxgl_js jsModel = bDmqxgljs.GetModel(jsid, Czy.yhid);
                bool addNew = false;//是否新增
                // Only on creation are the id, the tenant, the creator and the ty and gd flags set
                // from the body. Later saves cannot change ty or gd; jsState toggles those.
                if (jsModel == null)
                {
                    jsModel = new dm_qxgl_js();
                    jsModel.yhid = Czy.yhid;
                    jsModel.jsid = Tools.GetTableid();
                    jsModel.ty = (info["ty"] != null && Convert.ToBoolean(info["ty"])) ? true : false;
                    jsModel.gd = (info["gd"] != null && Convert.ToBoolean(info["gd"])) ? true : false;
                    jsModel.zt = 0;
                    jsModel.cjrq = DateTime.Now;
                    jsModel.cjrid = Czy.ryid;
                    jsModel.cjr = Czy.xm;
                    jsModel.last_modified = DateTime.Now;
                    addNew = true;
                }
                // The level is captured before the body overwrites it, so the rank check below can
                // also judge the role's previous level.
                byte jsjbOld = jsModel.jsjb;//变更前的角色级别
                jsModel.jsmc = info["jsmc"] == null ? string.Empty : Convert.ToString(info["jsmc"]);
                // jsdm is always derived from the name through Tools.GetChineseSpell and is never
                // taken from the input.
                jsModel.jsdm = Tools.GetChineseSpell(jsModel.jsmc,false);
                jsModel.jsjbmc =info["jsjbmc"] == null ? string.Empty : Convert.ToString(info["jsjbmc"]);
                // jsjbmc is expected as number.name. For "3.部门经理", the split gives "3" and jsjb
                // becomes 3.
                string[] jsjbList = jsModel.jsjbmc.ToLower().Split('.');
                try
                {
                    // Convert.ToByte throws on non-numeric text, such as "a.x", and on values over
                    // 255, such as "300.x". The catch sets a message and keeps going, and jsjb
                    // then keeps its earlier value.
                    jsModel.jsjb = Convert.ToByte( jsjbList[0]);
                }
                catch (Exception)
                {

                    _p.msg = "角色级别名称必须为数字+.+名称格式"; ;
                }
                jsModel.sm =info["sm"] == null ? string.Empty : Convert.ToString(info["sm"]);
                // Each check sets _p.msg, and any message set here or above prevents the write
                // below. Only the first failing branch of this chain runs.
                if(string.IsNullOrEmpty(jsModel.jsmc))
                {
                    _p.msg = "角色名称不能为空";
                }
                else if (string.IsNullOrEmpty(jsModel.jsjbmc))
                {
                    _p.msg = "角色级别名称不能为空";
                }
                else if ((jsModel.jsjb < Czy.czyjb || !addNew && jsjbOld < Czy.czyjb) && !Czy.cjgly)
                {
                    _p.msg = "不能维护高于本级的角色";
                }
                else if (addNew == true && jsModel.gd == true && !Czy.cjgly)
                {
                    _p.msg = "固定角色不能变更";
                }
                // The name must be unique among the tenant's other roles; the role's own jsid is
                // excluded, so resaving the same name passes. Single quotes in the name are
                // doubled for the SQL literal. This check runs even after an earlier failure and
                // then replaces that message.
                List<dm_qxgl_js> jslist = bDmqxgljs.GetModelFilter(jsModel.yhid, " and jsid<>'"+jsModel.jsid+"' and jsmc='" + jsModel.jsmc?.Replace("'", "''") + "'");
                if(jslist.Count>0)
                {
                    _p.msg = "已有相同名称的角色存在";
                }
                if(string.IsNullOrEmpty(_p.msg))
                {
                    // addNew decides between insert and update. The returned result is the saved
                    // model serialized to JSON, including the generated jsid for a new role.
                    if (addNew)
                    {
                        bDmqxgljs.Add(jsModel);
                    }
                    else
                    {
                        bDmqxgljs.Update(jsModel);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    _p.result= JObject.Parse(JsonConvert.SerializeObject(jsModel));
                }
            }
            catch (Exception ex)
            {

                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 角色属性变更
        /// </summary>
        /// <returns></returns>
        public string jsState()
        {
            try
            {
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "edit");
                JObject info = JObject.Parse(_p.bodyinfo);
                string jsid = info["jsid"] == null ? string.Empty : info["jsid"].ToString();
                string type = info["type"] == null ? string.Empty : info["type"].ToString();
                // The role must belong to the operator's tenant, or the invalid-role message is
                // returned.
                dm_qxgl_js jsModel = bDmqxgljs.GetModel(jsid, Czy.yhid);

                if (jsModel != null)
                {
                    // Role 000000 can never change state. After it, roles that outrank the
                    // operator (a smaller jsjb than czyjb) are refused.
                    if(jsModel.jsid=="000000")
                    {
                        _p.msg = "超级管理员角色不能变更状态";
                    }
                  else  if (jsModel.jsjb < Czy.czyjb)
                    {
                        _p.msg = "级别不够,不能进行操作";
                    }
                    else
                    {
                        // Beyond rank, only the role's creator or a super admin may change these
                        // flags.
                        if (jsModel.cjrid == Czy.ryid || Czy.cjgly)
                        {
                            // ty and gd toggle their current value, so sending the same request
                            // twice restores the original. delete is a soft delete that sets zt to
                            // 1, which jsList and the tree queries filter out. Any other type
                            // changes nothing.
                            switch (type)
                            {
                                case "ty":
                                    jsModel.ty = !jsModel.ty;
                                    jsModel.last_modified = DateTime.Now;
                                    bDmqxgljs.Update(jsModel);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "停用属性变更完成";
                                    _p.result= JObject.Parse(JsonConvert.SerializeObject(jsModel));
                                    break;
                                case "delete":
                                    // Unlike the toggles, a delete returns no role in _p.result.
                                    jsModel.zt = 1;
                                    jsModel.last_modified = DateTime.Now;
                                    bDmqxgljs.Update(jsModel);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "角色删除完成";
                                    break;
                                case "gd":
                                    jsModel.gd = !jsModel.gd;
                                    jsModel.last_modified = DateTime.Now;
                                    bDmqxgljs.Update(jsModel);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "固定属性变更完成";
                                    _p.result = JObject.Parse(JsonConvert.SerializeObject(jsModel));
                                    break;
                            }
                        }
                        else
                        {
                            _p.msg = "非创建人或超级管理员不能变更角色的属性";
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的角色信息";
                }
            }
            catch (Exception ex)
            {

                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 角色权限保存
        /// </summary>
        /// <returns></returns>
        public string jsqxSave()
        {
            try
            {
                // A stopped role must be re-enabled first. A role that outranks the operator is
                // refused. A fixed role can be edited only by a super admin or its creator.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "edit");
                JObject info = JObject.Parse(_p.bodyinfo);
                string jsid = info["jsid"] == null ? string.Empty : info["jsid"].ToString();
                dm_qxgl_js jsModel = bDmqxgljs.GetModel(jsid, Czy.yhid);//角色模型
                if (jsModel != null)
                {
                    if (jsModel.ty == true)
                    {
                        _p.msg = "角色已停用,请先启用";
                    }
                    else if (jsModel.jsjb < Czy.czyjb)
                    {
                        _p.msg = "级别不够,不能进行操作";
                    }
                    else if (jsModel.gd == true && !Czy.cjgly && jsModel.cjrid != Czy.ryid)
                    {
                        _p.msg = "固定角色不能操作";
                    }
                    else
                    {
                        // Collects every SQL statement for this save so they run together in a
                        // single ExecuteSqlTran call. Nothing is written unless all checks pass.
                        ArrayList arr = new ArrayList();
                        if (info["yylist"] != null)
                        {
                            if (!string.IsNullOrEmpty(info["yylist"].ToString()))
                            {
                                // Checked apps are only accepted when they appear in the
                                // operator's own app list: the tenant list for a super admin,
                                // otherwise the user list. Others are silently dropped.
                                DataTable alldt = Czy.cjgly == true ? AuthCheck.xlhYylist(Czy.yhid) : AuthCheck.czyYylist(Czy.userid);
                                alldt.Dispose();
                                JArray alldtarr = JArray.Parse(info["yylist"].ToString());
                                string delyyid = string.Empty;//需要移除的app
                                foreach (JObject o in alldtarr)
                                {
                                    // yyid is required on every app entry; a missing one throws,
                                    // and the outer catch reports it.
                                    string yyid = o["yyid"].ToString();
                                    // checked is parsed from its text, so "true" and "false" in
                                    // any case work. Other text throws, and the outer catch
                                    // reports it.
                                    bool checkedstate = o["checked"] != null && Convert.ToBoolean(o["checked"].ToString());
                                    if (checkedstate)
                                    {
                                        // Quotes in the id are doubled before it goes into the
                                        // DataTable.Select filter and into the delete list.
                                        DataRow[] alldtDr = alldt.Select(" yyid='" + yyid.Replace("'", "''") + "'");
                                        if (alldtDr.Length > 0)
                                        {
                                            dm_qxgl_js_glmk glModel = bDmqxgljsglmk.GetModel(jsModel.jsid, yyid, jsModel.yhid);
                                            // An app already linked to the role is left as it is.
                                            // Only missing links produce an insert, with yyid and
                                            // yycx copied from the matching app row.
                                            if (glModel == null)
                                            {
                                                glModel = new dm_qxgl_js_glmk();
                                                glModel.yhid = jsModel.yhid;
                                                glModel.jsid = jsModel.jsid;
                                                glModel.yyid = alldtDr[0]["yyid"].ToString();
                                                glModel.yycx = alldtDr[0]["yycx"].ToString();
                                                glModel.zt = 0;
                                                glModel.last_modified = DateTime.Now;
                                                arr.Add(bDmqxgljsglmk.AddSql(glModel));//添加记录
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Every unchecked app is gathered for removal, even when
                                        // it was never linked; deleting a link that is not there
                                        // has no effect.
                                        delyyid += "'" + yyid.Replace("'", "''") + "',";
                                    }
                                }
                                if (!string.IsNullOrEmpty(delyyid))
                                {
                                    // A single delete removes all unchecked apps of this role.
                                    // yylist is optional: when it is absent, app links are left
                                    // untouched, but an empty yylist string is an error.
                                    arr.Add("delete " + ConfigSetting._US + ".dbo.dm_qxgl_js_glmk where yhid='" + jsModel.yhid + "' and jsid='" + jsModel.jsid + "' and yyid in (" + delyyid.TrimEnd(',') + ")");
                                }
                            }
                            else
                            {
                                _p.msg = "未勾选需要使用的应用";
                            }
                        }

                        if (info["qxlist"] != null)
                        {
                            if (!string.IsNullOrEmpty(info["qxlist"].ToString()))
                            {
                                // Permissions are replaced wholesale. This delete is queued ahead
                                // of every insert below, so within the transaction all old grants
                                // go first and only the checked ones are written back.
                                arr.Add("delete " + ConfigSetting._US + ".dbo.dm_qxgl_js_qx where jsid='" + jsModel.jsid + "' and yhid='" + jsModel.yhid + "'");
                                JArray qxlist = JArray.Parse(info["qxlist"].ToString());
                                foreach (JObject o in qxlist)
                                {
                                    if (o["children"] != null)
                                    {
                                        if (!string.IsNullOrEmpty(o["children"].ToString()))
                                        {
                                            JArray czlist = JArray.Parse(o["children"].ToString());
                                            foreach (JObject oc in czlist)
                                            {
                                                // Unchecked operations are just skipped, because the
                                                // delete above already removed them.
                                                bool czChecked = oc["checked"] != null && Convert.ToBoolean(oc["checked"]) ? true : false;
                                                if (czChecked)
                                                {
                                                    // The lookup is by role, tenant, category code and
                                                    // operation code. A category entry without dxlbdm
                                                    // throws here, and the outer catch reports it.
                                                    dm_qxgl_js_qx qxModel = bDmqxgljsqx.GetModel(jsModel.jsid, jsModel.yhid, o["dxlbdm"].ToString(), oc["czdm"].ToString());
                                                    if (qxModel == null)
                                                    {
                                                        qxModel = new dm_qxgl_js_qx();
                                                        qxModel.yhid = jsModel.yhid;
                                                        qxModel.jsid = jsModel.jsid;
                                                        qxModel.dxlbdm = o["dxlbdm"] == null ? string.Empty : Convert.ToString(o["dxlbdm"]);
                                                        qxModel.czdm = oc["czdm"] == null ? string.Empty : Convert.ToString(oc["czdm"]);
                                                        qxModel.zt = 0;
                                                        qxModel.last_modified = DateTime.Now;
                                                        arr.Add(bDmqxgljsqx.AddSql(qxModel));
                                                    }
                                                    else
                                                    {
                                                        // An existing grant is re-inserted too, because the
                                                        // wholesale delete queued earlier in the same batch
                                                        // will have removed it.
                                                        arr.Add(bDmqxgljsqx.AddSql(qxModel));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                _p.msg = "请勾选需要使用的权限";
                            }
                        }
                        else
                        {
                            // qxlist is mandatory, unlike yylist, so a request without it writes
                            // nothing.
                            _p.msg = "请勾选需要使用的权限";
                        }
                        // The batch runs only when no message was set, so one validation failure
                        // discards every statement collected. An empty batch does nothing and
                        // leaves _p.code unset.
                        if (string.IsNullOrEmpty(_p.msg))
                        {
                            if (arr.Count>0)
                            {
                                DbHelper.ExecuteSqlTran(arr);
                                _p.code = StatusCode._ok;
                                _p.msg = "数据提交完成";
                                // After committing, the reply is rebuilt from the database through
                                // objQxinfoData, so the client sees the stored state.
                                _p.result = objQxinfoData(jsModel);
                            }
                        }
                    }
                }
                else
                {
                    _p.msg = "未找到有效的角色信息";
                }
            }
            catch (Exception ex)
            {

                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 操作员列表-按部门
        /// </summary>
        /// <returns></returns>
        public string czyList()
        {
            try
            {
                // Needs the browse right on operators. The company comes from the body, not from
                // the operator.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", "browse");
                JObject info = JObject.Parse(_p.bodyinfo);
                string dwid = info["dwid"] == null ? string.Empty : info["dwid"].ToString();
                // "-1" is the bmid_f passed for the first level, so the walk starts from
                // departments whose parent field holds "-1".
                ArrResult = arrczylist(dwid.Replace("'", "''"), "-1");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {

                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 操作员组织结构json
        /// </summary>
        /// <param name="dwid"></param>
        /// <param name="bmid"></param>
        /// <returns></returns>
        private JArray arrczylist(string dwid, string bmid)
        {
            // Returns a flat list in depth-first pre-order, not a nested tree. Each department
            // node carries its persons as children, and its sub-departments follow it as siblings.
            // For root A with sub-department B, the result is [A, B], and A's children list holds
            // only A's persons.
            JArray arrRels = new JArray();
            // Departments are nodes with key, title and isLeaf false. A stopped one gets [停用]
            // appended to its title.
            JArray bmarr = DbHelper.QueryArr("select bmid as [key],case when ty=1 then bmmc+'[停用]' else bmmc end as title,convert(bit,0) as isLeaf from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where zt=0 and dwid='" + dwid + "' and bmid_f='" + bmid + "'");//部门列表
            foreach (JObject o in bmarr)
            {
                // Persons are leaves, ordered by gh. The left join brings czyid from an active
                // operator account in the same company; it stays null for a person without one,
                // and [停用] marks a stopped account.
                JArray ryarr = DbHelper.QueryArr("select rydm.ryid as [key],czyid,case when czy.ty=1 then xm+'[停用]' else xm end as title,convert(bit,1) as isLeaf from " + ConfigSetting._US + ".dbo.dm_dw_rydm rydm left join " + ConfigSetting._US + ".dbo.dm_qxgl_czy czy on rydm.ryid=czy.ryid and rydm.dwid=czy.dwid and czy.zt=0  where rydm.yhid='" + Czy.yhid + "' and rydm.dwid='" + dwid + "' and bmid='" + o["key"].ToString() + "' and rydm.zt=0 order by gh asc");//人员列表
                o.Add("children", ryarr);//部门结构
                arrRels.Add(o);
                // Recurses once per department, so the depth of the walk follows the depth of the
                // bmid_f chain. It ends at departments that have no sub-department.
                JArray childArr = arrczylist(dwid, o["key"].ToString());//迭代查询子级节点
                if (childArr.Count > 0)
                {
                    // JArray.Merge concatenates arrays by default, which is why sub-departments
                    // are appended after their parent rather than nested inside it.
                    arrRels.Merge(childArr);
                }
            }
            return arrRels;
        }
    }



}
