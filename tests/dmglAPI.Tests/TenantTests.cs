/*
 * End-to-end tests of the tenant-side userAction and dataInit endpoints, driven through the shared
 * AppFixture. Each test begins with a token from NewTenant or LicensedTenant, then chains calls:
 * ids returned by one save (dwid, bmid, ryid, jsid, czyid, gdid) feed the next request, and lists
 * or trees are re-read to confirm each change. The Ok, Msg and Find helpers keep this terse. Ok is
 * used where the payload is read, Msg where the exact refusal text is compared, and Find to pull
 * one node out of a nested tree. Several tests log in as a created operator to show that role
 * permissions and levels limit what that token may do.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dmglAPI.Tests
{
    /// <summary>
    /// Same collection as StartTests, so xUnit injects the same fixture type and keeps these
    /// classes from running in parallel with it.
    /// </summary>
    [Collection("app")]
    public class TenantTests
    {
        readonly AppFixture app;

        public TenantTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Route prefixes: U for the userAction jobs wrapped by the helpers below, D for dataInit
        /// jobs called directly through app.Ok.
        /// </summary>
        const string U = "/api/userAction/";
        const string D = "/api/dataInit/";

        /// <summary>
        /// Prepends U and returns whatever app.Ok yields; callers index that result as the payload,
        /// e.g. ["dwid"].
        /// </summary>
        Task<JToken> Ok(string job, object body, string token)
        {
            return app.Ok(U + job, body, token);
        }

        /// <summary>
        /// Posts through app.Post and keeps only the msg string; a response with no msg property
        /// casts to null.
        /// </summary>
        async Task<string> Msg(string job, object body, string token)
        {
            return (string)(await app.Post(U + job, body, token))["msg"];
        }

        /// <summary>
        /// "$.." + field is a recursive-descent path, so every property with that name at any depth
        /// is matched. t.Parent is the JProperty and t.Parent.Parent the object holding it, so the
        /// first object whose field equals value is returned, or null if none does. E.g. Find(bms,
        /// "bmid", "2") returns the department node with bmid "2", and its ["children"] can then be
        /// read.
        /// </summary>
        static JObject Find(JToken list, string field, string value)
        {
            return list.SelectTokens("$.." + field).Where(t => (string)t == value).Select(t => (JObject)t.Parent.Parent).FirstOrDefault();
        }

        [Fact]
        public async Task AdminSeesLicensedMenusAndMaintainsTenant()
        {
            string t = await app.LicensedTenant("100", "200");
            JToken menus = await Ok("menusLoad", new { }, t);
            // Ordered and exact: three menus for yyid 100 followed by two for yyid 200.
            Assert.Equal(new[] { "10001", "10002", "10003", "20001", "20002" }, menus.Select(m => (string)m["cdid"]));
            Assert.Contains(menus[0]["children"], m => (string)m["url"] == "/system/dwdm");
            // Passing yyid restricts menusLoad to that one app's menus.
            JToken edu = await Ok("menusLoad", new { yyid = "200" }, t);
            Assert.All(edu, m => Assert.Equal("200", (string)m["yyid"]));
            // A six-hex-digit slice of a fresh Guid keeps the name unique across runs, so the
            // yhzSearch below finds exactly one row.
            string name = "实验学校" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
            JToken saved = await Ok("yhzSave", new { yhzmc = name, yhzfl = "教育", yhzlx = "学校", fzr = "张三", fzr_dh = "13900000000", fzr_yx = "zs@x.cn" }, t);
            JToken yhz = await Ok("yhzInfo", new { }, t);
            // yhzSave returns the record it wrote; the matching yhid shows it updated the token's
            // own record rather than adding one.
            Assert.Equal((string)saved["yhid"], (string)yhz["yhid"]);
            Assert.Equal("zs@x.cn", (string)yhz["fzr_yx"]);
            JToken found = await Ok("yhzSearch", new { yhzmc = name }, t);
            Assert.Equal(1, (int)found["total"]);
            Assert.Equal("张三", (string)found["list"][0]["fzr"]);
        }

        [Fact]
        public async Task UnitsAreAddedListedStoppedAndDeleted()
        {
            string t = await app.LicensedTenant();
            // The first root of dwlistLoad is the tenant's top unit; its key is the dwid used for
            // the rest of the test.
            JToken top = (await Ok("dwlistLoad", new { }, t))[0];
            string dwid = (string)top["key"];
            Assert.Equal(dwid, (string)(await Ok("zzjgList", new { type = "dw" }, t)).Single()["key"]);
            // dwid_f makes the new unit a child of the top unit. The response carries the new
            // dwid, its yhid and an active syzt.
            JToken child = await Ok("dwinfoSave", new { dwid_f = dwid, dwmc = "东校区", dwxz = "学校", dwjb = 1, dwlb = "分公司", zzjhdm = "91350102MA0000001L", dqid = "350102" }, t);
            string cid = (string)child["dwid"];
            // Downloading departments into the new unit gives it the tree a fresh tenant starts
            // with, where bmid "2" has 教研室 as its first child.
            Assert.Equal("数据下载完毕", await Msg("bmState", new { dwid = cid, type = "download" }, t));
            Assert.Equal("教研室", (string)Find(await Ok("bmlistLoad", new { dwid = cid }, t), "bmid", "2")["children"][0]["title"]);
            Assert.True((bool)child["syzt"]);
            // Passing the existing dwid makes dwinfoSave an edit rather than an insert.
            await Ok("dwinfoSave", new { dwid = cid, dwmc = "东校区二部", dwxz = "学校", dwjb = 1, dwlb = "分公司", zzjhdm = "91350102MA0000001L", dqid = "350102" }, t);
            Assert.Equal("东校区二部", (string)(await Ok("dwinfoLoad", new { dwid = cid }, t))["dwmc"]);
            Assert.Equal(cid, (string)(await Ok("dwlistLoad", new { }, t))[0]["children"][0]["key"]);
            JToken comm = await Ok("commdwlist", new { dqid = "3501" }, t);
            // The dqid prefix 3501 still returns both units, root first.
            Assert.Equal(new[] { dwid, cid }, comm.Select(d => (string)d["value"]));
            JToken search = await Ok("dwdmSearch", new { yhid = (string)child["yhid"], dwmc = "二部" }, t);
            Assert.Equal("91350102MA0000001L", (string)search["list"].Single()["zzjhdm"]);

            // Stopping sets syzt false, commdwlist then labels the unit with a [停用] suffix, and
            // delete is refused while it stays stopped.
            JToken stopped = await Ok("dwinfoState", new { dwid = cid, type = "ty", syzt_sm = "合并" }, t);
            Assert.False((bool)stopped["syzt"]);
            Assert.Equal("东校区二部[停用]", (string)(await Ok("commdwlist", new { }, t))[1]["label"]);
            Assert.Equal("企业已停用,不能删除", await Msg("dwinfoState", new { dwid = cid, type = "delete" }, t));
            // A second ty toggles the unit back to active; the delete further down depends on
            // this.
            await Ok("dwinfoState", new { dwid = cid, type = "ty" }, t);
            string c2 = (string)(await Ok("dwinfoSave", new { dwmc = "西校区", dwlb = "分公司", zzjhdm = "91350102MA0000002P", dqid = "350102", dwjb = 1 }, t))["dwid"];
            // Copies cid's departments into c2 before a staff member is saved into c2.
            await Ok("bmState", new { dwid = cid, type = "copy", ndwid = c2 }, t);
            string ry = (string)(await Ok("bmrySave", new { dwid = c2, xm = "孙八", lxdh = "13700000008", dzyx = "s8@x.cn", bmid = "1", zw = "干事", rzsj = "2024-01-01" }, t))["ryid"];
            // zzjgSave with type dw re-parents c2 under cid and returns the updated tree, checked
            // below.
            JToken moved = await Ok("zzjgSave", new { type = "dw", pid = cid, cid = c2 }, t);
            Assert.Equal("无效的人员信息", await Msg("bmryState", new { ryid = ry, type = "ty" }, t));
            Assert.Equal("无效的企业信息", await Msg("bmState", new { dwid = cid, type = "copy", ndwid = "x" }, t));
            Assert.Equal("非本企业或上级管理企业不能操作", await Msg("bmState", new { dwid = cid, type = "copy", ndwid = c2 }, t));
            // Once c2 sits below cid, a cycle is refused two ways: dwinfoSave with dwid_f = c2,
            // and zzjgSave making cid a child of c2.
            Assert.Equal("上级管理企业不能是本企业或下级企业", await Msg("dwinfoSave", new { dwid = cid, dwid_f = c2, dwmc = "东校区二部", dwxz = "学校", dwjb = 1, dwlb = "分公司", zzjhdm = "91350102MA0000001L", dqid = "350102" }, t));
            Assert.Equal("上级企业不能是本企业或下级企业", await Msg("zzjgSave", new { type = "dw", pid = c2, cid }, t));
            Assert.Equal(c2, (string)Find(moved, "key", cid)["children"][0]["key"]);
            // Both the tree returned by the move and a fresh zzjgList rooted at cid show c2 as
            // cid's first child.
            Assert.Equal(c2, (string)Find(await Ok("zzjgList", new { type = "dw", dwid = cid }, t), "key", cid)["children"][0]["key"]);
            await Ok("dwinfoState", new { dwid = cid, type = "delete" }, t);
            // After cid is deleted, its child c2 is left directly under the top unit.
            Assert.Equal(c2, (string)(await Ok("dwlistLoad", new { }, t))[0]["children"].Single()["key"]);
            // The top unit can only be stopped, never deleted.
            Assert.Equal("最高级企业不能删除,只能停用", await Msg("dwinfoState", new { dwid, type = "delete" }, t));
        }

        [Fact]
        public async Task UnitSaveChecksLicenceAndCreditCode()
        {
            string newcomer = await app.NewTenant();
            object unit = new { dwmc = "分校", dwlb = "分公司", zzjhdm = "91350102MA0000002P", dqid = "350102", dwjb = 1 };
            // The same valid unit body is refused for an unlicensed tenant and accepted for a
            // licensed one.
            Assert.Equal("未注册的用户信息，请及时进行注册", await Msg("dwinfoSave", unit, newcomer));
            string t = await app.LicensedTenant();
            await Ok("dwinfoSave", unit, t);
            // Repeating the save reuses the same zzjhdm, so it is refused as already in use.
            Assert.Equal("当前统一社会信用代码已被使用", await Msg("dwinfoSave", unit, t));
            // This code differs from the accepted one only in its last character, so that
            // character is checked against the rest.
            Assert.Equal("统一社会信用代码无效", await Msg("dwinfoSave", new { dwmc = "x", dwlb = "分公司", zzjhdm = "91350102MA0000002Q", dqid = "350102", dwjb = 1 }, t));
            // Without dwlb the save is refused, even though every other field is valid.
            Assert.Equal("单位类别不能为空", await Msg("dwinfoSave", new { dwmc = "x", zzjhdm = "91350102MA0000003T", dqid = "350102", dwjb = 1 }, t));
        }

        [Fact]
        public async Task DepartmentsAndStaffFormTheOrganisationTree()
        {
            string t = await app.LicensedTenant();
            JToken bms = await Ok("bmlistLoad", new { }, t);
            Assert.Equal("教研室", (string)Find(bms, "bmid", "2")["children"][0]["title"]);
            // Without dwid or a parent, bminfoSave adds a department and returns its new bmid.
            string bmid = (string)(await Ok("bminfoSave", new { bmmc = "信息中心", bmxx = "信息化" }, t))["bmid"];
            Assert.Equal("已有相同名称的部门存在", await Msg("bminfoSave", new { bmmc = "信息中心" }, t));
            // zzjgSave with type bm moves the new department under bmid "1" inside the top unit.
            await Ok("zzjgSave", new { type = "bm", pid = "1", cid = bmid, dwid = (string)bms[0]["dwid"] }, t);
            Assert.Equal("信息中心", (string)Find(await Ok("zzjgList", new { type = "bm" }, t), "bmid", "1")["children"][0]["bmmc"]);

            object person = new { xm = "赵六", xb = "男", lxdh = "13700000001", dzyx = "z6@x.cn", bmid, zw = "主任", rzsj = "2024-01-01" };
            JToken head = await Ok("bmrySave", person, t);
            // The first person saved into an empty department is made its head (bmgl true), and
            // the department name comes back on the record.
            Assert.True((bool)head["bmgl"]);
            Assert.Equal("信息中心", (string)head["bmmc"]);
            string r2 = (string)(await Ok("bmrySave", new { xm = "钱七", xb = "女", lxdh = "13700000002", dzyx = "q7@x.cn", bmid, zw = "干事", rzsj = "2024-01-01" }, t))["ryid"];
            // bmrylist nests staff under their department node in save order.
            Assert.Equal(new[] { "赵六", "钱七" }, Find(await Ok("bmrylist", new { }, t), "key", bmid)["children"].Select(r => (string)r["title"]));
            // zzjgSave with type ry puts r2 under the head, so the bmid-filtered tree has one root
            // whose first child is r2.
            await Ok("zzjgSave", new { type = "ry", pid = (string)head["ryid"], cid = r2, dwid = (string)head["dwid"], bmid }, t);
            JToken tree = await Ok("zzjgList", new { type = "ry", bmid }, t);
            Assert.Equal(r2, (string)tree.Single()["children"][0]["ryid"]);

            // Staff ty comes back as a bool, and the list title gains a [停用] suffix.
            Assert.True((bool)(await Ok("bmryState", new { ryid = r2, type = "ty", ty_sm = "离职" }, t))["ty"]);
            Assert.Equal("钱七[停用]", (string)Find(await Ok("bmrylist", new { }, t), "key", r2)["title"]);
            await Ok("bmrySave", new { ryid = r2, xm = "钱七", lxdh = "13700000002", dzyx = "q7@x.cn", bmid = bmid + "'", zw = "干事", rzsj = "2024-01-01" }, t);
            Assert.True((bool)(await Ok("bmryState", new { ryid = r2, type = "top" }, t))["bmgl"]);
            // top makes r2 the head; a second top on the current head is refused.
            Assert.Equal("当前人员已是部门最高级管理人员", await Msg("bmryState", new { ryid = r2, type = "top" }, t));
            await Ok("bmryState", new { ryid = r2, type = "delete" }, t);
            // Once deleted, the person no longer appears anywhere in the tree, so Find returns
            // null.
            Assert.Null(Find(await Ok("bmrylist", new { }, t), "key", r2));

            // Department ty comes back as a number, unlike the bool ty for staff, hence the int
            // cast.
            Assert.Equal(1, (int)(await Ok("bmState", new { bmid, type = "ty" }, t))["ty"]);
            Assert.Equal("信息中心[停用]", (string)Find(await Ok("bmlistLoad", new { }, t), "key", bmid)["title"]);
            await Ok("bmState", new { bmid, type = "delete" }, t);
            Assert.Null(Find(await Ok("bmlistLoad", new { }, t), "key", bmid));
            // dzyx is required: omitting it is refused even with every other field present.
            Assert.Equal("邮箱不能为空", await Msg("bmrySave", new { xm = "孙八", lxdh = "13700000003", bmid = "1", zw = "干事", rzsj = "2024-01-01" }, t));
        }

        [Fact]
        public async Task OperatorWithPartialRoleDoesOnlyWhatTheRoleAllows()
        {
            string t = await app.LicensedTenant();
            // A fresh licensed tenant lists just one role, jsid "000000".
            Assert.Equal(new[] { "000000" }, (await Ok("jsList", new { }, t)).Select(j => (string)j["jsid"]));
            // jsjbmc must be digits, a dot and a name (see RoleAndOperatorSavesAreValidated); the
            // new role lists second.
            string jsid = (string)(await Ok("jsSave", new { jsmc = "部门管理员", jsjbmc = "2.部门管理员", sm = "只维护部门" }, t))["jsid"];
            Assert.Equal("2.部门管理员", (string)(await Ok("jsList", new { }, t))[1]["jsjbmc"]);
            JToken info = await Ok("jsInfoLoad", new { jsid }, t);
            Assert.Equal(new[] { "100", "200" }, info["yylist"].Select(y => (string)y["yyid"]));
            // A new role starts with no permissions ticked.
            Assert.False((bool)Find(info["qxlist"], "dxlbdm", "dm_dw_bmdm")["children"][0]["checked"]);
            // Grants yyid 100 only, and for dm_dw_bmdm add but not delete, plus browse on dm_zzjg.
            // These choices drive every operator assertion that follows.
            JToken qx = await Ok("jsqxSave", new
            {
                jsid,
                yylist = new[] { new { yyid = "100", @checked = true }, new { yyid = "200", @checked = false } },
                qxlist = new[]
                {
                    new { dxlbdm = "dm_dw_bmdm", children = new[] { new { czdm = "add", @checked = true }, new { czdm = "delete", @checked = false } } },
                    new { dxlbdm = "dm_zzjg", children = new[] { new { czdm = "browse", @checked = true } } }
                }
            }, t);
            Assert.Equal(new[] { true, false }, qx["yylist"].Select(y => (bool)y["checked"]));
            // The echoed grant is looked up by dxlbid 10003, whose only ticked operation is add.
            Assert.Equal(new[] { "add" }, Find(qx["qxlist"], "dxlbid", "10003")["children"].Where(c => (bool)c["checked"]).Select(c => (string)c["czdm"]));

            string dwid = (string)(await Ok("dwlistLoad", new { }, t))[0]["key"];
            string ryid = (string)(await Ok("bmrySave", new { xm = "周九", lxdh = "13600000009", dzyx = "zj@x.cn", bmid = "3", zw = "干事", rzsj = "2024-01-01" }, t))["ryid"];
            // A role saved by an unrelated new tenant must not appear in this tenant's jslist
            // below.
            await Ok("jsSave", new { jsmc = "他人角色", jsjbmc = "2.他人" }, await app.NewTenant());
            JToken newCzy = await Ok("czyInfoLoad", new { ryid }, t);
            // For a person without an operator, czyInfoLoad proposes the person's lxdh as the
            // login dm.
            Assert.Equal("13600000009", (string)newCzy["dm"]);
            Assert.Equal(new[] { jsid }, newCzy["jslist"].Select(j => (string)j["jsid"]));
            JToken czy = await Ok("czySave", new { dwid, ryid, mm = "Pass1234", czyjbmc = "2.干事", jslist = new[] { jsid } }, t);
            string czyid = (string)czy["czyid"];
            Assert.True((bool)Find(czy["jslist"], "jsid", jsid)["checked"]);
            Assert.Equal(czyid, (string)Find(await Ok("czyList", new { dwid }, t), "key", ryid)["czyid"]);
            // czyjb is the number before the dot in czyjbmc: "2.干事" gives 2.
            Assert.Equal(2, (int)(await Ok("czyInfoLoad", new { czyid, ryid }, t))["czyjb"]);
            // Re-saving with czyid but no mm keeps the password, as the login with Pass1234 right
            // after shows.
            await Ok("czySave", new { dwid, ryid, czyid, czyjbmc = "2.干事", jslist = new[] { jsid } }, t);

            string op = await app.Login("13600000009", "Pass1234");
            Assert.NotNull(op);
            JToken opMenus = await Ok("menusLoad", new { }, op);
            // With only yyid 100 and the two granted object types, the operator's menu narrows to
            // one group holding /system/zzjg.
            Assert.Equal("/system/zzjg", (string)opMenus.Single()["children"].Single()["url"]);
            string bmid = (string)(await Ok("bminfoSave", new { bmmc = "后勤组" }, op))["bmid"];
            await Ok("zzjgList", new { type = "bm" }, op);
            Assert.Equal("心理健康教育中心", (string)(await Ok("zzjgRyList", new { }, op)).Single()["bmmc"]);
            // Each refusal names the missing grant as 【object.operation】, e.g. delete on
            // departments, which was left unticked.
            Assert.Equal("当前操作员无【dm_dw_bmdm.delete】操作权限", await Msg("bmState", new { bmid, type = "delete" }, op));
            Assert.Equal("当前操作员无【dm_qxgl_js.browse】操作权限", await Msg("jsList", new { }, op));
            Assert.Equal("当前操作员无【dm_qxgl_czy.add】操作权限", await Msg("czySave", new { dwid, ryid, mm = "Pass1234", jslist = new[] { jsid } }, op));
            // These two are refused for any non-super operator whatever the role grants.
            Assert.Equal("用户组信息只有首次进入或超级管理员才能维护", await Msg("yhzSave", new { yhzmc = "x" }, op));
            Assert.Equal("字典代码只有超级管理员才能维护", await Msg("sjzdSave", new { zdxmid = "", mc = "x", zdlbid = "100001003" }, op));

            // type mm replaces the password: the old one stops working and the new one logs in.
            await Ok("czyState", new { czyid, type = "mm", mm = "New12345" }, t);
            Assert.Null(await app.Login("13600000009", "Pass1234"));
            Assert.NotNull(await app.Login("13600000009", "New12345"));
            // ty toggles: the first call blocks login and the second restores it.
            await Ok("czyState", new { czyid, type = "ty" }, t);
            Assert.Null(await app.Login("13600000009", "New12345"));
            await Ok("czyState", new { czyid, type = "ty" }, t);
            Assert.NotNull(await app.Login("13600000009", "New12345"));
            await Ok("czyState", new { czyid, type = "delete" }, t);
            Assert.Null(await app.Login("13600000009", "New12345"));
            // Deleting the operator removes its login and clears czyid on the person's czyList
            // row.
            Assert.Null((string)Find(await Ok("czyList", new { dwid }, t), "key", ryid)["czyid"]);

            // The "000000" role is excluded from state changes.
            Assert.Equal("超级管理员角色不能变更状态", await Msg("jsState", new { jsid = "000000", type = "ty" }, t));
            Assert.True((bool)(await Ok("jsState", new { jsid, type = "gd" }, t))["gd"]);
            Assert.True((bool)(await Ok("jsState", new { jsid, type = "ty" }, t))["ty"]);
            // A stopped role refuses permission edits until it is re-enabled.
            Assert.Equal("角色已停用,请先启用", await Msg("jsqxSave", new { jsid, qxlist = new object[0] }, t));
            await Ok("jsState", new { jsid, type = "delete" }, t);
            // After deleting the added role only "000000" remains.
            Assert.Single(await Ok("jsList", new { }, t));
        }

        [Fact]
        public async Task RoleAndOperatorSavesAreValidated()
        {
            string t = await app.LicensedTenant();
            Assert.Equal("角色级别名称必须为数字+.+名称格式", await Msg("jsSave", new { jsmc = "甲", jsjbmc = "一级" }, t));
            string jsid = (string)(await Ok("jsSave", new { jsmc = "班主任", jsjbmc = "3.班主任" }, t))["jsid"];
            Assert.Equal("已有相同名称的角色存在", await Msg("jsSave", new { jsmc = "班主任", jsjbmc = "3.班主任" }, t));
            Assert.Equal("请勾选需要使用的权限", await Msg("jsqxSave", new { jsid }, t));
            string dwid = (string)(await Ok("dwlistLoad", new { }, t))[0]["key"];
            string ryid = (string)(await Ok("bmrySave", new { xm = "吴十", lxdh = "13500000010", dzyx = "w@x.cn", bmid = "1", zw = "教师", rzsj = "2024-01-01" }, t))["ryid"];
            // Five characters is below the 6 to 10 range the message states; 123456 passes below.
            Assert.Equal("密码长度只能在6-10位之间", await Msg("czySave", new { dwid, ryid, mm = "12345", czyjbmc = "3.x", jslist = new[] { jsid } }, t));
            Assert.Equal("请分配对应的角色", await Msg("czySave", new { dwid, ryid, mm = "123456", czyjbmc = "3.x" }, t));
            string phone = (string)(await Ok("yhzInfo", new { }, t))["fzr_dh"];
            // The tenant's own fzr_dh is already a login, so reusing it as dm is refused with the
            // number prefixed to the message.
            Assert.Equal(phone + ",该登录号码已被占用", await Msg("czySave", new { dwid, ryid, dm = phone, mm = "123456", czyjbmc = "3.x", jslist = new[] { jsid } }, t));
            // Builds a jsqxSave body granting only the listed operations on dm_qxgl_js, each
            // ticked.
            object Qx(string id, params string[] cz) => new { jsid = id, qxlist = new[] { new { dxlbdm = "dm_qxgl_js", children = cz.Select(c => new { czdm = c, @checked = true }) } } };
            await Ok("jsqxSave", Qx(jsid, "browse"), t);
            await Ok("czySave", new { dwid, ryid, mm = "123456", czyjbmc = "3.x", jslist = new[] { jsid } }, t);
            string op = await app.Login("13500000010", "123456");
            // With only browse granted, the operator cannot save roles.
            Assert.Equal("当前操作员无【dm_qxgl_js.edit】操作权限", await Msg("jsSave", new { jsmc = "乙", jsjbmc = "3.乙" }, op));
            await Ok("jsqxSave", Qx(jsid, "browse", "edit"), t);
            string high = (string)(await Ok("jsSave", new { jsmc = "副校长", jsjbmc = "1.副校长" }, t))["jsid"];
            // The operator's level is 3 from "3.x" and the role's is 1; a lower number ranks
            // higher, so even with edit granted both the save and the permission edit are refused.
            Assert.Equal("不能维护高于本级的角色", await Msg("jsSave", new { jsid = high, jsmc = "副校长", jsjbmc = "3.副校长" }, op));
            Assert.Equal("级别不够,不能进行操作", await Msg("jsqxSave", Qx(high, "browse"), op));
        }

        [Fact]
        public async Task NewcomerAppliesForLicenceAndWithdrawsApplication()
        {
            string t = await app.NewTenant();
            Assert.Equal("尚未注册", (string)(await Ok("xlhInfo", new { }, t))["bz"]);
            JToken apps = await Ok("xlhinit", new { ptyw = true }, t);
            // With ptyw true the list also includes yyid 900; nothing is ticked for an unlicensed
            // tenant.
            Assert.Equal(new[] { "100", "200", "900" }, apps.Select(a => (string)a["yyid"]));
            Assert.All(apps, a => Assert.False((bool)a["checked"]));
            Assert.Equal("请选中需要注册的应用", await Msg("xlhSave", new { zds = 3 }, t));
            Assert.StartsWith("注册申请已提交", await Msg("xlhSave", new { zds = 3, yylist = new[] { "200" } }, t));
            // Only one unprocessed application may exist; a second submit is refused until it is
            // withdrawn.
            Assert.Equal("当前存在未受理的注册工单信息,请先撤销后再提交", await Msg("xlhSave", new { zds = 3, yylist = new[] { "200" } }, t));
            JToken gd = (await Ok("xlhListLoad", new { }, t)).Single();
            await Ok("xlhState", new { gdid = (string)gd["gdid"], type = "cancel" }, t);
            // Cancelling records 取消 as the outcome, and a handled order can then no longer be
            // deleted.
            Assert.Equal("取消", (string)(await Ok("xlhListLoad", new { }, t))[0]["gdsl_sljg"]);
            Assert.Equal("工单已受理,不能操作", await Msg("xlhState", new { gdid = (string)gd["gdid"], type = "delete" }, t));
            await Ok("xlhSave", new { zds = 3, yylist = new[] { "100", "200" } }, t);
            // The open application is the one whose gdsl_sljg is still null; deleting it removes
            // it outright, leaving just the cancelled one.
            string second = (string)(await Ok("xlhListLoad", new { }, t)).Single(g => g["gdsl_sljg"].Type == JTokenType.Null)["gdid"];
            await Ok("xlhState", new { gdid = second, type = "delete" }, t);
            Assert.Single(await Ok("xlhListLoad", new { }, t));

            string licensed = await app.LicensedTenant("100", "200");
            JToken xlh = await Ok("xlhInfo", new { }, licensed);
            // A tenant licensed for 100 and 200 reports zds "5" and lists exactly those apps, both
            // ticked in xlhinit.
            Assert.Equal("5", (string)xlh["zds"]);
            Assert.Equal("已注册", (string)xlh["bz"]);
            Assert.Equal(new[] { "100", "200" }, xlh["list"].Select(a => (string)a["yyid"]));
            Assert.Equal(new[] { true, true }, (await Ok("xlhinit", new { }, licensed)).Select(a => (bool)a["checked"]));
        }

        [Fact]
        public async Task RegionsAreSearchedAndListed()
        {
            string t = await app.LicensedTenant();
            JToken fj = await Ok("xzdqLoad", new { dqid = "350000" }, t);
            // Searching by dqid 350000 yields 6 rows, the first named 福建省.
            Assert.Equal(6, (int)fj["total"]);
            Assert.Equal("福建省", (string)fj["list"][0]["dqmc"]);
            Assert.Equal("350203", (string)(await Ok("xzdqLoad", new { dqmc = "思明" }, t))["list"].Single()["dqid"]);
            JToken fz = await Ok("xzdqAutoCompare", new { dqmc = "福州" }, t);
            Assert.Equal(new[] { "350100", "350102", "350103" }, fz.Select(d => (string)d["value"]));
            // xzdqAutoCompare returns value/label pairs; adding xzjb "4" drops 350100 and keeps
            // 350102 and 350103.
            Assert.Equal(new[] { "350102", "350103" }, (await Ok("xzdqAutoCompare", new { dqmc = "福州", xzjb = "4" }, t)).Select(d => (string)d["value"]));
            JToken next = await app.Ok(D + "xzdqListLoad", new { dqid = "350000" }, t);
            Assert.Equal(new[] { "福州市", "厦门市" }, next.Select(d => (string)d["label"]));
            // xzdqListLoad returns the children of one dqid as label items with isLeaf, so a tree
            // can expand lazily; 福州市 has children.
            Assert.False((bool)next[0]["isLeaf"]);
        }

        [Fact]
        public async Task SettingsAreDownloadedEditedAndOverriddenPerUnit()
        {
            string t = await app.LicensedTenant();
            string dwid = (string)(await Ok("dwlistLoad", new { }, t))[0]["key"];
            // Before a download the settings tree's first node has no children.
            Assert.Empty((await Ok("xtszTree", new { }, t))[0]["children"]);
            await Ok("xtszState", new { type = "download" }, t);
            Assert.Equal(new[] { "100", "200" }, (await Ok("xtszTree", new { }, t))[0]["children"].Select(c => (string)c["key"]));
            // After the download yyid 100 has 3 settings.
            Assert.Equal(3, (int)(await Ok("xtszGrid", new { yyid = "100" }, t))["total"]);

            await Ok("xtszSave", new { sjid = "100002", pzlx = "pub", dqz = "30", bz = "密码天数" }, t);
            Assert.Equal("30", (string)Find((await Ok("xtszGrid", new { yyid = "100" }, t))["list"], "sjid", "100002")["dqz"]);
            // Omitting dqz for 100003 is refused.
            Assert.Equal("取值范围不能为空", await Msg("xtszSave", new { sjid = "100003", pzlx = "pub", bz = "b" }, t));
            // pzlx pri stores a value for this one dwid, on top of the pub value 30 set above.
            await Ok("xtszSave", new { sjid = "100002", pzlx = "pri", dwid, dqz = "60" }, t);
            string cid = (string)(await Ok("dwinfoSave", new { dwid_f = dwid, dwmc = "分校", dwlb = "分公司", zzjhdm = "91350102MA00000051", dqid = "350102", dwjb = 1 }, t))["dwid"];
            string jsid = (string)(await Ok("jsSave", new { jsmc = "配置员", jsjbmc = "2.配置员" }, t))["jsid"];
            await Ok("jsqxSave", new { jsid, yylist = new[] { new { yyid = "100", @checked = true } }, qxlist = new[] { new { dxlbdm = "dm_xtsz", children = new[] { new { czdm = "edit", @checked = true } } } } }, t);
            // A random eight-digit tail keeps the operator's lxdh, and so its login, from clashing
            // with earlier runs.
            string phone = "136" + new System.Random().Next(10000000, 99999999);
            string ryid = (string)(await Ok("bmrySave", new { xm = "配置员", lxdh = phone, dzyx = phone + "@x.cn", bmid = "3", zw = "干事", rzsj = "2024-01-01" }, t))["ryid"];
            await Ok("czySave", new { dwid = cid, ryid, mm = "Pass1234", czyjbmc = "2.配置员", jslist = new[] { jsid } }, t);
            // An operator belonging to the child unit cid may not set the parent unit's pri value,
            // despite holding dm_xtsz edit.
            Assert.Equal("本单位配置只有本单位管理或上级管理员才能设置", await Msg("xtszSave", new { sjid = "100002", pzlx = "pri", dwid, dqz = "1" }, await app.Login(phone, "Pass1234")));
            JToken tree = await Ok("xtszTree", new { }, t);
            // Units with pri values appear under the tree's second node.
            Assert.Equal(dwid, (string)tree[1]["children"][0]["key"]);
            JToken pri = await Ok("xtszGrid", new { yyid = "100", pzlx = "pri", dwid }, t);
            Assert.Equal("60", (string)pri["list"].Single()["dqz"]);
            JToken dic = await app.Ok(D + "priDicLoad", new { }, t);
            // priDicLoad serves the unit's pri value (60) rather than the pub 30.
            Assert.Equal("60", (string)Find(Find(dic, "name", "xtszList")["list"], "sjid", "100002")["dqz"]);
            await Ok("xtszSave", new { sjid = "100002", pzlx = "pri", dwid, dqz = "90" }, t);
            string again = await app.Login((string)(await Ok("yhzInfo", new { }, t))["fzr_dh"], "Abc12345");
            dic = await app.Ok(D + "priDicLoad", new { }, again);
            // A token from a fresh login as the tenant's fzr_dh sees the later value 90.
            Assert.Equal("90", (string)Find(Find(dic, "name", "xtszList")["list"], "sjid", "100002")["dqz"]);

            Assert.EndsWith("停用属性变更完成", await Msg("xtszState", new { sjid = "100002", pzlx = "pri", type = "ty" }, t));
            await Ok("xtszState", new { sjid = "100002", pzlx = "pri", type = "delete" }, t);
            Assert.Equal(0, (int)(await Ok("xtszGrid", new { yyid = "100", pzlx = "pri", dwid }, t))["total"]);
            await Ok("xtszState", new { sjid = "100002", pzlx = "pri", type = "download" }, t);
            // Deleting the pri row empties the unit's grid, and a download recreates it seeded
            // with the pub value 30.
            Assert.Equal("30", (string)(await Ok("xtszGrid", new { yyid = "100", pzlx = "pri", dwid }, t))["list"].Single()["dqz"]);

            await Ok("xtszState", new { sjid = "100002", type = "ty" }, t);
            await Ok("xtszState", new { sjid = "100002", type = "gd" }, t);
            JObject item = Find((await Ok("xtszGrid", new { yyid = "100" }, t))["list"], "sjid", "100002");
            // ty and gd on the pub setting set both flags, after which the unit's pri grid is
            // empty.
            Assert.True((bool)item["ty"] && (bool)item["gd"]);
            Assert.Equal(0, (int)(await Ok("xtszGrid", new { yyid = "100", pzlx = "pri", dwid }, t))["total"]);
        }

        [Fact]
        public async Task DictionariesAreMaintainedByTheSuperAdmin()
        {
            string t = await app.LicensedTenant();
            JToken tree = await Ok("sjzdTree", new { }, t);
            Assert.Equal(new[] { "100", "200" }, tree.Select(a => (string)a["key"]));
            Assert.Equal(3, tree[0]["children"][0]["children"].Count());
            // sjzdLoad holds two items for zdlbid 100001003 before the save below.
            Assert.Equal(2, (int)(await app.Ok(D + "sjzdLoad", new { }, t)).Single(l => (string)l["zdlbid"] == "100001003")["list"].Count());

            await Ok("sjzdSave", new { zdxmid = "", zdlbid = "100001003", mc = "未说明", xh = 3 }, t);
            Assert.Equal("已有相同名称的字典值存在", await Msg("sjzdSave", new { zdxmid = "", zdlbid = "100001003", mc = "未说明" }, t));
            JToken grid = await Ok("sjzdGrid", new { zdlbid = "100001003" }, t);
            JObject added = Find(grid["list"], "mc", "未说明");
            // Codes are two digits, counted on from the existing items: two present gives "03",
            // and the first item in an empty category gets "01" further down.
            Assert.Equal("03", (string)added["dm"]);
            string zdxmid = (string)added["zdxmid"];
            JToken loaded = null;
            // sjzdLoad may lag behind the save, so it is polled up to 50 times at 100 ms (about 5
            // s) until three items appear.
            for (int i = 0; i < 50 && (loaded == null || loaded["list"].Count() < 3); i++)
            {
                await Task.Delay(100);
                loaded = (await app.Ok(D + "sjzdLoad", new { }, t)).Single(l => (string)l["zdlbid"] == "100001003");
            }
            Assert.Equal("未说明", (string)loaded["list"][2]["text"]);

            await Ok("sjzdStatus", new { zdxmid, type = "ty" }, t);
            Assert.True((bool)Find((await Ok("sjzdGrid", new { zdlbid = "100001003" }, t))["list"], "zdxmid", zdxmid)["ty"]);
            await Ok("sjzdStatus", new { zdxmid, type = "delete" }, t);
            // Delete removes the item, leaving the grid back at its 2 rows.
            Assert.Equal(2, (int)(await Ok("sjzdGrid", new { zdlbid = "100001003" }, t))["total"]);
            // A download with no zdxmid is accepted and answered with its own message.
            Assert.Equal("字典下载完毕", await Msg("sjzdStatus", new { type = "download" }, t));

            await Ok("sjzdLbSave", new { zdlbid_f = "100001", mc = "民族" }, t);
            Assert.Equal("已有相同名称的字典值存在", await Msg("sjzdLbSave", new { zdlbid_f = "100001", mc = "民族" }, t));
            JObject lb = Find(await Ok("sjzdTree", new { }, t), "title", "民族");
            // The new category under 100001 takes the next id, 100001004, and has no children yet.
            Assert.Equal("100001004", (string)lb["zdlbid"]);
            Assert.True((bool)lb["isLeaf"]);
            await Ok("sjzdSave", new { zdxmid = "", zdlbid = "100001004", mc = "汉族" }, t);
            Assert.Equal("01", (string)(await Ok("sjzdGrid", new { zdlbid = "100001004" }, t))["list"].Single()["dm"]);
            app.Sql("update dmgl_us.dbo.dm_sjzd_lb set zt=1 where zdlbid_f='-1' and yhid='" + (await Ok("yhzInfo", new { }, t))["yhid"] + "'");
            await Ok("sjzdLbSave", new { yyid = "10'0", mc = "自定义" }, t);
        }

        [Fact]
        public async Task DictionaryDownloadsServeTenantData()
        {
            string t = await app.LicensedTenant();
            JToken yhz = await Ok("yhzInfo", new { }, t);
            string yhid = (string)yhz["yhid"];
            // pubDicLoad takes an array of dic_name requests and answers with data in the same
            // order.
            JToken pub = await app.Ok(D + "pubDicLoad", new object[] { new { dic_name = "dm_sjzd" }, new { dic_name = "dm_dwdm" }, new { dic_name = "dm_xzdq" } }, t);
            Assert.Contains(pub["data"][0]["list"], l => (string)l["mc"] == "性别");
            // The unit dictionary holds one entry, the tenant's single unit named after yhzmc.
            Assert.Equal((string)yhz["yhzmc"], (string)pub["data"][1]["list"].Single()["text"]);
            Assert.Equal("东城区", (string)Find(pub["data"][2]["list"], "value", "110100")["children"][0]["label"]);

            // commPubDicInit is called without a token, identifying the tenant by yhid in the
            // body; its payload sits under result.
            JToken comm = (await app.Post(D + "commPubDicInit", new { yhid, postData = new[] { new { dic_name = "dm_dwdm" } } }))["result"];
            Assert.Equal((string)yhz["yhzmc"], (string)comm["data"][0]["list"][0]["dwmc"]);
            JToken ry = await Ok("bmrySave", new { xm = "郑一", lxdh = "13400000001", dzyx = "z@x.cn", bmid = "1", zw = "教师", rzsj = "2024-01-01" }, t);
            JObject pri = await app.Post(D + "commPriDicInit", new { yhid, ryid = (string)ry["ryid"] });
            // rylist lists 管理员 first and then the person just saved.
            Assert.Equal(new[] { "管理员", "郑一" }, pri["result"]["rylist"].Select(r => (string)r["xm"]));

            JToken dic = await app.Ok(D + "priDicLoad", new { }, t);
            // The private dictionary holds exactly these seven named lists, in this order.
            Assert.Equal(new[] { "dwdmList", "sjzdList", "xtszList", "xjdwList", "rydmList", "bmdmList", "bmryList" }, dic.Select(d => (string)d["name"]));
            Assert.NotNull(Find(Find(dic, "name", "bmdmList")["list"], "title", "校长办公室"));

            string dwid = (string)ry["dwid"];
            app.Sql("insert into dmgl_edu.dbo.dm_mindinfo values ('" + yhid + "','m1','" + dwid + "',N'一号机','10.0.0.1',0,0,'',GETDATE())");
            app.Sql("insert into dmgl_edu.dbo.dm_mindinfo values ('" + yhid + "','m2','" + dwid + "',N'二号机','10.0.0.2',1,0,'',GETDATE())");
            app.Sql("insert into dmgl_edu.dbo.dm_event values ('" + yhid + "','E01',N'火警',0,0,'',GETDATE())");
            app.Sql("insert into dmgl_edu.dbo.dm_location values ('" + yhid + "','L01','" + dwid + "',N'操场','室外',N'东侧',0,0,'',GETDATE())");
            // Only m1 comes back, labelled name[ip]; m2 differs from it only by the 1 in its sixth
            // column.
            Assert.Equal("一号机[10.0.0.1]", (string)(await app.Ok(D + "mindlist", new { }, t)).Single()["label"]);
            Assert.Equal("火警", (string)(await app.Ok(D + "eventlist", new { }, t)).Single()["title"]);
            Assert.Equal("东侧", (string)(await app.Ok(D + "locationlist", new { }, t)).Single()["locationinfo"]);
        }
    }
}
