/*
 * Integration tests that drive the API over HTTP through the shared AppFixture. Each test gets
 * tokens from the fixture: a fresh tenant from NewTenant, an administrator from Admin. It posts
 * anonymous-object bodies to userAction, ywAction and dataInit endpoints and checks either the
 * returned msg text or the data read back from search, load, tree and grid endpoints. app.Post is
 * used where a refusal is expected, so its msg can be read, while the JToken that app.Ok returns
 * is indexed as the reply's payload. All tests write to the same server data, so they use fresh
 * tenants, GUID-suffixed names, or a finally block that restores what they changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dmglAPI.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one fixture instance and do not run in parallel
    /// with each other, which matters because the licence test temporarily changes the admin's
    /// staff rights.
    /// </summary>
    [Collection("app")]
    public class PlatformOpsTests
    {
        /// <summary>
        /// Fixture injected by xUnit through the constructor; every request in this class goes
        /// through it.
        /// </summary>
        readonly AppFixture app;

        public PlatformOpsTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Posts to a ywAction endpoint through app.Post, so the caller gets the raw JObject even
        /// when the call is refused and can assert on its msg.
        /// </summary>
        Task<JObject> Yw(string method, object body, string token)
        {
            return app.Post("/api/ywAction/" + method, body, token);
        }

        /// <summary>
        /// Builds a dwinfoSave body whose dwmc is "分校" plus zzjhdm from index 14 on: for the
        /// 18-character "91350100M000100Y43" that gives "分校0Y43", the title checked later in the
        /// unit tree. A code shorter than 14 characters would make Substring throw.
        /// </summary>
        static object SubUnit(string zzjhdm)
        {
            return new { dwmc = "分校" + zzjhdm.Substring(14), dwlb = "学校", dwjb = 1, zzjhdm, dqid = "350102" };
        }

        [Fact]
        public async Task TenantRegistrationOrderIsAcceptedLicensedAndUnlocksUnits()
        {
            // A new tenant per test keeps searches by its yhzmc limited to orders this test
            // created, which Assert.Single below relies on.
            string tenant = await app.NewTenant();
            JToken yhz = await app.Ok("/api/userAction/yhzInfo", new { }, tenant);
            string yhid = (string)yhz["yhid"];
            // Before any licence is granted, saving a unit is refused; Post is used because this
            // reply is a refusal.
            JObject unlicensed = await app.Post("/api/userAction/dwinfoSave", SubUnit("91350100M000100Y43"), tenant);
            Assert.Equal("未注册的用户信息，请及时进行注册", (string)unlicensed["msg"]);

            // A tenant-side xlhSave only files a work order. Repeating it while that order is
            // still unaccepted is refused with a different message.
            JObject filed = await app.Post("/api/userAction/xlhSave", new { zds = 3, yylist = new[] { "200" } }, tenant);
            Assert.StartsWith("注册申请已提交", (string)filed["msg"]);
            JObject twice = await app.Post("/api/userAction/xlhSave", new { zds = 3, yylist = new[] { "200" } }, tenant);
            Assert.StartsWith("当前存在未受理的注册工单信息", (string)twice["msg"]);

            string admin = await app.Admin();
            // The admin search is filtered by order type, submitter name and a date range of today
            // only; the order found must belong to this tenant and have gdsl false, meaning it is
            // not yet accepted.
            JToken page = await app.Ok("/api/ywAction/gdSearch", new { gdlx = "注册", tjyhmc = (string)yhz["yhzmc"], gdrq = new[] { DateTime.Today, DateTime.Today } }, admin);
            JToken order = Assert.Single(page["list"]);
            Assert.Equal(yhid, (string)order["tjyhid"]);
            Assert.False((bool)order["gdsl"]);
            string gdid = (string)order["gdid"];

            // gdlr is built by the server from the tenant's request; these checks pin its
            // site-count line (3) and its app-list wording.
            JToken info = await app.Ok("/api/ywAction/gdinfoLoad", new { gdid }, admin);
            Assert.Contains("站点数：3", (string)info["gdlr"]);
            Assert.Contains("注册应用：智慧教育，基础管理", (string)info["gdlr"]);

            // The order of steps matters: accept with type "sl" (a second accept is refused),
            // grant the licence through admin xlhSave, then complete with "wj", which is refused
            // without a yy explanation.
            Assert.Equal("工单受理完成", (string)(await Yw("gdslState", new { gdid, type = "sl" }, admin))["msg"]);
            Assert.Equal("当前工单已经由平台管理员受理", (string)(await Yw("gdslState", new { gdid, type = "sl" }, admin))["msg"]);
            // A six-month validity stays under the one-year cap tested in the next test; apps
            // "100" and "200" are granted with 3 sites.
            await app.Ok("/api/ywAction/xlhSave", new { yhid, zds = 3, yxq = DateTime.Now.AddMonths(6), yylist = new[] { "100", "200" } }, admin);
            Assert.Equal("完成说明不能为空", (string)(await Yw("gdslState", new { gdid, type = "wj" }, admin))["msg"]);
            await app.Ok("/api/ywAction/gdslState", new { gdid, type = "wj", yy = "已注册" }, admin);
            // Searching by the order's dh and the completion result confirms that the yy text
            // given on completion is stored as gdsl_sljgsm.
            JToken done = await app.Ok("/api/ywAction/gdSearch", new { dh = (string)order["dh"], gdsl_sljg = "完成" }, admin);
            Assert.Equal("已注册", (string)Assert.Single(done["list"])["gdsl_sljgsm"]);

            // With the licence in place the same unit body now succeeds and comes back with syzt
            // true; it appears as the only child of the first node from dwlistLoad.
            JToken unit = await app.Ok("/api/userAction/dwinfoSave", SubUnit("91350100M000100Y43"), tenant);
            Assert.True((bool)unit["syzt"]);
            JToken units = (await app.Ok("/api/userAction/dwlistLoad", new { }, tenant))[0]["children"];
            Assert.Equal("分校0Y43", (string)Assert.Single(units)["title"]);
            // This code differs from the accepted one only in its last character, and that alone
            // gets it rejected.
            JObject badCode = await app.Post("/api/userAction/dwinfoSave", SubUnit("91350100M000100Y44"), tenant);
            Assert.Equal("统一社会信用代码无效", (string)badCode["msg"]);
        }

        [Fact]
        public async Task LicenceIsRefusedOverOneYearOrForNonRegistrationStaffAndReissueAddsApps()
        {
            string tenant = await app.NewTenant();
            JToken yhz = await app.Ok("/api/userAction/yhzInfo", new { }, tenant);
            string yhid = (string)yhz["yhid"], tjyhmc = (string)yhz["yhzmc"];
            string admin = await app.Admin();
            // Admin-side xlhSave checks are exercised one at a time: validity of 13 months, no
            // yylist, zds of 0, and a yhid that matches no tenant, each with its own message.
            JObject tooLong = await Yw("xlhSave", new { yhid, zds = 2, yxq = DateTime.Now.AddMonths(13), yylist = new[] { "100" } }, admin);
            Assert.Equal("单次注册有效期不能超过1年", (string)tooLong["msg"]);
            JObject noApps = await Yw("xlhSave", new { yhid, zds = 2, yxq = DateTime.Now.AddMonths(1) }, admin);
            Assert.Equal("请勾选需要注册的应用", (string)noApps["msg"]);
            JObject noSites = await Yw("xlhSave", new { yhid, zds = 0, yxq = DateTime.Now.AddMonths(1), yylist = new[] { "100" } }, admin);
            Assert.Equal("请输入需要使用的站点树", (string)noSites["msg"]);
            JObject unknown = await Yw("xlhSave", new { yhid = "nobody", zds = 2, yxq = DateTime.Now.AddMonths(1), yylist = new[] { "100" } }, admin);
            Assert.Equal("无效的用户信息", (string)unknown["msg"]);
            // The tenant files a pending order so there is a gdid to test the acceptance-rights
            // check against.
            await app.Ok("/api/userAction/xlhSave", new { zds = 2, yylist = new[] { "200" } }, tenant);
            string gdid = (string)(await app.Ok("/api/ywAction/gdSearch", new { tjyhmc }, admin))["list"][0]["gdid"];
            // Restricts staff admin000000 to the "运维" order type only. Inside the try, the admin
            // can no longer grant a licence, no longer sees the tenant's order in search, and
            // cannot accept it.
            await app.Ok("/api/ywAction/ywryState", new { czyid = "admin000000", type = "qy", gdlx = "运维" }, admin);
            try
            {
                JObject opsOnly = await Yw("xlhSave", new { yhid, zds = 2, yxq = DateTime.Now.AddMonths(1), yylist = new[] { "100" } }, admin);
                Assert.Equal("用户注册无权运维", (string)opsOnly["msg"]);
                Assert.Empty((await app.Ok("/api/ywAction/gdSearch", new { tjyhmc }, admin))["list"]);
                Assert.Equal("无权受理当前工单", (string)(await Yw("gdslState", new { gdid, type = "sl" }, admin))["msg"]);
            }
            finally
            {
                // Restores both order types even if an assertion above throws, so later tests
                // sharing the fixture keep full rights.
                await app.Ok("/api/ywAction/ywryState", new { czyid = "admin000000", type = "qy", gdlx = "注册,运维" }, admin);
            }
            // The tenant token calling the admin-side licence action gets the same refusal as the
            // restricted admin.
            JObject self = await Yw("xlhSave", new { yhid, zds = 2, yxq = DateTime.Now.AddMonths(1), yylist = new[] { "100", "200" } }, tenant);
            Assert.Equal("用户注册无权运维", (string)self["msg"]);
            // Nothing so far has granted a licence, so unit saving is still refused.
            JObject still = await app.Post("/api/userAction/dwinfoSave", SubUnit("91350100M000100Y43"), tenant);
            Assert.Equal("未注册的用户信息，请及时进行注册", (string)still["msg"]);

            // After a licence for app "100" alone, lbSave is refused with a message naming dm_lb.
            // After reissuing with "100" and "200" for 11 months, the same call gets past that
            // check and fails on a missing category instead, which shows the reissue added app
            // "200".
            await app.Ok("/api/ywAction/xlhSave", new { yhid, zds = 2, yxq = DateTime.Now.AddMonths(1), yylist = new[] { "100" } }, admin);
            Assert.Contains("dm_lb", (string)(await app.Post("/api/userAction/lbSave", new { lbmc = "量表" }, tenant))["msg"]);
            await app.Ok("/api/ywAction/xlhSave", new { yhid, zds = 2, yxq = DateTime.Now.AddMonths(11), yylist = new[] { "100", "200" } }, admin);
            Assert.StartsWith("量表分类不能为空", (string)(await app.Post("/api/userAction/lbSave", new { lbmc = "量表" }, tenant))["msg"]);
        }

        [Fact]
        public async Task OpsWorkOrderMovesThroughBackStopResetAndDelete()
        {
            string tenant = await app.NewTenant();
            JToken yhz = await app.Ok("/api/userAction/yhzInfo", new { }, tenant);
            // The key of the first dwlistLoad node is used as the submitting unit id.
            string tjdwid = (string)(await app.Ok("/api/userAction/dwlistLoad", new { }, tenant))[0]["key"];
            string admin = await app.Admin();
            object body = new { gdlx = "运维", gdtitle = "数据迁移", gdlr = "迁移历史数据", tjyhid = (string)yhz["yhid"], tjdwid };
            // Unlike a tenant's registration request, an order created by admin gdSave starts
            // accepted (gdsl true), and its tjdwmc equals the tenant's yhzmc.
            Assert.Equal("工单提交完成", (string)(await Yw("gdSave", body, admin))["msg"]);
            JToken order = Assert.Single((await app.Ok("/api/ywAction/gdSearch", new { gdlx = "运维", tjyhmc = (string)yhz["yhzmc"] }, admin))["list"]);
            string gdid = (string)order["gdid"];
            Assert.True((bool)order["gdsl"]);
            Assert.Equal((string)yhz["yhzmc"], (string)order["tjdwmc"]);

            // Passing gdid makes gdSave edit the existing order instead of creating one.
            await app.Ok("/api/ywAction/gdSave", new { gdid, gdlx = "运维", gdtitle = "数据迁移二", gdlr = "迁移", tjyhid = (string)yhz["yhid"], tjdwid }, admin);
            Assert.Equal("数据迁移二", (string)(await app.Ok("/api/ywAction/gdinfoLoad", new { gdid }, admin))["gdtitle"]);
            // "back" returns the order to unaccepted. "cancel" and "zz" both need a yy reason.
            // Once terminated by "zz", cancel is refused, and so is any gdSave, with or without
            // gdsl_sljg in the body.
            Assert.Equal("工单回退完成", (string)(await Yw("gdslState", new { gdid, type = "back" }, admin))["msg"]);
            Assert.False((bool)(await app.Ok("/api/ywAction/gdinfoLoad", new { gdid }, admin))["gdsl"]);
            Assert.Equal("取消原因不能为空", (string)(await Yw("gdslState", new { gdid, type = "cancel" }, admin))["msg"]);
            Assert.Equal("终止原因不能为空", (string)(await Yw("gdslState", new { gdid, type = "zz" }, admin))["msg"]);
            Assert.Equal("工单已终止完成", (string)(await Yw("gdslState", new { gdid, type = "zz", yy = "客户撤回" }, admin))["msg"]);
            Assert.Equal("当前工单是终止状态", (string)(await Yw("gdslState", new { gdid, type = "cancel", yy = "x" }, admin))["msg"]);
            Assert.Equal("工单已是终止状态", (string)(await Yw("gdSave", new { gdid, gdlx = "运维", gdtitle = "t", gdlr = "l", tjyhid = (string)yhz["yhid"], tjdwid, gdsl_sljg = "终止" }, admin))["msg"]);
            Assert.Equal("工单已是终止状态", (string)(await Yw("gdSave", new { gdid, gdlx = "运维", gdtitle = "t", gdlr = "l", tjyhid = (string)yhz["yhid"], tjdwid }, admin))["msg"]);
            // "reset" clears the termination so cancel works again. A second reset is needed
            // before delete, which still leaves the order loadable with gdsl_sljg "删除".
            Assert.Equal("工单重置完成", (string)(await Yw("gdslState", new { gdid, type = "reset" }, admin))["msg"]);
            Assert.Equal("工单已取消完成", (string)(await Yw("gdslState", new { gdid, type = "cancel", yy = "重复" }, admin))["msg"]);
            await app.Ok("/api/ywAction/gdslState", new { gdid, type = "reset" }, admin);
            Assert.Equal("工单已删除", (string)(await Yw("gdslState", new { gdid, type = "delete", yy = "误建" }, admin))["msg"]);
            Assert.Equal("删除", (string)(await app.Ok("/api/ywAction/gdinfoLoad", new { gdid }, admin))["gdsl_sljg"]);

            // gdSave validation: a missing gdtitle and a tjyhid matching no tenant are each
            // refused.
            JObject noTitle = await Yw("gdSave", new { gdlx = "运维", gdlr = "l", tjyhid = (string)yhz["yhid"], tjdwid }, admin);
            Assert.Equal("工单名称不能为空", (string)noTitle["msg"]);
            JObject noTenant = await Yw("gdSave", new { gdlx = "运维", gdtitle = "t", gdlr = "l", tjyhid = "nobody" }, admin);
            Assert.Equal("无效的用户信息", (string)noTenant["msg"]);
            // A tenant token calling gdSearch is refused with a message naming sj_yw_gdjl.browse.
            Assert.Contains("sj_yw_gdjl.browse", (string)(await Yw("gdSearch", new { }, tenant))["msg"]);
        }

        [Fact]
        public async Task ProductIsSavedListedDisabledAndDeleted()
        {
            string admin = await app.Admin();
            // A six-character GUID suffix keeps the product name unique in data shared across
            // runs, since the duplicate-name check below is global.
            string cpmc = "平台产品" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.Equal("产品信息提交成功", (string)(await Yw("cpxxSave", new { cpmc, cpsm = "说明", cpjg = "B/S", yyms = "SaaS" }, admin))["msg"]);
            // cpxxSearch returns a flat array; Single picks this run's product by its unique name.
            JToken cp = (await app.Ok("/api/ywAction/cpxxSearch", new { }, admin)).Single(x => (string)x["cpmc"] == cpmc);
            string cpid = (string)cp["cpid"];
            Assert.Equal("SaaS", (string)cp["yyms"]);
            // Saving the same name again is refused, and a new name without cpsm is refused.
            Assert.Equal("已有相同名称的产品存在", (string)(await Yw("cpxxSave", new { cpmc, cpsm = "说明", cpjg = "B/S", yyms = "SaaS" }, admin))["msg"]);
            Assert.Equal("产品说明不能为空", (string)(await Yw("cpxxSave", new { cpmc = cpmc + "2", cpjg = "B/S", yyms = "SaaS" }, admin))["msg"]);
            // Including cpid turns cpxxSave into an update. cpxxState with "ty" leaves ty true,
            // and "img" stores fmimg.
            await app.Ok("/api/ywAction/cpxxSave", new { cpid, cpmc, cpsm = "新说明", cpjg = "B/S", yyms = "SaaS" }, admin);
            await app.Ok("/api/ywAction/cpxxState", new { cpid, type = "ty" }, admin);
            await app.Ok("/api/ywAction/cpxxState", new { cpid, type = "img", fmimg = "a.png" }, admin);
            cp = (await app.Ok("/api/ywAction/cpxxSearch", new { }, admin)).Single(x => (string)x["cpid"] == cpid);
            Assert.Equal("新说明", (string)cp["cpsm"]);
            Assert.True((bool)cp["ty"]);
            Assert.Equal("a.png", (string)cp["fmimg"]);
            // cpxxList still includes the product after it is disabled with "ty".
            Assert.Contains((await app.Ok("/api/ywAction/cpxxList", new { }, admin)), x => (string)x["cpid"] == cpid);
            await app.Ok("/api/ywAction/cpxxState", new { cpid, type = "delete" }, admin);
            // After delete the product is gone from cpxxList, here called with no token. Saving
            // the same name then succeeds again, leaving a new product behind.
            Assert.DoesNotContain((await app.Ok("/api/ywAction/cpxxList", new { }, null)), x => (string)x["cpid"] == cpid);
            Assert.Equal("产品信息提交成功", (string)(await Yw("cpxxSave", new { cpmc, cpsm = "说明", cpjg = "B/S", yyms = "SaaS" }, admin))["msg"]);
            Assert.Equal("无效的产品信息", (string)(await Yw("cpxxState", new { cpid = "none", type = "ty" }, admin))["msg"]);
        }

        [Fact]
        public async Task RegionIsAddedUnderItsParentAndDisablingCascades()
        {
            string admin = await app.Admin();
            // 公共字典中的仓山区（区划变更后字典文件在后台重写）
            async Task<JToken> Listed(bool listed)
            {
                JToken region = null;
                // Polls until the region's presence matches the wanted state: the first read is
                // immediate, then up to 49 retries 100 ms apart, about 4.9 s in all. On timeout it
                // returns whatever the last read found, so the caller's assertion fails.
                for (int i = 0; i < 50 && (i == 0 || (region != null) != listed); i++)
                {
                    await Task.Delay(i == 0 ? 0 : 100);
                    JToken regions = (await app.Ok("/api/dataInit/pubDicLoad", new[] { new { dic_name = "dm_xzdq" } }, admin))["data"][0]["list"];
                    // The JSONPath $..value finds the value token "350104"; Parent.Parent climbs
                    // from the value to its JProperty and then to the object that holds label.
                    region = regions.SelectTokens("$..value").FirstOrDefault(v => (string)v == "350104")?.Parent.Parent;
                }
                return region;
            }
            // The region must be absent before the test adds it.
            Assert.Null(await Listed(false));
            JObject added = await Yw("xzdqSave", new { dqid = "350104", dqid_f = "350100", dqmc = "仓山区", xzjbmc = "区县" }, admin);
            Assert.Equal("数据提交完成", (string)added["msg"]);
            Assert.Equal("仓山区", (string)(await Listed(true))["label"]);
            // A child is added under the new region. xzdqLoad by name then lists it with dqfhmc,
            // the names of its ancestors joined from the top down to its own.
            await app.Ok("/api/ywAction/xzdqSave", new { dqid = "350104001", dqid_f = "350104", dqmc = "仓山镇", xzjbmc = "乡镇/街道" }, admin);
            JToken list = (await app.Ok("/api/userAction/xzdqLoad", new { dqmc = "仓山" }, admin))["list"];
            JToken town = list.Single(x => (string)x["dqid"] == "350104001");
            Assert.Equal("全国福建省福州市仓山区仓山镇", (string)town["dqfhmc"]);
            // Validation: a missing xzjbmc is refused, and so is a dqid_f that matches no region.
            Assert.Equal("行政级别不能为空", (string)(await Yw("xzdqSave", new { dqid = "350105", dqid_f = "350100", dqmc = "马尾区" }, admin))["msg"]);
            Assert.Equal("无效的父级行政区划", (string)(await Yw("xzdqSave", new { dqid = "999999", dqid_f = "999900", dqmc = "无", xzjbmc = "区县" }, admin))["msg"]);

            // Disabling the parent also disables its child: both rows matching "仓山" come back with
            // ty true, and the region drops out of the public dictionary.
            await app.Ok("/api/ywAction/xzdqState", new { dqid = "350104", type = "ty" }, admin);
            list = (await app.Ok("/api/userAction/xzdqLoad", new { dqmc = "仓山" }, admin))["list"];
            Assert.Equal(2, list.Count());
            Assert.All(list, x => Assert.True((bool)x["ty"]));
            Assert.Null(await Listed(false));
            Assert.Equal("无效的行政区划", (string)(await Yw("xzdqState", new { dqid = "000", type = "ty" }, admin))["msg"]);
        }

        [Fact]
        public async Task PlatformSettingIsAddedListedToggledAndEdited()
        {
            string admin = await app.Admin();
            // The first node of the settings tree must already have a child "900", the yyid the
            // new setting is filed under.
            JToken tree = await app.Ok("/api/ywAction/xtszTree", new { }, admin);
            Assert.Contains(tree[0]["children"], x => (string)x["key"] == "900" && (string)x["title"] == "平台运维");
            object setting = new { yyid = "900", dm = "gdtx", mc = "工单提醒", lx = "combobox", mrz = "是", qzfw = "是,否", bz = "是否提醒" };
            Assert.Equal("数据提交成功", (string)(await Yw("xtszSave", setting, admin))["msg"]);
            JToken row = (await app.Ok("/api/ywAction/xtszGrid", new { yyid = "900", pageSize = 50 }, admin))["list"].Single(x => (string)x["dm"] == "gdtx");
            string sjid = (string)row["sjid"];
            // The generated sjid begins with its yyid "900", and the grid row reports yycx "平台运维"
            // for it.
            Assert.StartsWith("900", sjid);
            Assert.Equal("平台运维", (string)row["yycx"]);
            // The same dm under the same yyid is refused. A combobox setting without qzfw is
            // refused.
            Assert.Equal("当前业务分类下已有相同代码的配置项存在", (string)(await Yw("xtszSave", setting, admin))["msg"]);
            Assert.Equal("取值范围不能为空", (string)(await Yw("xtszSave", new { yyid = "900", dm = "x1", mc = "x1", lx = "combobox", mrz = "是", bz = "b" }, admin))["msg"]);

            // xtszStatus returns the updated row. The later save sends only sjid and mc, and the
            // reloaded row shows mc changed with ty still true.
            JToken toggled = await app.Ok("/api/ywAction/xtszStatus", new { sjid, type = "ty" }, admin);
            Assert.True((bool)toggled["ty"]);
            await app.Ok("/api/ywAction/xtszSave", new { sjid, mc = "工单到期提醒" }, admin);
            row = (await app.Ok("/api/ywAction/xtszGrid", new { yyid = "900", pageSize = 50 }, admin))["list"].Single(x => (string)x["sjid"] == sjid);
            Assert.Equal("工单到期提醒", (string)row["mc"]);
            Assert.True((bool)row["ty"]);
            // An sjid with no setting behind it is refused.
            Assert.Equal("未找到对应的系统配置信息", (string)(await Yw("xtszStatus", new { sjid = "0", type = "ty" }, admin))["msg"]);
        }

        [Fact]
        public async Task DictionaryCategoryAndItemAreSavedListedAndDeleted()
        {
            string admin = await app.Admin();
            Assert.Equal("数据提交成功", (string)(await Yw("sjzdLbSave", new { zdlbid_f = "900001", mc = "产品分类" }, admin))["msg"]);
            JToken ops = (await app.Ok("/api/ywAction/sjzdTree", new { }, admin)).Single(x => (string)x["key"] == "900");
            JToken lb = ops["children"].Single(x => (string)x["key"] == "900001")["children"].Single(x => (string)x["title"] == "产品分类");
            string zdlbid = (string)lb["key"];
            // The new category's key is its parent key "900001" plus a three-digit sequence; "002"
            // assumes the parent had exactly one child beforehand.
            Assert.Equal("900001002", zdlbid);
            Assert.Equal("已有相同名称的字典值存在", (string)(await Yw("sjzdLbSave", new { zdlbid_f = "900001", mc = "产品分类" }, admin))["msg"]);

            await app.Ok("/api/ywAction/sjzdSave", new { zdlbid, mc = "硬件", xh = 1 }, admin);
            await app.Ok("/api/ywAction/sjzdSave", new { zdlbid, mc = "软件", xh = 2 }, admin);
            // An item name already used in the category is refused even though no xh is given.
            Assert.Equal("已有相同名称的字典值存在", (string)(await Yw("sjzdSave", new { zdlbid, mc = "软件" }, admin))["msg"]);
            JToken items = (await app.Ok("/api/ywAction/sjzdGrid", new { zdlbid }, admin))["list"];
            // Item dm codes follow save order as two-digit numbers, "01" then "02". fzdm is
            // generated by the server, and the test pins "RJ" for the second item.
            Assert.Equal(new[] { "01", "02" }, items.Select(x => (string)x["dm"]));
            Assert.Equal("RJ", (string)items[1]["fzdm"]);
            string zdxmid = (string)items[0]["zdxmid"];

            // "ty" and "sd" each set their own flag on the first item, and both read back true.
            await app.Ok("/api/ywAction/sjzdStatus", new { zdxmid, type = "ty" }, admin);
            await app.Ok("/api/ywAction/sjzdStatus", new { zdxmid, type = "sd" }, admin);
            JToken first = (await app.Ok("/api/ywAction/sjzdGrid", new { zdlbid }, admin))["list"][0];
            Assert.True((bool)first["ty"] && (bool)first["sd"]);
            // Deleting removes the item from the grid, leaving only the second; an unknown zdxmid
            // is refused.
            Assert.Equal("数据删除成功", (string)(await Yw("sjzdStatus", new { zdxmid, type = "delete" }, admin))["msg"]);
            Assert.Single((await app.Ok("/api/ywAction/sjzdGrid", new { zdlbid }, admin))["list"]);
            Assert.Equal("没有找到对应的字典", (string)(await Yw("sjzdStatus", new { zdxmid = "none", type = "ty" }, admin))["msg"]);
        }

        [Fact]
        public async Task DepartmentTemplateIsAddedDisabledAndDeleted()
        {
            string admin = await app.Admin();
            JToken saved = await app.Ok("/api/ywAction/bmdmSave", new { bmid_f = "8", bmmc = "测试组", bmxx = "软件测试", hyfl = "企业" }, admin);
            string bmid = (string)saved["key"];
            // The new department key is parent key "8" plus a two-digit sequence; "802" assumes
            // one existing child under "8".
            Assert.Equal("802", bmid);
            Assert.Equal("已有相同名称的部门存在", (string)(await Yw("bmdmSave", new { bmid_f = "8", bmmc = "测试组", hyfl = "企业" }, admin))["msg"]);
            // A bmid_f that matches no department is refused with the parent-missing message.
            Assert.Equal("上级部门不能为空", (string)(await Yw("bmdmSave", new { bmid_f = "99", bmmc = "孤儿", hyfl = "企业" }, admin))["msg"]);

            // Walks the tree from the hyfl root "企业" to parent "8" and then to bmid.
            // SingleOrDefault makes it return null once the node is deleted.
            Func<Task<JToken>> node = async () => (await app.Ok("/api/ywAction/bmdmTree", new { }, admin)).Single(x => (string)x["key"] == "企业")["children"]
                .Single(x => (string)x["key"] == "8")["children"].SingleOrDefault(x => (string)x["key"] == bmid);
            Assert.Equal("测试组", (string)(await node())["title"]);
            Assert.Equal("部门停用状态变更成功", (string)(await Yw("bmdmStatus", new { bmid, type = "ty" }, admin))["msg"]);
            // The department tree reports ty as the integer 1, not as a boolean as the other grids
            // do.
            Assert.Equal(1, (int)(await node())["ty"]);
            Assert.Equal("部门删除完成", (string)(await Yw("bmdmStatus", new { bmid, type = "delete" }, admin))["msg"]);
            Assert.Null(await node());
            // After delete the same name can be saved again under "8"; its reply carries the
            // title.
            Assert.Equal("测试组", (string)(await app.Ok("/api/ywAction/bmdmSave", new { bmid_f = "8", bmmc = "测试组", hyfl = "企业" }, admin))["title"]);
            Assert.Equal("无效的部门信息", (string)(await Yw("bmdmStatus", new { bmid = "0", type = "ty" }, admin))["msg"]);
        }
    }
}
