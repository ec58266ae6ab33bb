/*
 * Handles request actions for a partial userAction class: saving data dictionary categories,
 * uploading and deleting attachment files, and maintaining grades (njxx) together with their
 * classes and student rows. Instance methods read JSON from _p.bodyinfo and the operator Czy,
 * write the outcome into _p.code, _p.msg and _p.result, and return _p.HttpBackObj(). The static
 * FileUpload builds its own _p from the HttpRequest instead. Multi-statement changes are queued in
 * an ArrayList and run through DbHelper.ExecuteSqlTran, with HKISAPI.ISAPI face-library calls
 * placed around those writes. Some follow-up work (dictionary file regeneration, face upload) runs
 * on started Tasks that callers do not wait for.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using CoreModels;
using dbll;
using OtherHelper;
using AuthHelper;
using DBCore;
using CoreDLL;

namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// 数据字典行业类别
        /// </summary>
        /// <returns></returns>
        public string sjzdLbSave()
        {
            // Creates a new category when zdlbid matches no record for the operator's yhid, placed
            // under the parent named by zdlbid_f, or at top level with parent "-1". For an
            // existing record only mc and last_modified change. Validation writes into _p.msg, and
            // the record is saved only if _p.msg is still empty at the end.
            try
            {
                //权限认证
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "permit");
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);
                // isAdd picks Add or Update later and is set only when no record exists.
                var isAdd = false;
                var zdlbid = jb["zdlbid"] == null ? "" : jb["zdlbid"].ToString();
                var zdlbid_f = jb["zdlbid_f"] == null ? "" : jb["zdlbid_f"].ToString();
                var yyid = jb["yyid"] == null ? "" : jb["yyid"].ToString();
                //检查是否存在
                var pModel = bDmsjzdlb.GetModel(Czy.yhid, zdlbid);
                // The parent is looked up for edits too, so the yz clearing near the end can also
                // touch the parent named in an edit request.
                var pModelf = bDmsjzdlb.GetModel(Czy.yhid, zdlbid_f);
                if (pModel == null)
                {
                    isAdd = true;
                    var fzdlbid = pModelf == null ? "-1" : pModelf.zdlbid;
                    pModel = new dm_sjzd_lb();
                    pModel.yhid = Czy.yhid;
                    if (isAdd)
                    {
                        //当前最大ID
                        var objmax = DbHelper.GetSingle("select top 1 zdlbid from " + ConfigSetting._US + ".dbo.dm_sjzd_lb where zdlbid_f=@p0 and yhid='" + Czy.yhid + "' and zt=0 order by convert(bigint,zdlbid) desc", fzdlbid);
                        // The query finds the highest active sibling id under the same parent,
                        // compared as bigint so 10 sorts above 9. The new id is that number plus
                        // one, e.g. siblings up to 1002005 give 1002006.
                        if (objmax != null)
                        {
                            // Convert.ToInt64 needs the stored sibling id to be all digits, or it
                            // throws into the catch.
                            var np = Convert.ToInt64(objmax);
                            np++;
                            pModel.zdlbid = np.ToString();
                        }
                        else
                        {
                            // With no siblings, the first child id appends 001 to the parent's id,
                            // or to yyid at top level. For example, parent 1002 gives 1002001, and
                            // the next sibling then counts up to 1002002 through the branch above.
                            pModel.zdlbid = pModelf == null ? yyid + "001" : pModelf.zdlbid + "001";
                        }
                    }
                    // A child inherits the parent's yyid; only top-level categories take yyid from
                    // the request.
                    pModel.yyid = pModelf == null ? yyid : pModelf.yyid;
                    // The module name is looked up under the fixed key 000000. If that fails, the
                    // parent's yymc is copied, or an empty string is used at top level.
                    var yymodel = bBzyydm.GetModel("000000", pModel.yyid);
                    if (yymodel != null)
                    {
                        pModel.yymc = yymodel.yymc;
                    }
                    else
                    {
                        pModel.yymc = pModelf == null ? string.Empty : pModelf.yymc;
                    }
                    pModel.zdlbid_f = fzdlbid;
                    pModel.zt = 0;
                    pModel.sd = false;
                    pModel.ty = false;
                    // yz is true for a category created under a parent and false at top level.
                    pModel.yz = pModelf == null ? false : true;
                    pModel.lb = pModel.zdlbid;
                    pModel.fzlb = pModel.zdlbid;
                    // dm is the id with the parent id text removed, e.g. 1002006 under parent 1002
                    // gives 006. lb and fzlb repeat the full id.
                    pModel.dm = pModel.zdlbid.Replace(pModel.zdlbid_f, "");
                    pModel.bzjb = "zdy";
                }
                pModel.mc = jb["mc"] == null ? "" : jb["mc"].ToString();
                pModel.last_modified = DateTime.Now;
                // These checks set a message but do not stop the duplicate-name query below, which
                // can replace it. Any non-empty message still blocks the save.
                if (string.IsNullOrEmpty(pModel.mc))
                {
                    _p.msg = "项目名称不能为空";
                }else if (string.IsNullOrEmpty(pModel.yyid))
                {
                    _p.msg = "模块分类不能为空";
                }
                // Another active category of this yhid with the same yyid and mc blocks the save.
                // Excluding zdlbid keeps an edit from matching its own row.
                var obj = DbHelper.GetSingle("select zdlbid from " + ConfigSetting._US + ".dbo.dm_sjzd_lb where yyid=@p0 and mc=@p1 and zt=0 and yhid='" + Czy.yhid + "' and zdlbid<>@p2", pModel.yyid, pModel.mc, pModel.zdlbid);
                if (obj != null)
                {
                    _p.msg = "已有相同名称的字典值存在";
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (isAdd)
                    {
                        bDmsjzdlb.Add(pModel);
                    }
                    else
                    {
                        bDmsjzdlb.Update(pModel);
                    }
                    //采纳
                    if (pModelf != null)
                    {
                        // Once a child has been saved under a parent whose yz is set, that flag is
                        // cleared on the parent.
                        if (pModelf.yz)
                        {
                            pModelf.yz = false;
                            CoreDLL.bDmsjzdlb.Update(pModelf);
                        }
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                    // Rebuilds the per-yhid SJZD_CODE file in the background so the stored JSON
                    // reflects the change. The response does not wait for it.
                    DicFileWrite(Czy.yhid, "SJZD_CODE");
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }


        //字典文件重新生成
        /// <summary>
        /// 字典文件重新生成
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dicName"></param>
        public static void DicFileWrite(string yhid, string dicName)
        {
            // The work runs on a started Task that is not awaited, so the file may be written
            // after the request has returned, and exceptions inside it do not reach the caller.
            Task task = new Task(() =>
            {
                // Any dicName other than the two cases matches nothing, and the task finishes
                // without writing.
                switch (dicName)
                {
                    case "XZDQ_CODE":
                        // XZDQ_CODE is written to one file name for every yhid even though yhid is
                        // passed to the load. SJZD_CODE gets a separate file per yhid.
                        JArray xzdqjson = dbll.bBzxzdq.xzdqDataLoad("0", 1, yhid);
                        LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(xzdqjson), "XZDQ_CODE", ".json");
                        break;
                    case "SJZD_CODE":
                        JArray sjzdjson = CoreDLL.bDmsjzdlb.sjzdDataLoad(yhid);
                        LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(sjzdjson), "SJZD_CODE_" + yhid, ".json");
                        break;
                }
            });
            task.Start();
        }

        /// <summary>
        /// 接收文件上传
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string FileUpload(IFormFile file, HttpRequest _hr)
        {
            // Being static, this method builds its own defaultParame from the request and resolves
            // the operator itself through loginAuthorCheck and LoadCzy, instead of using the
            // instance _p and Czy.
            OtherHelper.defaultParame _p = new OtherHelper.defaultParame();
            _p._hr = _hr;
            try
            {
                //登录操作员
                defaultParame login = AuthCheck.loginAuthorCheck(_hr);
                loginCzy Czy = bDmqxglczy.LoadCzy(login.author.yhid, login.author.userid);
                if (file == null || file.Length == 0)
                {
                    _p.msg = "没有接收到文件";
                }
                else
                {
                    // root and folder come from the query string and default to files and other.
                    // FileUploadSave rejects any combination that resolves outside the files
                    // directory.
                    var root = string.IsNullOrEmpty(_p._hr.Query["root"]) ? "files" : (string)_p._hr.Query["root"];
                    var folder = string.IsNullOrEmpty(_p._hr.Query["folder"]) ? "other" : (string)_p._hr.Query["folder"];
                    var fileNameEx = Path.GetExtension(file.FileName);
                    // When fileid names an existing record of this yhid, the upload replaces that
                    // record's details. Otherwise a new record gets a fresh id from
                    // Tools.GetTableid, and the supplied fileid is not used as its id.
                    var fileid = _p._hr.Query["fileid"];
                    var dyb = _p._hr.Query["dyb"];
                    var dybid = _p._hr.Query["dybid"];
                    // filename is the original name with the extension text removed, e.g.
                    // report.pdf gives report. The extension is stored separately in filetype.
                    var filename = file.FileName.Replace(fileNameEx, "");
                    var yhid = Czy.yhid;
                    var dwid = Czy.dwid;
                    var model = bSjfilesurl.GetModel(yhid, fileid);
                    bool _isadd = false;
                    if (model == null)
                    {
                        model = new sj_files_url();
                        model.yhid = yhid;
                        model.fileid= Tools.GetTableid(dwid);
                        model.dwid = dwid;
                        model.zt = 0;
                        model.last_modified = DateTime.Now;
                        _isadd = true;
                    }
                    model.dyb = dyb;
                    model.dybid = dybid;
                    model.filetype = fileNameEx;
                    model.filename = filename;
                    // The saved name is key plus the original name: the day as yyyyMMdd, an
                    // underscore, the name without extension, then the full original name, so
                    // report.pdf becomes yyyyMMdd_reportreport.pdf. FileUploadSave runs the
                    // callback only after writing the file, so a rejected or failed save never
                    // reaches the database writes.
                    FileUploadSave(file, root, DateTime.Now.ToString("yyyyMMdd") + "_" + filename, folder, fileNameEx, (objdata) =>
                    {
                        // objdata is the JSON built by FileUploadSave, holding the size text and
                        // the relative url.
                        JObject jb = JObject.Parse(objdata);
                        var filesize = jb["size"].ToString();
                        var fileurl = jb["url"].ToString();
                        model.filesize = filesize;
                        model.fileurl = fileurl;
                        model.last_modified = DateTime.Now;
                        if (_isadd)
                        {
                            bSjfilesurl.Add(model);
                        }
                        else
                        {
                            bSjfilesurl.Update(model);
                        }
                        //学生头像处理
                        if (model.dyb == "sj_xx_xsxx")
                        {
                            // For dyb sj_xx_xsxx, dybid is taken as the student id. Other file
                            // rows for that student are deleted so only this upload remains, and
                            // rlcj is set to true before the student is saved.
                            var xsxx = bSjxxxsxx.GetModel(model.yhid, model.dybid);
                            if (xsxx != null)
                            {
                                DbHelper.ExecuteSql("delete " + ConfigSetting._EDU + ".dbo.sj_files_url where yhid='" + model.yhid?.Replace("'", "''") + "' and dyb='sj_xx_xsxx' and dybid='" + model.dybid?.Replace("'", "''") + "' and fileid<>'" + model.fileid?.Replace("'", "''") + "'");
                                if (!xsxx.rlcj)
                                {
                                    xsxx.rlcj = true;
                                }
                                bSjxxxsxx.Update(xsxx);
                                //人脸设备自动上报
                                Task task = new Task(() =>
                                {
                                    // The face push runs on an unawaited Task. It needs the
                                    // student's grade to have both mid and fdid, and it stores the
                                    // id returned by xsFaceAdd in pid. Errors are only logged
                                    // under xsFaceAdd.
                                    try
                                    {
                                        var njxx = bDmxxnjxx.GetModel(xsxx.yhid, xsxx.njid);
                                        if (njxx != null)
                                        {
                                            if (!string.IsNullOrEmpty(njxx.mid) && !string.IsNullOrEmpty(njxx.fdid))
                                            {
                                                var faceid = HKISAPI.ISAPI.xsFaceAdd(xsxx.yhid, njxx.mid, njxx.fdid, model.fileurl, xsxx.xsid);
                                                xsxx.pid = faceid;
                                                bSjxxxsxx.Update(xsxx);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogWrite.LogCreate(ex.Message.ToString(), "xsFaceAdd");
                                    }
                                });
                                task.Start();
                            }
                        }
                    });
                    // This is reached only when FileUploadSave did not throw. The result is
                    // serialized after the callback has run, so it carries filesize and fileurl.
                    _p.code = StatusCode._ok;
                    _p.msg = "文件上传成功";
                    _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }

        /// <summary>
        /// 文件删除
        /// </summary>
        /// <returns></returns>
        public string FileDelete()
        {
            // Performs a soft delete: zt is set to 1 on the record, then the physical file is
            // removed if it can be found. Only the unit whose dwid matches the record may delete
            // it.
            try
            {
                JObject jb = JObject.Parse(_p.bodyinfo);
                // fileid is required. A missing key makes ToString throw, and the catch reports
                // that as the message.
                var fileid = jb["fileid"].ToString();
                var pModel = bSjfilesurl.GetModel(Czy.yhid, fileid);
                if (pModel != null)
                {
                    if (pModel.dwid != Czy.dwid)
                    {
                        _p.msg = "非上传单位不能删除";
                    }
                    else
                    {
                        pModel.zt = 1;
                        bSjfilesurl.Update(pModel);
                        try
                        {
                            //实际删除实体文件
                            var fullPath = pModel.fileurl.Replace(_p._hr.Scheme + "://" + _p._hr.Host.ToString() + "/", "").Replace('/', Path.DirectorySeparatorChar);
                            if (System.IO.File.Exists(fullPath))
                            {
                                System.IO.File.Delete(fullPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            _p.msg = ex.Message.ToString();
                        }
                        // Because zt=1 is already saved, an error deleting the disk file is
                        // replaced by the completion message and the success code.
                        _p.code = StatusCode._ok;
                        _p.msg = "数据删除完成";
                    }
                }
                else
                {
                    _p.msg = "未找到有效的信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <param name="file"></param>
        private static void FileUploadSave(IFormFile file, string root, string key, string FolderName, string fileNameEx, Action<string> ac)
        {
            // Accepts a fixed set of extensions, checks that the destination stays under the files
            // directory, writes the upload, and passes the size and relative url to ac as a JSON
            // string. Every failure is rethrown to the caller.
            string _url = string.Empty;
            var size = "0";
            try
            {
                // The comparison is exact and case-sensitive, so .PNG or .Jpg go to the else
                // branch and are rejected.
                if (fileNameEx == ".png"
                    || fileNameEx == ".jpg"
                    || fileNameEx == ".jpeg"
                    || fileNameEx == ".gif"
                    || fileNameEx == ".txt"
                    || fileNameEx == ".pdf"
                    || fileNameEx == ".docx"
                    || fileNameEx == ".xlsx"
                    || fileNameEx == ".mp4"
                    || fileNameEx == ".mp3"
                    || fileNameEx == ".wav"
                    || fileNameEx == ".wma"
                    || fileNameEx == ".amr"
                    || fileNameEx == ".zip"
                    || fileNameEx == ".rar")
                {
                    //文件只存放在files目录之内
                    if (!Path.GetFullPath(Path.Combine(root, FolderName, key + file.FileName)).StartsWith(Path.GetFullPath("files") + Path.DirectorySeparatorChar))
                    {
                        // The check resolves root, folder and file name against the process
                        // working directory and requires the result to sit inside the files folder
                        // there. A different root, or a folder or name whose .. segments climb
                        // out, ends here.
                        throw new Exception("非法文件");
                    }
                    // _url is relative with no host, e.g. root files, folder other and name n give
                    // files/other/n.
                    _url = root + "/";
                    // With an empty FolderName the file goes straight into root, which is not
                    // created here.
                    if (!string.IsNullOrEmpty(FolderName))
                    {
                        if (!Directory.Exists(Path.Combine(root, FolderName)))
                        {
                            Directory.CreateDirectory(Path.Combine(root, FolderName));
                        }
                        _url += FolderName + "/";
                    }
                    var fileName = key + file.FileName;
                    var filePath = Path.Combine(Path.Combine(root, FolderName), fileName);
                    using (var stream = System.IO.File.Create(filePath))
                    {
                        file.CopyTo(stream);
                        // The size text works like this: 500 bytes give 500.00B, 1536 give 1.50Kb,
                        // and 3145728 give 3.00Mb. The conditional mixes long and decimal, so the
                        // value is always decimal and is printed with two places.
                        var sizenumber = file.Length >= 1024 * 1024 ? file.Length / (1024m * 1024m) : (file.Length >= 1024 ? file.Length / 1024m : file.Length);
                        var sizeunit = file.Length >= 1024 * 1024 ? "Mb" : (file.Length >= 1024 ? "Kb" : "B");
                        size = sizenumber.ToString("0.00") + sizeunit;
                        _url += fileName;
                    }
                    // ac runs after the using block has closed the stream, so the callback sees a
                    // complete file on disk.
                    if (ac != null)
                    {
                        JObject Obj = new JObject();
                        Obj.Add("size", size);
                        Obj.Add("url", _url);
                        ac(Obj.ToString());
                    }
                }
                else
                {
                    throw new Exception("非法文件");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取文件明细
        /// </summary>
        /// <param name="dyb"></param>
        /// <param name="dybid"></param>
        /// <returns></returns>
        JArray fileList(string dyb, string dybid)
        {
            // Lists filetype, filename and fileurl of file rows linked to a record through dyb and
            // dybid, limited to the operator's yhid and dwid.
            return DbHelper.QueryArr("select filetype,filename,fileurl from " + ConfigSetting._EDU + ".dbo.sj_files_url where yhid='" + Czy.yhid + "' and dwid='" + Czy.dwid + "' and dyb='" + dyb?.Replace("'", "''") + "' and dybid='" + dybid?.Replace("'", "''") + "'");
        }

        /// <summary>
        /// 材料管理单位及年级班级
        /// </summary>
        /// <returns></returns>
        public string njxxTree()
        {
            // Builds a three-level tree for pickers: units, their grades, and each grade's
            // classes. Every node carries key and title, and sjlx marks it as dw, nj or bj.
            try
            {
                //检索条件
                string str = " and syzt=1 ";
                // str always holds syzt=1. When Tools.GetDqid_xq returns a value, units are
                // further limited to dqid values starting with it.
                string dqid = Tools.GetDqid_xq(Czy.czyjb, Czy.dqid);
                if (!string.IsNullOrEmpty(dqid))
                {
                    str += " and dqid like '" + dqid + "%'";
                }
                //检索
                ArrResult = new JArray();
                // The operator's own unit is the first node, and Merge appends the units that
                // arrcomdwList returns for str. Every entry must carry a key field, since the loop
                // reads dw["key"].
                JObject item = new JObject();
                item.Add("value", Czy.dwid);
                item.Add("label", Czy.dwmc);
                item.Add("key", Czy.dwid);
                item.Add("title", Czy.dwmc);
                item.Add("dwjb", Czy.dwjb);
                item.Add("sjlx", "dw");
                ArrResult.Add(item);
                ArrResult.Merge(bDmdwdm.arrcomdwList(Czy.dwid, Czy.yhid, str));
                //处理结果集
                foreach (JObject dw in ArrResult)
                {
                    // One query runs per unit for grades, then one per grade for classes, so the
                    // query count grows with units times grades. Grades sort by njlx then nj, and
                    // classes by bj. The title puts njlx in brackets before njmc.
                    var njArr = DbHelper.QueryArr("select *,njid as [key],'['+njlx+']'+njmc as title,'nj' as sjlx from " + ConfigSetting._EDU + ".dbo.dm_xx_njxx where zt=0 and yhid='" + Czy.yhid + "' and dwid='" + dw["key"].ToString() + "' order by njlx asc,nj asc");
                    foreach (JObject nj in njArr)
                    {
                        var bjArr = DbHelper.QueryArr("select *,bjid as [key],bjmc as title,'bj' as sjlx from " + ConfigSetting._EDU + ".dbo.dm_xx_bjxx where zt=0 and njid='" + nj["key"].ToString() + "' and yhid='" + Czy.yhid + "' and dwid='" + nj["dwid"]?.ToString() + "' order by bj asc");
                        nj.Add("children", bjArr);
                    }
                    dw.Add("children", njArr);
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }

        /// <summary>
        /// 年级保存
        /// </summary>
        /// <returns></returns>
        public string njxxSave()
        {
            // Creates or updates a grade. An njid that finds no record, including an empty one,
            // creates a new grade with a fresh id from Tools.GetTableid. The permission checked is
            // still edit whenever njid was supplied.
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);
                var njid = jb["njid"] == null ? string.Empty : jb["njid"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_xx_njxx", string.IsNullOrEmpty(njid) ? "add" : "edit");
                //检查是否存在
                var pModel = bDmxxnjxx.GetModel(Czy.yhid, njid);
                bool isAdd = false;
                if (pModel == null)
                {
                    pModel = new dm_xx_njxx();
                    pModel.yhid = Czy.yhid;
                    pModel.njid = Tools.GetTableid(Czy.dwid);
                    pModel.ty = false;
                    pModel.zt = 0;
                    pModel.dwid = Czy.dwid;
                    pModel.cjrq = DateTime.Now;
                    pModel.cjr = Czy.xm;
                    pModel.cjrid = Czy.ryid;
                    isAdd = true;
                }
                // A missing nj is stored as DefaultValue.DefaultValueForInt, which the validation
                // treats as absent. A non-numeric value makes Convert.ToInt32 throw into the
                // catch.
                pModel.nj = jb["nj"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(jb["nj"]);
                pModel.njmc = jb["njmc"] == null ? string.Empty : Convert.ToString(jb["njmc"]);
                pModel.njlx = jb["njlx"] == null ? string.Empty : Convert.ToString(jb["njlx"]);
                pModel.njzzid = jb["njzzid"] == null ? string.Empty : Convert.ToString(jb["njzzid"]);
                //年级组长姓名处理
                var rymodel=bDmdwrydm.GetModel(Czy.yhid, pModel.njzzid);
                // njzz is refreshed only when njzzid resolves to a person; otherwise the previous
                // value stays.
                if (rymodel != null)
                {
                    pModel.njzz= rymodel.xm;
                }
                pModel.njsm = jb["njsm"] == null ? string.Empty : Convert.ToString(jb["njsm"]);
                pModel.bz = jb["bz"] == null ? string.Empty : Convert.ToString(jb["bz"]);
                pModel.mid = jb["mid"] == null ? string.Empty : Convert.ToString(jb["mid"]);
                pModel.last_modified = DateTime.Now;
                // Among these checks the first missing field wins. The device lookup and duplicate
                // check below can still replace that message.
                if (string.IsNullOrEmpty(pModel.njmc))
                {
                    _p.msg = "年级名称不能为空";
                }
                else if (pModel.nj == DefaultValue.DefaultValueForInt)
                {
                    _p.msg = "年级不能为空";
                }else if (string.IsNullOrEmpty(pModel.njlx))
                {
                    _p.msg = "年级类型不能为空";
                }else if (string.IsNullOrEmpty(pModel.njzzid))
                {
                    _p.msg = "年级组长不能为空";
                }else if (string.IsNullOrEmpty(pModel.mid))
                {
                    _p.msg = "年级对应的AI设备不能为空";
                }
                // mid must name a device record of this yhid, or the save is blocked. This also
                // guarantees that mindinfomodel is non-null whenever the save block below runs.
                var mindinfomodel = bDmmindinfo.GetModel(pModel.yhid, pModel.mid);
                if (mindinfomodel == null)
                {
                    _p.msg = "年级对应的AI设备不能存在";
                }
                //检验名称合法性
                var checkArr = bDmxxnjxx.GetModelFilter(pModel.yhid, " and njlx='" + pModel.njlx?.Replace("'", "''") + "' and nj='" + pModel.nj.ToString() + "' and njid<>'" + pModel.njid + "' and zt=0");
                // An active grade of this yhid with the same njlx and nj, other than this one,
                // blocks the save, e.g. a second grade 3 of one njlx.
                if (checkArr.Count > 0)
                {
                    _p.msg = "当前年级已存在";
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    //添加人脸库
                    if (isAdd|| string.IsNullOrEmpty(pModel.fdid))
                    {
                        // For a new grade, or one without fdid, a device face library is created
                        // before the database is touched. The grade row and the fdid of its active
                        // students are then written in one transaction. An FDLibAdd result without
                        // FDID leaves fdid empty.
                        ArrayList da = new ArrayList();
                        var fdlibobj = HKISAPI.ISAPI.FDLibAdd(pModel.yhid, mindinfomodel.mid, pModel.njmc + "人脸库", 1,Czy.dwmc + pModel.njlx + pModel.njmc, pModel.njid, 0, 0);
                        pModel.fdid = fdlibobj["FDID"] == null ? string.Empty : fdlibobj["FDID"].ToString();
                        if (isAdd)
                        {
                            da.Add(bDmxxnjxx.AddSql(pModel));
                        }
                        else
                        {
                            da.Add(bDmxxnjxx.UpdateSql(pModel));
                        }
                        da.Add("update " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set fdid='"+ pModel.fdid + "' where yhid='" + pModel.yhid + "' and dwid='"+pModel.dwid+"' and zt=0 and njid='"+pModel.njid+"'");
                        DbHelper.ExecuteSqlTran(da);
                    }
                    else
                    {
                        // A grade that already has fdid only gets its row updated, and no device
                        // call is made.
                        bDmxxnjxx.Update(pModel);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    // key, title, value and label repeat njid and njmc, so the result can serve
                    // directly as a node like those from njxxTree.
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(pModel));
                    ObjResult.Add("key", pModel.njid);
                    ObjResult.Add("title", pModel.njmc);
                    ObjResult.Add("value", pModel.njid);
                    ObjResult.Add("label", pModel.njmc);
                    _p.result = ObjResult;
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }

        /// <summary>
        /// 年级状态变更
        /// </summary>
        /// <returns></returns>
        public string njxxState()
        {
            // type chooses the action. ty toggles the ty flag, delete soft-deletes, and sb
            // promotes every grade of the operator's unit. Any other type does nothing and leaves
            // the default response. The permission checked is delete for delete and edit
            // otherwise, and the named grade must belong to the operator's dwid.
            try
            {
                //参数
                JObject jb = JObject.Parse(_p.bodyinfo);
                var njid = jb["njid"] == null ? string.Empty : jb["njid"].ToString();
                var type = jb["type"] == null ? string.Empty : jb["type"].ToString();
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_xx_njxx", type == "delete" ? type : "edit");
                //检查是否存在
                var pModel = bDmxxnjxx.GetModel(Czy.yhid, njid);
                ArrayList arrsql = new ArrayList();
                if (pModel != null)
                {
                    if (pModel.dwid != Czy.dwid)
                    {
                        _p.msg = "非本单位数据不能操作";
                    }
                    else
                    {
                        switch (type)
                        {
                            case "ty":
                                // The toggle cascades: every class of the grade gets the same ty
                                // value, 0 or 1, in the same transaction.
                                pModel.ty = !pModel.ty;
                                pModel.last_modified = DateTime.Now;
                                arrsql.Add(bDmxxnjxx.UpdateSql(pModel));
                                var tyzt = pModel.ty == false ? "0" : "1";
                                arrsql.Add("update " + ConfigSetting._EDU + ".dbo.dm_xx_bjxx set ty='" + tyzt + "' where  njid='" + pModel.njid + "' and dwid='" + pModel.dwid + "' and yhid='" + pModel.yhid + "'");
                                DbHelper.ExecuteSqlTran(arrsql);
                                _p.code = StatusCode._ok;
                                _p.msg = "状态变更完成";
                                _p.result = JObject.Parse(JsonConvert.SerializeObject(pModel));
                                break;
                            case "delete":
                                // Delete sets zt=1 on the grade and on all its classes. Student
                                // rows keep their grade ids.
                                pModel.zt = 1;
                                pModel.last_modified = DateTime.Now;
                                arrsql.Add("update " + ConfigSetting._EDU + ".dbo.dm_xx_bjxx set zt='1' where njid='" + pModel.njid + "' and dwid='" + pModel.dwid + "' and yhid='" + pModel.yhid + "'");
                                //删除人脸库
                                if (!string.IsNullOrEmpty(pModel.mid) && !string.IsNullOrEmpty(pModel.fdid))
                                {
                                    // The device face library is removed first. Only if that
                                    // reports success are fdid cleared on the grade and fdid, pid
                                    // and model reset on the grade's students. A failed device
                                    // call still lets the soft delete go through.
                                    var ismindelete = HKISAPI.ISAPI.FDLibDelete(pModel.yhid, pModel.mid, pModel.fdid);
                                    if (ismindelete)
                                    {
                                        pModel.fdid = string.Empty;
                                        arrsql.Add("update  " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set fdid=null,pid=null,model=0 where njid='" + pModel.njid + "'");
                                    }
                                }
                                arrsql.Add(bDmxxnjxx.UpdateSql(pModel));
                                //执行
                                DbHelper.ExecuteSqlTran(arrsql);
                                _p.code = StatusCode._ok;
                                _p.msg = "删除完成";
                                break;
                            case "sb":
                                //查询全部年级
                                List<dm_xx_njxx> njList = bDmxxnjxx.GetModelFilter(Czy.yhid, " and dwid='" + Czy.dwid + "' and zt=0 order by nj desc");
                                // Grades are walked from the highest nj down, so the statements
                                // that move a grade's students on are queued before those that
                                // move the grade below into it. Everything runs in one transaction
                                // at the end. For example, with grades 1 to 3 of one njlx, grade 3
                                // graduates, grade 2 moves to 3, and grade 1 moves to 2.
                                foreach (dm_xx_njxx nj in njList)
                                {
                                    // The target is the active grade with nj one higher and the
                                    // same njlx.
                                    var newnj = nj.nj + 1;
                                    List<dm_xx_njxx> newnjList = bDmxxnjxx.GetModelFilter(Czy.yhid, " and dwid='" + Czy.dwid + "' and nj='" + newnj.ToString() + "' and njlx=@p0 and zt=0 order by nj asc", nj.njlx);
                                    // No higher grade means this is the top grade. Students of
                                    // each of its active classes get njid, njmc, bjid and bjmc set
                                    // to '-' and ty=1, with the operator recorded as ty_djr.
                                    if (newnjList.Count == 0)
                                    {
                                        List<dm_xx_bjxx> bjList = bDmxxbjxx.GetModelFilter(pModel.yhid, " and njid='" + nj.njid + "' and dwid='" + nj.dwid + "' and ty=0 and zt=0 order by bj asc");
                                        for (int i = 0; i < bjList.Count; i++)
                                        {
                                            arrsql.Add(new object[] { "update " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set njid='-',njmc='-',bjid='-',bjmc='-',ty=1,ty_sj=getdate(),ty_yy='毕业',ty_sm='升班最高年级自动作毕业处理',ty_djr=@p0,ty_djrid='" + Czy.ryid + "' where dwid='" + pModel.dwid + "' and njid='" + bjList[i].njid + "' and bjid='" + bjList[i].bjid + "'", Czy.xm });
                                        }
                                    }
                                    else
                                    {
                                        //查询出下一级的年级
                                        var newnjmodel = newnjList[0];
                                        if (newnjmodel != null)
                                        {
                                            //当前班级
                                            List<dm_xx_bjxx> thisbjList = bDmxxbjxx.GetModelFilter(pModel.yhid, " and njid='" + nj.njid + "' and dwid='" + nj.dwid + "' and ty=0 and zt=0 order by bj asc");
                                            List<dm_xx_bjxx> newbjList = bDmxxbjxx.GetModelFilter(pModel.yhid, " and njid='" + newnjmodel.njid + "' and dwid='" + pModel.dwid + "' and ty=0 and zt=0 order by bj asc");
                                            // Classes are paired by position after sorting by bj,
                                            // so both grades need the same non-zero count of
                                            // active classes. Class i hands bzr, bzrid, fbzr,
                                            // fbzrid and its students to class i of the next
                                            // grade.
                                            if (thisbjList.Count == newbjList.Count && thisbjList.Count > 0 && newbjList.Count > 0)
                                            {
                                                for (int i = 0; i < thisbjList.Count; i++)
                                                {
                                                    newbjList[i].bzr = thisbjList[i].bzr;
                                                    newbjList[i].bzrid = thisbjList[i].bzrid;
                                                    newbjList[i].fbzr = thisbjList[i].fbzr;
                                                    newbjList[i].fbzrid = thisbjList[i].fbzrid;
                                                    newbjList[i].last_modified = DateTime.Now;
                                                    arrsql.Add(bDmxxbjxx.UpdateSql(newbjList[i]));
                                                    //学生信息更新年级部分
                                                    arrsql.Add(new object[] { "update " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set njid='" + newnjmodel.njid + "',njmc=@p0,bjid='" + newbjList[i].bjid + "',bjmc=@p1 where dwid='" + pModel.dwid + "' and njid='" + thisbjList[i].njid + "' and bjid='" + thisbjList[i].bjid + "'", newnjmodel.njmc, newbjList[i].bjmc });
                                                }
                                                // The next grade takes njzz and njzzid from pModel,
                                                // the grade named in the request.
                                                newnjmodel.njzz = pModel.njzz;
                                                newnjmodel.njzzid = pModel.njzzid;
                                                newnjmodel.last_modified = DateTime.Now;
                                                arrsql.Add(bDmxxnjxx.UpdateSql(newnjmodel));
                                            }
                                            else
                                            {
                                                // On a mismatch the message is recorded and break
                                                // leaves the foreach over grades, not the switch.
                                                // With _p.msg set, none of the queued statements
                                                // run.
                                                _p.msg = newnjmodel.njmc + "的班级数量与" + nj.njmc + "的班级数量不一致";
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            _p.msg = "新的年级不存在";
                                            break;
                                        }
                                    }
                                }
                                // The batch runs only when no message was set, so promotion is all
                                // or nothing.
                                if (string.IsNullOrEmpty(_p.msg))
                                {
                                    //执行
                                    DbHelper.ExecuteSqlTran(arrsql);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "升班完成";
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的年级信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }

        #region 通用数据接口

        /// <summary>
        /// 年级列表
        /// </summary>
        /// <returns></returns>
        public string njxxlist()
        {
            try
            {
                // Lists active grades from vw_xx_njxx for one unit as key/value/label/title nodes
                // plus njlx. A dwid in the body overrides the operator's unit only when non-empty,
                // and results stay limited to the operator's yhid.
                JObject jb = JObject.Parse(_p.bodyinfo);
                var dwid = Czy.dwid;
                if (jb["dwid"] != null)
                {
                    if (!string.IsNullOrEmpty(jb["dwid"].ToString()))
                    {
                        dwid = jb["dwid"].ToString();
                    }
                }
                ArrResult = DbHelper.QueryArr("select njid as [key],njid as value,njmc as label,njmc as title,njlx from " + ConfigSetting._EDU + ".dbo.vw_xx_njxx where zt=0 and dwid='" + dwid?.Replace("'", "''") + "' and yhid='" + Czy.yhid + "' order by njlx asc,nj asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }

        /// <summary>
        /// 年级列表
        /// </summary>
        /// <returns></returns>
        public string njxxSearch()
        {
            try
            {
                JObject jb = JObject.Parse(_p.bodyinfo);
                var dwid = Czy.dwid;
                if (jb["dwid"] != null)
                {
                    if (!string.IsNullOrEmpty(jb["dwid"].ToString()))
                    {
                        dwid = jb["dwid"].ToString();
                    }
                }
                // Uses the same unit choice, filter and order as njxxlist but returns every column
                // of the view.
                ArrResult = DbHelper.QueryArr("select *from " + ConfigSetting._EDU + ".dbo.vw_xx_njxx where zt=0 and dwid='" + dwid?.Replace("'", "''") + "' and yhid='" + Czy.yhid + "' order by njlx asc,nj asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return _p.HttpBackObj();
        }
        #endregion
    }
}
