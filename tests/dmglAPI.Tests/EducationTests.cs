/*
 * End-to-end tests of the education endpoints under /api/userAction/ and the GQAQ endpoints under
 * /api/dataInit/, run through the shared in-process app from AppFixture. Most tests begin with
 * NewSchool, which creates a licensed tenant, reads its group and unit ids, and inserts face
 * device M1. Grades saved with mid M1 get a face library in HKISAPI/device.json, which Device()
 * reads back. Rows with no save endpoint here, such as students and mental-health records, are
 * inserted with raw SQL. Operator builds a restricted operator for the permission checks.
 * Assertions compare the exact msg strings the server returns.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace dmglAPI.Tests
{
    [Collection("app")]
    public class EducationTests
    {
        readonly AppFixture app;

        public EducationTests(AppFixture app)
        {
            this.app = app;
        }

        const string U = "/api/userAction/";

        class School
        {
            public string token, yhid, dwid;
        }

        /// <summary>有许可的学校：用户组、本单位，及单位的人脸设备M1</summary>
        async Task<School> NewSchool()
        {
            // The unit id is the key of the first node of njxxTree, which is the unit node (sjlx
            // "dw" in the first test).
            School s = new School { token = await app.LicensedTenant() };
            s.yhid = (string)(await app.Ok(U + "yhzInfo", new { }, s.token))["yhid"];
            s.dwid = (string)(await app.Ok(U + "njxxTree", new { }, s.token))[0]["key"];
            // Devices have no save endpoint here, so M1 goes straight into dm_mindinfo. The insert
            // is positional and follows the table's column order. Grade passes mid M1, so every
            // grade gets its library on this device.
            app.Sql("insert into dmgl_edu.dbo.dm_mindinfo values ('" + s.yhid + "','M1','" + s.dwid + "',N'教学楼人脸机','192.168.1.64',0,0,'',getdate())");
            return s;
        }

        /// <summary>
        /// Passing njzzid "无" saves the grade with no leader chosen. A person id, such as the
        /// creator's cjrid, gives njzz a name instead.
        /// </summary>
        Task<JToken> Grade(School s, int nj, string njmc, string njzzid = "无")
        {
            return app.Ok(U + "njxxSave", new { nj, njmc, njlx = "小学", njzzid, mid = "M1" }, s.token);
        }

        void Student(School s, JToken grade, string bjid, string xsid, string xm, string xh)
        {
            // This is a positional insert into sj_xx_xsxx that takes njid, njmc and fdid from the
            // saved grade, tying the student to that grade's face library. xm and xh must match
            // photo names such as 李四_002.jpg.
            app.Sql("insert into dmgl_edu.dbo.sj_xx_xsxx values ('" + s.yhid + "','" + xsid + "','" + s.dwid + "','" + grade["njid"] + "',N'" + grade["njmc"] + "','" + bjid + "',N'一班','" + xh + "',N'" + xm + "',0,null,null,null,null,null,0,'" + grade["fdid"] + "',null,0,0,getdate())");
        }

        JObject Device()
        {
            // The file is reread on every call, so each check sees the device's current libraries
            // and faces.
            return JObject.Parse(File.ReadAllText(Path.Combine(app.DataRoot, "HKISAPI", "device.json")));
        }

        async Task<JObject> Upload(string action, string query, string name, byte[] content, string token)
        {
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, U + action + "?" + query);
            // The file goes in the multipart field "file", and the other parameters travel in the
            // query string. A null token sends no Authorization header.
            request.Content = new MultipartFormDataContent { { new ByteArrayContent(content), "file", name } };
            request.Headers.Authorization = token == null ? null : new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage response = await app.Client.SendAsync(request);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>本校一名只有给定权限（对象.操作）的操作员，返回其登录令牌</summary>
        async Task<string> Operator(School s, params string[] qx)
        {
            string phone = "136" + new Random().Next(10000000, 99999999);
            string jsid = (string)(await app.Ok(U + "jsSave", new { jsmc = "教师" + phone, jsjbmc = "2.教师" }, s.token))["jsid"];
            // Turns each "object.action" into qxlist groups. For example, ("dm_lb.browse",
            // "dm_lb.edit") gives one entry with dxlbdm dm_lb and children browse and edit, both
            // checked.
            var qxlist = qx.Select(q => q.Split('.')).GroupBy(q => q[0]).Select(g => new { dxlbdm = g.Key, children = g.Select(q => new { czdm = q[1], @checked = true }) });
            await app.Ok(U + "jsqxSave", new { jsid, yylist = new[] { new { yyid = "200", @checked = true } }, qxlist }, s.token);
            string ryid = (string)(await app.Ok(U + "bmrySave", new { xm = "教师", lxdh = phone, dzyx = phone + "@x.cn", bmid = "3", zw = "教师", rzsj = "2024-01-01" }, s.token))["ryid"];
            await app.Ok(U + "czySave", new { dwid = s.dwid, ryid, mm = "Pass1234", czyjbmc = "2.教师", jslist = new[] { jsid } }, s.token);
            // The operator signs in with the phone number given as lxdh and the password given to
            // czySave.
            return await app.Login(phone, "Pass1234");
        }

        /// <summary>
        /// A grade needs an existing device. Saving a grade creates its library on the device, and
        /// deleting the grade removes the library and frees the grade number.
        /// </summary>
        [Fact]
        public async Task GradeNeedsFaceDeviceGetsFaceLibraryAndIsListedChangedAndDeleted()
        {
            School s = await NewSchool();
            JToken tree = await app.Ok(U + "njxxTree", new { }, s.token);
            Assert.Equal("dw", (string)tree[0]["sjlx"]);
            Assert.Empty(tree[0]["children"]);
            // M9 is not in dm_mindinfo, so the save is refused.
            Assert.Equal("年级对应的AI设备不能存在", (string)(await app.Post(U + "njxxSave", new { nj = 1, njmc = "一年级", njlx = "小学", njzzid = "无", mid = "M9" }, s.token))["msg"]);

            JToken g = await Grade(s, 1, "一年级");
            string fdid = (string)g["fdid"];
            Assert.False(string.IsNullOrEmpty(fdid));
            // The library on M1 is named from njmc plus 人脸库.
            Assert.Equal("一年级人脸库", (string)Device()["M1"][fdid]["name"]);
            // Uniqueness is on the number nj: a second grade 1 is refused even though its name
            // differs.
            Assert.Equal("当前年级已存在", (string)(await app.Post(U + "njxxSave", new { nj = 1, njmc = "一年级(重)", njlx = "小学", njzzid = "无", mid = "M1" }, s.token))["msg"]);
            // Editing by njid keeps the same fdid. Passing the creator's cjrid as njzzid resolves
            // to 管理员, the name NewTenant registered.
            JToken edited = await app.Ok(U + "njxxSave", new { njid = g["njid"], nj = 1, njmc = "一年级", njlx = "小学", njzzid = g["cjrid"], mid = "M1", njsm = "新生" }, s.token);
            Assert.Equal("管理员", (string)edited["njzz"]);
            Assert.Equal(fdid, (string)edited["fdid"]);

            JToken list = await app.Ok(U + "njxxlist", new { }, s.token);
            Assert.Equal((string)g["njid"], (string)list.Single()["value"]);
            Assert.Equal("一年级", (string)list.Single()["label"]);
            JToken search = await app.Ok(U + "njxxSearch", new { }, s.token);
            Assert.Equal("教学楼人脸机", (string)search.Single()["mmc"]);
            Assert.Equal("新生", (string)search.Single()["njsm"]);
            Assert.Equal("[小学]一年级", (string)(await app.Ok(U + "njxxTree", new { }, s.token))[0]["children"].Single()["title"]);

            // Type ty answers with the ty flag, which is true after this call.
            Assert.True((bool)(await app.Ok(U + "njxxState", new { njid = g["njid"], type = "ty" }, s.token))["ty"]);
            await app.Ok(U + "njxxState", new { njid = g["njid"], type = "delete" }, s.token);
            Assert.Empty(await app.Ok(U + "njxxlist", new { }, s.token));
            // Deleting the grade also deletes its library from device.json.
            Assert.Null(Device()["M1"][fdid]);
            // With the first grade 1 deleted, grade number 1 can be saved again.
            Assert.Equal("一年级", (string)(await Grade(s, 1, "一年级"))["njmc"]);
            Assert.Equal("无效的年级信息", (string)(await app.Post(U + "njxxState", new { njid = "none", type = "ty" }, s.token))["msg"]);
        }

        /// <summary>
        /// Covers classes end to end: saving with head teachers, the permission check, merging,
        /// deleting with number reuse, and promoting a whole grade.
        /// </summary>
        [Fact]
        public async Task ClassesAreSavedMergedDeletedAndPromotedWithTheirGrade()
        {
            School s = await NewSchool();
            JToken g1 = await Grade(s, 1, "一年级");
            string admin = (string)g1["cjrid"];
            g1 = await app.Ok(U + "njxxSave", new { njid = g1["njid"], nj = 1, njmc = "一年级", njlx = "小学", njzzid = admin, mid = "M1" }, s.token);
            // Grade 2 is made and deleted at once, so the next grade 2 reuses the number. That
            // save also succeeds with an apostrophe at the end of the name.
            await app.Ok(U + "njxxState", new { njid = (await Grade(s, 2, "二年级"))["njid"], type = "delete" }, s.token);
            JToken g2 = await Grade(s, 2, "二年级'");
            JToken c1 = await app.Ok(U + "bjxxSave", new { njid = g1["njid"], bj = 1, bjmc = "一(1)班", bjlx = "普通", bzrid = admin, fbzrid = admin }, s.token);
            Assert.Equal("管理员", (string)c1["bzr"]);
            JToken c2 = await app.Ok(U + "bjxxSave", new { njid = g1["njid"], bj = 2, bjmc = "一(2)班", bjlx = "普通", bzrid = admin }, s.token);
            // Setting bzrid "无" leaves this class with no head teacher, which the promotion check
            // at the end relies on.
            await app.Ok(U + "bjxxSave", new { njid = g2["njid"], bj = 1, bjmc = "二(1)班", bjlx = "普通", bzrid = "无" }, s.token);
            Assert.Equal("无效的年级信息", (string)(await app.Post(U + "bjxxSave", new { njid = "none", bj = 1, bjmc = "x", bjlx = "普通", bzrid = admin }, s.token))["msg"]);
            string gradeOnly = await Operator(s, "dm_xx_njxx.add", "dm_xx_njxx.edit");
            // The operator holds only dm_xx_njxx rights, so the class save is refused and the
            // message names the missing right.
            Assert.Equal("当前操作员无【dm_xx_bjxx.add】操作权限", (string)(await app.Post(U + "bjxxSave", new { njid = g1["njid"], bj = 3, bjmc = "一(3)班", bjlx = "普通", bzrid = admin }, gradeOnly))["msg"]);

            JToken list = await app.Ok(U + "bjxxlist", new { njid = g1["njid"] }, s.token);
            Assert.Equal(new[] { "一(1)班", "一(2)班" }, list.Select(c => (string)c["label"]));
            JToken tree = await app.Ok(U + "njxxTree", new { }, s.token);
            // The tree nests classes under their grade node, which is found here by njid.
            Assert.Equal(2, tree[0]["children"].First(n => (string)n["njid"] == (string)g1["njid"])["children"].Count());

            // 合并：一(2)班并入一(1)班后停用
            await app.Ok(U + "bjxxState", new { njid = g1["njid"], bjid = c1["bjid"], type = "hb", otherbjid = "[\"" + c2["bjid"] + "\"]" }, s.token);
            // The hb call above passes otherbjid as a JSON array string such as ["<bjid>"]. The
            // merged class c2 is then marked with a ty_sm naming the target grade and class.
            Assert.True((bool)(await app.Ok(U + "bjxxState", new { njid = g1["njid"], bjid = c1["bjid"], type = "ty" }, s.token))["ty"]);
            JToken merged = (await app.Ok(U + "njxxTree", new { }, s.token))[0]["children"].First(n => (string)n["njid"] == (string)g1["njid"])["children"];
            Assert.Equal("班级合并到一年级一(1)班", (string)merged.First(c => (string)c["bjid"] == (string)c2["bjid"])["ty_sm"]);
            await app.Ok(U + "bjxxState", new { njid = g1["njid"], bjid = c1["bjid"], type = "ty" }, s.token);
            await app.Ok(U + "bjxxState", new { njid = g1["njid"], bjid = c2["bjid"], type = "delete" }, s.token);
            // After c2 is deleted, class number 2 can be saved again as c3.
            JToken c3 = await app.Ok(U + "bjxxSave", new { njid = g1["njid"], bj = 2, bjmc = "一(2)班", bjlx = "普通", bzrid = admin }, s.token);
            await app.Ok(U + "bjxxState", new { njid = g1["njid"], bjid = c3["bjid"], type = "delete" }, s.token);
            // Only c1 remains once c3 is deleted.
            Assert.Single(await app.Ok(U + "bjxxlist", new { njid = g1["njid"] }, s.token));

            // 升班：二年级各班接任一年级各班的班主任，年级组长随之接任
            Assert.Equal("升班完成", (string)(await app.Post(U + "njxxState", new { njid = g1["njid"], type = "sb" }, s.token))["msg"]);
            JToken grades = await app.Ok(U + "njxxSearch", new { }, s.token);
            // g2 had no leader and its class had bzrid "无". So 管理员 in both places can only have
            // come from g1's leader and c1's head teacher.
            Assert.Equal("管理员", (string)grades.First(n => (string)n["njid"] == (string)g2["njid"])["njzz"]);
            JToken g2Classes = (await app.Ok(U + "njxxTree", new { }, s.token))[0]["children"].First(n => (string)n["njid"] == (string)g2["njid"])["children"];
            Assert.Equal("管理员", (string)g2Classes.Single()["bzr"]);
        }

        /// <summary>
        /// Covers a scale with items, options and score ranges: the field round trip, the score
        /// limits, the tree and info views, permissions, and deletion level by level.
        /// </summary>
        [Fact]
        public async Task ScaleRoundTripsWithItemsScoresAndRanges()
        {
            School s = await NewSchool();
            var body = new { lbfl = "心理健康", lbmc = "焦虑自评量表", lbdm = "SAS", jfsm = "按1-4计分", pfsm = "总分越高越焦虑", zysx = "独立完成", zf = 100, bz = "备注" };
            JToken saved = await app.Ok(U + "lbSave", body, s.token);
            JObject info = (JObject)await app.Ok(U + "lbInfo", new { lbid = saved["lbid"] }, s.token);
            foreach (JProperty p in ((JObject)saved).Properties())
            {
                if (p.Value.Type == JTokenType.Date)
                {
                    // Dates are compared within 5 ms, because the value read back may differ
                    // slightly from the one the save returned.
                    Assert.Equal((DateTime)p.Value, (DateTime)info[p.Name], TimeSpan.FromMilliseconds(5));
                }
                else
                {
                    Assert.True(JToken.DeepEquals(p.Value, info[p.Name]), p.Name + ": " + p.Value + " / " + info[p.Name]);
                }
            }
            // Several errors join into one msg in a fixed order. lbdm is missing in both calls,
            // yet only the first call reports it, because its lbmc is empty too.
            Assert.Equal("量表代码不能为空!量表名称不能为空!", (string)(await app.Post(U + "lbSave", new { lbfl = "x", lbmc = "", zf = 1 }, s.token))["msg"]);
            Assert.Equal("量表分类不能为空!量表总分不能为空!", (string)(await app.Post(U + "lbSave", new { lbmc = "抑郁量表" }, s.token))["msg"]);
            // With no lbdm, the code comes from the name: 抑郁量表, in pinyin yi yu liang biao, gives
            // the initials YYLB.
            Assert.Equal("YYLB", (string)(await app.Ok(U + "lbSave", new { lbfl = "心理健康", lbmc = "抑郁量表", zf = 50 }, s.token))["lbdm"]);
            string lbid = (string)saved["lbid"];

            JToken xm = await app.Ok(U + "lbxmSave", new { lbid, xh = 1, xmmc = "紧张", xmlx = "单选", xmfz = 60 }, s.token);
            // Item scores may not sum past the total: 60 + 41 = 101 > 100 is refused, while 60 +
            // 40 = 100 is accepted.
            Assert.Equal("项目合计分值已超过总分!", (string)(await app.Post(U + "lbxmSave", new { lbid, xh = 2, xmmc = "失眠", xmlx = "单选", xmfz = 41 }, s.token))["msg"]);
            JToken xm2 = await app.Ok(U + "lbxmSave", new { lbid, xh = 2, xmmc = "失眠", xmlx = "单选", xmfz = 40 }, s.token);
            Assert.Equal(new[] { "紧张", "失眠" }, (await app.Ok(U + "lbxmlist", new { lbid }, s.token)).Select(x => (string)x["xmmc"]));

            // An option's score is capped by its item's score, which is 60 for 紧张.
            Assert.Equal("分值不能超过该项的总分值!", (string)(await app.Post(U + "lbxmmxSave", new { lbid, xmid = xm["xmid"], pfsm = "总是", fz = 61 }, s.token))["msg"]);
            JToken mx = await app.Ok(U + "lbxmmxSave", new { lbid, xmid = xm["xmid"], xh = 1, pfsm = "从不", fz = 0 }, s.token);
            // The batch updates the entry that carries mx's pfxid, renaming 从不 to 没有. It adds the
            // entry with an empty pfxid as a new option.
            await app.Ok(U + "lbxmmxPlSave", new[] { new { lbid, xmid = xm["xmid"], pfxid = (string)mx["pfxid"], xh = 1, pfsm = "没有", fz = 0 }, new { lbid, xmid = xm["xmid"], pfxid = "", xh = 2, pfsm = "总是", fz = 60 } }, s.token);
            Assert.Equal(new[] { "没有", "总是" }, (await app.Ok(U + "lbxmmxlist", new { lbid, xmid = xm["xmid"] }, s.token)).Select(x => (string)x["pfsm"]));
            // One entry over the cap (99 > 60) rejects the whole batch. The list keeps its two
            // options, and 偶尔 is not added.
            Assert.Equal("分值不能超过该项的总分值!", (string)(await app.Post(U + "lbxmmxPlSave", new[] { new { lbid, xmid = xm["xmid"], pfsm = "偶尔", fz = 10 }, new { lbid, xmid = xm["xmid"], pfsm = "过高", fz = 99 } }, s.token))["msg"]);
            Assert.Equal(2, (await app.Ok(U + "lbxmmxlist", new { lbid, xmid = xm["xmid"] }, s.token)).Count());

            // The upper bound fz2 of 101 exceeds the scale total of 100.
            Assert.Equal("分值不能大于量表总分!", (string)(await app.Post(U + "lbpfSave", new { lbid, fz1 = 50, fz2 = 101, fzsm = "重度" }, s.token))["msg"]);
            JToken pf = await app.Ok(U + "lbpfSave", new { lbid, fz1 = 50, fz2 = 100, fzsm = "焦虑", jkjy = "就医" }, s.token);
            await app.Ok(U + "lbpfSave", new { lbid, fz1 = 0, fz2 = 49, fzsm = "正常" }, s.token);
            // Ranges come back ordered by lower bound, so 正常 (0-49), saved last, is listed before
            // 焦虑 (50-100).
            Assert.Equal(new[] { "正常", "焦虑" }, (await app.Ok(U + "lbpflist", new { lbid }, s.token)).Select(x => (string)x["fzsm"]));

            // lbTree groups scales under their lbfl category and nests each item's options as
            // xmlist[].pflist.
            JToken lb = (await app.Ok(U + "lbTree", new { }, s.token)).Single(f => (string)f["key"] == "心理健康")["children"].Single(l => (string)l["key"] == lbid);
            Assert.Equal(new[] { "没有", "总是" }, lb["xmlist"][0]["pflist"].Select(x => (string)x["pfsm"]));
            JToken full = await app.Ok(U + "lbInfo", new { lbid }, s.token);
            Assert.Equal(2, full["pfxm"].Count());
            Assert.Equal("正常", (string)full["fzmx"][0]["fzsm"]);

            string editOnly = await Operator(s, "dm_lb.browse", "dm_lb.edit");
            foreach ((string job, object state) in new (string, object)[] { ("lbpfState", new { lbid, pgid = pf["pgid"], type = "delete" }), ("lbxmmxState", new { lbid, xmid = xm["xmid"], pfxid = mx["pfxid"], type = "delete" }), ("lbxmState", new { lbid, xmid = xm2["xmid"], type = "delete" }), ("lbState", new { lbid, type = "delete" }) })
            {
                // Each of the four delete levels is refused to an operator holding only browse and
                // edit, with a message naming dm_lb.delete.
                Assert.Equal("当前操作员无【dm_lb.delete】操作权限", (string)(await app.Post(U + job, state, editOnly))["msg"]);
            }
            await app.Ok(U + "lbpfState", new { lbid, pgid = pf["pgid"], type = "delete" }, s.token);
            Assert.Single(await app.Ok(U + "lbpflist", new { lbid }, s.token));
            // mx reads 没有 since the batch save, so deleting it leaves 总是 as the only option.
            await app.Ok(U + "lbxmmxState", new { lbid, xmid = xm["xmid"], pfxid = mx["pfxid"], type = "delete" }, s.token);
            Assert.Single(await app.Ok(U + "lbxmmxlist", new { lbid, xmid = xm["xmid"] }, s.token));
            Assert.Equal("停用", (string)(await app.Ok(U + "lbxmState", new { lbid, xmid = xm2["xmid"], type = "ty", ty_sm = "停用" }, s.token))["ty_sm"]);
            await app.Ok(U + "lbxmState", new { lbid, xmid = xm2["xmid"], type = "delete" }, s.token);
            Assert.Single(await app.Ok(U + "lbxmlist", new { lbid }, s.token));
            full = await app.Ok(U + "lbInfo", new { lbid }, s.token);
            Assert.Equal("紧张", (string)full["pfxm"].Single()["xmmc"]);
            Assert.Equal("总是", (string)full["pfxm"][0]["pflr"].Single()["pfsm"]);
            Assert.Equal("正常", (string)full["fzmx"].Single()["fzsm"]);
            Assert.True((bool)(await app.Ok(U + "lbState", new { lbid, type = "ty" }, s.token))["ty"]);
            // The disabled SAS scale still counts in lblist, alongside 抑郁量表.
            Assert.Equal(2, (await app.Ok(U + "lblist", new { lbfl = "心理健康" }, s.token)).Count());
            await app.Ok(U + "lbState", new { lbid, type = "delete" }, s.token);
            Assert.Equal("抑郁量表", (string)(await app.Ok(U + "lblist", new { }, s.token)).Single()["lbmc"]);
            Assert.Equal("无效的量表信息", (string)(await app.Post(U + "lbInfo", new { lbid = "none" }, s.token))["msg"]);
        }

        /// <summary>
        /// Covers questions: validation, the edit and delete rights, the unit check, tree order and
        /// the category filter.
        /// </summary>
        [Fact]
        public async Task QuestionLibraryIsSavedShownInTreeAndDeleted()
        {
            School s = await NewSchool();
            // Missing fields produce the answer, content and number errors, joined in that order.
            Assert.Equal("问题答案不能为空!问题内容不能为空!序号不能为空!", (string)(await app.Post(U + "wtjdSave", new { wtfl = "学生安全" }, s.token))["msg"]);
            JToken wt = await app.Ok(U + "wtjdSave", new { wtfl = "学生安全", xh = 2, wtlr = "溺水如何预防？", wtda = "不私自下水" }, s.token);
            await app.Ok(U + "wtjdSave", new { wtfl = "学生安全", xh = 1, wtlr = "地震怎么办？", wtda = "就近躲避" }, s.token);
            await app.Ok(U + "wtjdSave", new { wtfl = "学校教育", xh = 1, wtlr = "作业多吗？", wtda = "适量" }, s.token);
            JToken edited = await app.Ok(U + "wtjdSave", new { wtid = wt["wtid"], wtfl = "学生安全", xh = 2, wtlr = "溺水如何预防？", wtda = "结伴并有大人陪同" }, s.token);
            // An edit by wtid answers with a tree node whose key is the same id.
            Assert.Equal((string)wt["wtid"], (string)edited["key"]);
            string browseOnly = await Operator(s, "dm_wtjd.browse");
            // Browse-only rights refuse even a new question, with the dm_wtjd.edit message.
            Assert.Equal("当前操作员无【dm_wtjd.edit】操作权限", (string)(await app.Post(U + "wtjdSave", new { wtfl = "学生安全", xh = 3, wtlr = "火灾？", wtda = "报警" }, browseOnly))["msg"]);
            string editOnly = await Operator(s, "dm_wtjd.browse", "dm_wtjd.edit");
            Assert.Equal("当前操作员无【dm_wtjd.delete】操作权限", (string)(await app.Post(U + "wtjdState", new { wtid = wt["wtid"], type = "delete" }, editOnly))["msg"]);
            JToken other = await app.Ok(U + "wtjdSave", new { wtfl = "学校教育", xh = 2, wtlr = "校服？", wtda = "统一" }, s.token);
            app.Sql("update dmgl_edu.dbo.dm_wtjd set dwid='other' where wtid='" + other["wtid"] + "'");
            // After the row's dwid is set to another unit, saving it from this school is refused.
            Assert.Equal("非本单位数据不能操作", (string)(await app.Post(U + "wtjdSave", new { wtid = other["wtid"], wtfl = "学校教育", xh = 2, wtlr = "校服？", wtda = "自选" }, s.token))["msg"]);

            JToken dw = (await app.Ok(U + "wtjdTree", new { }, s.token))[0];
            JToken safety = dw["children"].Single(f => (string)f["key"] == "学生安全")["children"];
            // Questions sit under their category node sorted by xh: 地震 (xh 1) comes before 溺水 (xh
            // 2), even though 溺水 was saved first.
            Assert.Equal(new[] { "地震怎么办？", "溺水如何预防？" }, safety.Select(q => (string)q["title"]));
            Assert.Equal("结伴并有大人陪同", (string)safety[1]["wtda"]);
            // The wtfl filter leaves only the 学校教育 category.
            Assert.Single((await app.Ok(U + "wtjdTree", new { wtfl = "学校教育" }, s.token))[0]["children"]);

            await app.Ok(U + "wtjdState", new { wtid = wt["wtid"], type = "delete" }, s.token);
            JToken after = (await app.Ok(U + "wtjdTree", new { wtfl = "学生安全" }, s.token))[0]["children"].Single()["children"];
            Assert.Equal("地震怎么办？", (string)after.Single()["title"]);
            Assert.Equal("无效的文件信息", (string)(await app.Post(U + "wtjdState", new { wtid = "none", type = "delete" }, s.token))["msg"]);
        }

        /// <summary>
        /// A plain upload is stored under files/&lt;folder&gt;/, served back, and deleted only by
        /// the uploading unit. Bad file types, empty files, path escapes and missing login are all
        /// refused.
        /// </summary>
        [Fact]
        public async Task UploadedFileIsServedAndDeletedOnlyByItsUnit()
        {
            School s = await NewSchool();
            // The bytes 65, 66, 67 are ASCII "ABC", which the served file must return. The
            // filesize field reports them as 3.00B.
            JObject up = await Upload("FileUpload", "folder=doc", "note.txt", new byte[] { 65, 66, 67 }, s.token);
            Assert.Equal("文件上传成功", (string)up["msg"]);
            string url = (string)up["result"]["fileurl"];
            Assert.StartsWith("files/doc/", url);
            Assert.Equal("3.00B", (string)up["result"]["filesize"]);
            Assert.Equal("ABC", await app.Client.GetStringAsync("/" + url));

            Assert.Equal(s.dwid, (string)up["result"]["dwid"]);
            JObject other = await Upload("FileUpload", "", "b.txt", new byte[] { 1 }, s.token);
            // Once the row is moved to another unit, this school's delete is refused.
            app.Sql("update dmgl_edu.dbo.sj_files_url set dwid='other' where fileid='" + other["result"]["fileid"] + "'");
            Assert.Equal("非上传单位不能删除", (string)(await app.Post(U + "FileDelete", new { fileid = other["result"]["fileid"] }, s.token))["msg"]);
            Assert.Equal("数据删除完成", (string)(await app.Post(U + "FileDelete", new { fileid = up["result"]["fileid"] }, s.token))["msg"]);
            // Deleting the record also removes the file under DataRoot.
            Assert.False(File.Exists(Path.Combine(app.DataRoot, url)));
            Assert.Equal("未找到有效的信息", (string)(await app.Post(U + "FileDelete", new { fileid = "none" }, s.token))["msg"]);

            Assert.Equal("非法文件", (string)(await Upload("FileUpload", "", "run.exe", new byte[] { 1 }, s.token))["msg"]);
            Assert.Equal("没有接收到文件", (string)(await Upload("FileUpload", "", "empty.txt", new byte[0], s.token))["msg"]);
            string outside = "dmgl-out-" + Guid.NewGuid().ToString("N");
            // A folder containing ../.. is refused, and no directory appears outside DataRoot.
            Assert.Equal("非法文件", (string)(await Upload("FileUpload", "folder=../../" + outside, "a.txt", new byte[] { 1 }, s.token))["msg"]);
            Assert.False(Directory.Exists(Path.Combine(app.DataRoot, "..", outside)));
            Assert.Equal("未登录或登录已失效，请重新登录", (string)(await Upload("FileUpload", "", "a.txt", new byte[] { 1 }, null))["msg"]);
        }

        /// <summary>
        /// Face photos reach the grade's library on M1 by three paths. A zip covers a whole class.
        /// A later batch handles a photo uploaded before its student existed. A registered
        /// student's photo is pushed automatically.
        /// </summary>
        [Fact]
        public async Task StudentPhotosReachTheFaceDeviceAndAreModelled()
        {
            School s = await NewSchool();
            JToken g = await Grade(s, 3, "三年级");
            string bjid = (string)(await app.Ok(U + "bjxxSave", new { njid = g["njid"], bj = 1, bjmc = "一班", bjlx = "普通", bzrid = "无" }, s.token))["bjid"];
            // x[1] and x[2] arrive by zip, x[3] is uploaded before its student row exists, and
            // x[0] after.
            string[] x = Enumerable.Range(0, 4).Select(i => Guid.NewGuid().ToString("N")).ToArray();
            JObject faces() => (JObject)Device()["M1"][(string)g["fdid"]]["faces"];
            // dyb and dybid link the file to the student's sj_xx_xsxx row. 100 KB of zeros is
            // accepted as a photo.
            async Task<JObject> Photo(string xsid, string name) => await Upload("FileUpload", "folder=XSXX&dyb=sj_xx_xsxx&dybid=" + xsid, name, new byte[100 * 1024], s.token);

            // Processing runs in the background, so this polls modelUpdate every 100 ms, at most
            // 50 times (about 5 s). It returns the last msg, so a timeout shows what came back.
            async Task<string> Modelled(string expected)
            {
                string msg = null;
                for (int i = 0; i < 50 && msg != expected; i++)
                {
                    await Task.Delay(100);
                    msg = (string)(await app.Post(U + "facePlState", new { bjid, type = "modelUpdate" }, s.token))["msg"];
                }
                return msg;
            }

            // 学校的第一批照片：姓名_学号.jpg 的压缩包
            Student(s, g, bjid, x[1], "李四", "002");
            // Only 李四 and 王五 exist as students; 无名_999 matches no one.
            Student(s, g, bjid, x[2], "王五", "003");
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string name in new[] { "李四_002.jpg", "王五_003.jpg", "无名_999.jpg" })
                {
                    using Stream e = archive.CreateEntry(name).Open();
                    // Each entry holds FF D8, the JPEG start marker, followed by one byte.
                    e.Write(new byte[] { 0xFF, 0xD8, 3 });
                }
            }
            // yhid and dwid in the query do not replace a login: the upload is refused and nothing
            // is extracted.
            Assert.Equal("未登录或登录已失效，请重新登录", (string)(await Upload("facePlCreate", "bjid=" + bjid + "&yhid=" + s.yhid + "&dwid=" + s.dwid, "photos.zip", zip.ToArray(), null))["msg"]);
            Assert.False(File.Exists(Path.Combine(app.DataRoot, "files", "XSXX", "李四_002.jpg")));
            // 此前上传留下的照片不混入本次
            Directory.CreateDirectory(Path.Combine(app.DataRoot, "files", "zip", "Temp"));
            File.WriteAllBytes(Path.Combine(app.DataRoot, "files", "zip", "Temp", "张三_001.jpg"), new byte[] { 0xFF, 0xD8, 1 });
            JObject pl = await Upload("facePlCreate", "bjid=" + bjid, "photos.zip", zip.ToArray(), s.token);
            // The answer comes before processing ends, but the extracted photos are already in
            // files/XSXX. The older 张三_001 is not among them.
            Assert.Equal("上传完成，已转入后台处理", (string)pl["msg"]);
            Assert.True(File.Exists(Path.Combine(app.DataRoot, "files", "XSXX", "李四_002.jpg")));
            Assert.False(File.Exists(Path.Combine(app.DataRoot, "files", "XSXX", "张三_001.jpg")));
            // Two successes and no failure from three entries: the unmatched 无名_999 is skipped,
            // not counted as a failure.
            Assert.Equal("处理完成,成功2条,失败0条", await Modelled("处理完成,成功2条,失败0条"));
            Assert.Equal(new[] { x[1], x[2] }.OrderBy(i => i), faces().Properties().Select(p => (string)p.Value["xsid"]).OrderBy(i => i));

            // 照片先于学生登记：由批量刷新上报
            Assert.Equal("文件上传成功", (string)(await Photo(x[3], "zl.jpg"))["msg"]);
            Student(s, g, bjid, x[0], "张三", "001");
            Student(s, g, bjid, x[3], "赵六", "004");
            // The single success is x[3]. x[0] has no photo yet, and x[1] and x[2] are not counted
            // again.
            Assert.Equal("处理完成,成功1条,失败0条", (string)(await app.Post(U + "facePlState", new { njid = g["njid"], type = "modelCreate" }, s.token))["msg"]);
            Assert.Contains(x[3], faces().Properties().Select(p => (string)p.Value["xsid"]));

            // 已登记学生的照片自动上报
            await Photo(x[0], "zs.jpg");
            // x[0]'s photo is pushed without any batch call, and modelUpdate now counts all four
            // students of the class.
            Assert.Equal("处理完成,成功4条,失败0条", await Modelled("处理完成,成功4条,失败0条"));
            Assert.Equal(x.OrderBy(i => i), faces().Properties().Select(p => (string)p.Value["xsid"]).OrderBy(i => i));
            Assert.All(faces().Properties(), p => Assert.True((bool)p.Value["model"]));
        }

        /// <summary>
        /// Mental-health records are inserted directly, then counted by category, risk level and
        /// month, and listed with filters.
        /// </summary>
        [Fact]
        public async Task MentalHealthWarningsAreCountedByRiskAndListed()
        {
            School s = await NewSchool();
            // {0} is the row's number, also used in 'x{0}'; {1} is bjid, {2} the name, {3} the
            // date, {4} the score, {5} the category fxfl and {6} the level fxdj.
            string sql = "insert into dmgl_edu.dbo.sj_xx_xljk values ('" + s.yhid + "','{0}','" + s.dwid + "','nj1','{1}','x{0}',N'{2}','lb1','{3}',{4},N'{5}',N'{6}',N'多沟通','',0,getdate())";
            app.Sql(string.Format(sql, "1", "bj1", "张三", "2024-03-05", 80, "焦虑", "高风险"));
            app.Sql(string.Format(sql, "2", "bj1", "李四", "2024-03-20", 40, "焦虑", "低风险"));
            app.Sql(string.Format(sql, "3", "bj2", "张小明", "2024-04-02", 70, "抑郁", "高风险"));
            app.Sql(string.Format(sql, "4", "bj2", "赵六", "2024-04-09", 10, "抑郁", "低风险"));

            JToken total = await app.Ok(U + "xsxljkTotal", new { }, s.token);
            JToken anxiety = total["xldata"].Single(x => (string)x["fxfl"] == "焦虑");
            Assert.Equal(2, (int)anxiety["num"]);
            // Two of the four records are 焦虑: 2/4 gives 50%.
            Assert.Equal("50%", (string)anxiety["zb"]);
            Assert.Equal(new[] { "低风险", "高风险" }, anxiety["children"].Select(x => (string)x["fxdj"]));
            // qxdata groups by month: 2024-03-05 and 2024-03-20 fall in 2024-03, and the two April
            // dates fall in 2024-04.
            Assert.Equal(new[] { "2024-03", "2024-04" }, total["qxdata"].Select(x => (string)x["rq"]));
            Assert.Equal(2, (int)total["djdata"].Single(x => (string)x["fxdj"] == "高风险")["num"]);
            // Class bj1 plus a name containing 张 leaves only 张三, so there is one category holding
            // one record.
            Assert.Equal(1, (int)(await app.Ok(U + "xsxljkTotal", new { bjid = "bj1", xm = "张" }, s.token))["xldata"].Single()["num"]);

            JToken mx = await app.Ok(U + "xsxljkSearch", new { type = "xlmx", xm = "张" }, s.token);
            // Both names containing 张 come back, although they are in different classes.
            Assert.Equal(new[] { "张小明", "张三" }, mx["xllist"].Select(x => (string)x["xm"]));
            Assert.Equal(2, mx["qxlist"].Count());
            JToken list = await app.Ok(U + "xsxljkSearch", new { type = "xllist", fxfl = "抑郁", fxdj = "低风险" }, s.token);
            Assert.Equal("赵六", (string)list.Single()["xm"]);
            // A new tenant sees none of these rows.
            Assert.Empty((await app.Ok(U + "xsxljkTotal", new { }, await app.LicensedTenant()))["xldata"]);
        }

        /// <summary>
        /// GQAQ calls go through http_proxy to the GqaqPlatform app. They cover the terminal's user
        /// list, an employee sign-in that binds the identity, auto login from that binding, and
        /// requests passed straight through.
        /// </summary>
        [Fact]
        public async Task GqaqEmployeeSignsInIsBoundAndRequestsArePassedOn()
        {
            string token = await app.LicensedTenant();
            const string D = "/api/dataInit/";
            JToken users = await app.Ok(D + "GQAQDWLIST", new { uuid = "5c-f9-dd-71-3a-01", clientid = "GQMB0001" }, token);
            Assert.Equal(new[] { "GQ0001", "GQ0002" }, users.Select(u => (string)u["yhid"]));
            Assert.Equal("终端未注册", (string)(await app.Post(D + "GQAQDWLIST", new { uuid = "00", clientid = "GQMB0001" }, token))["msg"]);

            // Before any successful GQAQLOGIN, nothing is bound.
            Assert.Equal("未绑定有效的身份信息", (string)(await app.Post(D + "GQAQAUTOLOGIN", new { }, token))["msg"]);
            Assert.Equal("员工身份验证失败，未找到对应的员工信息", (string)(await app.Post(D + "GQAQLOGIN", new { gq_yhid = "GQ0001", gq_gh = "9999" }, token))["msg"]);
            // GQ0001 with gh 1001 is refused only for terminal GQMB0002; the next call succeeds
            // with GQMB0001.
            Assert.Equal("终端未授权该用户", (string)(await app.Post(D + "GQAQLOGIN", new { gq_yhid = "GQ0001", gq_mbid = "GQMB0002", gq_gh = "1001" }, token))["msg"]);
            JToken emp = await app.Ok(D + "GQAQLOGIN", new { gq_yhid = "GQ0001", gq_mbid = "GQMB0001", gq_gh = "1001" }, token);
            Assert.Equal("张伟", (string)emp["EmployeeName"]);
            Assert.Equal("华东电力检修有限公司", (string)emp["CompanyName"]);
            // po is an absolute URL. Only its path and query go through the test client, and the
            // app answers with the image.
            HttpResponseMessage photo = await app.Client.GetAsync(new Uri((string)emp["po"]).PathAndQuery);
            Assert.Equal(HttpStatusCode.OK, photo.StatusCode);
            // The bytes 89 50 4E 47 begin the PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, (await photo.Content.ReadAsByteArrayAsync()).Take(4));

            // The successful GQAQLOGIN above bound the employee, so auto login now returns that
            // employee.
            JToken auto = await app.Ok(D + "GQAQAUTOLOGIN", new { }, token);
            Assert.Equal("3f2c8a51d6e84b0f9a7c1e2d4b6a8c01", (string)auto["EmployeeGuid"]);
            Assert.Equal("1001", (string)auto["EmployeeSn"]);

            // GQAQREQUEST sends action and the raw postdata string to the platform and returns the
            // platform's JSON as result.
            JToken second = await app.Ok(D + "GQAQREQUEST", new { action = "pjsapi/ajom/apiGetuserlist", postdata = "{\"mac\":\"5C-F9-DD-71-3A-02\",\"mbid\":\"GQMB0002\"}" }, token);
            Assert.Equal("GQ0002", (string)second["data"]["oYhdm"].Single()["yhid"]);
            JToken employee = await app.Ok(D + "GQAQREQUEST", new { action = "pjsapi/ajom/apiClientlogin", postdata = "{\"yhid\":\"GQ0002\",\"gh\":\"2001\"}" }, token);
            Assert.Equal("陈静", (string)employee["data"]["oYgdm"].Single()["EmployeeName"]);
            // A 404 from the platform comes back inside a successful answer, as statusCode.
            Assert.Equal(404, (int)(await app.Ok(D + "GQAQREQUEST", new { action = "pjsapi/ajom/apiGetBorrowlist", postdata = "{\"yhid\":\"GQ0002\"}" }, token))["statusCode"]);
            Assert.Equal("无效的请求参数【action】", (string)(await app.Post(D + "GQAQREQUEST", new { postdata = "{}" }, token))["msg"]);
        }
    }
}
