/*
 * Serves HTTP handlers that return dictionary and lookup lists, sign a user in to the GQAQ
 * service, and save knowledge-base records. Each handler puts its outcome into a defaultParame and
 * returns the string from Tools.HttpBackObj. Instance methods depend on the constructor, which
 * authenticates the request into _p and loads the operator into Czy. Static methods parse the
 * request body themselves and build a fresh defaultParame. Dictionary lists come from the private
 * arr* helpers, which query the database; some are kept as JSON files under STORE, and the
 * per-operator bundle is kept in Redis.
 */
using db;
using dbll;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using OtherHelper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthHelper;
using DBCore;
using System.Data;
using CoreDLL;
using System.Net;

namespace dmglAction
{
    /// <summary>数据初始化业务逻辑类
    /// 
    /// </summary>
    public class dataInit
    {
        /// <summary>
        /// Holds the authenticated request: its author, its raw bodyinfo and the HttpRequest. Every
        /// instance handler writes code, msg and result onto it and serializes it. The catch blocks
        /// only replace msg, so code stays at whatever value loginAuthorCheck gave it unless a
        /// handler set _ok first.
        /// </summary>
        private defaultParame _p;

        /// <summary>
        /// Scratch result fields shared by the instance handlers. Each handler overwrites them
        /// before use, so nothing carries over between calls in a way that matters.
        /// </summary>
        private JObject ObjResult;
        private JArray ArrResult;
        /// <summary>
        /// The operator record loaded in the constructor. pubDicLoad and priDicLoad dereference it
        /// directly, while sjzdLoad falls back to _p.author.yhid when it is null.
        /// </summary>
        private CoreModels.loginCzy Czy;
        private RedisHelper _redis = new RedisHelper(true);
        /// <summary>
        /// The HTTP client used by the GQAQ methods to POST JSON bodies to the external service.
        /// </summary>
        private HttpHelper.CoreHepler _httphelper = new HttpHelper.CoreHepler(String.Empty, String.Empty, String.Empty, null);

        /// <summary>
        /// The order of the two calls matters, because LoadCzy reads yhid and userid from the
        /// _p.author that loginAuthorCheck produced. Any failure is rethrown, so no instance is
        /// built with a null _p.
        /// </summary>
        public dataInit(Microsoft.AspNetCore.Http.HttpRequest hr)
        {
            try
            {
                _p = AuthCheck.loginAuthorCheck(hr);
                Czy = bDmqxglczy.LoadCzy(_p.author.yhid, _p.author.userid);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>SQL字符串值转义
        /// 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SafeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal, e.g.
            // O'Neil becomes O''Neil. Null stays null; once it is concatenated between quotes it
            // yields '', an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>框架公共字典下载【除去相关业务字典】
        /// 
        /// </summary>
        /// <returns></returns>
        public string pubDicLoad()
        {
            try
            {
                // bodyinfo must be a JSON array of objects that each carry dic_name. A parse
                // error, or a null Czy, lands in the catch and is reported through msg.
                ObjResult = pubDicInit(Czy.yhid, Czy.czyid, JArray.Parse(_p.bodyinfo));
                _p.code = StatusCode._ok;
                _p.msg = "公共字典下载完成";
                _p.result = ObjResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>框架公共字典下载【除去相关业务字典】
        /// 
        /// </summary>
        /// <returns></returns>
        public static string commPubDicInit(Microsoft.AspNetCore.Http.HttpRequest hr)
        {
            // Static entry point that skips login checks: yhid, ryid and postData all come from
            // the body. A missing key becomes an empty string or an empty array. postData is
            // re-parsed from its string form, so it must be a JSON array. Exceptions are not
            // caught here and reach the caller.
            JObject jsonInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
            string yhid = jsonInfo["yhid"] == null ? string.Empty : jsonInfo["yhid"].ToString();
            string ryid = jsonInfo["ryid"] == null ? string.Empty : jsonInfo["ryid"].ToString();
            JArray postData = jsonInfo["postData"] == null ? new JArray() : JArray.Parse(jsonInfo["postData"].ToString());
            // ryid is passed in the czyid position, which pubDicInit does not use.
            JObject ObjResult = pubDicInit(yhid, ryid, postData);
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._ok;
            _p.msg = "公共字典下载完成";
            _p.result = ObjResult;
            return Tools.HttpBackObj(_p);
        }

        /// <summary>公共业务-参数字典（人员）
        /// 
        /// </summary>
        /// <returns></returns>
        public static string commPriDicInit(Microsoft.AspNetCore.Http.HttpRequest hr)
        {
            JObject jsonInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
            string yhid = jsonInfo["yhid"] == null ? string.Empty : jsonInfo["yhid"].ToString();
            string ryid = jsonInfo["ryid"] == null ? string.Empty : jsonInfo["ryid"].ToString();
            // Looks up the person by yhid and ryid, then lists the staff of that person's own unit
            // using the model's yhid and dwid.
            CoreModels.dm_dw_rydm model = bDmdwrydm.GetModel(yhid, ryid);
            JObject ObjResult = new JObject();
            // When no person is found, result is an empty object but code is still _ok, so the
            // client receives an empty dictionary rather than an error.
            if (model != null)
            {
                JArray rylist = arrRydm(model.yhid, model.dwid);
                ObjResult.Add("rylist", rylist);

            }

            defaultParame _p = new defaultParame();
            _p.code = StatusCode._ok;
            _p.msg = "业务字典下载完成";
            _p.result = ObjResult;
            return Tools.HttpBackObj(_p);
        }

        /// <summary>公共字典
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public static JObject pubDicInit(string yhid, string czyid, JArray postData)
        {
            // Only yhid and postData affect the result; czyid is accepted but not passed on.
            return pubDicInitAction(yhid, postData);
        }

        /// <summary>行政区划列表
        /// 
        /// </summary>
        /// <returns></returns>
        public string xzdqListLoad()
        {
            try
            {
                JObject jsonInfo = JObject.Parse(_p.bodyinfo);
                // dqid defaults to "0" when the key is missing or empty, e.g. {} gives "0",
                // {"dqid":""} gives "0", and {"dqid":"x1"} gives "x1".
                string dqid = jsonInfo["dqid"] == null ? "0" : string.IsNullOrEmpty(jsonInfo["dqid"].ToString()) ? "0" : jsonInfo["dqid"].ToString();
                ArrResult = dbll.bBzxzdq.xzdqListLoad(dqid);
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
                _p.result = ArrResult;

            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>业务字典下载
        /// 
        /// </summary>
        /// <returns></returns>
        public string priDicLoad()
        {
            try
            {
                // dwjb is turned into a string before the call. If Czy is null, this throws and
                // the catch reports it.
                ArrResult = priDicInit(Czy.yhid, Czy.dwid, Czy.czyid, Czy.dwjb.ToString(), Czy.bmid, Czy.dwmc);
                _p.code = StatusCode._ok;
                _p.msg = "业务字典下载完成";
                _p.result = ArrResult;

            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p); ;
        }

        /// <summary>参数字典的初始化
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dwid"></param>
        /// <param name="czyid"></param>
        /// <returns></returns>
        public static JArray priDicInit(string yhid, string dwid, string czyid, string dwjb, string bmid, string dwmc)
        {

            // The Redis key is czyid plus "_pridic". A non-null read is returned as stored, and
            // this method never rebuilds it, so later database changes are not shown while the key
            // holds data.
            JArray ObjResult = RedisHelper.redisArrInfoRead(czyid + "_pridic");
            if (ObjResult == null)
            {
                // Builds seven entries in a fixed order, each shaped as {name, list}. Every helper
                // catches its own errors and returns an empty array, so a failing source yields an
                // empty list that is still cached.
                ObjResult = new JArray();
                //登记单位字典
                JObject objDic = new JObject();
                objDic.Add("name", "dwdmList");
                objDic.Add("list", arrDwdm(yhid));
                ObjResult.Add(objDic);

                //数据字典
                objDic = new JObject();
                objDic.Add("name", "sjzdList");
                objDic.Add("list", arrSjzd(yhid));
                ObjResult.Add(objDic);

                //系统配置
                objDic = new JObject();
                objDic.Add("name", "xtszList");
                objDic.Add("list", arrXtsz(yhid, dwid));
                ObjResult.Add(objDic);

                //下级单位
                objDic = new JObject();
                objDic.Add("name", "xjdwList");
                // Passes dwjb and dwmc through so userAction.gxdwList can work out the subordinate
                // units of the operator's unit.
                objDic.Add("list", arrXqdw(yhid, dwid, dwjb, dwmc));
                ObjResult.Add(objDic);

                objDic = new JObject();
                objDic.Add("name", "rydmList");
                // rydmList holds every active person of the unit, while bmryList below narrows the
                // same query to the operator's department bmid.
                objDic.Add("list", arrRydm(yhid, dwid));
                ObjResult.Add(objDic);

                objDic = new JObject();
                objDic.Add("name", "bmdmList");
                objDic.Add("list", arrBmdm(yhid, dwid));
                ObjResult.Add(objDic);

                objDic = new JObject();
                objDic.Add("name", "bmryList");
                objDic.Add("list", arrKsry(yhid, dwid, bmid));
                ObjResult.Add(objDic);


                //持久保存
                RedisHelper.redisArrInfoSave(czyid + "_pridic", ObjResult);

            }
            return ObjResult;
        }

        /// <summary>公共字典初始化【系统级】
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="arrDic"></param>
        /// <returns></returns>
        public static JObject pubDicInitAction(string yhid, JArray arrDic)
        {
            /* 
             * 1：是否重新下载
             * 
             * 
             * */
            bool bLoad = false;
            JObject ObjResult = new JObject();
            JArray ArrResult = new JArray();
            // The foreach casts each element to JObject, so a non-object element throws
            // InvalidCastException.
            foreach (JObject item in arrDic)
            {
                // A missing dic_name throws NullReferenceException. An item that already has a
                // list property makes JObject.Add throw on the duplicate name. Unknown names pass
                // through untouched, e.g. [{"dic_name":"dm_sjzd"},{"dic_name":"other"}] gives the
                // first item a list and copies the second as is.
                switch (item["dic_name"].ToString())
                {
                    case "dm_sjzd":
                        {
                            item.Add("list", arrSjzd(yhid));
                            break;
                        }
                    case "dm_dwdm":
                        {
                            item.Add("list", arrDwdm(yhid));
                            break;
                        }
                    case "dm_xzdq":
                        {
                            item.Add("list", arrXzdq(yhid));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // The incoming item objects are changed in place and then collected, so the
                // caller's postData array also ends up holding the added lists.
                ArrResult.Add(item);
            }
            ObjResult.Add("dicUpdate", bLoad);
            // The response wraps the processed items under data, next to the dicUpdate flag taken
            // from bLoad.
            ObjResult.Add("data", ArrResult);
            return ObjResult;
        }

        /// <summary>字典字典:行政区划
        /// 
        /// </summary>
        private static JArray arrXzdq(string yhid)
        {
            // Caches to STORE/XZDQ_CODE.json. The file name has no yhid in it, so whichever yhid
            // triggers the first load decides the file contents, and every later caller reads that
            // same file.
            JArray values = new JArray();
            /////行政区划字典
            try
            {
                //判断本地行政区划是否存在
                if (!LogWrite.FileExist("STORE", ("XZDQ_CODE"), (".json")))
                {
                    values = dbll.bBzxzdq.xzdqDataLoad("0", 1, yhid);
                    // Writes the loaded array so that the next call takes the file branch. This
                    // method never rewrites the file once it exists.
                    LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(values), ("XZDQ_CODE"), (".json"));

                }
                else
                {
                    values = JArray.Parse(LogWrite.FileRead("STORE", "XZDQ_CODE", ".json"));
                }
            }
            catch (Exception psgEx)
            {
                // On any error the failure is logged and values stays empty, or keeps a result
                // loaded before a failed file write.
                LogWrite.LogCreate(psgEx.Message.ToString(), "arrXzdq");
            }
            return values;
        }

        /// <summary>字典字典:数据字典归类
        /// 
        /// </summary>
        private static JArray arrSjzd(string yhid)
        {
            JArray values = new JArray();
            try
            {
                // The cache file is per tenant, SJZD_CODE_ followed by yhid, e.g. yhid "t1" uses
                // SJZD_CODE_t1.json. It is created on the first call and only read afterwards.
                if (!LogWrite.FileExist("STORE", "SJZD_CODE_" + yhid, ".json"))
                {
                    values = bDmsjzdlb.sjzdDataLoad(yhid);
                    LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(values), ("SJZD_CODE_" + yhid), (".json"));
                }
                else
                {
                    values = JArray.Parse(LogWrite.FileRead("STORE", "SJZD_CODE_" + yhid, ".json"));
                }
            }
            catch (Exception psgex)
            {
                //写入日志
                LogWrite.LogCreate(psgex.Message.ToString(), "sjzdXzdq");
            }
            return values;
        }
        /// <summary>字典字典:登记单位
        /// 
        /// </summary>
        private static JArray arrDwdm(string yhid)
        {
            JArray values = new JArray();
            try
            {
                if (!LogWrite.FileExist("STORE", "DWDM_CODE_" + yhid, ".json"))
                {
                    // value and text alias dwid and dwmc for dropdown controls, alongside the raw
                    // columns. Only rows with zt=0 and syzt=1 for the tenant are returned, ordered
                    // by dqid. ConfigSetting._US supplies the database name prefix.
                    values = DbHelper.QueryArr("select dwid as value,dwmc as text,dwid,dqid,dwmc,pybm,dwlb,dwxz,lxr,lxr_dh,lng,lat from " + ConfigSetting._US + ".dbo.dm_dwdm where zt=0 and syzt=1 and yhid='" + SafeSql(yhid) + "' order by dqid asc");
                    LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(values), ("DWDM_CODE_" + yhid), (".json"));
                }
                else
                {
                    // Later calls parse the stored JSON instead of querying, so new or changed
                    // units appear only once the DWDM_CODE file for this yhid is gone.
                    values = JArray.Parse(LogWrite.FileRead("STORE", "DWDM_CODE_" + yhid, ".json"));
                }
            }
            catch (Exception psgex)
            {
                //写入日志
                LogWrite.LogCreate(psgex.Message.ToString(), "arrDwdm");
            }
            return values;
        }

        /// <summary>系统设置项
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dwid"></param>
        /// <returns></returns>
        private static JArray arrXtsz(string yhid, string dwid)
        {
            JArray values = new JArray();
            try
            {
                // Not cached: system settings are read fresh for each call, scoped by both tenant
                // and unit.
                values = bDmxtszlocal.XtszLoad(yhid, dwid);
            }
            catch (Exception psgex)
            {
                //写入日志
                LogWrite.LogCreate(psgex.Message.ToString(), "arrXtsz");
            }
            return values;
        }

        /// <summary>下级单位
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dwid"></param>
        /// <param name="dwjb"></param>
        /// <returns></returns>
        private static JArray arrXqdw(string yhid, string dwid, string dwjb, string dwmc)
        {
            JArray values = new JArray();
            try
            {
                // Any exception from gxdwList is logged under arrXqdw and turns into an empty
                // list, which priDicInit still caches.
                values = userAction.gxdwList(yhid, dwid, dwjb, dwmc);
            }
            catch (Exception psgex)
            {
                //写入日志
                LogWrite.LogCreate(psgex.Message.ToString(), "arrXqdw");
            }
            return values;
        }

        /// <summary>人员字典
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dwid"></param>
        /// <returns></returns>
        private static JArray arrRydm(string yhid, string dwid)
        {
            JArray values = new JArray();
            try
            {
                // Active staff of one unit in creation order, with value/text aliases for pickers.
                // Not file-cached, although priDicInit keeps its result in Redis.
                values = DbHelper.QueryArr("select ryid as value,xm as text,ryid,xm,xb,lxdh,zw from " + ConfigSetting._US + ".dbo.dm_dw_rydm where zt=0 and yhid='" + SafeSql(yhid) + "' and dwid='" + SafeSql(dwid) + "' order by cjrq asc");
            }
            catch (Exception psgex)
            {
                //写入日志
                LogWrite.LogCreate(psgex.Message.ToString(), "arrRydm");
            }
            return values;
        }

        /// <summary>部门字典
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dwid"></param>
        /// <returns></returns>
        private static JArray arrBmdm(string yhid, string dwid)
        {
            JArray values = new JArray();
            try
            {
                // "-1" is passed unchanged as the third argument of arrbmlist.
                values = userAction.arrbmlist(yhid, dwid, "-1");
            }
            catch (Exception psgex)
            {
                //写入日志
                LogWrite.LogCreate(psgex.Message.ToString(), "arrBmdm");
            }
            return values;
        }

        /// <summary>科室人员
        /// 
        /// </summary>
        /// <param name="yhid"></param>
        /// <param name="dwid"></param>
        /// <param name="bmid"></param>
        /// <returns></returns>
        private static JArray arrKsry(string yhid, string dwid, string bmid)
        {
            JArray values = new JArray();
            try
            {
                // The same projection as arrRydm with an extra bmid filter. A null bmid becomes ''
                // through SafeSql, so only rows with an empty bmid can match.
                values = DbHelper.QueryArr("select ryid as value,xm as text,ryid,xm,xb,lxdh,zw from " + ConfigSetting._US + ".dbo.dm_dw_rydm where zt=0 and yhid='" + SafeSql(yhid) + "' and dwid='" + SafeSql(dwid) + "' and bmid ='" + SafeSql(bmid) + "' order by cjrq asc");
            }
            catch (Exception psgex)
            {
                //写入日志
                LogWrite.LogCreate(psgex.Message.ToString(), "arrKsry");
            }
            return values;
        }

        /// <summary>班制列表
        /// 
        /// </summary>
        /// <returns></returns>
        public string mindlist()
        {
            try
            {
                // Each row repeats its id as key and value and its display text as title and
                // label, so different UI components can bind to it. The text is mmc[mip], e.g. mmc
                // "Room" and mip "m1" give "Room[m1]". Under SQL Server's default null
                // concatenation, a NULL in either column makes the whole text NULL.
                JArray arrResult = DbHelper.QueryArr("select mid as [key],mmc+'['+mip+']' as title,mid as value,mmc+'['+mip+']' as label from " + ConfigSetting._EDU + ".dbo.dm_mindinfo where zt=0 and dwid='" + SafeSql(_p.author.dwid) + "' and yhid='" + SafeSql(_p.author.yhid) + "' and ty=0 order by mid asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = arrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>应急事件列表
        /// 
        /// </summary>
        /// <returns></returns>
        public string eventlist()
        {
            try
            {
                // Events are filtered by tenant only, not by unit, so every unit of a yhid sees
                // the same list.
                JArray arrResult = DbHelper.QueryArr("select eventcode as [key],eventtext as title,eventcode as value,eventtext as label from " + ConfigSetting._EDU + ".dbo.dm_event where zt=0 and  yhid='" + SafeSql(_p.author.yhid) + "' and ty=0 order by eventcode asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = arrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>应急地点
        /// 
        /// </summary>
        /// <returns></returns>
        public string locationlist()
        {
            try
            {
                // Locations are filtered by both tenant and unit and sorted by locationtype, with
                // the raw columns kept next to the key/value/title/label aliases.
                JArray arrResult = DbHelper.QueryArr("select locationid,locationid as [key],locationid as value,locationname as title,locationname as label,locationname,locationtype,locationinfo from " + ConfigSetting._EDU + ".dbo.dm_location where zt=0 and  yhid='" + SafeSql(_p.author.yhid) + "' and  dwid='" + SafeSql(_p.author.dwid) + "' and ty=0 order by locationtype asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = arrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>数据字典下载[无任何权限]
        /// 
        /// </summary>
        /// <returns></returns>
        public string sjzdLoad()
        {
            try
            {
                // Falls back to the authenticated yhid when no operator record was loaded, so this
                // dictionary needs only a valid login.
                string yhid = Czy == null ? _p.author.yhid : Czy.yhid;
                ArrResult = arrSjzd(yhid);
                _p.code = StatusCode._ok;
                _p.msg = "数据字典下载完成";
                _p.result = ArrResult;

            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p); ;
        }

        /// <summary>获取工器安全用户信息
        /// 
        /// </summary>
        /// <returns></returns>
        public string GQAQDWLIST()
        {
            try
            {
                JObject jsonInfo = JObject.Parse(_p.bodyinfo);
                JObject jsonGS = new JObject();
                // The body's uuid and clientid are forwarded under the names mac and mbid that the
                // service expects.
                jsonGS.Add("mac", jsonInfo["uuid"]);
                jsonGS.Add("mbid", jsonInfo["clientid"]);
                HttpWebResponse response = _httphelper.HttpSend("http://gqaq-platform.example/pjsapi/ajom/apiGetuserlist", "POST", null, jsonGS.ToString());
                string objresponse = HttpHelper.CoreHepler.GetResponseString(response);
                JObject gqObjresult = JObject.Parse(objresponse);
                // The string comparison accepts statusCode sent either as the number 200 or as the
                // text "200". A missing statusCode throws, and the catch reports it.
                if (gqObjresult["statusCode"].ToString() == "200")
                {
                    /*
                     * data:{oShebei:[设备信息],oYhdm:[用户信息],totalCount:用户总数}
                     * */
                    JObject gqObjdata = JObject.Parse(gqObjresult["data"].ToString());
                    // Only the oYhdm user array is returned; oShebei and totalCount are dropped.
                    JArray gqArrUser = JArray.Parse(gqObjdata["oYhdm"].ToString());


                    _p.result = gqArrUser;
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                }
                else
                {
                    // A non-200 reply passes the service's message through as msg, while code
                    // stays as set at authentication.
                    _p.msg = gqObjresult["message"].ToString();
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p); ;
        }

        /// <summary>获取工器安全登录信息
        /// 
        /// </summary>
        /// <returns></returns>
        JObject ObjGQAQLOGIN(string gq_yhid,string gq_mbid,string gq_gh, string gq_lxdh, string guid )
        {
            try
            {
                // Builds the login payload. Manual login fills yhid, mbid, gh and lxdh; automatic
                // login sends yhid plus the stored employee guid as yguid. The method returns the
                // employee summary or throws, so each caller turns a failure into msg through its
                // own catch.
                JObject jsonInfo = new JObject();
                jsonInfo.Add("yhid", gq_yhid);
                jsonInfo.Add("mbid", gq_mbid);
                jsonInfo.Add("gh", gq_gh);
                jsonInfo.Add("lxdh", gq_lxdh);
                jsonInfo.Add("yguid", guid);
                HttpWebResponse response = _httphelper.HttpSend("http://gqaq-platform.example/pjsapi/ajom/apiClientlogin", "POST", null, jsonInfo.ToString());
                string objresponse = HttpHelper.CoreHepler.GetResponseString(response);
                JObject gqObjresult = JObject.Parse(objresponse);
                if (gqObjresult["statusCode"].ToString() == "200")
                {
                    /*
                     * data:{oShebei:[设备信息],oYgdm:[员工信息],totalCount:员工总数}
                     * */
                    JObject gqObjdata = JObject.Parse(gqObjresult["data"].ToString());
                    JArray gqArrUser = JArray.Parse(gqObjdata["oYgdm"].ToString());
                    // Only the first oYgdm entry is used. An empty array throws
                    // ArgumentOutOfRangeException, which reaches the caller.
                    JObject objYgdm = JObject.Parse(gqArrUser[0].ToString());
                    string poBase64 = objYgdm["po"].ToString();
                    //图片存储HTTP
                    string poUrl = ImageHelper.Base64toHttpUrl(_p._hr,poBase64,objYgdm["EmployeeGuid"].ToString(), "GQAQ");
                    JObject Obj = new JObject();
                    Obj.Add("yhid", gq_yhid);
                    Obj.Add("EmployeeGuid", objYgdm["EmployeeGuid"].ToString());
                    Obj.Add("EmployeeSn", objYgdm["EmployeeSn"].ToString());
                    Obj.Add("EmployeeName", objYgdm["EmployeeName"].ToString());
                    Obj.Add("CompanyName", objYgdm["CompanyName"].ToString());
                    Obj.Add("EmployeeMobilePhone", objYgdm["EmployeeMobilePhone"].ToString());
                    // Prefixes the relative photo path with the caller's own scheme and host and
                    // the fixed API path, so the client receives an absolute address.
                    Obj.Add("po", _p._hr.Scheme + "://" + _p._hr.Host.ToString() + "/htzk/app/dmglAPI/" + poUrl);
                    return Obj;
                }
                else
                {
                    // A non-200 reply becomes an exception carrying the service's message, which
                    // the caller shows as msg.
                    throw new Exception(gqObjresult["message"].ToString());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>获取工器安全登录信息
        /// 
        /// </summary>
        /// <returns></returns>
        public string GQAQLOGIN()
        {
            try
            {
                JObject jsonInfo = JObject.Parse(_p.bodyinfo);
                string yh_userid = _p.author.userid;
                string yh_yhid = _p.author.yhid;
                string gq_yhid = jsonInfo["gq_yhid"] == null ? string.Empty : jsonInfo["gq_yhid"].ToString();
                string gq_mbid = jsonInfo["gq_mbid"] == null ? string.Empty : jsonInfo["gq_mbid"].ToString();
                string gq_gh = jsonInfo["gq_gh"] == null ? string.Empty : jsonInfo["gq_gh"].ToString();
                string gq_lxdh = jsonInfo["gq_lxdh"] == null ? string.Empty : jsonInfo["gq_lxdh"].ToString();
                // The caller must have an active registration row (ty=0 and zt=0) for its yhid and
                // userid before the external service is contacted at all.
                DataTable dwTable = DbHelper.Query("select * from " + ConfigSetting._AU + ".dbo.sj_registerinfo where yhid='" + SafeSql(yh_yhid) + "' and userid='" + SafeSql(yh_userid) + "' and ty=0 and zt=0").Tables[0];
                dwTable.Dispose();
                if (dwTable.Rows.Count > 0)
                {
                    // A manual login sends an empty guid; the service identifies the employee from
                    // gq_yhid, gq_mbid, gq_gh and gq_lxdh.
                    JObject jsonGQAQobjResult = ObjGQAQLOGIN(gq_yhid,gq_mbid, gq_gh,gq_lxdh,"");
                    string gqGuid = jsonGQAQobjResult["EmployeeGuid"].ToString();
                    DataTable dtTable = DbHelper.Query("select * from " + ConfigSetting._AU + ".dbo.sj_registerinfo_bind where yhid='" + SafeSql(yh_yhid) + "' and userid='" + SafeSql(yh_userid) + "' and bind_userid='" + SafeSql(gqGuid) + "' and userid_dyb='GQAQ' and zt=0").Tables[0];
                    dtTable.Dispose();
                    // A binding row is inserted only when none exists for this user and this
                    // employee guid, so logging in again with the same employee does not duplicate
                    // it.
                    if (dtTable.Rows.Count == 0)
                    {
                        // The values are listed by position, so the statement depends on the
                        // table's column order. GQAQAUTOLOGIN later reads the employee guid from
                        // bind_userid and the service yhid from bz.
                        DbHelper.ExecuteSql("insert into " + ConfigSetting._AU + ".dbo.sj_registerinfo_bind values ('" + SafeSql(yh_yhid) + "',REPLACE(NEWID(),'-',''),'" + SafeSql(yh_userid) + "','" + SafeSql(gqGuid) + "','gqaq',GETDATE(),'" + SafeSql(gq_yhid) + "',0,GETDATE())");
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "身份验证成功";
                    _p.result = jsonGQAQobjResult;
                }
                else
                {
                    _p.msg = "无效的注册身份信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>获取工器安全登录信息
        /// 
        /// </summary>
        /// <returns></returns>
        public string GQAQAUTOLOGIN()
        {
            try
            {
                string yh_userid = _p.author.userid;
                string yh_yhid = _p.author.yhid;
                // Looks up any active GQAQ binding of the signed-in user. When several exist, only
                // the first returned row is used.
                DataTable dtTable = DbHelper.Query("select * from " + ConfigSetting._AU + ".dbo.sj_registerinfo_bind where yhid='" + SafeSql(yh_yhid) + "' and userid='" + SafeSql(yh_userid) + "' and userid_dyb='gqaq' and zt=0").Tables[0];
                dtTable.Dispose();
                if (dtTable.Rows.Count > 0)
                {
                    string gq_guid = dtTable.Rows[0]["bind_userid"].ToString();
                    string gq_yhid = dtTable.Rows[0]["bz"].ToString();
                    // Automatic login sends just the stored service yhid and employee guid; mbid,
                    // gh and lxdh go as empty strings.
                    JObject gqObjresult = ObjGQAQLOGIN(gq_yhid,"","","",gq_guid);
                    _p.code = StatusCode._ok;
                    _p.msg = "身份验证成功";
                    _p.result = gqObjresult;
                }
                else
                {
                    _p.msg = "未绑定有效的身份信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p); ;
        }

        public string GQAQREQUEST()
        {
            try
            {
                JObject jsonInfo = JObject.Parse(_p.bodyinfo);
                // action is appended to the service base address as a path, e.g. "a/b" posts to
                // base plus "a/b". postdata is sent as the raw body text without being parsed.
                string ac = jsonInfo["action"] == null ? string.Empty : jsonInfo["action"].ToString();
                string pd = jsonInfo["postdata"] == null ? string.Empty : jsonInfo["postdata"].ToString();
                if (!string.IsNullOrEmpty(ac))
                {
                    HttpWebResponse response = _httphelper.HttpSend("http://gqaq-platform.example/" + ac, "POST", null, pd);
                    string objresponse = HttpHelper.CoreHepler.GetResponseString(response);
                    // The reply must be a JSON object, otherwise JObject.Parse throws and the
                    // catch reports it. The object is returned unchanged as the result.
                    ObjResult = JObject.Parse(objresponse);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据请求完成";
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "无效的请求参数【action】";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p); ;
        }

        /// <summary>知识库保存
        /// 
        /// </summary>
        /// <param name="hr"></param>
        /// <returns></returns>
        public static string zskSave(Microsoft.AspNetCore.Http.HttpRequest hr)
        {
            // Static, and no login is checked. code starts at _error with an empty msg, and an
            // empty msg after validation is the signal to save.
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            try
            {
                JObject jsonInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
                string zsid = jsonInfo["zsid"] == null ? string.Empty : jsonInfo["zsid"].ToString();
                // Knowledge records live under the fixed yhid and dwid "000000". When a zsid is
                // sent but not found, the new record keeps that zsid instead of a new GUID.
                dm_zsk model = bDmzsk.GetModel("000000", zsid);
                bool bAdd = false;
                if (model == null)
                {
                    model = new dm_zsk();
                    model.yhid = "000000";
                    model.zsid = string.IsNullOrEmpty(zsid) ? Guid.NewGuid().ToString("N") : zsid;
                    model.ty = false;
                    model.dwid = "000000";
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.cjr = jsonInfo["cjr"] == null ? string.Empty : jsonInfo["cjr"].ToString();
                    model.cjrid = jsonInfo["cjrid"] == null ? string.Empty : jsonInfo["cjrid"].ToString();
                    // Numbers a new record after the current maximum xh for that yhid and dwid,
                    // e.g. a max of 7 gives 8. A null from GetSingle starts numbering at 1.
                    object objnum = DbHelper.GetSingle("select max(xh) as num from " + ConfigSetting._HT + ".dbo.dm_zsk where yhid='" + model.yhid + "' and dwid='" + model.dwid + "'");
                    if (objnum == null)
                    {
                        model.xh = 1;
                    }
                    else
                    {
                        int index = Convert.ToInt32(objnum);
                        model.xh = index + 1;
                    }
                    bAdd = true;
                }
                // A field changes only when its key is present, so an update can send just the
                // fields it changes, and the others keep their stored values.
                model.title = jsonInfo["title"] == null ? model.title : Convert.ToString(jsonInfo["title"]);
                model.description = jsonInfo["description"] == null ? model.description : Convert.ToString(jsonInfo["description"]);
                model.groupid = jsonInfo["groupid"] == null ? model.groupid : Convert.ToString(jsonInfo["groupid"]);
                // groupname is copied from the group record when it exists. If it does not,
                // groupname stays as it was, and the check further down rejects a new record.
                if (!string.IsNullOrEmpty(model.groupid))
                {
                    dm_zsk_group gmodel = bDmzskgroup.GetModel(model.yhid, model.groupid);
                    if (gmodel != null)
                    {
                        model.groupname = gmodel.groupname;
                    }
                }
                // code is recomputed from title on every save, so it always follows the current
                // title.
                model.code = Tools.GetChineseSpell(model.title);
                model.badge = jsonInfo["badge"] == null ? model.badge : Convert.ToString(jsonInfo["badge"]);
                model.liststyle = jsonInfo["liststyle"] == null ? model.liststyle : Convert.ToString(jsonInfo["liststyle"]);
                // Chinese semicolons, ASCII commas and Chinese commas all become ";", e.g.
                // "a，b,c；d" becomes "a;b;c;d". xqph below gets the same normalization.
                model.keywords = jsonInfo["keywords"] == null ? model.keywords : Convert.ToString(jsonInfo["keywords"]).Replace("；", ";").Replace(",", ";").Replace("，", ";");
                model.author = jsonInfo["author"] == null ? model.author : Convert.ToString(jsonInfo["author"]);
                model.tags = jsonInfo["tags"] == null ? model.tags : Convert.ToString(jsonInfo["tags"]);
                model.tags_id = jsonInfo["tags_id"] == null ? model.tags_id : Convert.ToString(jsonInfo["tags_id"]);
                if (!string.IsNullOrEmpty(model.tags_id))
                {
                    // When tags_id matches a tag type, its name replaces any tags text from the
                    // body and its pid is stored as tags_pid.
                    dm_zsk_tagtype tmodel = bDmzsktagtype.GetModel("000000", model.tags_id);
                    if (tmodel != null)
                    {
                        model.tags = tmodel.mc;
                        model.tags_pid = tmodel.pid;
                    }
                }
                model.xqph = jsonInfo["xqph"] == null ? model.xqph : Convert.ToString(jsonInfo["xqph"]).Replace("；", ";").Replace(",", ";").Replace("，", ";");
                // publistime becomes the current time whenever the key is missing or empty,
                // including on updates, so an update that omits it resets the publish time.
                model.publistime = jsonInfo["publistime"] != null && !string.IsNullOrEmpty(jsonInfo["publistime"].ToString()) ? Convert.ToDateTime(jsonInfo["publistime"].ToString()) : DateTime.Now;
                model.sfyc = jsonInfo["sfyc"] == null || string.IsNullOrEmpty(jsonInfo["sfyc"].ToString()) ? model.sfyc : Convert.ToBoolean(jsonInfo["sfyc"]);
                // yc_author is read only when sfyc is false, and the validation below requires it
                // in that case.
                if (!model.sfyc)
                {
                    model.yc_author = jsonInfo["yc_author"] == null ? model.yc_author : Convert.ToString(jsonInfo["yc_author"]);
                }
                model.bz = jsonInfo["bz"] == null ? model.bz : Convert.ToString(jsonInfo["bz"]);
                model.last_modified = DateTime.Now;

                // The rules run in order and only the first failure sets msg; for example, a
                // record missing both title and description reports only the title.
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
                    _p.msg = "已停用数据不能变更";
                }
                else if (!string.IsNullOrEmpty(model.groupid) && string.IsNullOrEmpty(model.groupname))
                {
                    _p.msg = "无效的文章系列信息";
                }
                else
                {
                    // Rejects a title already used by another record of the same yhid and dwid;
                    // excluding its own zsid lets a record be saved again unchanged.
                    List<dm_zsk> modelList = bDmzsk.GetModelFilter(model.yhid, " and title='" + SafeSql(model.title) + "' and dwid='" + SafeSql(model.dwid) + "' and zsid<>'" + SafeSql(model.zsid) + "'");
                    if (modelList.Count > 0)
                    {
                        _p.msg = "已有相同名称的标题存在";
                    }
                }
                // Add or Update runs only when no rule set msg, and bAdd decides which one based
                // on whether the record was found.
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (bAdd)
                    {
                        bDmzsk.Add(model);
                    }
                    else
                    {
                        bDmzsk.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>知识库状态数据保存（封面或封面状态）
        /// 
        /// </summary>
        /// <param name="hr"></param>
        /// <returns></returns>
        public static string zskState(Microsoft.AspNetCore.Http.HttpRequest hr)
        {
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            try
            {
                JObject jsonInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
                string zsid = jsonInfo["zsid"] == null ? string.Empty : jsonInfo["zsid"].ToString();
                string type = jsonInfo["type"] == null ? string.Empty : jsonInfo["type"].ToString();
                // The record is looked up under the fixed yhid "000000". type is read but does not
                // affect anything below.
                dm_zsk model = bDmzsk.GetModel("000000", zsid);
                if (model != null)
                {
                    string imgBase = jsonInfo["imgBase"] == null ? string.Empty : jsonInfo["imgBase"].ToString();
                    // Saves the base64 image under the ZSK folder, named by zsid, and replaces
                    // viewimgurl with the returned path.
                    string thum_src = ImageHelper.Base64toHttpUrl(hr, imgBase, model.zsid, "ZSK");
                    model.viewimgurl = thum_src;
                    model.last_modified = DateTime.Now;
                    bDmzsk.Update(model);
                    _p.code = StatusCode._ok;
                    _p.msg = "图片上传完成";
                }
                else
                {
                    _p.msg = "无效的知识库信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>知识库状态数据保存（音频，视频，文档，图片）
        /// 
        /// </summary>
        /// <param name="hr"></param>
        /// <returns></returns>
        public static string zskInfoState(Microsoft.AspNetCore.Http.HttpRequest hr)
        {
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            try
            {
                JObject jsonInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
                string zsid = jsonInfo["zsid"] == null ? string.Empty : jsonInfo["zsid"].ToString();
                string sjid = jsonInfo["sjid"] == null ? string.Empty : jsonInfo["sjid"].ToString();
                string type = jsonInfo["type"] == null ? string.Empty : jsonInfo["type"].ToString();
                dm_zsk model = bDmzsk.GetModel("000000", zsid);
                if (model != null)
                {
                    // An sjid that is not found creates a new entry with a fresh GUID, so the sjid
                    // sent by the client is not reused.
                    dm_zsk_info info = bDmzskinfo.GetModel(model.yhid, sjid);
                    bool bAdd = false;
                    if (info == null)
                    {
                        info = new dm_zsk_info();
                        info.yhid = model.yhid;
                        info.sjid = Guid.NewGuid().ToString("N");
                        info.zsid = model.zsid;
                        info.zt = 0;
                        // Entry numbers run per knowledge record, e.g. existing entries up to xh 3
                        // give the new one xh 4.
                        object objnum = DbHelper.GetSingle("select max(xh) as num from " + ConfigSetting._HT + ".dbo.dm_zsk_info where yhid='" + model.yhid + "' and zsid='" + model.zsid + "'");
                        if (objnum == null)
                        {
                            info.xh = 1;
                        }
                        else
                        {
                            int index = Convert.ToInt32(objnum);
                            info.xh = index + 1;
                        }
                        bAdd = true;
                    }
                    // As in zskSave, only the keys present overwrite the stored values, and an
                    // update can change any subset of them.
                    info.infotype = jsonInfo["infotype"] == null ? info.infotype : Convert.ToString(jsonInfo["infotype"]);
                    info.pinfo = jsonInfo["pinfo"] == null ? info.pinfo : Convert.ToString(jsonInfo["pinfo"]);
                    info.info = jsonInfo["info"] == null ? info.info : Convert.ToString(jsonInfo["info"]);
                    info.bz = jsonInfo["bz"] == null ? info.bz : Convert.ToString(jsonInfo["bz"]);
                    info.last_modified = DateTime.Now;
                    if (bAdd)
                    {
                        bDmzskinfo.Add(info);
                    }
                    else
                    {
                        bDmzskinfo.Update(info);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "内容提交完成";
                }
                else
                {
                    _p.msg = "无效的知识库内容";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>视频文件上传
        /// 
        /// </summary>
        /// <param name="file"></param>
        /// <param name="Request"></param>
        /// <returns></returns>
        public async static Task<string> zskFileUpload(Microsoft.AspNetCore.Http.IFormFile file, Microsoft.AspNetCore.Http.HttpRequest Request)
        {
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            try
            {
                // The file is checked before authentication, so an empty upload is rejected
                // without a login check.
                if (file == null || file.Length == 0)
                {
                    _p.msg = "没有接收到文件";
                }
                else
                {
                    string root = "files";
                    string zsid = Request.Form["zsid"];
                    string sjid = Request.Form["sjid"];
                    string type = Request.Form["type"];
                    // _p is replaced by the authentication result, and the code and msg set
                    // afterwards go on that object. Unlike the other knowledge handlers, the
                    // record is looked up under the caller's own yhid.
                    _p = AuthCheck.loginAuthorCheck(Request);
                    string yhid = _p.author.yhid;
                    string dwid = _p.author.dwid;
                    string folder = "ZSK";
                    dm_zsk model = bDmzsk.GetModel(yhid, zsid);
                    if (model != null)
                    {
                        // Only records belonging to the caller's own unit can receive attachments.
                        if (model.dwid != dwid)
                        {
                            _p.msg = "非本单位数据不能操作";
                        }
                        else
                        {
                            dm_zsk_info info = bDmzskinfo.GetModel(model.yhid, sjid);
                            bool bAdd = false;
                            if (info == null)
                            {
                                info = new dm_zsk_info();
                                info.yhid = model.yhid;
                                info.sjid = Guid.NewGuid().ToString("N");
                                info.zsid = model.zsid;
                                info.zt = 0;
                                object objnum = DbHelper.GetSingle("select max(xh) as num from " + ConfigSetting._HT + ".dbo.dm_zsk_info where yhid='" + model.yhid + "' and zsid='" + model.zsid + "'");
                                if (objnum == null)
                                {
                                    info.xh = 1;
                                }
                                else
                                {
                                    int index = Convert.ToInt32(objnum);
                                    info.xh = index + 1;
                                }
                                bAdd = true;
                            }
                            // infotype changes only when the form sends a non-empty value;
                            // otherwise the stored type is kept.
                            info.infotype = string.IsNullOrEmpty(Request.Form["infotype"]) ? info.infotype : Convert.ToString(Request.Form["infotype"]);
                            //保存附件到本地
                            JObject ObjData = await ywAction.FileUploadSave(Request, file, root, DateTime.Now.ToString("yyyyMMdd") + "_" + info.sjid, folder);
                            // The returned url becomes the entry's info and the size goes into bz.
                            // Either one is stored as an empty string when FileUploadSave does not
                            // supply it.
                            info.info = ObjData["url"] == null ? String.Empty : ObjData["url"].ToString();
                            info.bz = ObjData["size"] == null ? String.Empty : ObjData["size"].ToString();
                            info.last_modified = DateTime.Now;
                            if (bAdd)
                            {
                                bDmzskinfo.Add(info);
                            }
                            else
                            {
                                bDmzskinfo.Update(info);
                            }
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
        /// <summary>知识库组列表
        /// 
        /// </summary>
        /// <returns></returns>
        public static string zskGroupList()
        {
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            try
            {
                // Lists every active group under the fixed yhid and dwid "000000", in no set
                // order.
                JArray arrResult = DbHelper.QueryArr("select groupid,groupname,totalnum,groupinfo,bz from " + ConfigSetting._HT + ".dbo.dm_zsk_group where zt=0 and yhid='000000' and dwid='000000'");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = arrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>知识库组保存
        /// 
        /// </summary>
        /// <param name="hr"></param>
        /// <returns></returns>
        public static string zskGroupState(Microsoft.AspNetCore.Http.HttpRequest hr)
        {
            defaultParame _p = new defaultParame();
            _p.code = StatusCode._error;
            _p.msg = string.Empty;
            JObject ObjResult = new JObject();
            try
            {
                JObject jsonInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
                string groupid = jsonInfo["groupid"] == null ? string.Empty : jsonInfo["groupid"].ToString();
                string type = jsonInfo["type"] == null ? string.Empty : jsonInfo["type"].ToString();
                // An unknown groupid always creates a new group with a fresh GUID; the id sent by
                // the client is not kept.
                dm_zsk_group model = bDmzskgroup.GetModel("000000", groupid);
                bool bAdd = false;
                if (model == null)
                {
                    model = new dm_zsk_group();
                    model.yhid = "000000";
                    model.groupid = Guid.NewGuid().ToString("N");
                    model.dwid = "000000";
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.cjr = jsonInfo["cjr"] == null ? model.groupname : Convert.ToString(jsonInfo["cjr"]);
                    model.cjrid = jsonInfo["cjrid"] == null ? model.groupname : Convert.ToString(jsonInfo["cjrid"]);
                    model.last_modified = DateTime.Now;
                    bAdd = true;
                }
                model.groupname = jsonInfo["groupname"] == null ? model.groupname : Convert.ToString(jsonInfo["groupname"]);
                // totalnum keeps its old value when the key is missing or empty; "12" becomes 12,
                // and a non-numeric value throws and is reported through msg.
                model.totalnum = jsonInfo["totalnum"] == null || string.IsNullOrEmpty(jsonInfo["totalnum"].ToString()) ? model.totalnum : Convert.ToInt32(jsonInfo["totalnum"]);
                model.groupinfo = jsonInfo["groupinfo"] == null ? model.groupinfo : Convert.ToString(jsonInfo["groupinfo"]);
                model.bz = jsonInfo["bz"] == null ? model.bz : Convert.ToString(jsonInfo["bz"]);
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
                    // Group names must be unique within the fixed tenant and unit; the current
                    // groupid is excluded, so renaming a group to its own name passes.
                    List<dm_zsk_group> modelList = bDmzskgroup.GetModelFilter("000000", " and yhid='000000' and dwid='000000' and groupname='" + SafeSql(model.groupname) + "' and groupid<>'" + SafeSql(model.groupid) + "'");
                    if (modelList.Count > 0)
                    {
                        _p.msg = "已有相同的名称存在";
                    }
                }
                // As in zskSave, the group is saved only when every check left msg empty.
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (bAdd)
                    {
                        bDmzskgroup.Add(model);
                    }
                    else
                    {
                        bDmzskgroup.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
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
