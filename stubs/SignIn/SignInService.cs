// Stand-in for the separate sign-in service (account registration and login): not production code.
// It registers accounts in sj_registerinfo and issues the token that AuthHelper.AuthCheck.loginAuthorCheck
// accepts: Redis key "dmgl_token:" + token holding the author JSON {yhid,userid,dwid}, valid 24 hours. A new token
// removes the operator's cached business dictionaries (Redis key czyid + "_pridic"), so a sign-in starts fresh.
using System;
using System.Data;
using System.IO;
using DBCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;
using OtherHelper;
using SMHelper;

namespace SignIn
{
    public static class SignInService
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/signin/register", context => Answer(context, register));
            app.MapPost("/signin/login", context => Answer(context, login));
        }

        static async System.Threading.Tasks.Task Answer(HttpContext context, Func<string, string> action)
        {
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(action(body));
        }

        static string sqlStr(string v)
        {
            return v == null ? string.Empty : v.Replace("'", "''");
        }

        static string Value(JObject jo, string name)
        {
            return jo[name] == null ? string.Empty : jo[name].ToString().Trim();
        }

        /// <summary>注册：手机号或邮箱 + 密码</summary>
        static string register(string body)
        {
            defaultParame _p = new defaultParame();
            try
            {
                JObject jo = JObject.Parse(string.IsNullOrEmpty(body) ? "{}" : body);
                string phone = Value(jo, "phone");
                string email = Value(jo, "email");
                string name = Value(jo, "name");
                string password = jo["password"] == null ? string.Empty : jo["password"].ToString();
                if (string.IsNullOrEmpty(phone) && string.IsNullOrEmpty(email))
                {
                    _p.msg = "手机号或邮箱不能为空";
                }
                else if (string.IsNullOrEmpty(password))
                {
                    _p.msg = "密码不能为空";
                }
                else
                {
                    string where = string.IsNullOrEmpty(phone) ? "useremail='" + sqlStr(email) + "'"
                        : string.IsNullOrEmpty(email) ? "userphone='" + sqlStr(phone) + "'"
                        : "(userphone='" + sqlStr(phone) + "' or useremail='" + sqlStr(email) + "')";
                    object exists = DbHelper.GetSingle("select count(1) from " + ConfigSetting._AU + ".dbo.sj_registerinfo where zt=0 and " + where);
                    if (Convert.ToInt32(exists) > 0)
                    {
                        _p.msg = "该账号已注册";
                    }
                    else
                    {
                        string yhid = Tools.GetTableid();
                        string userid = Tools.GetTableid();
                        string mm = SMCore.Encrypt(SMCore._t2, password);
                        DbHelper.ExecuteSql("insert into " + ConfigSetting._AU + ".dbo.sj_registerinfo values ('" + yhid + "','" + userid + "','" + sqlStr(phone) + "','" + sqlStr(email) + "','注册用户','" + sqlStr(name) + "','" + sqlStr(mm) + "','False',NULL,'','自助注册','0',getdate(),getdate())");
                        _p.code = StatusCode._ok;
                        _p.msg = "注册成功";
                        _p.result = new JObject { { "yhid", yhid }, { "userid", userid } };
                    }
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message;
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>登录：账号（手机号或邮箱）+ 密码，成功发放令牌</summary>
        static string login(string body)
        {
            defaultParame _p = new defaultParame();
            try
            {
                JObject jo = JObject.Parse(string.IsNullOrEmpty(body) ? "{}" : body);
                string account = Value(jo, "account");
                string password = jo["password"] == null ? string.Empty : jo["password"].ToString();
                if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(password))
                {
                    _p.msg = "账号和密码不能为空";
                }
                else
                {
                    string mm = SMCore.Encrypt(SMCore._t2, password);
                    DataTable dt = DbHelper.Query("select top 1 yhid,userid,dwid from " + ConfigSetting._AU + ".dbo.sj_registerinfo where ty=0 and zt=0 and (userphone='" + sqlStr(account) + "' or useremail='" + sqlStr(account) + "') and userpassword='" + sqlStr(mm) + "' order by cjrq asc").Tables[0];
                    dt.Dispose();
                    if (dt.Rows.Count == 0)
                    {
                        _p.msg = "账号或密码错误";
                    }
                    else
                    {
                        string yhid = dt.Rows[0]["yhid"].ToString();
                        string userid = dt.Rows[0]["userid"].ToString();
                        DataTable czy = DbHelper.Query("select top 1 dwid,czyid from " + ConfigSetting._US + ".dbo.dm_qxgl_czy where yhid='" + sqlStr(yhid) + "' and userid='" + sqlStr(userid) + "' and zt=0").Tables[0];
                        string dwid = czy.Rows.Count == 0 ? dt.Rows[0]["dwid"].ToString() : czy.Rows[0]["dwid"].ToString();
                        if (czy.Rows.Count > 0)
                        {
                            RedisHelper.Db.KeyDelete(czy.Rows[0]["czyid"] + "_pridic");
                        }
                        string token = Guid.NewGuid().ToString("N");
                        JObject author = new JObject { { "yhid", yhid }, { "userid", userid }, { "dwid", dwid } };
                        RedisHelper.Db.StringSet("dmgl_token:" + token, author.ToString(Newtonsoft.Json.Formatting.None), TimeSpan.FromHours(24));
                        _p.code = StatusCode._ok;
                        _p.msg = "登录成功";
                        _p.result = new JObject { { "token", token }, { "yhid", yhid }, { "userid", userid }, { "dwid", dwid } };
                    }
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message;
            }
            return Tools.HttpBackObj(_p);
        }
    }
}
