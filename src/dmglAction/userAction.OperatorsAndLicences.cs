/*
 * Handles operator, licence and region requests for a partial class. Each public method parses the
 * JSON in _p.bodyinfo, calls AuthHelper.CheckOperator.AppCheckOperator for its module and action,
 * reads or writes records, then sets _p.code, _p.msg and _p.result and returns
 * OtherHelper.Tools.HttpBackObj(_p). czySave queues SQL for the operator row, its sj_registerinfo
 * row and its role links, and runs them in one ExecuteSqlTran call only when no message was set.
 * czySave and czyInfoLoad both build their result through ObjCzyInfo. The xlh methods read the
 * decrypted licence JSON, list apps, and create, list, cancel or delete registration tickets,
 * while xzdqLoad pages region rows through a quote-escaped filter. An exception inside a method's
 * try block becomes the returned message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// Creates an operator when no record is found for czyid, and updates the found record
        /// otherwise. It first requires that the unit exists and has syzt set, and that the person
        /// exists and is not disabled. It then fills the model, queues SQL and validates. Later
        /// checks assign _p.msg again, so the last failing check is the one returned, and any
        /// message at all stops the transaction.
        /// </summary>
        public string czySave()
        {
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);
                // A missing key becomes an empty string rather than null, so the checks that
                // follow only need to test for emptiness.
                string dwid = ObjBody["dwid"] == null ? string.Empty : ObjBody["dwid"].ToString();
                string czyid = ObjBody["czyid"] == null ? string.Empty : ObjBody["czyid"].ToString();
                string ryid = ObjBody["ryid"] == null ? string.Empty : ObjBody["ryid"].ToString(); 

                // The permission action is "add" only when czyid is empty. A non-empty id that
                // matches no operator is checked as "edit", yet it still takes the create path
                // below.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", string.IsNullOrEmpty(czyid) ? "add" : "edit");

                // The unit is looked up under the caller's Czy.yhid. Every later lookup and new
                // record uses dwdm.yhid instead.
                CoreModels.dm_dwdm dwdm = CoreDLL.bDmdwdm.GetModel(Czy.yhid, dwid);
                if (dwdm != null)
                {
                    if (!dwdm.syzt)
                    {
                        _p.msg = "该" + dwdm.dwlb + "已停用";
                    }
                    else
                    {

                        CoreModels.dm_dw_rydm rydm = CoreDLL.bDmdwrydm.GetModel(dwdm.yhid, ryid);
                        if (rydm == null)
                        {
                            _p.msg = "无效的人员信息";
                        }
                        else
                        {
                            if (rydm.ty)
                            {
                                _p.msg = "当前人员是停用状态,请先启用";
                            }
                            else
                            {
                                // Every statement for this save is collected here and runs in the
                                // single ExecuteSqlTran call after validation, so nothing is
                                // written before then.
                                ArrayList list = new ArrayList();

                                CoreModels.dm_qxgl_czy czy = CoreDLL.bDmqxglczy.GetModel(dwdm.yhid, czyid);
                                bool _new = false;
                                
                                if (czy == null)
                                {
                                    czy = new CoreModels.dm_qxgl_czy();
                                    czy.yhid = dwdm.yhid;
                                    // A new operator's userid is set equal to its generated czyid.
                                    // The sj_registerinfo row is inserted with czyid and later
                                    // updated by userid, so the two values must stay equal.
                                    czy.czyid = OtherHelper.Tools.GetTableid(string.Empty);
                                    czy.ryid = rydm.ryid;
                                    czy.userid = czy.czyid;

                                    // bjdm is the next number after the highest numeric bjdm for
                                    // this dwid and yhid. For example, a max of 7 gives 8, padded
                                    // to "008"; 42 gives "043"; 999 gives "1000" with no padding.
                                    // A null result starts at "001". Because the query converts
                                    // bjdm to int, a stored value that isn't numeric makes the
                                    // query throw, and that exception's message is returned.
                                    object max_bjdm = DBCore.DbHelper.GetSingle("select max(convert(int,bjdm)) from " + DBCore.ConfigSetting._US + ".dbo.dm_qxgl_czy where dwid='" + dwdm.dwid + "' and yhid='" + dwdm.yhid + "'");
                                    if (max_bjdm == null)
                                    {
                                        czy.bjdm = "001";
                                    }
                                    else
                                    {
                                        int _bjdm = Convert.ToInt32(max_bjdm) + 1;
                                        czy.bjdm = _bjdm.ToString().Length == 1 ? "00" + _bjdm.ToString() : _bjdm.ToString().Length == 2 ? "0" + _bjdm.ToString() : _bjdm.ToString();
                                    }

                                    czy.ty = false;
                                    czy.zt = 0;
                                    czy.dwid = dwdm.dwid;
                                    czy.cjrq = System.DateTime.Now;
                                    czy.cjryid = czy.ryid;
                                    czy.cjr = Czy.xm;
                                    czy.last_modified = System.DateTime.Now;
                                    _new = true;
                                }

                                // When the request omits dm, the login code falls back to the
                                // person's lxdh. A value that is present is used as given.
                                czy.dm = ObjBody["dm"] == null ? rydm.lxdh : Convert.ToString(ObjBody["dm"]);
                                string _mm = ObjBody["mm"] == null ? string.Empty : ObjBody["mm"].ToString();
                                // The password is encrypted with SMCore.Encrypt and _t2 only when
                                // one is supplied, so an edit without mm keeps the stored value.
                                // The plain text stays in _mm for the length checks and for the
                                // response.
                                if (!string.IsNullOrEmpty(_mm))
                                {
                                   czy.mm = ObjBody["mm"] == null ? string.Empty : SMHelper.SMCore.Encrypt(SMHelper.SMCore._t2, Convert.ToString(ObjBody["mm"]));
                                }
                                
                                // czyjbmc must begin with a number before its first dot. For
                                // example, "3.Clerk" splits to "3" and "clerk" and czyjb becomes
                                // 3. "Clerk" fails the byte conversion and "300.x" overflows a
                                // byte; both set the format message and leave czyjb unchanged.
                                // ToLower affects only the split copy, not the stored czyjbmc.
                                czy.czyjbmc = ObjBody["czyjbmc"] == null ? string.Empty : Convert.ToString(ObjBody["czyjbmc"]);
                                string[] czyjbArr = czy.czyjbmc.ToLower().Split('.');
                                try
                                {
                                    czy.czyjb = Convert.ToByte(czyjbArr[0]);
                                }
                                catch (Exception)
                                {
                                    _p.msg = "操作员级别名称必须为数字+.+名称格式";
                                }

                                // mb is true only when present and convertible to true.
                                // pas_lastmodified falls back to DefaultValueForNullDate when it
                                // is missing or an empty string.
                                czy.mb =ObjBody["mb"] != null && Convert.ToBoolean(ObjBody["mb"]);
                                czy.pas_lastmodified = ObjBody["pas_lastmodified"] == null ? OtherHelper.DefaultValue.DefaultValueForNullDate : string.IsNullOrEmpty(ObjBody["pas_lastmodified"].ToString()) ? OtherHelper.DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(ObjBody["pas_lastmodified"]);
                                czy.bz = ObjBody["bz"] == null ? string.Empty : Convert.ToString(ObjBody["bz"]);

                                // The results of AddSql and UpdateSql are queued, not executed, so
                                // the operator row is written together with the registration and
                                // role statements.
                                if (_new)
                                {
                                    list.Add(CoreDLL.bDmqxglczy.AddSql(czy));
                                }
                                else
                                {
                                    list.Add(CoreDLL.bDmqxglczy.UpdateSql(czy));
                                }

                                //重新生成注册信息表
                                if (_new)
                                {
                                    // A new operator also gets an sj_registerinfo row carrying the
                                    // encrypted password, ty and zt copied from the operator, and
                                    // the unit id. An existing operator's row gets its name,
                                    // password, phone and email updated by userid. Text taken from
                                    // the person record passes through SqlEscape.
                                    list.Add("insert into " + DBCore.ConfigSetting._AU + @".dbo.sj_registerinfo values ('" + rydm.yhid + "','" + czy.czyid + "','" + SqlEscape(rydm.lxdh) + "','" + SqlEscape(rydm.dzyx) + "','员工','" + SqlEscape(rydm.xm) + "','" + SqlEscape(czy.mm) + "','" + czy.ty.ToString() + "',NULL,'" + czy.dwid + "','操作员建立自动生成','" + czy.zt.ToString() + "',getdate(),getdate())");
                                }
                                else
                                {
                                    list.Add("update " + DBCore.ConfigSetting._AU + @".dbo.sj_registerinfo  set username='" + SqlEscape(rydm.xm) + "',userpassword='" + SqlEscape(czy.mm) + "',userphone='" + SqlEscape(rydm.lxdh) + "',useremail='" + SqlEscape(rydm.dzyx) + "' where userid='" + czy.userid + "'");
                                }

                                // jslist must be present and non-empty, or the role message is
                                // set. An empty JSON array passes this test, but it queues neither
                                // inserts nor the delete, so existing links stay untouched and no
                                // message is set.
                                if (ObjBody["jslist"] != null)
                                {
                                    if (!string.IsNullOrEmpty(ObjBody["jslist"].ToString()))
                                    {
                                        string[] jsArr = JsonConvert.DeserializeObject<string[]>(ObjBody["jslist"].ToString());
                                        string czyjsIn = string.Empty;
                                        foreach (string jsid in jsArr)
                                        {
                                            // The lookup reads the database, not the queued list,
                                            // so a role id repeated in jslist queues two inserts.
                                            CoreModels.dm_qxgl_czyjs czyjs = CoreDLL.bDmqxglczyjs.GetModel(czy.yhid, czy.czyid, jsid);
                                            if (czyjs == null)
                                            {
                                                czyjs = new CoreModels.dm_qxgl_czyjs();
                                                czyjs.yhid = czy.yhid;
                                                czyjs.czyid = czy.czyid;
                                                czyjs.jsid = jsid;
                                                czyjs.cjrq = System.DateTime.Now;
                                                czyjs.cjrid = Czy.ryid;
                                                czyjs.cjr = Czy.xm;
                                                czyjs.dwid = dwdm.dwid;
                                                czyjs.zt = 0;
                                                czyjs.last_modified = System.DateTime.Now;
                                                list.Add(CoreDLL.bDmqxglczyjs.AddSql(czyjs));
                                            }
                                            // The IN list gets one quoted id per entry. For
                                            // example, ids a and b build "'a','b'," and TrimEnd
                                            // turns it into "'a','b'". The delete then removes
                                            // every other link of this operator except jsid
                                            // '000000'.
                                            czyjsIn += "'" + SqlEscape(jsid) + "'" + ",";
                                        }

                                        if (!string.IsNullOrEmpty(czyjsIn))
                                        {
                                            list.Add("delete " + DBCore.ConfigSetting._US + ".dbo.dm_qxgl_czyjs where jsid<>'000000' and czyid='" + czy.czyid + "' and jsid not in (" + czyjsIn.TrimEnd(',') + ")");
                                        }
                                    }
                                    else
                                    {
                                        _p.msg = "请分配对应的角色";
                                    }
                                }
                                else
                                {
                                    _p.msg = "请分配对应的角色";
                                }

                                // Only one branch of this chain can fire. dm must be non-empty and
                                // at least 6 characters, a new operator needs a password, any
                                // supplied password must be 6 to 10 characters, and when the
                                // caller's czyjb is greater than the new czyjb the save needs
                                // Czy.cjgly.
                                if (string.IsNullOrEmpty(czy.dm))
                                {
                                    _p.msg = "登录代码不能为空,一般为手机号或邮箱号";
                                }
                                else if (czy.dm.Length < 6 )
                                {
                                    _p.msg = "登录代码长度不能小于6位";
                                }
                                else if (_new && string.IsNullOrEmpty(_mm))
                                {
                                    _p.msg = "密码不能为空";
                                }
                                else if (!string.IsNullOrEmpty(_mm) && (_mm.Length < 6 || _mm.Length > 10))
                                {
                                    _p.msg = "密码长度只能在6-10位之间";
                                }
                                else if (Czy.czyjb > czy.czyjb && !Czy.cjgly)
                                {
                                    _p.msg = "不能建立级别大于本级的操作员";
                                }

                                // The login code must be unique among this yhid's operators other
                                // than this czyid. A clash overwrites whatever message the chain
                                // above set.
                                List<CoreModels.dm_qxgl_czy> checkCzy = CoreDLL.bDmqxglczy.GetModelFilter(czy.yhid, " and dm='" + SqlEscape(czy.dm) + "' and czyid<>'" + czy.czyid + "'");
                                if (checkCzy.Count > 0)
                                {
                                    _p.msg = czy.dm + ",该登录号码已被占用";
                                }

                                // On success, czy.mm is replaced by the submitted plain text so
                                // that ObjCzyInfo serializes that value instead of the encrypted
                                // one. It is empty when an edit left the password unchanged. On
                                // failure, _p.code is not set here.
                                if (string.IsNullOrEmpty(_p.msg))
                                {
                                    DBCore.DbHelper.ExecuteSqlTran(list);

                                    _p.code = OtherHelper.StatusCode._ok;
                                    _p.msg = "数据提交成功";
                                    czy.mm = _mm;

                                    _p.result = ObjCzyInfo(rydm, czy);
                                }
                            }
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

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Doubles single quotes for use inside a SQL string literal and maps null to empty; for
        /// example, "a'b" becomes "a''b".
        /// </summary>
        static string SqlEscape(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Serializes the operator and adds jslist: the caller's yhid roles with zt 0 and ty 0
        /// whose jsjb is at least the operator's czyjb, excluding jsid '000000', ordered by jsjb. A
        /// role is flagged checked when a link with zt 0 to this czyid exists. A null operator is
        /// replaced by a new model whose dm is the person's lxdh, or dzyx when lxdh is empty, and
        /// whose mm is empty.
        /// </summary>
        JObject ObjCzyInfo(CoreModels.dm_dw_rydm rydm, CoreModels.dm_qxgl_czy czy)
        {
            if (czy == null)
            {
                czy = new CoreModels.dm_qxgl_czy();
                czy.dm = string.IsNullOrEmpty(rydm.lxdh) ? rydm.dzyx : rydm.lxdh;
                czy.mm = string.Empty;
            }

            JObject jb = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(czy));

            JArray JsArr = DBCore.DbHelper.QueryArr(@"select js.jsid,js.jsmc,js.sm,jsjbmc,case when czyjs.jsid is not null then convert(bit,1) else convert(bit,0) end as checked from " 
                + DBCore.ConfigSetting._US + ".dbo.dm_qxgl_js js left join " + DBCore.ConfigSetting._US 
                + ".dbo.dm_qxgl_czyjs czyjs on js.yhid=czyjs.yhid and js.jsid=czyjs.jsid  and czyjs.zt=0 and czyjs.czyid='"+czy.czyid+"' where js.yhid='" + Czy.yhid + "' and js.zt=0 and js.ty=0 and jsjb>='" + czy.czyjb.ToString()+ "' and js.jsid<>'000000' order by jsjb asc");

            jb.Add("jslist", JsArr);

            return jb;
        }

        /// <summary>
        /// Needs only the person to exist. A missing operator still succeeds and yields the
        /// template built by ObjCzyInfo. Both lookups use the caller's Czy.yhid.
        /// </summary>
        public string czyInfoLoad()
        {
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);

                string czyid = ObjBody["czyid"] == null ? string.Empty : ObjBody["czyid"].ToString();
                string ryid = ObjBody["ryid"] == null ? string.Empty : ObjBody["ryid"].ToString();

                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", "edit");

                CoreModels.dm_qxgl_czy czy = CoreDLL.bDmqxglczy.GetModel(Czy.yhid, czyid);
                CoreModels.dm_dw_rydm rydm = CoreDLL.bDmdwrydm.GetModel(Czy.yhid, ryid);
                if (rydm != null)
                {
                    _p.code = OtherHelper.StatusCode._ok;
                    _p.msg = "数据读取完成";
                    _p.result = ObjCzyInfo(rydm, czy);
                }
                else
                {
                    _p.msg = "无效的人员信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Applies one change to an operator of the caller's yhid, chosen by type: "ty" toggles the
        /// disabled flag, "delete" sets zt to 1 and keeps the row, and "mm" sets a new password.
        /// Each change is mirrored into sj_registerinfo in the same transaction. Any other type
        /// changes nothing and returns with no message set.
        /// </summary>
        public string czyState()
        {
            try
            {
                JObject ObjBody = JObject.Parse(_p.bodyinfo);

                string czyid = ObjBody["czyid"] == null ? string.Empty : ObjBody["czyid"].ToString();
                string type = ObjBody["type"] == null ? string.Empty : ObjBody["type"].ToString();

                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", "edit");

                CoreModels.dm_qxgl_czy czy = CoreDLL.bDmqxglczy.GetModel(Czy.yhid, czyid);
                if (czy != null)
                {
                    CoreModels.dm_dwdm dwdm = CoreDLL.bDmdwdm.GetModel(czy.yhid, czy.dwid);
                    if (dwdm != null)
                    {
                        // Allowed when the operator's unit is the caller's unit, when its dwid_f
                        // equals the caller's unit, or when Czy.cjgly is set.
                        if (dwdm.dwid != Czy.dwid && dwdm.dwid_f != Czy.dwid && !Czy.cjgly)
                        {
                            _p.msg = "非本企业或上级管理企业不能处理";
                        }
                        else
                        {
                            ArrayList list = new ArrayList();
                            switch (type)
                            {
                                case "ty":

                                    // ty is flipped rather than set, so two identical requests
                                    // restore the original state. The registration row stores the
                                    // flag as bool.ToString text, "True" or "False".
                                    czy.ty = !czy.ty;
                                    czy.last_modified = System.DateTime.Now;
                                    list.Add(CoreDLL.bDmqxglczy.UpdateSql(czy));
                                    list.Add("update " + DBCore.ConfigSetting._AU + ".dbo.sj_registerinfo set ty='" + czy.ty.ToString() + "' where userid='" + czy.userid + "' and yhid='" + czy.yhid + "'");

                                    DBCore.DbHelper.ExecuteSqlTran(list);

                                    _p.code = OtherHelper.StatusCode._ok;
                                    _p.msg = "停用状态变更完成";
                                    break;
                                case "delete":

                                    // zt 1 marks the operator as deleted. The row stays in place
                                    // and is rewritten through UpdateSql.
                                    czy.zt = 1;
                                    czy.last_modified = System.DateTime.Now;
                                    list.Add(CoreDLL.bDmqxglczy.UpdateSql(czy));
                                    list.Add("update " + DBCore.ConfigSetting._AU + ".dbo.sj_registerinfo set zt='" + czy.zt.ToString() + "' where userid='" + czy.userid + "' and yhid='" + czy.yhid + "'");

                                    DBCore.DbHelper.ExecuteSqlTran(list);

                                    _p.code = OtherHelper.StatusCode._ok;
                                    _p.msg = "删除状态变更完成";
                                    break;
                                case "mm":
                                    string _mm = ObjBody["mm"] == null ? string.Empty : ObjBody["mm"].ToString();
                                    if (string.IsNullOrEmpty(_mm))
                                    {
                                        _p.msg = "密码不能为空";
                                    }
                                    else if (_mm.Length < 6 || _mm.Length > 10)
                                    {
                                        _p.msg = "密码长度只能在6-10位之间";
                                    }
                                    else if (czy.mm == SMHelper.SMCore.Encrypt(SMHelper.SMCore._t2, _mm))
                                    {
                                        _p.msg = "新旧密码不能相同";
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(_mm))
                                        {
                                            czy.mm = SMHelper.SMCore.Encrypt(SMHelper.SMCore._t2, _mm);
                                            czy.last_modified = System.DateTime.Now;
                                            list.Add(CoreDLL.bDmqxglczy.UpdateSql(czy));
                                            list.Add("update " + DBCore.ConfigSetting._AU + ".dbo.sj_registerinfo set userpassword='" + SqlEscape(czy.mm) + "' where userid='" + czy.userid + "' and yhid='" + czy.yhid + "'");

                                            DBCore.DbHelper.ExecuteSqlTran(list);

                                            _p.code = OtherHelper.StatusCode._ok;
                                            _p.msg = "密码变更完成";
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    else
                    {
                        _p.msg = "无效的单位信息";
                    }
                }
                else
                {
                    _p.msg = "无效的操作员信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Returns the caller's yhz name, category and type. When an sj_xlh row exists, it also
        /// adds fields read from the licence; otherwise it adds only the unregistered marker. The
        /// sy flag chooses between the trial and the full label, and stoken is returned under the
        /// key xlh.
        /// </summary>
        public string xlhInfo()
        {
            try
            {
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");

                CoreModels.dm_yhz yhz = CoreDLL.bDmyhz.GetModel(Czy.yhid);
                if (yhz != null)
                {
                    ObjResult = new JObject();
                    ObjResult.Add("yhmc", yhz.yhzmc);
                    ObjResult.Add("yhfl", yhz.yhzfl);
                    ObjResult.Add("yhlx", yhz.yhzlx);

                    CoreModels.sj_xlh xlh = CoreDLL.bSjxlh.GetModel(Czy.yhid);
                    if (xlh != null)
                    {
                        // The stored xlh text is decrypted with _t4 into JSON, and its zds, xksj,
                        // yxq and list fields are copied. If any of them is missing, ToString on
                        // null throws and the exception message is returned.
                        JObject model = JObject.Parse(SMHelper.SMCore.Decrypt(SMHelper.SMCore._t4, xlh.xlh));
                        ObjResult.Add("zds", model["zds"].ToString());
                        ObjResult.Add("xksj", model["xksj"].ToString());
                        ObjResult.Add("yxq", model["yxq"].ToString());
                        ObjResult.Add("xlh", xlh.stoken);
                        ObjResult.Add("sy", xlh.sy ? "试用版" : "正式版");
                        ObjResult.Add("bz", "已注册");

                        ObjResult.Add("list", JArray.Parse(model["list"].ToString()));
                    }
                    else
                    {
                        ObjResult.Add("bz", "尚未注册");
                    }

                    _p.code = OtherHelper.StatusCode._ok;
                    _p.msg = "数据读取完成";
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "无效的用户信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 初始化一些注册初始化动作
        /// </summary>
        public string xlhinit()
        {
            // Returns the yylistLoad apps, with each one given a checked flag that is true when
            // its yyid appears in the decrypted licence list. Without a licence row, checkList
            // stays empty and every app is unchecked.
            try
            {
                JObject jb = JObject.Parse(_p.bodyinfo);//获取ptyw=true 获得平台注册的应用
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");

                CoreModels.dm_yhz yhz = CoreDLL.bDmyhz.GetModel(Czy.yhid);
                if (yhz != null)
                {
                    CoreModels.sj_xlh xlh = CoreDLL.bSjxlh.GetModel(Czy.yhid);
                    // The platform list is requested only when ptyw is present and parses as true;
                    // otherwise false is passed.
                    JArray yylist = AuthHelper.dbSetting.yylist.yylistLoad(jb["ptyw"] != null && Convert.ToBoolean(jb["ptyw"].ToString()), yhz.yhid);
                    JArray checkList = new JArray();
                    if (xlh != null)
                    {
                        JObject model = JObject.Parse(SMHelper.SMCore.Decrypt(SMHelper.SMCore._t4, xlh.xlh));
                        checkList = JArray.Parse(model["list"].ToString());
                    }

                    // Each app is compared with the licence entries in order, stopping at the
                    // first matching yyid.
                    foreach (JObject item in yylist)
                    {
                        bool check = false;
                        string yyid = item["yyid"].ToString();
                        foreach (JObject itemCheck in checkList)
                        {
                            if (itemCheck["yyid"].ToString() == yyid)
                            {
                                check = true;
                                break;
                            }
                        }

                        item.Add("checked", check);
                    }

                    _p.code = OtherHelper.StatusCode._ok;
                    _p.msg = "数据读取完成";
                    _p.result = yylist;
                }
                else
                {
                    _p.msg = "无效的用户信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }


        /// <summary>
        /// Files a registration ticket instead of changing sj_xlh. Requested ids are matched
        /// against the platform app list, a licence payload is built from them, and the agreement
        /// text goes into a new sj_yw_gdjl row under yhid '000000'. The ticket is saved only when
        /// no earlier registration ticket of this yhid is still waiting for a result.
        /// </summary>
        public string xlhSave()
        {
            try
            {
                JObject jb = JObject.Parse(_p.bodyinfo);
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");

                CoreModels.dm_yhz yhz = CoreDLL.bDmyhz.GetModel(Czy.yhid);
                if (yhz != null)
                {
                    // zds starts from the current licence when one exists, and a zds in the
                    // request overrides it. With neither, it stays 0.
                    int zds = 0;
                
                    CoreModels.sj_xlh xlh = CoreDLL.bSjxlh.GetModel(Czy.yhid);
                    if (xlh != null)
                    {
                        JObject model = JObject.Parse(SMHelper.SMCore.Decrypt(SMHelper.SMCore._t4, xlh.xlh));
                        zds = Convert.ToInt32(model["zds"].ToString());
                    }
                   
                    if(jb["zds"] != null)
                    {
                        zds= Convert.ToInt32(jb["zds"].ToString());
                    }

                    string yylist = jb["yylist"] == null ? string.Empty : jb["yylist"].ToString();
                    if (!string.IsNullOrEmpty(yylist))
                    {
                        string[] yylistArr = JsonConvert.DeserializeObject<string[]>(yylist); ;
                        // When the raw yylist text does not contain "100", that id is appended to
                        // the requested ids.
                        if(yylistArr != null && yylist.IndexOf("100") < 0)
                        {
                            yylistArr = yylistArr.Append("100").ToArray();
                        }

                        // For each requested id, in request order, the first platform app with the
                        // same yyid is kept, and ids with no match are dropped. The matched app
                        // object itself receives expirestime one year from now, so a repeated id
                        // makes JObject.Add throw on the duplicate key and the exception message
                        // is returned.
                        JArray ytlist = AuthHelper.dbSetting.yylist.yylistLoad(true, yhz.yhid);//获取配置中平台应用列表
                        DateTime yxq = System.DateTime.Now.AddYears(1);
                        JArray yylistNew = new JArray();
                        foreach (string item in yylistArr)
                        {
                            foreach (JObject yyItem in ytlist)
                            {
                                if(item == yyItem["yyid"].ToString())
                                {
                                    JObject mode = yyItem;
                                    mode.Add("expirestime", yxq);
                                    yylistNew.Add(yyItem);
                                    break;
                                }
                            }
                        }

                        if(yylistNew.Count > 0)//找到可注册对应应用
                        {
                            // The payload has the fixed type "pt" and xkr "root", with yxq one
                            // year ahead. permitCreate runs before the pending-ticket check, so it
                            // runs even when that check then refuses the request.
                            JObject jbNew = new JObject();
                            jbNew.Add("yhid", Czy.yhid);
                            jbNew.Add("type", "pt");
                            jbNew.Add("zds", zds);
                            jbNew.Add("yxq", yxq);
                            jbNew.Add("xksj", DateTime.Now);
                            jbNew.Add("xkr", "root");
                            jbNew.Add("list", yylistNew);
                            var licenseAgreement = SMHelper.licenseAgreement.permitCreate(jbNew);

                            //有未撤销的注册工单
                            List<db.sj_yw_gdjl> checkGd = dbll.bSjywgdjl.GetModelFilter("000000", " and gdlx='注册' and tjyhid='"+Czy.yhid+"' and gdsl_sljg is null");
                            // A registration ticket from this yhid whose gdsl_sljg is still null
                            // blocks a new one. Cancelling through xlhState fills gdsl_sljg and
                            // removes the block.
                            if(checkGd.Count > 0)
                            {
                                _p.msg = "当前存在未受理的注册工单信息,请先撤销后再提交";
                            }
                            else
                            {
                                db.sj_yw_gdjl gd = new db.sj_yw_gdjl();
                                gd.yhid = "000000";
                                gd.gdid = OtherHelper.Tools.GetTableid();
                                // dh is the next number after the largest dh with zt 0 that starts
                                // with today's yyyyMMdd; for example, a max of yyyyMMdd000041
                                // gives yyyyMMdd000042. With no match it starts at yyyyMMdd000001.
                                object max_dh = DBCore.DbHelper.GetSingle("select MAX(CONVERT(bigint,dh)) from " + DBCore.ConfigSetting._US + ".dbo.sj_yw_gdjl where zt=0 and dh like '" + DateTime.Now.ToString("yyyyMMdd") + "%'");
                                if (max_dh != null)
                                {
                                    long _dh = Convert.ToInt64(max_dh);
                                    _dh++;
                                    gd.dh = _dh.ToString();
                                }
                                else
                                {
                                    gd.dh = DateTime.Now.ToString("yyyyMMdd") + "000001";
                                }
                                gd.gdlx = "注册";
                                gd.gdrq = System.DateTime.Now;
                                gd.gdtitle = yhz.yhzmc+"注册申请工单";
                                gd.gdlr = licenseAgreement["xkxy"].ToString();
                                gd.tjyhid = yhz.yhid;
                                gd.tjyhmc = yhz.yhzmc;
                                gd.tjdwid = Czy.dwid;
                                gd.tjdwmc = Czy.dwmc;
                                gd.tjr = Czy.xm;
                                gd.tjrid = Czy.ryid;
                                gd.gdsl = false;
                                gd.zt = 0;
                                gd.cjrq = System.DateTime.Now;
                                gd.last_modified = System.DateTime.Now;
                                // The ticket is written directly by dbll.bSjywgdjl.Add rather than
                                // through an ExecuteSqlTran list.
                                dbll.bSjywgdjl.Add(gd);

                                _p.code = OtherHelper.StatusCode._ok;
                                _p.msg = "注册申请已提交,受理周期(1个工作日内),平台受理完成后会自动激活";
                            }
                        }
                        else
                        {
                            _p.msg = "未找到有效的注册应用";
                        }

                    }
                    else
                    {
                        _p.msg = "请选中需要注册的应用";
                    }
                }
                else
                {
                    _p.msg = "无效的用户信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 平台申请注册工单相关信息处理
        /// </summary>
        public string xlhListLoad()
        {
            try
            {
                JObject jb = JObject.Parse(_p.bodyinfo);
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");

                CoreModels.dm_yhz yhz = CoreDLL.bDmyhz.GetModel(Czy.yhid);
                if (yhz != null)
                {
                    // Lists this yhid's registration tickets with zt 0, newest gdrq first.
                    ArrResult = DBCore.DbHelper.QueryArr(@"select gdid,gdlx,gdrq,gdtitle,tjyhmc,tjdwmc,tjr,gdsl,gdsl_sj,gdsl_slr,gdsl_slrid,gdsl_sljg,gdsl_sljgsm,bz from " + DBCore.ConfigSetting._US + ".dbo.sj_yw_gdjl where gdlx='注册' and tjyhid='"+yhz.yhid+"' and zt=0 order by gdrq desc");
                }

                // Success is reported even when yhz is null; in that case the result is ArrResult
                // as it already stood.
                _p.code = OtherHelper.StatusCode._ok;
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
        /// 申请人处理对应的工单信息
        /// </summary>
        public string xlhState()
        {
            try
            {
                JObject jb = JObject.Parse(_p.bodyinfo);
                //权限验证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");
                string gdid = (jb["gdid"]) == null ? string.Empty : (jb["gdid"]).ToString();
                string type = (jb["type"]) == null ? string.Empty : (jb["type"]).ToString();
                // Tickets are read under yhid '000000', which is where xlhSave stores them.
                db.sj_yw_gdjl gd = dbll.bSjywgdjl.GetModel("000000",gdid);
                if (gd != null)
                {
                    // Only tickets with gdsl false can change. "cancel" sets gdsl, the handling
                    // time and the cancel result text, while "delete" sets zt 1 so the ticket
                    // drops out of xlhListLoad. Any other type does nothing and returns no
                    // message.
                    if (gd.gdsl)
                    {
                        _p.msg = "工单已受理,不能操作";
                    }
                    else
                    {
                        switch (type)
                        {
                            case "cancel"://取消
                                gd.gdsl = true;
                                gd.gdsl_sj = System.DateTime.Now;
                                gd.gdsl_sljg = "取消";
                                gd.gdsl_sljgsm = "申请人取消工单";
                                gd.last_modified = System.DateTime.Now;
                                dbll.bSjywgdjl.Update(gd);

                                _p.code = OtherHelper.StatusCode._ok;
                                _p.msg = "工单取消成功";
                                break;
                            case "delete":
                                gd.zt = 1;
                                gd.last_modified = System.DateTime.Now;
                                dbll.bSjywgdjl.Update(gd);

                                _p.code = OtherHelper.StatusCode._ok;
                                _p.msg = "工单删除成功";
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的申请信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }
        #region 行政地区

        /// <summary>
        /// Pages region rows. current defaults to 1 and pageSize to 15 when they are missing.
        /// </summary>
        public string xzdqLoad()
        {
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "bz_xzdq", "browse");
                JObject jb = JObject.Parse(_p.bodyinfo);
                _current = jb["current"] == null ? 1 : Convert.ToInt32(jb["current"].ToString());
                _pageSize = jb["pageSize"] == null ? 15 : Convert.ToInt32(jb["pageSize"].ToString());
                //过滤条件
                StringBuilder _filter = new StringBuilder();
                // Every literal in this filter is written with doubled quote marks, and quotes in
                // user input are turned into four, one level deeper than SqlEscape. Any new
                // condition must follow the same doubling.
                _filter.Append(" and zt = 0 and yhid = ''000000''");
                xzdqFilter(jb, _filter);

                // PagerSearch receives dqid as the key column, the listed columns, the bz_xzdq
                // table, the filter, and an order by xzjb and then dqid.
                string fldNames = @"dqid";
                string fldSorts = @"dqid,dqid_f,pybm,dqmc,dqfhmc,xzjbmc,ty,lng,lat";
                string dbName = DBCore.ConfigSetting._US + ".dbo.bz_xzdq";
                string fldOrder = @" order by xzjb asc,dqid asc";
                ObjResult = DBCore.DbHelper.PagerSearch(_current, _pageSize, fldNames, fldSorts, dbName, _filter.ToString(), fldOrder);

                _p.code = OtherHelper.StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }

            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Appends optional conditions, each tested only for presence of its key: a dqid prefix, a
        /// dqmc substring, and an exact xzjb.
        /// </summary>
        void xzdqFilter(JObject ObjBody, StringBuilder _filter)
        {
            if (ObjBody["dqid"] != null)
            {
                // The dqid value passes through OtherHelper.Tools.ShorDqid first, and a null
                // result becomes empty, which leaves the prefix match open to every dqid. A quote
                // in input such as "a'b" becomes "a''''b".
                _filter.Append(@" and dqid like ''" + (OtherHelper.Tools.ShorDqid(ObjBody["dqid"].ToString()) ?? string.Empty).Replace("'", "''''") + "%''");
            }
            if (ObjBody["dqmc"] != null)
            {
                _filter.Append(@" and dqmc like ''%" + ObjBody["dqmc"].ToString().Replace("'", "''''") + "%''");
            }
            if (ObjBody["xzjb"] != null)
            {
                _filter.Append(@" and xzjb= ''" + ObjBody["xzjb"].ToString().Replace("'", "''''") + "''");
            }
        }
        #endregion
    }
}
