/*
 * End-to-end tests that drive the HTTP API through the shared AppFixture client and assert on the
 * JSON it returns. Each test creates its own records with a random suffix, then walks them through
 * validation rejections, saves, listings, state changes and deletion. Later calls reuse ids read
 * from earlier responses, so the steps inside a test must keep their order. Msg, Upload, Fetch and
 * NewProduct wrap the request shapes the tests repeat: a message-only post, a multipart upload, a
 * byte download of a returned address, and creating a product and finding its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dmglAPI.Tests
{
    /// <summary>
    /// The xUnit collection attribute puts this class in the "app" collection, so its tests do not
    /// run in parallel with other test classes in that collection.
    /// </summary>
    [Collection("app")]
    public class PlatformConfigTests
    {
        readonly AppFixture app;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own suffix: the
        /// "N" format gives 32 hex digits with no hyphens, and the first six are kept. Appending
        /// the suffix to names keeps repeated runs clear of the duplicate-name checks that the
        /// tests also assert.
        /// </summary>
        readonly string n = Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// Image bytes shared by every test. They are used as upload content and compared byte for
        /// byte with what is fetched back from the returned address.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        public PlatformConfigTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Reads only the "msg" field of the posted response. A missing field casts to null, so an
        /// assertion on the expected text then fails instead of throwing here.
        /// </summary>
        async Task<string> Msg(string path, object body, string token = null)
        {
            return (string)(await app.Post(path, body, token))["msg"];
        }

        /// <summary>
        /// Posts a multipart form whose file part is named "file", plus one string part per form
        /// entry. The response body is parsed whatever the status code, so rejection messages can
        /// be asserted like successes.
        /// </summary>
        async Task<JObject> Upload(string path, string fileName, byte[] content, Dictionary<string, string> form = null, string token = null)
        {
            MultipartFormDataContent data = new MultipartFormDataContent();
            data.Add(new ByteArrayContent(content), "file", fileName);
            // A null form becomes an empty dictionary, so only the file part is sent.
            foreach (KeyValuePair<string, string> field in form ?? new Dictionary<string, string>())
            {
                data.Add(new StringContent(field.Value), field.Key);
            }
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, path) { Content = data };
            // With no token, no Authorization header is sent; the tests use this to get the
            // not-signed-in message.
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return JObject.Parse(await (await app.Client.SendAsync(request)).Content.ReadAsStringAsync());
        }

        async Task<byte[]> Fetch(string url)
        {
            return await app.Client.GetByteArrayAsync(url.StartsWith("http") ? new Uri(url).PathAndQuery : "/" + url);
        }

        async Task<string> NewProduct(string admin)
        {
            // The product name carries the test suffix so that the search below can single it out.
            string cpmc = "产品" + n;
            await app.Ok("/api/ywAction/cpxxSave", new { cpmc, cpsm = "说明", cpjg = "BS", yyms = "SaaS" }, admin);
            // Single throws if no product, or more than one, has this name, so the name must be
            // unique among all products returned by the search.
            return (string)(await app.Ok("/api/ywAction/cpxxSearch", new { }, admin)).Single(p => (string)p["cpmc"] == cpmc)["cpid"];
        }

        [Fact]
        public async Task MenuIsAddedUnderItsGroupDisabledAndDeleted()
        {
            string admin = await app.Admin();
            string jc = "菜单" + n;
            // Each of these three saves breaks one field (an unknown dxdm, a czfs value the API
            // rejects, an unknown yyid) and expects the matching message.
            Assert.Equal("无效的操作对象代码,请确定代码有效或唯一", await Msg("/api/ywAction/menusSave", new { cdid_f = "90001", yyid = "900", jc, dxdm = "no_such", czfs = "browse", url = "/yw/x", isParent = true }, admin));
            Assert.Equal("无效或不唯一的操作方式", await Msg("/api/ywAction/menusSave", new { cdid_f = "90001", yyid = "900", jc, dxdm = "dm_zsk", czfs = "permit", url = "/yw/x", isParent = true }, admin));
            Assert.Equal("请选择有效的应用信息", await Msg("/api/ywAction/menusSave", new { cdid_f = "90001", yyid = "999", jc, dxdm = "dm_zsk", czfs = "browse", url = "/yw/x", isParent = true }, admin));
            // This body is reused later to trigger the duplicate-name rejection and to re-add the
            // menu after deletion.
            object body = new { cdid_f = "90001", yyid = "900", dm = "t2", jc, qc = jc, icon = "read", dxdm = "dm_zsk", czfs = "browse", url = "/yw/t2", isParent = true };
            JToken tree = await app.Ok("/api/ywAction/menusSave", body, admin);
            // Walks the returned tree: the top-level node keyed "900", then its child group with
            // cdid "90001", then the menu with this jc. The outer Single calls throw if the app or
            // group is missing. The last step is SingleOrDefault, so it returns null once the menu
            // is deleted.
            Func<JToken, JToken> find = t => t.Single(a => (string)a["key"] == "900")["children"].Single(g => (string)g["cdid"] == "90001")["children"].SingleOrDefault(m => (string)m["jc"] == jc);
            JToken menu = find(tree);
            // The address joins the parent's label and jc with a full-width "＞".
            Assert.Equal("运维服务＞" + jc, (string)menu["address"]);
            // The new menu's cdid is built with the parent cdid as its prefix.
            Assert.StartsWith("90001", (string)menu["cdid"]);
            string cdid = (string)menu["cdid"];
            Assert.Equal("当前模块下已有相同名称的菜单存在", await Msg("/api/ywAction/menusSave", body, admin));

            Assert.Equal("菜单停用状态变更完成", await Msg("/api/ywAction/menusStatus", new { cdid, type = "ty" }, admin));
            // A stopped menu still appears in the list, with syzt false.
            Assert.False((bool)find(await app.Ok("/api/ywAction/menusList", new { }, admin))["syzt"]);
            Assert.Equal("菜单删除完成", await Msg("/api/ywAction/menusStatus", new { cdid, type = "delete" }, admin));
            Assert.Null(find(await app.Ok("/api/ywAction/menusList", new { }, admin)));
            // Saving the same body again succeeds after deletion, so the deleted menu no longer
            // blocks the name.
            Assert.NotNull(find(await app.Ok("/api/ywAction/menusSave", body, admin)));
            Assert.Equal("未找到对用的菜单信息", await Msg("/api/ywAction/menusStatus", new { cdid = "nothing", type = "ty" }, admin));
        }

        [Fact]
        public async Task PermissionObjectGetsOperationsThatFollowItsState()
        {
            string admin = await app.Admin();
            string dxlbdm = "t2_obj_" + n;
            JToken tree = await app.Ok("/api/ywAction/dxlbSave", new { yyid = "900", dxlbdm, dxlbmc = "对象" + n }, admin);
            // SingleOrDefault returns null after the category is deleted, which the final tree
            // check relies on.
            Func<JToken, JToken> find = t => t.Single(a => (string)a["key"] == "900")["children"].SingleOrDefault(c => (string)c["dxlbdm"] == dxlbdm);
            // The key of the new tree node is the category id used by every later call.
            string dxlbid = (string)find(tree)["key"];
            Assert.Equal("对象代码重复", await Msg("/api/ywAction/dxlbSave", new { yyid = "900", dxlbdm, dxlbmc = "另一个" }, admin));
            Assert.Equal("对象名称不能为空", await Msg("/api/ywAction/dxlbSave", new { yyid = "900", dxlbdm = dxlbdm + "b" }, admin));
            // Sorted so the comparison does not depend on the order the API returns the five
            // operation codes in.
            Assert.Equal(new[] { "add", "browse", "delete", "edit", "permit" }, (await app.Ok("/api/ywAction/czdxList", new { }, admin)).Select(c => (string)c["czdm"]).OrderBy(c => c));

            Assert.Equal("数据提交成功", await Msg("/api/ywAction/czdxSave", new { dxlbid, lxid = "01" }, admin));
            // The same lxid for the same category is rejected the second time.
            Assert.Equal("操作代码重复", await Msg("/api/ywAction/czdxSave", new { dxlbid, lxid = "01" }, admin));
            Assert.Equal("没有找到对象分类", await Msg("/api/ywAction/czdxSave", new { dxlbid = "0", lxid = "01" }, admin));
            // After the browse operation is deleted, the next save with lxid "01" is accepted
            // again, and the load below still reports five entries.
            string deleted = (string)(await app.Ok("/api/ywAction/czdxLoad", new { dxlbid }, admin))["list"].Single(c => (string)c["czdm"] == "browse")["dxid"];
            await app.Ok("/api/ywAction/czdxStatus", new { dxlbid, dxid = deleted, type = "delete" }, admin);
            Assert.Equal("数据提交成功", await Msg("/api/ywAction/czdxSave", new { dxlbid, lxid = "01" }, admin));
            JToken page = await app.Ok("/api/ywAction/czdxLoad", new { dxlbid }, admin);
            Assert.Equal(5, (int)page["total"]);
            JToken browse = page["list"].Single(c => (string)c["czdm"] == "browse");
            // In the loaded list, browse has czdx true and add has czdx false.
            Assert.True((bool)browse["czdx"]);
            Assert.False((bool)page["list"].Single(c => (string)c["czdm"] == "add")["czdx"]);
            string dxid = (string)browse["dxid"];

            // The edit type renames the operation via dxmc. The filtered category list then shows
            // exactly one category whose single child carries the new name.
            await app.Ok("/api/ywAction/czdxStatus", new { dxlbid, dxid, type = "edit", dxmc = "查看" }, admin);
            JToken found = Assert.Single(await app.Ok("/api/ywAction/czlbList", new { yyid = "900", value = dxlbdm }, admin));
            Assert.Equal("查看", (string)Assert.Single(found["children"])["dxmc"]);

            // Stopping the category adds a suffix to its tree title, blocks state changes on its
            // operations, and drops it from the filtered category list.
            await app.Ok("/api/ywAction/dxlbStatus", new { dxlbid, type = "ty" }, admin);
            Assert.EndsWith("[停用]", (string)find(await app.Ok("/api/ywAction/dxlbTree", new { }, admin))["title"]);
            Assert.Equal("操作类别已停用,不能操作", await Msg("/api/ywAction/czdxStatus", new { dxlbid, dxid, type = "ty" }, admin));
            Assert.Empty(await app.Ok("/api/ywAction/czlbList", new { yyid = "900", value = dxlbdm }, admin));
            await app.Ok("/api/ywAction/dxlbStatus", new { dxlbid, type = "delete" }, admin);
            Assert.Null(find(await app.Ok("/api/ywAction/dxlbTree", new { }, admin)));
            Assert.Equal("没有找到对应的操作类别", await Msg("/api/ywAction/dxlbStatus", new { dxlbid = "0", type = "ty" }, admin));
        }

        [Fact]
        public async Task AppIsRegisteredListedDisabledAndDeleted()
        {
            string admin = await app.Admin();
            // Random.Next excludes its upper bound, so the id falls in 7000..7998.
            string yyid = new Random().Next(7000, 7999).ToString();
            string yymc = "应用" + n;
            Assert.Equal("应用图标不能为空", await Msg("/api/ywAction/zyySave", new { yyid, yymc, yysm = "s", url = "/x" }, admin));
            JToken saved = await app.Ok("/api/ywAction/zyySave", new { yyid, yymc, icon = "tool", yysm = "测试应用", url = "/t2" }, admin);
            // A newly saved app reports yyzt "0".
            Assert.Equal("0", (string)saved["yyzt"]);
            // A different yyid with the same name is rejected, so uniqueness is checked on the
            // name.
            Assert.Equal("已有相同名称的应用存在", await Msg("/api/ywAction/zyySave", new { yyid = yyid + "1", yymc, icon = "tool", yysm = "s", url = "/x" }, admin));
            Assert.Equal("测试应用", (string)Assert.Single(await app.Ok("/api/ywAction/zyyList", new { yymc }, admin))["yysm"]);

            Assert.Equal("状态变更成功", await Msg("/api/ywAction/zyyState", new { yyid, type = "ty" }, admin));
            // After the stop call, filtering by yyzt "1" finds the app.
            Assert.Single(await app.Ok("/api/ywAction/zyyList", new { yyid, yyzt = "1" }, admin));
            Assert.Equal("数据提交成功", await Msg("/api/ywAction/zyyState", new { yyid, type = "delete" }, admin));
            Assert.Empty(await app.Ok("/api/ywAction/zyyList", new { yymc }, admin));
            Assert.Equal("无效的应用信息", await Msg("/api/ywAction/zyyState", new { yyid = "nothing", type = "ty" }, admin));
        }

        [Fact]
        public async Task CustomerIsSavedUsesProductsAndKeepsServiceDetails()
        {
            string admin = await app.Admin();
            string cpid = await NewProduct(admin);
            string dwid = "kh" + n;
            string dwmc = "客户" + n;
            Assert.Equal("工作站数量不能为空", await Msg("/api/ywAction/cpyhxxSave", new { dwid, dwmc, sjly = "线下", dwlb = "学校" }, admin));
            JToken saved = await app.Ok("/api/ywAction/cpyhxxSave", new { dwid, dwmc, sjly = "线下", dwlb = "学校", gzznum = 3, lxr = "王五" }, admin);
            Assert.Equal(3, (int)saved["gzznum"]);
            // A new dwid with an existing dwmc is rejected as a duplicate name.
            Assert.Equal("已有相同名称的产品用户存在", await Msg("/api/ywAction/cpyhxxSave", new { dwid = dwid + "b", dwmc, sjly = "线下", dwlb = "学校", gzznum = 1 }, admin));

            // The "used" type acts as a toggle: this first call sets isused true for the product,
            // and the identical call below sets it back to false.
            JToken used = await app.Ok("/api/ywAction/cpyhxxState", new { dwid, type = "used", cpid }, admin);
            Assert.True((bool)used.Single(p => (string)p["cpid"] == cpid)["isused"]);
            // The list entry carries both the contact field and a per-product list with the isused
            // flag.
            JToken customer = Assert.Single(await app.Ok("/api/ywAction/cpyhxxList", new { dwmc }, admin));
            Assert.Equal("王五", (string)customer["lxr"]);
            Assert.True((bool)customer["list"].Single(p => (string)p["cpid"] == cpid)["isused"]);
            used = await app.Ok("/api/ywAction/cpyhxxState", new { dwid, type = "used", cpid }, admin);
            Assert.False((bool)used.Single(p => (string)p["cpid"] == cpid)["isused"]);
            Assert.Equal("无效的产品信息", await Msg("/api/ywAction/cpyhxxState", new { dwid, type = "used", cpid = "0" }, admin));

            JToken detail = await app.Ok("/api/ywAction/yhywxxSave", new { dwid, sjlb = "数据库信息", v1 = "SQL Server", v2 = "2019" }, admin);
            // The first detail added here comes back with xh 2.
            Assert.Equal(2, (int)detail["xh"]);
            // Passing the returned sjid updates that record in place: the id stays the same and v2
            // changes.
            JToken changed = await app.Ok("/api/ywAction/yhywxxSave", new { dwid, sjid = (string)detail["sjid"], v1 = "SQL Server", v2 = "2022" }, admin);
            Assert.Equal((string)detail["sjid"], (string)changed["sjid"]);
            Assert.Equal("2022", (string)changed["v2"]);

            Assert.True((bool)(await app.Ok("/api/ywAction/cpyhxxState", new { dwid, type = "ty" }, admin))["ty"]);
            Assert.Equal("数据删除完成", await Msg("/api/ywAction/cpyhxxState", new { dwid, type = "delete" }, admin));
            Assert.Empty(await app.Ok("/api/ywAction/cpyhxxList", new { dwmc }, admin));
        }

        [Fact]
        public async Task VersionFileIsUploadedDownloadedAndDeletedByItsUploader()
        {
            string admin = await app.Admin();
            string cpid = await NewProduct(admin);
            // The uploader name scr is set to a name other than the admin's, which the delete
            // checks below depend on.
            JToken info = await app.Ok("/api/ywAction/infoSave", new { cpid, wjfl = "应用更新包", wjtitle = "升级包" + n, wjsm = "修复", scr = "张三" }, admin);
            string sjid = (string)info["sjid"];
            Assert.Equal("产品" + n, (string)info["cpmc"]);
            // The group list returns one group for this product, with wjflxh 1.
            Assert.Equal(1, (int)Assert.Single(await app.Ok("/api/ywAction/infoGroupload", new { cpid }, admin))["wjflxh"]);
            // Before any upload, the record's isused flag is false.
            Assert.False((bool)Assert.Single(await app.Ok("/api/ywAction/infolistload", new { cpid, wjfl = "应用更新包" }, admin))["isused"]);

            byte[] content = System.Text.Encoding.UTF8.GetBytes("update package " + n);
            // Each of these three uploads fails one check: a disallowed extension, an unknown
            // sjid, and a root other than "files" even with an allowed extension.
            Assert.Equal("非法文件", (string)(await Upload("/api/ywAction/FileUpload?root=files&sjid=" + sjid, "setup.exe", content))["msg"]);
            Assert.Equal("未找到有效的更新信息", (string)(await Upload("/api/ywAction/FileUpload?root=files&sjid=none", "v.zip", content))["msg"]);
            Assert.Equal("非法文件", (string)(await Upload("/api/ywAction/FileUpload?root=db&sjid=" + sjid, "v.zip", content))["msg"]);
            // The fileNameEx parameter overrides the extension, so the stored address ends in
            // ".zip" even though the sent name is setup.exe.
            Assert.EndsWith(".zip", (string)(await Upload("/api/ywAction/FileUpload?root=files&fileNameEx=.zip&sjid=" + sjid, "setup.exe", content))["result"]["wjdz"]);
            JObject uploaded = await Upload("/api/ywAction/FileUpload?root=files&sjid=" + sjid, "v.zip", content);
            Assert.Equal("文件上传成功", (string)uploaded["msg"]);
            string wjdz = (string)uploaded["result"]["wjdz"];
            Assert.Contains("/files/updatefiles/", wjdz);
            // The stored file reads back exactly as uploaded.
            Assert.Equal(content, await Fetch(wjdz));
            Assert.True((bool)Assert.Single(await app.Ok("/api/ywAction/infolistload", new { cpid, wjfl = "应用更新包" }, admin))["isused"]);

            // The download call returns the same address and records a download, whose bz and
            // downloader name are checked next.
            Assert.Equal(wjdz, (string)(await app.Ok("/api/ywAction/fileDownLoad", new { sjid, bz = "现场升级" }, admin))["wjdz"]);
            Assert.Equal("应用更新包", (string)Assert.Single(await app.Ok("/api/ywAction/xzjlGroupload", new { cpid }, admin))["wjfl"]);
            JToken record = Assert.Single(await app.Ok("/api/ywAction/xzjllistload", new { cpid, wjfl = "应用更新包" }, admin));
            Assert.Equal("现场升级", (string)record["bz"]);
            Assert.Equal("平台管理员", (string)record["xzr"]);

            // Both deletes fail, including the one whose body names the recorded uploader. The
            // check therefore does not compare the username in the body with scr.
            Assert.Equal("非上传人不能删除", await Msg("/api/ywAction/FileDelete", new { userid = "u", username = "李四", sjid }, admin));
            Assert.Equal("非上传人不能删除", await Msg("/api/ywAction/FileDelete", new { userid = "u", username = "张三", sjid }, admin));
            // After scr is set to the admin account's name, a delete sent with another username
            // succeeds. This shows the uploader check follows the signed-in account.
            await app.Ok("/api/ywAction/infoSave", new { sjid, cpid, wjfl = "应用更新包", wjtitle = "升级包" + n, wjsm = "修复", scr = "平台管理员" }, admin);
            Assert.Equal("数据删除完成", await Msg("/api/ywAction/FileDelete", new { userid = "u", username = "李四", sjid }, admin));
            Assert.Empty(await app.Ok("/api/ywAction/infolistload", new { cpid, wjfl = "应用更新包" }, admin));
            // Deleting the record also removes the file, so its address now returns 404.
            Assert.Equal(HttpStatusCode.NotFound, (await app.Client.GetAsync(new Uri(wjdz).PathAndQuery)).StatusCode);
        }

        [Fact]
        public async Task OpsStaffSeeWorkOrdersOnlyWhileEnabled()
        {
            string admin = await app.Admin();
            // "137" plus an eight-digit number gives an eleven-digit phone number, which is then
            // used as the login name.
            string phone = "137" + new Random().Next(10000000, 99999999);
            string xm = "运维员" + n;
            string bmid = (string)(await app.Ok("/api/userAction/bminfoSave", new { bmmc = "运维部" + n }, admin))["bmid"];
            string ryid = (string)(await app.Ok("/api/userAction/bmrySave", new { xm, lxdh = phone, dzyx = n + "@dmgl.example", bmid, zw = "工程师", rzsj = DateTime.Today }, admin))["ryid"];
            // The operator account gets a known password, so that the login on the next line can
            // produce the staff token.
            string czyid = (string)(await app.Ok("/api/userAction/czySave", new { dwid = "000000", ryid, mm = "Abc12345", czyjbmc = "1.运维", jslist = new[] { "000000" } }, admin))["czyid"];
            string staff = await app.Login(phone, "Abc12345");
            string gdtitle = "工单" + n;
            await app.Ok("/api/ywAction/gdSave", new { gdlx = "运维", gdtitle, gdlr = "巡检", tjyhid = "000000", tjdwid = "000000" }, admin);
            // Fetches the work-order list as the staff user. The large page size keeps every order
            // on one page for the assertions.
            Func<Task<JToken>> orders = async () => (await app.Ok("/api/ywAction/gdSearch", new { gdlx = "运维", pageSize = 1000 }, staff))["list"];

            // Before being enabled as ops staff, the user sees no orders of this type.
            Assert.Empty(await orders());
            // Stopping someone who was never enabled is rejected as invalid staff info.
            Assert.Equal("无效的运维人员信息", await Msg("/api/ywAction/ywryState", new { czyid, type = "ty" }, admin));
            // Enabling requires gdlx.
            Assert.Equal("工单类型不能为空", await Msg("/api/ywAction/ywryState", new { czyid, type = "qy" }, admin));
            Assert.Equal("无效的操作员信息", await Msg("/api/ywAction/ywryState", new { czyid = "nobody", type = "qy", gdlx = "运维" }, admin));
            Assert.Equal("运维人员启用完成", await Msg("/api/ywAction/ywryState", new { czyid, type = "qy", gdlx = "运维" }, admin));
            JToken listed = Assert.Single(await app.Ok("/api/ywAction/ywryList", new { xm }, admin));
            Assert.Equal("运维", (string)listed["gdlx"]);
            // An enabled staff entry lists ty as 0.
            Assert.Equal(0, (int)listed["ty"]);
            Assert.Contains(await orders(), o => (string)o["gdtitle"] == gdtitle);

            Assert.Equal("运维人员停用完成", await Msg("/api/ywAction/ywryState", new { czyid, type = "ty" }, admin));
            Assert.Equal(1, (int)Assert.Single(await app.Ok("/api/ywAction/ywryList", new { xm }, admin))["ty"]);
            Assert.Empty(await orders());
            // While stopped, the staff user may not submit this order type either.
            Assert.Equal("无权提交改类型的工单", await Msg("/api/ywAction/gdSave", new { gdlx = "运维", gdtitle = "x", gdlr = "x", tjyhid = "000000", tjdwid = "000000" }, staff));
            await app.Ok("/api/ywAction/ywryState", new { czyid, type = "qy", gdlx = "运维" }, admin);
            Assert.Contains(await orders(), o => (string)o["gdtitle"] == gdtitle);
            // An order of another type stays hidden even while the staff user is enabled, so
            // visibility is limited to the gdlx they were enabled for.
            await app.Ok("/api/ywAction/gdSave", new { gdlx = "注册", gdtitle = "注册" + n, gdlr = "x", tjyhid = "000000", tjdwid = "000000" }, admin);
            Assert.Empty((await app.Ok("/api/ywAction/gdSearch", new { gdlx = "注册", pageSize = 1000 }, staff))["list"]);
        }

        [Fact]
        public async Task KnowledgeArticleIsBuiltFromTagsSeriesContentAndFiles()
        {
            string admin = await app.Admin();
            // pid "-1" places the tag at the root.
            string tagId = (string)(await app.Ok("/api/ywAction/zskTagState", new { type = "save", pid = "-1", mc = "分类" + n, xh = 1, isLeaf = true }, admin))["id"];
            // A second tag with the same name under the same parent is rejected.
            Assert.Equal("已有相同名称的数据存在", await Msg("/api/ywAction/zskTagState", new { type = "save", pid = "-1", mc = "分类" + n }, admin));
            JToken tag = (await app.Ok("/api/ywAction/zskTagTree", new { }, admin)).Single(t => (string)t["key"] == tagId);
            Assert.Equal(("分类" + n, true), ((string)tag["title"], (bool)tag["isLeaf"]));

            string groupname = "系列" + n;
            // A series without groupinfo is rejected.
            Assert.Equal("文章系列介绍信息不能为空", await Msg("/api/ywAction/zskGroupState", new { type = "save", groupname }, admin));
            await app.Ok("/api/ywAction/zskGroupState", new { type = "save", groupname, groupinfo = "入门", totalnum = 3 }, admin);
            string groupid = (string)(await app.Ok("/api/ywAction/zskGroupList", new { }, admin)).Single(g => (string)g["groupname"] == groupname)["groupid"];

            string title = "文章" + n;
            // This object is reused below to trigger the duplicate-title rejection. Its keywords
            // use a full-width comma.
            object article = new { title, description = "简介", liststyle = "图文", keywords = "心理，健康", author = "编辑", tags_id = tagId, groupid, sfyc = true };
            Assert.Equal("简介不能为空", await Msg("/api/ywAction/zskSave", new { title = title + "b" }, admin));
            JToken saved = await app.Ok("/api/ywAction/zskSave", article, admin);
            string zsid = (string)saved["zsid"];
            // The response resolves the tag and series names from their ids, and stores the
            // keywords joined with ";".
            Assert.Equal(("分类" + n, "-1", groupname, "心理;健康"), ((string)saved["tags"], (string)saved["tags_pid"], (string)saved["groupname"], (string)saved["keywords"]));
            Assert.Equal("已有相同名称的标题存在", await Msg("/api/ywAction/zskSave", article, admin));

            int xh = (int)saved["xh"];
            // The first paragraph takes the article's own xh. The second is sent without xh and is
            // appended at xh + 1.
            await app.Ok("/api/ywAction/zskInfoState", new { zsid, type = "save", infotype = "text", info = "第一段", xh }, admin);
            JToken withText = await app.Ok("/api/ywAction/zskInfoState", new { zsid, type = "save", infotype = "text", info = "第二段" }, admin);
            Assert.Equal(new[] { xh, xh + 1 }, withText["list"].Select(i => (int)i["xh"]));
            Dictionary<string, string> form = new Dictionary<string, string> { { "zsid", zsid }, { "yhid", "000000" }, { "dwid", "000000" }, { "infotype", "image" } };
            // Without a token, the upload is refused with the sign-in message.
            Assert.Equal("未登录或登录已失效，请重新登录", (string)(await Upload("/api/ywAction/zskFileUpload", "a.png", Png, form))["msg"]);
            Assert.Equal("内容提交完成", (string)(await Upload("/api/ywAction/zskFileUpload", "a.png", Png, form, admin))["msg"]);
            JToken listed = (await app.Ok("/api/ywAction/zskSearch", new { }, admin)).Single(a => (string)a["zsid"] == zsid);
            JToken image = listed["list"].Single(i => (string)i["infotype"] == "image");
            // The image is appended after the two paragraphs, at xh + 2.
            Assert.Equal(new[] { xh, xh + 1, xh + 2 }, listed["list"].Select(i => (int)i["xh"]));
            Assert.Equal(Png, await Fetch((string)image["info"]));
            // Moving the image to xh + 1 shifts the second paragraph to xh + 2 and leaves the
            // first at xh. Image entries are mapped to "image" because their info is an address.
            JToken moved = await app.Ok("/api/ywAction/zskInfoState", new { zsid, type = "index", sjid = (string)image["sjid"], xh = xh + 1 }, admin);
            Assert.Equal(new[] { ("第一段", xh), ("image", xh + 1), ("第二段", xh + 2) }, moved["list"].Select(i => ((string)i["infotype"] == "image" ? "image" : (string)i["info"], (int)i["xh"])));
            JToken cover = await app.Ok("/api/ywAction/zskState", new { zsid, type = "upload", imgBase = "data:image/png;base64," + Convert.ToBase64String(Png) }, admin);
            Assert.Equal(Png, await Fetch((string)cover["viewimgurl"]));
            // A data URL that declares text/html still yields a ".png" cover address, so the
            // declared type does not set the extension.
            cover = await app.Ok("/api/ywAction/zskState", new { zsid, type = "upload", imgBase = "data:text/html;base64," + Convert.ToBase64String(Png) }, admin);
            Assert.EndsWith(".png", (string)cover["viewimgurl"]);
            // Deleting the first paragraph leaves two entries.
            JToken removed = await app.Ok("/api/ywAction/zskInfoState", new { zsid, type = "delete", sjid = (string)withText["list"][0]["sjid"] }, admin);
            Assert.Equal(2, removed["list"].Count());

            Assert.True((bool)(await app.Ok("/api/ywAction/zskState", new { zsid, type = "ty" }, admin))["ty"]);
            // A stopped article rejects further edits.
            Assert.Equal("已停用数据不能变更", await Msg("/api/ywAction/zskSave", new { zsid, bz = "改" }, admin));
            Assert.Equal("数据删除完成", await Msg("/api/ywAction/zskState", new { zsid, type = "delete" }, admin));
            Assert.DoesNotContain(await app.Ok("/api/ywAction/zskSearch", new { }, admin), a => (string)a["zsid"] == zsid);
            await app.Ok("/api/ywAction/zskGroupState", new { type = "delete", groupid }, admin);
            Assert.DoesNotContain(await app.Ok("/api/ywAction/zskGroupList", new { }, admin), g => (string)g["groupid"] == groupid);
            Assert.Equal("数据提交完成", await Msg("/api/ywAction/zskTagState", new { type = "ty", id = tagId }, admin));
            Assert.True((bool)(await app.Ok("/api/ywAction/zskTagTree", new { }, admin)).Single(t => (string)t["key"] == tagId)["ty"]);
            // A child can still be added under a stopped tag, and it appears as the tag's only
            // child.
            string childId = (string)(await app.Ok("/api/ywAction/zskTagState", new { type = "save", pid = tagId, mc = "子类" + n, xh = 1, isLeaf = true }, admin))["id"];
            Assert.Equal(childId, (string)(await app.Ok("/api/ywAction/zskTagTree", new { }, admin)).Single(t => (string)t["key"] == tagId)["children"].Single()["key"]);
            await app.Ok("/api/ywAction/zskTagState", new { type = "delete", id = childId }, admin);
            // Once its last child is deleted, the tag's children field is null, not an empty
            // array.
            Assert.Null((await app.Ok("/api/ywAction/zskTagTree", new { }, admin)).Single(t => (string)t["key"] == tagId)["children"]);
            Assert.Equal("数据删除完成", await Msg("/api/ywAction/zskTagState", new { type = "delete", id = tagId }, admin));
            Assert.DoesNotContain(await app.Ok("/api/ywAction/zskTagTree", new { }, admin), t => (string)t["key"] == tagId);
        }

        [Fact]
        public async Task KnowledgeBaseFeedWritesSeriesAndArticlesWithoutSignInAndFilesOfTheSignedInUnit()
        {
            string groupname = "外部系列" + n;
            // Every dataInit call in this test is sent without a token.
            Assert.Equal("文章系列介绍信息不能为空", await Msg("/api/dataInit/zskGroupState", new { groupname }));
            Assert.Equal("数据提交完成", await Msg("/api/dataInit/zskGroupState", new { groupname, groupinfo = "导入", cjr = "接口" }));
            Assert.Equal("已有相同的名称存在", await Msg("/api/dataInit/zskGroupState", new { groupname, groupinfo = "导入" }));
            // The raw response is used here, so the series rows are read from its "result" field.
            JObject groups = await app.Post("/api/dataInit/zskGroupList", new { });
            string groupid = (string)groups["result"].Single(g => (string)g["groupname"] == groupname)["groupid"];

            // The caller supplies the article id, and later calls and searches rely on it.
            string zsid = Guid.NewGuid().ToString("N");
            // Plain commas in keywords come back joined with ";".
            object article = new { zsid, title = "外部文章" + n, description = "简介", liststyle = "视频", keywords = "a,b", author = "接口", tags = "心理", groupid, sfyc = true };
            // A save without author is rejected.
            Assert.Equal("作者不能为空", await Msg("/api/dataInit/zskSave", new { title = "外部文章" + n + "b", description = "d", liststyle = "l", keywords = "k" }));
            Assert.Equal("数据提交完成", await Msg("/api/dataInit/zskSave", article));
            Assert.Equal("内容提交完成", await Msg("/api/dataInit/zskInfoState", new { zsid, infotype = "text", info = "草稿", pinfo = "摘要" }));
            // The admin search is the only way to get the id of the single text entry added above.
            string sjid = (string)(await app.Ok("/api/ywAction/zskSearch", new { }, await app.Admin())).Single(a => (string)a["zsid"] == zsid)["list"][0]["sjid"];
            // Updating by sjid replaces info and keeps the earlier pinfo, as the final check
            // shows.
            Assert.Equal("内容提交完成", await Msg("/api/dataInit/zskInfoState", new { zsid, sjid, info = "正文" }));
            // Plain base64 without a data-URL prefix is accepted for the cover.
            Assert.Equal("图片上传完成", await Msg("/api/dataInit/zskState", new { zsid, imgBase = Convert.ToBase64String(Png) }));
            Dictionary<string, string> form = new Dictionary<string, string> { { "zsid", zsid }, { "yhid", "000000" }, { "dwid", "000000" }, { "infotype", "video" } };
            byte[] video = System.Text.Encoding.UTF8.GetBytes("mp4 " + n);
            Assert.Equal("未登录或登录已失效，请重新登录", (string)(await Upload("/api/dataInit/zskFileUpload", "v.mp4", video, form))["msg"]);
            // A signed-in account from a new tenant gets the invalid-content message for this
            // article, while the admin succeeds. The upload is therefore tied to the signed-in
            // unit.
            Assert.Equal("无效的知识库内容", (string)(await Upload("/api/dataInit/zskFileUpload", "v.mp4", video, form, await app.NewTenant()))["msg"]);
            Assert.Equal("内容提交完成", (string)(await Upload("/api/dataInit/zskFileUpload", "v.mp4", video, form, await app.Admin()))["msg"]);

            JToken listed = (await app.Ok("/api/ywAction/zskSearch", new { }, await app.Admin())).Single(a => (string)a["zsid"] == zsid);
            Assert.Equal(groupname, (string)listed["groupname"]);
            Assert.Equal("a;b", (string)listed["keywords"]);
            Assert.Equal(Png, await Fetch((string)listed["viewimgurl"]));
            JToken text = listed["list"].Single(i => (string)i["infotype"] == "text");
            Assert.Equal(("正文", "摘要"), ((string)text["info"], (string)text["pinfo"]));
            // The stored video entry's address reads back the uploaded bytes.
            Assert.Equal(video, await Fetch((string)listed["list"].Single(i => (string)i["infotype"] == "video")["info"]));
        }
    }
}
