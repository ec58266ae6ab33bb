/*
 * Starts the application in-process through WebApplicationFactory on a new, empty data folder,
 * after starting the GqaqPlatform app on a free local port and pointing http_proxy at it. Post and
 * Ok send JSON with an optional bearer token and parse the answer. Login, NewTenant and
 * LicensedTenant build on each other: register, sign in, create a user group, then have the admin
 * account license apps for that group. One instance serves the whole "app" collection, so its
 * tests share one database and one data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dmglAPI.Tests
{
    /// <summary>
    /// 程序本身（进程内），空数据目录启动；工器安全平台替身在本机端口上，经 http_proxy 访问
    /// </summary>
    public class AppFixture : IDisposable
    {
        public const string AdminAccount = "18800000000";
        public const string AdminPassword = "Abcd1234";

        /// <summary>
        /// A new Guid per fixture gives each run its own folder. It is handed to the application as
        /// its DataRoot setting, and tests read the files written there, such as uploads and
        /// HKISAPI/device.json.
        /// </summary>
        public readonly string DataRoot = Path.Combine(Path.GetTempPath(), "dmgl-tests-" + Guid.NewGuid().ToString("N"));
        readonly WebApplication gqaq;
        readonly WebApplicationFactory<Program> factory;
        public readonly HttpClient Client;

        public AppFixture()
        {
            gqaq = GqaqPlatform.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            gqaq.StartAsync().GetAwaiter().GetResult();
            // This is set before the application is built, so its outgoing requests that use the
            // default proxy reach the GqaqPlatform app.
            Environment.SetEnvironmentVariable("http_proxy", gqaq.Urls.First());
            factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("DataRoot", DataRoot));
            Client = factory.CreateClient();
        }

        public async Task<JObject> Post(string path, object body, string token = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = new StringContent(body is string s ? s : JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json")
            };
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            HttpResponseMessage response = await Client.SendAsync(request);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>调用动作，断言成功并返回result</summary>
        public async Task<JToken> Ok(string path, object body, string token)
        {
            JObject answer = await Post(path, body, token);
            Assert.True((string)answer["code"] == "200", path + ": " + answer["msg"]);
            return answer["result"];
        }

        public async Task<string> Login(string account, string password)
        {
            JObject answer = await Post("/signin/login", new { account, password });
            // A failed login has no result object, so null comes back instead of a token.
            return answer["result"] is JObject result ? (string)result["token"] : null;
        }

        public Task<string> Admin()
        {
            return Login(AdminAccount, AdminPassword);
        }

        /// <summary>新用户注册、登录并首次进入建立用户组，返回登录令牌</summary>
        public async Task<string> NewTenant(string yhzfl = "教育")
        {
            string phone = "139" + new Random().Next(10000000, 99999999);
            await Post("/signin/register", new { phone, name = "管理员", password = "Abc12345" });
            string token = await Login(phone, "Abc12345");
            await Ok("/api/userAction/yhzSave", new { yhzmc = "租户" + phone, yhzfl, yhzlx = "学校", fzr = "管理员", fzr_dh = phone }, token);
            // This logs in a second time. The login takes dwid from the operator row in
            // dm_qxgl_czy when one exists, and from the registration row otherwise. It also
            // deletes that operator's cached _pridic dictionaries, so the new token carries the
            // state after yhzSave.
            return await Login(phone, "Abc12345");
        }

        /// <summary>新用户组，平台运维人员为其注册应用（默认基础管理100和智慧教育200）</summary>
        public async Task<string> LicensedTenant(params string[] apps)
        {
            string token = await NewTenant();
            string yhid = (string)(await Ok("/api/userAction/yhzInfo", new { }, token))["yhid"];
            await Ok("/api/ywAction/xlhSave", new { yhid, zds = 5, yxq = DateTime.Now.AddMonths(6), yylist = apps.Length > 0 ? apps : new[] { "100", "200" } }, await Admin());
            return token;
        }

        /// <summary>直接执行SQL（无维护作业的数据，如人脸设备）</summary>
        public int Sql(string sql)
        {
            return DBCore.DbHelper.ExecuteSql(sql);
        }

        public void Dispose()
        {
            Client.Dispose();
            factory.Dispose();
            gqaq.StopAsync().GetAwaiter().GetResult();
            // The device code writes HKISAPI/device.json relative to the working directory, and
            // tests find that file under DataRoot. So the working directory lies inside the folder
            // and is moved out before the recursive delete.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(DataRoot, true);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
