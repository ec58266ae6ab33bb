// Stand-in for the 工器安全 platform (http://gqaq-platform.example/...): not production code.
// The main program reaches it through http_proxy, so requests arrive in proxy form; routing uses the path only.
// It answers apiGetuserlist and apiClientlogin from the clients, users and employees in gqaq-data.json, and any
// other path with its 404 envelope.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace GqaqPlatform
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gqaq-data.json")));
            app.MapPost("/pjsapi/ajom/apiGetuserlist", context => Answer(context, body => Userlist(data, body)));
            app.MapPost("/pjsapi/ajom/apiClientlogin", context => Answer(context, body => Clientlogin(data, body)));
            app.MapPost("/{**action}", context => Answer(context, body => Fail(404, "接口不存在：" + context.Request.RouteValues["action"])));
            return app;
        }

        static async Task Answer(HttpContext context, Func<JObject, JObject> action)
        {
            string text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            JObject back;
            try
            {
                back = action(string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text));
            }
            catch (Newtonsoft.Json.JsonException)
            {
                back = Fail(400, "请求参数格式错误");
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(back.ToString(Newtonsoft.Json.Formatting.None));
        }

        static JObject Fail(int statusCode, string message)
        {
            return new JObject { { "statusCode", statusCode }, { "message", message } };
        }

        static JObject Ok(JObject data)
        {
            return new JObject { { "statusCode", 200 }, { "message", "操作成功" }, { "data", data } };
        }

        static string Str(JObject jo, string name)
        {
            return jo[name] == null ? string.Empty : jo[name].ToString().Trim();
        }

        /// <summary>终端（mac + mbid）上登记的用户</summary>
        static JObject Userlist(JObject data, JObject body)
        {
            string mac = Str(body, "mac");
            string mbid = Str(body, "mbid");
            if (mac == string.Empty || mbid == string.Empty)
            {
                return Fail(400, "终端标识(mac)和终端编号(mbid)不能为空");
            }
            JToken client = data["clients"].FirstOrDefault(c => string.Equals((string)c["mac"], mac, StringComparison.OrdinalIgnoreCase) && (string)c["mbid"] == mbid);
            if (client == null)
            {
                return Fail(404, "终端未注册");
            }
            JArray users = new JArray(data["users"].Where(u => client["yhids"].Any(y => (string)y == (string)u["yhid"])));
            return Ok(new JObject { { "oYhdm", users }, { "totalCount", users.Count } });
        }

        /// <summary>员工身份验证：按员工GUID，或按用户ID + 工号/联系电话</summary>
        static JObject Clientlogin(JObject data, JObject body)
        {
            string yhid = Str(body, "yhid");
            string mbid = Str(body, "mbid");
            string gh = Str(body, "gh");
            string lxdh = Str(body, "lxdh");
            string yguid = Str(body, "yguid");
            JToken user = data["users"].FirstOrDefault(u => (string)u["yhid"] == yhid);
            if (user == null)
            {
                return Fail(404, "用户不存在");
            }
            if (mbid != string.Empty && !data["clients"].Any(c => (string)c["mbid"] == mbid && c["yhids"].Any(y => (string)y == yhid)))
            {
                return Fail(403, "终端未授权该用户");
            }
            if (yguid == string.Empty && gh == string.Empty && lxdh == string.Empty)
            {
                return Fail(400, "工号或联系电话不能为空");
            }
            JToken emp = data["employees"].FirstOrDefault(e => (string)e["yhid"] == yhid
                && (yguid != string.Empty ? (string)e["EmployeeGuid"] == yguid
                    : (gh == string.Empty || (string)e["EmployeeSn"] == gh) && (lxdh == string.Empty || (string)e["EmployeeMobilePhone"] == lxdh)));
            if (emp == null)
            {
                return Fail(404, "员工身份验证失败，未找到对应的员工信息");
            }
            JObject ygdm = new JObject
            {
                { "EmployeeGuid", emp["EmployeeGuid"] },
                { "EmployeeSn", emp["EmployeeSn"] },
                { "EmployeeName", emp["EmployeeName"] },
                { "CompanyName", user["yhmc"] },
                { "EmployeeMobilePhone", emp["EmployeeMobilePhone"] },
                { "po", emp["po"] }
            };
            return Ok(new JObject { { "oYgdm", new JArray(ygdm) }, { "totalCount", 1 } });
        }
    }
}
