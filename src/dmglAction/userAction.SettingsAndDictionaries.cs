/*
 * Serves account-module requests for the region lookup, the system configuration items and the
 * data dictionary. Configuration items are platform rows in dm_xtsz and per-unit copies in
 * dm_xtsz_local; dictionary data is categories in dm_sjzd_lb and items in dm_sjzd_xm. Each public
 * method parses the JSON body in _p.bodyinfo, checks the operator's right through CheckOperator
 * where it calls it, and runs SQL against the ConfigSetting._US database. It then sets _p.code,
 * _p.msg and _p.result and returns the envelope built by HttpBackObj. The save and state methods
 * use _p.msg to collect errors and write only while it is empty, and download actions copy bz_
 * rows into the user's dm_ tables while skipping keys already present.
 */
using Newtonsoft.Json.Linq;
using DBCore;
using AuthHelper;
using System.Collections;
using CoreModels;
using System;
using System.Text;

namespace dmglAction
{
    /// <summary>
    /// 账户模块-用户管理
    /// </summary>
    public partial class userAction
    {
        /// <summary>
        /// 省市区根据上级名称自动比对
        /// </summary>
        /// <returns></returns>
        public string xzdqAutoCompare()
        {
            // Any exception, such as bad JSON or a failed query, reaches the caller only through
            // _p.msg, and _p.code keeps whatever value it had.
            try
            {
                JObject _Jw = JObject.Parse(this._p.bodyinfo);

                // A missing key becomes an empty string, and an empty value adds no condition to
                // the WHERE clause.
                string dqmc = _Jw["dqmc"] == null ? string.Empty : _Jw["dqmc"].ToString();

                string xzjb = _Jw["xzjb"] == null ? string.Empty : _Jw["xzjb"].ToString();

                string dqid = _Jw["dqid"] == null ? string.Empty : _Jw["dqid"].ToString();

                // def_Sql collects " and ..." fragments that are appended after "where 1=1". For
                // example, dqmc "abc" with dqid "32" and no xzjb gives " and dqfhmc like '%abc%'
                // and dqid like '32%'", so dqfhmc matches anywhere in the value and dqid matches
                // only as a prefix.
                string def_Sql = string.Empty;

                if (!string.IsNullOrEmpty(dqmc))
                {
                    // SqlLiteral doubles single quotes so the value stays inside the literal; %
                    // and _ typed by the user still act as LIKE wildcards.
                    def_Sql += " and dqfhmc like '%" + SqlLiteral(dqmc) + "%'";
                }

                if (!string.IsNullOrEmpty(dqid))
                {
                    def_Sql += " and dqid like '" + SqlLiteral(dqid) + "%'";
                }

                if (!string.IsNullOrEmpty(xzjb))
                {
                    def_Sql += " and xzjb='" + SqlLiteral(xzjb) + "'";
                }

                // When no filter is given, no query runs and _p.result receives whatever ArrResult
                // already holds, so an empty request never lists the whole region table.
                if (!string.IsNullOrEmpty(def_Sql))
                {
                    // Returns at most 30 rows, each a value/text pair plus xzjbmc and dqfhmc,
                    // ordered by dqid and then xzjb.
                    this.ArrResult = DBCore.DbHelper.QueryArr("select top 30 dqid as value,dqmc as text,xzjbmc,dqfhmc from " + ConfigSetting._US + ".dbo." + "bz_xzdq where 1=1" + def_Sql + " order by dqid,xzjb asc");
                }

                this._p.code = OtherHelper.StatusCode._ok;
                this._p.msg = "数据读取完成";
                this._p.result = this.ArrResult;
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        /// <summary>
        /// 读取配置项目树形结构
        /// </summary>
        /// <returns></returns>
        public string xtszTree()
        {
            try
            {
                // ArrResult is replaced on each call, so the tree is rebuilt from scratch rather
                // than appended to an earlier result.
                this.ArrResult = new JArray();
                // The browse right on dm_xtsz is checked before any read; if the check throws, the
                // catch reports its message and no tree is returned.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_xtsz", "browse");
                // Each distinct yycx/yyid pair among the user's active (zt=0) platform settings
                // becomes a leaf tagged pzlx 'pub' under parent "-1". The client sends pzlx back
                // to xtszGrid to choose the table.
                JArray plist = DbHelper.QueryArr("select distinct yycx as title,yyid as [key],convert(bit,1) as isLeaf,'-1' as pid,'pub' as pzlx from " + ConfigSetting._US + ".dbo." + "dm_xtsz where zt=0 and yhid='" + this.Czy.yhid + "'");
                // Root "-1" is always added, even when plist holds no groups.
                JObject obj1 = new JObject();
                obj1.Add("key", "-1");
                obj1.Add("title", "平台配置项目");
                obj1.Add("pid", "0");
                obj1.Add("isLeaf", false);
                obj1.Add("children", plist);
                this.ArrResult.Add(obj1);
                JArray plist1 = new JArray();
                JArray plist2 = new JArray();
                // plist2 starts with the operator's own unit in value/label/dwjb form, and the
                // units that arrcomdwList returns for that unit and user are added after it.
                JObject plist3 = new JObject { { "value", this.Czy.dwid }, { "label", this.Czy.dwmc }, { "dwjb", this.Czy.dwjb } };
                plist2.Add(plist3);
                JArray child = arrcomdwList(this.Czy.dwid, this.Czy.yhid, string.Empty);
                if (child.Count > 0)
                {
                    plist2.Merge(child);
                }

                if (plist2.Count > 0)
                {
                    foreach (JObject item in plist2)
                    {
                        // Runs one query per unit against dm_xtsz_local. Leaves are tagged 'pri'
                        // and carry dwid, so a grid request can name the unit.
                        JArray child1 = DbHelper.QueryArr("select distinct yycx as title,yyid as [key],convert(bit,1) as isLeaf,'-1' as pid,'pri' as pzlx,dwid from " + ConfigSetting._US + ".dbo." + "dm_xtsz_local where zt=0  and yhid='" + this.Czy.yhid + "' and dwid='" + item["value"].ToString() + "'");
                        // A unit with no active local settings gets no node.
                        if (child1.Count > 0)
                        {
                            // A unit node is keyed by the unit id and hangs under "-2".
                            JObject obj2 = new JObject
                            {
                                { "key", item["value"].ToString() },
                                { "title",  item["label"].ToString() },
                                { "pid", "-2" },
                                { "isLeaf", false },
                                { "children", child1 }
                            };
                            plist1.Add(obj2);
                        }
                    }
                }

                // Root "-2" is added only when at least one unit has local settings, so the tree
                // has one root or two.
                if (plist1.Count > 0)
                {
                    JObject obj2 = new JObject();
                    obj2.Add("key", "-2");
                    obj2.Add("title", "企业私有配置");
                    obj2.Add("pid", "0");
                    obj2.Add("isLeaf", false);
                    obj2.Add("children", plist1);
                    this.ArrResult.Add(obj2);
                }

                this._p.code = OtherHelper.StatusCode._ok;
                this._p.msg = "数据读取成功";
                this._p.result = this.ArrResult;
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        /// <summary>
        /// 读取配置项目列表
        /// </summary>
        /// <returns></returns>
        public string xtszGrid()
        {
            try
            {
                JObject obj = JObject.Parse(_p.bodyinfo);
                // current defaults to 1 and pageSize to 15; a non-numeric value throws and ends in
                // the catch.
                _current = obj["current"] == null ? 1 : Convert.ToInt32(obj["current"].ToString());
                _pageSize = obj["pageSize"] == null ? 15 : Convert.ToInt32(obj["pageSize"].ToString());
                string pzlx = obj["pzlx"] == null ? string.Empty : obj["pzlx"].ToString();
                string dwid = obj["dwid"] == null ? string.Empty : obj["dwid"].ToString();
                string yyid = obj["yyid"] == null ? string.Empty : obj["yyid"].ToString();
                // pzlx "pri" adds a dwid filter, and any other value, including empty, reads only
                // by user and yyid. Quotes are written as '' and values pass through SqlLiteral
                // twice, so escaped quotes follow the same doubled form as the rest of the
                // fragment.
                string w_sql = pzlx == "pri" ? " and xtsz.zt=0 and xtsz.yhid=''" + Czy.yhid + "'' and xtsz.yyid=''" + SqlLiteral(SqlLiteral(yyid)) + "'' and xtsz.dwid=''" + SqlLiteral(SqlLiteral(dwid)) + "''" : " and xtsz.zt=0 and xtsz.yhid=''" + Czy.yhid + "'' and xtsz.yyid=''" + SqlLiteral(SqlLiteral(yyid)) + "''";
                // sjid is the key field handed to PagerSearch, and rows are ordered by it.
                string fields = "sjid";
                // Selects every column plus the requested pzlx as a constant column, so each row
                // tells the client which table it came from.
                string b_fields = "*,''" + SqlLiteral(SqlLiteral(pzlx)) + "'' as pzlx";
                // The alias xtsz is needed because w_sql refers to its columns as xtsz.zt,
                // xtsz.yhid and so on.
                string tables = pzlx == "pri" ? ConfigSetting._US + ".dbo." + "dm_xtsz_local xtsz" : ConfigSetting._US + ".dbo." + "dm_xtsz xtsz";
                string order = " order by sjid asc";
                this.ObjResult = DbHelper.PagerSearch(this._current, this._pageSize, fields, b_fields, tables, w_sql, order);
                this._p.code = OtherHelper.StatusCode._ok;
                this._p.msg = "数据获取成功";
                this._p.result = this.ObjResult;
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        /// <summary>
        /// 保存系统配置项目
        /// </summary>
        /// <returns></returns>
        public string xtszSave()
        {
            // list holds SQL text only; nothing is written until the single ExecuteSqlTran call
            // near the end.
            ArrayList list = new ArrayList();
            try
            {
                JObject _JObj = JObject.Parse(this._p.bodyinfo);
                // dwid falls back to the operator's own unit and is used only on the private path.
                string def_dwid = _JObj["dwid"] == null ? Czy.dwid : _JObj["dwid"].ToString();
                string pzlx = _JObj["pzlx"] == null ? string.Empty : _JObj["pzlx"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(this.Czy.czyid, "dm_xtsz", "edit");
                // sjid is required, and a missing key throws into the catch. The platform row is
                // loaded even for private saves because a new local copy is seeded from it.
                dm_xtsz model = CoreDLL.bDmxtsz.GetModel(_JObj["sjid"].ToString(), Czy.yhid);
                if (model != null)
                {
                    // A fixed (gd) row can be edited only by a super administrator (cjgly),
                    // whichever path pzlx selects.
                    if (model.gd && !Czy.cjgly)
                    {
                        this._p.msg = "固定配置项目只能由超级管理员维护";
                    }
                    else
                    {
                        // pzlx "pri" takes the local-copy path, and every other value updates the
                        // platform row.
                        bool pub = pzlx == "pri" ? false : true;
                        bool pri = pzlx == "pri" ? true : false;
                        if (!pub && !pri)
                        {
                            this._p.msg = "请确定该配置项是平台配置还是本地配置";
                        }

                        if (pub)
                        {
                            // dqz and mrz keep their stored values when absent from the request,
                            // while qzfw and bz are cleared to empty when absent.
                            model.dqz = _JObj["dqz"] == null ? model.dqz : Convert.ToString(_JObj["dqz"]);
                            model.mrz = _JObj["mrz"] == null ? model.mrz : Convert.ToString(_JObj["mrz"]);
                            model.qzfw = _JObj["qzfw"] == null ? string.Empty : Convert.ToString(_JObj["qzfw"]);
                            model.bz = _JObj["bz"] == null ? string.Empty : Convert.ToString(_JObj["bz"]);
                            model.zt = 0;
                            model.last_modified = DateTime.Now;
                            // UpdateSql only returns statement text, and it is queued in list.
                            list.Add(CoreDLL.bDmxtsz.UpdateSql(model));
                        }

                        if (pri)
                        {
                            dm_dwdm dwmodel = CoreDLL.bDmdwdm.GetModel(this.Czy.yhid, def_dwid);
                            if (dwmodel != null)
                            {
                                // A save is allowed when the target unit is the operator's unit,
                                // when its dwid_f equals the operator's unit, or when the operator
                                // is cjgly. On refusal only the message is set and the statement
                                // is still queued; the empty-msg check before ExecuteSqlTran keeps
                                // it from running.
                                if (dwmodel.dwid != this.Czy.dwid && dwmodel.dwid_f != this.Czy.dwid && !Czy.cjgly)
                                {
                                    this._p.msg = "本单位配置只有本单位管理或上级管理员才能设置";
                                }
                                // An existing local copy for this user, sjid and unit is reused;
                                // otherwise a new one is seeded from the platform row with zt 0.
                                dm_xtsz_local localmodel = CoreDLL.bDmxtszlocal.GetModel(dwmodel.yhid, model.sjid, dwmodel.dwid);
                                if (localmodel == null)
                                {
                                    localmodel = new dm_xtsz_local();
                                    localmodel.yhid = model.yhid;
                                    localmodel.sjid = model.sjid;
                                    localmodel.dwid = dwmodel.dwid;
                                    localmodel.yyid = model.yyid;
                                    localmodel.yycx = model.yycx;
                                    localmodel.xs = model.xs;
                                    localmodel.gd = model.gd;
                                    localmodel.lx = model.lx;
                                    localmodel.mrz = model.mrz;
                                    localmodel.qzfw = model.qzfw;
                                    localmodel.bz = model.bz;
                                    localmodel.zt = 0;
                                }

                                // dm, mc and ty are always re-copied from the platform row, and
                                // only dqz comes from the request, falling back to the platform
                                // dqz.
                                localmodel.dm = model.dm;
                                localmodel.mc = model.mc;
                                localmodel.ty = model.ty;
                                localmodel.dqz = _JObj["dqz"] == null ? model.dqz : Convert.ToString(_JObj["dqz"]);
                                localmodel.last_modified = DateTime.Now;
                                list.Add(CoreDLL.bDmxtszlocal.InsertUpdateSqlForValue(localmodel));
                            }
                            else
                            {
                                // An unknown unit leaves list empty, so this message is then
                                // replaced by "没有需要处理的数据" below.
                                this._p.msg = "无效的配置信息";
                            }
                        }

                        // The checks below inspect the platform row model even on the private
                        // path, where that row itself is not changed.
                        if (list.Count > 0)
                        {
                            // In this else-if chain only the first missing required field is
                            // reported: combobox range, name, remark, then default value.
                            if (model.lx == "combobox" && string.IsNullOrEmpty(model.qzfw))
                            {
                                this._p.msg = "取值范围不能为空";
                            }
                            else if (string.IsNullOrEmpty(model.mc))
                            {
                                this._p.msg = "配置名称不能为空";
                            }
                            else if (string.IsNullOrEmpty(model.bz))
                            {
                                this._p.msg = "备注说明不能为空";
                            }
                            else if (string.IsNullOrEmpty(model.mrz))
                            {
                                this._p.msg = "默认值不能为空";
                            }
                            // The duplicate-name and duplicate-code checks cover the same yyid and
                            // exclude this sjid. They run even after a required-field message and
                            // overwrite it, so _p.msg holds the last failure found.
                            var listmodel = CoreDLL.bDmxtsz.GetModelFilter(Czy.yhid, " and yyid='" + SqlLiteral(model.yyid.ToString()) + "' and mc='" + SqlLiteral(model.mc) + "' and sjid<>'" + SqlLiteral(model.sjid) + "'");
                            if (listmodel.Count > 0)
                            {
                                this._p.msg = "当前业务分类下已有相同名称的配置项存在";
                            }

                            listmodel = CoreDLL.bDmxtsz.GetModelFilter(Czy.yhid, " and yyid='" + SqlLiteral(model.yyid.ToString()) + "' and dm='" + SqlLiteral(model.dm) + "' and sjid<>'" + SqlLiteral(model.sjid) + "'");
                            if (listmodel.Count > 0)
                            {
                                this._p.msg = "当前业务分类下已有相同代码的配置项存在";
                            }

                            // Any message set above blocks the transaction, so the queued
                            // statements run together or not at all.
                            if (string.IsNullOrEmpty(this._p.msg))
                            {
                                DBCore.DbHelper.ExecuteSqlTran(list);
                                this._p.code = OtherHelper.StatusCode._ok;
                                this._p.msg = "数据提交成功";
                            }
                        }
                        else
                        {
                            this._p.msg = "没有需要处理的数据";
                        }
                    }
                }
                else
                {
                    this._p.msg = "未找到有效的企业信息";
                }
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        /// <summary>
        /// 配置项更新
        /// </summary>
        /// <returns></returns>
        public string xtszState()
        {
            try
            {
                JObject _JObj = JObject.Parse(this._p.bodyinfo);
                // type selects the action. Local copies accept "ty", "delete" and "download";
                // platform rows accept "ty", "gd" and "download". Any other value leaves _p.msg
                // empty and _p.code unchanged.
                string _dwid = _JObj["dwid"] == null ? Czy.dwid : _JObj["dwid"].ToString();
                string sjid = _JObj["sjid"] == null ? string.Empty : _JObj["sjid"].ToString();
                string state = _JObj["type"] == null ? string.Empty : _JObj["type"].ToString();
                string pzlx = _JObj["pzlx"] == null ? string.Empty : _JObj["pzlx"].ToString();
                if (pzlx == "pri")
                {
                    //本地配置项操作
                    AuthHelper.CheckOperator.AppCheckOperator(this.Czy.czyid, "dm_xtsz_local", state == "delete" ? state : "edit");
                    // localmodel may be null here; "ty" and "delete" need it to exist, and
                    // "download" needs it absent.
                    var localmodel = CoreDLL.bDmxtszlocal.GetModel(this.Czy.yhid, sjid, _dwid);
                    var dwmodel = CoreDLL.bDmdwdm.GetModel(this.Czy.yhid, _dwid);
                    if (dwmodel != null)
                    {
                        // This is the same unit rule as in xtszSave: the operator's own unit, a
                        // unit whose dwid_f is the operator's unit, or a cjgly operator.
                        if (dwmodel.dwid != this.Czy.dwid && dwmodel.dwid_f != this.Czy.dwid && !Czy.cjgly)
                        {
                            this._p.msg = "本单位配置只有本单位管理或上级管理员才能设置";
                        }
                        else
                        {
                            switch (state)
                            {
                                case "ty":
                                    if (localmodel != null)
                                    {
                                        // Toggles the local stop flag and writes at once, without
                                        // a transaction.
                                        localmodel.ty = !localmodel.ty;
                                        localmodel.last_modified = DateTime.Now;
                                        CoreDLL.bDmxtszlocal.Update(localmodel);
                                        this._p.code = OtherHelper.StatusCode._ok;
                                        this._p.msg = "本地配置项" + localmodel.mc + "停用属性变更完成";
                                    }
                                    else
                                    {
                                        this._p.msg = "未找到本地配置信息";
                                    }
                                    break;
                                case "delete":
                                    if (localmodel != null)
                                    {
                                        // Hard-deletes the one local row identified by user, sjid
                                        // and unit.
                                        DBCore.DbHelper.ExecuteSql("delete " + DBCore.ConfigSetting._US + ".dbo." + "dm_xtsz_local where yhid='" + SqlLiteral(localmodel.yhid) + "' and sjid='" + SqlLiteral(localmodel.sjid) + "' and dwid='" + SqlLiteral(localmodel.dwid) + "'");
                                        this._p.code = OtherHelper.StatusCode._ok;
                                        this._p.msg = "本地配置" + localmodel.mc + "项删除完成";
                                    }
                                    else
                                    {
                                        this._p.msg = "未找到本地配置信息";
                                    }
                                    break;
                                case "download":
                                    if (localmodel == null)
                                    {
                                        // Copies the platform row into this unit's local table.
                                        // The NOT IN guard means a second run for a sjid already
                                        // copied inserts zero rows.
                                        DBCore.DbHelper.ExecuteSql("insert into " + DBCore.ConfigSetting._US + ".dbo." + "dm_xtsz_local select '" + Czy.yhid + "' as yhid,sjid,'" + dwmodel.dwid + "' as dwid,yyid,yycx,dm,mc,ty,xs,gd,lx,dqz,mrz,qzfw,bz,zt,last_modified from " + ConfigSetting._US + ".dbo." + "dm_xtsz where yhid='" + Czy.yhid + "' and sjid='" + SqlLiteral(sjid) + "' and sjid not in (select sjid from " + ConfigSetting._US + ".dbo." + "dm_xtsz_local where dwid='" + dwmodel.dwid + "' and yhid='" + dwmodel.yhid + "')");
                                        this._p.code = OtherHelper.StatusCode._ok;
                                        this._p.msg = "配置项下载完成";
                                    }
                                    else
                                    {
                                        this._p.msg = "配置信息本地已存在";
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        this._p.msg = "无效的单位信息";
                    }
                }
                else
                {
                    //模版配置项操作
                    AuthHelper.CheckOperator.AppCheckOperator(this.Czy.czyid, "dm_xtsz", "edit");
                    // model may be null; "ty" and "gd" check for that, and "download" does not use
                    // it.
                    dm_xtsz model = CoreDLL.bDmxtsz.GetModel(sjid, Czy.yhid);
                    // Platform row changes need cjgly, and this is checked after the edit-right
                    // check.
                    if (!Czy.cjgly)
                    {
                        this._p.msg = "只有超级管理员才能变更配置项属性";
                    }
                    else
                    {
                        ArrayList list = new ArrayList();
                        switch (state)
                        {
                            case "ty":
                                if (model != null)
                                {
                                    model.ty = !model.ty;
                                    model.last_modified = DateTime.Now;
                                    list.Add(CoreDLL.bDmxtsz.UpdateSql(model));
                                    // The new ty value is also written to every local copy of this
                                    // sjid for the user, across all units, in the same
                                    // transaction, so no copy keeps a different stop flag.
                                    list.Add("update " + DBCore.ConfigSetting._US + ".dbo." + "dm_xtsz_local set ty='" + (model.ty ? "1" : "0") + "' where yhid='" + SqlLiteral(model.yhid) + "' and sjid='" + SqlLiteral(model.sjid) + "'");
                                    DBCore.DbHelper.ExecuteSqlTran(list);
                                    this._p.code = OtherHelper.StatusCode._ok;
                                    this._p.msg = "配置项目" + model.mc + "停用属性变更完成";
                                }
                                else
                                {
                                    this._p.msg = "未找到有效的系统配置信息";
                                }

                                break;
                            case "gd":
                                if (model != null)
                                {
                                    model.gd = !model.gd;
                                    model.last_modified = DateTime.Now;
                                    list.Add(CoreDLL.bDmxtsz.UpdateSql(model));
                                    // Turning gd on deletes all local copies of the item in the
                                    // same transaction, while turning it off deletes nothing.
                                    if (model.gd == true)
                                    {
                                        list.Add("delete " + DBCore.ConfigSetting._US + ".dbo." + "dm_xtsz_local where yhid='" + SqlLiteral(model.yhid) + "' and sjid='" + SqlLiteral(model.sjid) + "'");
                                    }

                                    DBCore.DbHelper.ExecuteSqlTran(list);
                                    this._p.code = OtherHelper.StatusCode._ok;
                                    this._p.msg = "配置项" + model.mc + "固定属性变更完成";
                                }
                                else
                                {
                                    this._p.msg = "未找到有效的系统配置信息";
                                }

                                break;
                            case "download":
                                // ptyw is read as a boolean, defaulting to false, and is passed to
                                // yylistLoad with the user to choose the list of yyid values.
                                bool isyy = _JObj["ptyw"] != null ? Convert.ToBoolean(_JObj["ptyw"].ToString()) : false;
                                var plist = AuthHelper.dbSetting.yylist.yylistLoad(isyy, Czy.yhid);
                                string yylistid = string.Empty;
                                foreach (JObject obj in plist)
                                {
                                    // Builds "'a','b'," and then trims the last comma. An empty
                                    // list becomes "''", which keeps the IN clause valid and
                                    // matches only blank yyid values.
                                    yylistid += "'" + obj["yyid"].ToString() + "',";
                                }

                                // Copies bz_xtsz rows for those yyid values that the user does not
                                // have yet, stamping last_modified with GETDATE().
                                DBCore.DbHelper.ExecuteSql("insert into " + DBCore.ConfigSetting._US + ".dbo." + "dm_xtsz select '" + Czy.yhid + "' as yhid,sjid,yyid,yycx,dm,mc,ty,xs,gd,lx,dqz,mrz,qzfw,bz,zt,GETDATE() from " + DBCore.ConfigSetting._US + ".dbo." + "bz_xtsz where yyid in (" + (string.IsNullOrEmpty(yylistid) ? "''" : yylistid.TrimEnd(',')) + ") and sjid not in (select sjid from " + DBCore.ConfigSetting._US + ".dbo." + "dm_xtsz where yhid='" + Czy.yhid + "')");
                                this._p.code = OtherHelper.StatusCode._ok;
                                this._p.msg = "配置项下载完成";
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }

        #region 字典代码
        /// <summary>
        /// 字典树
        /// </summary>
        /// <returns></returns>
        public string sjzdTree()
        {
            try
            {
                // Produces one top node per distinct yyid among the user's active categories,
                // keyed by yyid with pid "-1".
                this.ArrResult = DbHelper.QueryArr("select distinct lb.yyid as [key],lb.yyid,yymc as title,'-1' as pid from " + ConfigSetting._US + ".dbo." + "dm_sjzd_lb lb where lb.zt=0 and lb.yhid='" + Czy.yhid + "'");
                foreach (JObject item in this.ArrResult)
                {
                    // Each top node's children start from the categories whose zdlbid_f is '-1'
                    // for that yyid.
                    item.Add("children", sjzdTreeLeaf("-1", item["yyid"].ToString()));
                }

                this._p.code = OtherHelper.StatusCode._ok;
                this._p.msg = "数据读取成功";
                this._p.result = this.ArrResult;
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        /// <summary>
        /// Each call queries the direct child categories of dm within one yyid, so the tree costs
        /// one query per non-leaf node. The yz column serves as isLeaf, and a row whose yz is false
        /// is expanded by calling again with its own zdlbid.
        /// </summary>
        private JArray sjzdTreeLeaf(string dm, string yyid)
        {
            JArray leafs = DbHelper.QueryArr("select zdlbid as [key],mc as title,yz as isLeaf,zdlbid_f as pid,zdlbid,zdlbid_f from " + ConfigSetting._US + ".dbo." + "dm_sjzd_lb where zt=0 and zdlbid_f='" + SqlLiteral(dm) + "' and yyid='" + SqlLiteral(yyid) + "' and yhid='" + this.Czy.yhid + "'");
            foreach (JObject item in leafs)
            {
                // The bit value is turned into text and parsed back with Convert.ToBoolean, which
                // accepts "True" and "False".
                if (!Convert.ToBoolean(item["isLeaf"].ToString()))
                {
                    item.Add("children", sjzdTreeLeaf(item["zdlbid"].ToString(), yyid));
                }
            }

            return leafs;
        }
        /// <summary>
        /// 字典列表
        /// </summary>
        /// <returns></returns>
        public string sjzdGrid()
        {
            try
            {
                this.ObjResult = new JObject();

                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "browse");

                JObject _JObj = JObject.Parse(_p.bodyinfo);
                _current = _JObj["current"] == null ? 1 : Convert.ToInt32(_JObj["current"].ToString());
                _pageSize = _JObj["pageSize"] == null ? 15 : Convert.ToInt32(_JObj["pageSize"].ToString());
                StringBuilder strWhere = new StringBuilder();
                // zdlbid is required, and a missing key throws into the catch.
                string zdlbid = _JObj["zdlbid"].ToString();
                // Uses the same doubled-quote and double-escape form as xtszGrid.
                strWhere.Append(" and zt = 0 and yhid = ''" + Czy.yhid + "''  and zdlbid=''" + SqlLiteral(SqlLiteral(zdlbid)) + "''");
                // The pager keys on zdxmid and orders by the item sequence xh.
                string fields = "zdxmid";
                string b_fields = "*";
                string tables = ConfigSetting._US + ".dbo." + "dm_sjzd_xm";
                string order = " order by xh asc";
                ObjResult = DBCore.DbHelper.PagerSearch(_current, _pageSize, fields, b_fields, tables, strWhere.ToString(), order);
                this._p.code = OtherHelper.StatusCode._ok;
                this._p.msg = "数据读取成功";
                this._p.result = this.ObjResult;
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        /// <summary>
        /// 状态值
        /// </summary>
        /// <returns></returns>
        public string sjzdStatus()
        {
            try
            {
                // Only cjgly may continue, and this is checked before the right check and before
                // the body is parsed.
                if (!Czy.cjgly)
                {
                    _p.msg = "字典代码只有超级管理员才能维护";
                }
                else
                {
                    AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "edit");
                    JObject _JObj = JObject.Parse(_p.bodyinfo);
                    // type is required; "download" takes the first branch, and every other value
                    // is treated as an action on one item.
                    string state = _JObj["type"].ToString();
                    if (state == "download")
                    {
                        // The app list is chosen the same way as for a platform configuration
                        // download in xtszState.
                        var plist = AuthHelper.dbSetting.yylist.yylistLoad(_JObj["ptyw"] != null ? Convert.ToBoolean(_JObj["ptyw"].ToString()) : false, Czy.yhid);
                        string yylistid = string.Empty;
                        foreach (JObject obj in plist)
                        {
                            yylistid += "'" + obj["yyid"].ToString() + "',";
                        }

                        ArrayList list = new ArrayList();
                        // Categories are copied first and then items whose category belongs to the
                        // chosen apps, both skipping ids the user already has, in one transaction.
                        // New categories get GETDATE(), while items keep their source
                        // last_modified.
                        list.Add("insert into " + DBCore.ConfigSetting._US + ".dbo." + "dm_sjzd_lb select '" + Czy.yhid + "' as yhid,zdlbid,yyid,yymc,zdlbid_f,lb,fzlb,dm,mc,sd,ty,yz,bzjb,sm,zt,GETDATE() from " + DBCore.ConfigSetting._US + ".dbo." + "bz_sjzd_lb where yyid in (" + (string.IsNullOrEmpty(yylistid) ? "''" : yylistid.TrimEnd(',')) + ") and zdlbid not in (select zdlbid from " + DBCore.ConfigSetting._US + ".dbo." + "dm_sjzd_lb where yhid='" + Czy.yhid + "')");
                        list.Add("insert into " + DBCore.ConfigSetting._US + ".dbo." + "dm_sjzd_xm select '" + Czy.yhid + "' as yhid,zdxmid,zdlbid,zdlb,fzlb,dm,mc,fzdm,sd,ty,bzjb,xh,sm,zt,last_modified from " + DBCore.ConfigSetting._US + ".dbo." + "bz_sjzd_xm where zdlbid in (select zdlbid from " + DBCore.ConfigSetting._US + ".dbo." + "bz_sjzd_lb where yyid in (" + (string.IsNullOrEmpty(yylistid) ? "''" : yylistid.TrimEnd(',')) + ")) and zdxmid not in (select zdxmid from " + ConfigSetting._US + ".dbo." + "dm_sjzd_xm where yhid='" + Czy.yhid + "')");
                        DBCore.DbHelper.ExecuteSqlTran(list);
                        this._p.code = OtherHelper.StatusCode._ok;
                        this._p.msg = "字典下载完毕";
                        // The dictionary file is rewritten after the download.
                        DicFileWrite(Czy.yhid, "SJZD_CODE");
                    }
                    else
                    {
                        string zdxmid = _JObj["zdxmid"].ToString();
                        var model = CoreDLL.bDmsjzdxm.GetModel(zdxmid, Czy.yhid);
                        if (model != null)
                        {
                            bool issd = false;
                            // The lock that matters is the category's sd; when the category is
                            // missing, the item counts as unlocked.
                            var lbmodel = CoreDLL.bDmsjzdlb.GetModel(Czy.yhid, model.zdlbid);
                            if (lbmodel != null)
                            {
                                issd = lbmodel.sd;
                            }

                            if (!issd)
                            {
                                if (state == "delete")
                                {
                                    // Delete is soft: setting zt to 1 hides the item from
                                    // sjzdGrid, which filters on zt = 0.
                                    model.zt = 1;
                                    model.last_modified = System.DateTime.Now;
                                    CoreDLL.bDmsjzdxm.Update(model);
                                    this._p.code = OtherHelper.StatusCode._ok;
                                    this._p.msg = "字典删除成功";
                                }
                                else if (state == "ty")
                                {
                                    model.ty = !model.ty;
                                    model.last_modified = System.DateTime.Now;
                                    CoreDLL.bDmsjzdxm.Update(model);
                                    this._p.code = OtherHelper.StatusCode._ok;
                                    this._p.msg = "停用状态更新成功";
                                }
                                else if (state == "sd")
                                {
                                    // This toggles the item's own sd, while the lock checked above
                                    // is the category's.
                                    model.sd = !model.sd;
                                    model.last_modified = System.DateTime.Now;
                                    CoreDLL.bDmsjzdxm.Update(model);
                                    this._p.code = OtherHelper.StatusCode._ok;
                                    this._p.msg = "锁定状态更新成功";
                                }

                                // Runs after any recognised or unrecognised type; an unknown type
                                // changes nothing and leaves _p.code unset.
                                DicFileWrite(Czy.yhid, "SJZD_CODE");
                            }
                            else
                            {
                                this._p.msg = "固定字典只能有开发人员维护";
                            }
                        }
                        else
                        {
                            this._p.msg = "没有找到对应的字典";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        public string sjzdSave()
        {
            try
            {
                // Only cjgly may save, and this is checked before the "permit" right.
                if (!Czy.cjgly)
                {
                    this._p.msg = "字典代码只有超级管理员才能维护";
                }
                else
                {
                    AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "permit");
                    JObject _JObj = JObject.Parse(this._p.bodyinfo);
                    // zdxmid is required. When no item matches it, a new item is created with an
                    // id from GetTableid and the id sent is not kept.
                    string zdxmid = _JObj["zdxmid"].ToString();
                    dm_sjzd_xm model = CoreDLL.bDmsjzdxm.GetModel(zdxmid, Czy.yhid);
                    bool def_isadd = false;
                    if (model == null)
                    {
                        model = new dm_sjzd_xm();
                        model.yhid = this.Czy.yhid;
                        model.zdxmid = OtherHelper.Tools.GetTableid(string.Empty);
                        model.zt = 0;
                        model.sd = false;
                        model.ty = false;
                        def_isadd = true;
                    }

                    model.mc = _JObj["mc"].ToString();
                    // fzdm is derived from the name by GetChineseSpell on every save, so renaming
                    // an item also changes fzdm.
                    model.fzdm = OtherHelper.Tools.GetChineseSpell(model.mc, false);
                    // The category sets zdlbid, lb, fzlb and bzjb. When it is missing, a new item
                    // keeps a null zdlbid and fails the category check below.
                    dm_sjzd_lb lbinfo = CoreDLL.bDmsjzdlb.GetModel(Czy.yhid, _JObj["zdlbid"].ToString());
                    if (lbinfo != null)
                    {
                        model.zdlbid = lbinfo.zdlbid;
                        model.zdlb = lbinfo.lb;
                        model.fzlb = lbinfo.fzlb;
                        model.bzjb = lbinfo.bzjb;
                    }

                    // xh defaults to 1; a value above 255 or below 0 makes Convert.ToByte throw
                    // into the catch.
                    model.xh = _JObj["xh"] == null ? Convert.ToByte(1) : Convert.ToByte(_JObj["xh"]);
                    model.sm = _JObj["sm"] == null ? string.Empty : _JObj["sm"].ToString();
                    if (def_isadd)
                    {
                        // Only new items get a code: the highest numeric dm among active items of
                        // the category plus one, padded to two digits. A highest "07" gives "08",
                        // "12" gives "13", "99" gives "100", and no items gives "01". A
                        // non-numeric dm makes the convert fail.
                        object scode = DBCore.DbHelper.GetSingle("select top 1 dm from " + ConfigSetting._US + ".dbo." + "dm_sjzd_xm where zdlbid='" + SqlLiteral(model.zdlbid) + "' and yhid='" + this.Czy.yhid + "' and zt=0 order by convert(int,dm) desc");
                        if (scode != null)
                        {
                            int cval = Convert.ToInt32(scode);
                            cval++;

                            if (cval.ToString().Length == 1)
                            {
                                model.dm = "0" + cval.ToString();
                            }
                            else
                            {
                                model.dm = cval.ToString();
                            }
                        }
                        else
                        {
                            model.dm = "01";
                        }
                    }

                    model.last_modified = System.DateTime.Now;
                    // The first failing check wins. A locked category blocks edits to existing
                    // items but still accepts new ones.
                    if (string.IsNullOrEmpty(model.mc))
                    {
                        this._p.msg = "项目名称不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.zdlbid) || lbinfo == null)
                    {
                        this._p.msg = "项目类别不明确";
                    }
                    else if (lbinfo.sd && !def_isadd)
                    {
                        this._p.msg = "固定只能有开发人员进行维护";
                    }

                    // The duplicate-name check among active items of the same category runs
                    // regardless of the checks above and can overwrite their message.
                    if (DBCore.DbHelper.GetSingle("select zdxmid from " + ConfigSetting._US + ".dbo." + "dm_sjzd_xm where zdlbid='" + SqlLiteral(model.zdlbid) + "' and mc='" + SqlLiteral(model.mc) + "' and zt=0 and yhid='" + Czy.yhid + "' and zdxmid<>'" + SqlLiteral(model.zdxmid) + "'") != null)
                    {
                        this._p.msg = "已有相同名称的字典值存在";
                    }

                    // An item is written only when no check set a message; the write is Add for a
                    // new item and Update otherwise, followed by rewriting the dictionary file.
                    if (string.IsNullOrEmpty(this._p.msg))
                    {
                        if (def_isadd)
                        {
                            CoreDLL.bDmsjzdxm.Add(model);
                        }
                        else
                        {
                            CoreDLL.bDmsjzdxm.Update(model);
                        }

                        this._p.code = OtherHelper.StatusCode._ok;
                        this._p.msg = "数据提交成功";
                        DicFileWrite(Czy.yhid, "SJZD_CODE");
                    }
                }
            }
            catch (Exception ex)
            {
                this._p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(this._p);
        }
        #endregion

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal; null in gives
        /// null out.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
