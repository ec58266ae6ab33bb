/*
 * End-to-end checks of the API's entry rules, run through the shared AppFixture. A newly
 * registered tenant can read and rename its own yhz record. Missing or unrecognised tokens get a
 * JSON envelope with code "500" instead of an HTTP error, while unrouted paths get a real 404. An
 * unlicensed tenant is refused permission-guarded saves until a licensed tenant makes the same
 * call, and a wrong password yields no token.
 */
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dmglAPI.Tests
{
    /// <summary>
    /// xUnit supplies the "app" collection's AppFixture through the constructor, and test classes
    /// in one collection do not run in parallel with each other.
    /// </summary>
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task NewUserRegistersSignsInAndCreatesTenant()
        {
            string token = await app.NewTenant();
            JToken yhz = await app.Ok("/api/userAction/yhzInfo", new { }, token);
            // StartsWith rather than Equal, so only the prefix of the generated yhzmc is pinned.
            Assert.StartsWith("租户139", (string)yhz["yhzmc"]);
            JObject again = await app.Post("/api/userAction/yhzSave", new { yhzmc = "改名" }, token);
            Assert.Equal("数据提交完成", (string)again["msg"]);
        }

        [Fact]
        public async Task RequestWithoutOrWithUnknownTokenGetsEnvelope()
        {
            // With no token the failure still arrives as a JSON body, so code and msg are read
            // instead of the HTTP status.
            JObject none = await app.Post("/api/userAction/yhzInfo", new { });
            Assert.Equal("500", (string)none["code"]);
            Assert.False(string.IsNullOrEmpty((string)none["msg"]));
            JObject unknown = await app.Post("/api/ywAction/gdSearch", new { }, "no-such-token");
            Assert.Equal("500", (string)unknown["code"]);
            await app.Ok("/api/dataInit/priDicLoad", new { }, await app.Admin());
            // After the admin's priDicLoad, a direct GET of this STORE path must still be a 404.
            Assert.Equal(HttpStatusCode.NotFound, (await app.Client.GetAsync("/STORE/DWDM_CODE_000000.json")).StatusCode);
        }

        [Fact]
        public async Task UnknownActionIsNotFound()
        {
            // Each path is posted with no body; all three must fail at routing with 404, not with
            // an envelope.
            Assert.Equal(HttpStatusCode.NotFound, (await app.Client.PostAsync("/api/userAction/nothing", null)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await app.Client.PostAsync("/api/userAction/gxdwList", null)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await app.Client.PostAsync("/api/Program/Main", null)).StatusCode);
        }

        [Fact]
        public async Task TenantIsLimitedToItsAppsUntilLicensed()
        {
            string token = await app.NewTenant();
            JObject platform = await app.Post("/api/ywAction/zyySave", new { yyid = "300", yymc = "x", icon = "i", yysm = "s", url = "u" }, token);
            // The refusal text names the permission that was checked, so Contains pins which guard
            // fired.
            Assert.Contains("bz_yydm.permit", (string)platform["msg"]);
            JObject school = await app.Post("/api/userAction/lbSave", new { lbmc = "量表" }, token);
            Assert.Contains("dm_lb", (string)school["msg"]);
            string licensed = await app.LicensedTenant();
            JObject after = await app.Post("/api/userAction/lbSave", new { lbmc = "量表" }, licensed);
            // Only the absence of the permission text is required here, not a successful save.
            Assert.DoesNotContain("操作权限", (string)after["msg"]);
        }

        [Fact]
        public async Task WrongPasswordGetsNoToken()
        {
            // Login yields null rather than throwing when the password doesn't match.
            Assert.Null(await app.Login(AppFixture.AdminAccount, "wrong"));
        }
    }
}
