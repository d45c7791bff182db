using System.Text.RegularExpressions;
using Xunit;

namespace QUAROREX.Tests
{
    /// <summary>Running workflows: start, handle (next, back, finish), follow and administer, by two users.</summary>
    public class RunTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test signs admin in afresh.
        /// </summary>
        private readonly Site admin = Site.Admin();

        private static string Find(string text, string pattern)
        {
            var match = Regex.Match(text, pattern);
            // On failure the whole text is printed, to show what came back instead.
            Assert.True(match.Success, pattern + " not in " + text);
            return match.Groups[1].Value;
        }

        /// <summary>A new user of the first department, signed in.</summary>
        private (Site site, string id, string name) NewUser()
        {
            // Department, station, position and menu role 1 come from the first-run data.
            // Department 1 and station 1 are also what the 交集 start rule below requires.
            string name = Site.Unique("员工"), login = Site.Unique("u");
            string id = admin.Add("User", "getRootUsers", name, ("LoginCode", login), ("StationID", "1"), ("PositionsID", "1"), ("DepartmentID", "1"), ("MenuRoles", "1"));
            var site = new Site();
            // New users sign in with the default password 123456.
            Assert.Equal("1", site.Post("/Login/Login", ("LoginCode", login), ("Password", "123456")));
            return (site, id, name);
        }

        private static string Fill(Site site, Designed d, string days = "3")
        {
            // An empty DataID= asks for a new record. The answer is a query string
            // (?WorkFlowInfoID=…&DataID=…&SubUserID=…) that the next pages take as is.
            return site.Json("/WorkForm/SaveForm?WorkForm_ID_=" + d.Form + "&WorkFlow_ID_=" + d.Flow + "&DataID=", true, ("days", days), ("Reason", "事由"));
        }

        /// <summary>Starts the flow: fills the form, chooses the handler the next node offers, saves the steps.</summary>
        private static string Start(Site site, Designed d, string handler, string title)
        {
            string query = Fill(site, d);
            string page = site.Get("/WorkFlowApprove/SelectRegUser" + query);
            Assert.Contains("id:" + handler + "}", page.Replace("\\u0027", "'"));
            // DataID and SubUserID come from the save's answer; the node numbers come from the
            // handler page.
            string dataId = Find(query, "DataID=(\\w+)");
            site.Json("/WorkFlowApprove/Save", true, ("WorkFlowInfoID", d.Info), ("DataID", dataId), ("SubUserID", Find(query, "SubUserID=(\\d+)")), ("RegUserID", handler),
                ("NodeIDSub", Find(page, "nodeSub = '(\\d+)'")), ("NodeIDReg", Find(page, "nodeReg = '(\\d+)'")), ("title", title));
            return dataId;
        }

        /// <summary>Opens the pending work of that title from the desk and returns the approval page's step.</summary>
        private static (string approve, string page) Open(Site site, string userId, string title)
        {
            string works = site.Get("/Home/ShowWork?ID=" + userId);
            // Matches the desk link openForm('…','flow','data','approve'); followed by the title
            // in brackets. The title goes in unescaped, which works because Unique titles hold no
            // regex metacharacters.
            var open = Regex.Match(works, "openForm\\('[^']*','(\\d+)','(\\w+)','(\\d+)'\\);\\\\\"  >[^<]*\\[" + title + "\\]");
            Assert.True(open.Success, title + " not pending in " + works);
            string page = site.Get("/WorkForm/ShowForm_?ID=" + open.Groups[1].Value + "&DataID=" + open.Groups[2].Value + "&WorkFlowApproveID=" + open.Groups[3].Value);
            return (open.Groups[3].Value, page);
        }

        /// <summary>
        /// The current step is read from the page. The next handler, node and opinion are the
        /// caller's, and title is fixed.
        /// </summary>
        private static (string, string)[] Step(string page, string regUser, string regNode, string info)
        {
            return new[] { ("WorkFlowInfoID", Find(page, "\"WorkFlowInfoID\":(\\d+)")), ("DataID", Find(page, "\"DataID\":\"(\\w+)\"")), ("SubUserID", Find(page, "\"SubUserID\":(\\d+)")),
                ("NodeIDSub", Find(page, "\"NodeIDSub\":(\\d+)")), ("title", "t"), ("WorkFlowApproveID", Find(page, "\"WorkFlowApproveID\":(\\d+)")),
                ("RegUserID", regUser), ("NodeIDReg", regNode), ("info", info) };
        }

        [Fact]
        public void StartedFlowIsPassedOnSentBackAndFinished()
        {
            var (starter, starterId, starterName) = NewUser();
            // a flow designed before it with the same node keys, whose task node is the starter's
            var twin = new Designed(admin, taskNode: "\"UserIDs\":\"" + starterId + "\",\"JionType\":\"并集\"");
            // This flow has the same Key as twin, so node keys repeat across both flows. Its task
            // node is admin's and carries QUAROREX_Next, QUAROREX_Black and QUAROREX_Over,
            // matching the Next, Black and Over actions used below.
            var d = new Designed(admin, key: twin.Key, taskNode: "\"UserIDs\":\"1\",\"JionType\":\"并集\",\"QUAROREX_Next\":\"1\",\"QUAROREX_Black\":\"1\",\"QUAROREX_Over\":\"1\"");
            Assert.Contains("/WorkForm/ShowForm?ID=" + d.Flow + "\"", starter.Get("/WorkFlow/MyFlow"));
            Assert.Contains("<input name=\"days\" />", starter.Get("/WorkForm/ShowForm?ID=" + d.Flow));
            // Admin's pending count before the start. It must rise by one on start and be back at
            // this value after the finish.
            string pending = admin.Json("/Home/GetMessage", true, ("ID", "1"));
            string title = Site.Unique("请假");
            string dataId = Start(starter, d, "1", title);
            Assert.Equal(int.Parse(pending) + 1, int.Parse(admin.Json("/Home/GetMessage", true, ("ID", "1"))));

            // admin passes it on to the end node's handler, the starter, who sends it back; three rounds, as the steps pile up
            for (int round = 0; round < 3; round++)
            {
                var (approve, page) = Open(admin, "1", title);
                // The form data saved at the start shows on every round.
                Assert.Contains("\"days\":\"3\"", page);
                Assert.Contains("\"QUAROREX_Next\":\"1\"", page);
                string next = admin.Get("/WorkFlowApprove/SelectRegUser_?WorkFlowApproveID=" + approve);
                Assert.Contains("id:" + starterId + "}", next.Replace("\\u0027", "'"));
                // only this flow's end node, the one the handlers are offered for
                string steps = admin.Get("/WorkFlowApprove/SelectNextStep?WorkFlowApproveID=" + approve + "&DataID=" + dataId).Replace("\\u0027", "'");
                // There is exactly one end node, even though twin has the same node keys.
                Assert.Single(Regex.Matches(steps, "Name:'结束'"));
                string nodeReg = Find(next, "nodeReg = '(\\d+)'");
                Assert.Contains("{ID:" + nodeReg + ",", steps);
                // The opinion ends in an apostrophe to check its escaping later: \' in the
                // back-step list and &#39; in the record.
                admin.Json("/WorkFlowApprove/Next", true, Step(page, starterId, nodeReg, "同意'"));

                // the starter sends it back to admin's step
                var (back, starterPage) = Open(starter, starterId, title);
                // earlier maps each earlier approval ID to the handler and node it went to.
                string earlier = Find(starterPage, "var earlier = (\\{.*\\});");
                // the earlier steps in the order they were taken: the start step by the starter, then admin's
                string backSteps = starter.Get("/WorkFlowApprove/SelectBackStep?WorkFlowApproveID=" + back + "&DataID=" + dataId).Replace("\\u0027", "'");
                Assert.Matches("RegUserName:'" + starterName + "'.*RegUserName:'admin'", backSteps);
                Assert.Contains("info:'同意\\''", backSteps);
                // Admin's own approval ID leads to user 1 and admin's node, which is the target of
                // the send-back.
                var toAdmin = Regex.Match(earlier, "\"" + approve + "\":\\{\"RegUserID\":(\\d+),\"NodeIDReg\":(\\d+)\\}");
                Assert.Equal("1", toAdmin.Groups[1].Value);
                starter.Json("/WorkFlowApprove/Black", true, Step(starterPage, "1", toAdmin.Groups[2].Value, "请补充'"));
            }

            // admin finishes it
            var (_, again) = Open(admin, "1", title);
            // After the send-back, admin's page shows the returned opinion HTML-encoded.
            Assert.Contains("意见为：请补充&#39;", again);
            // Finishing names the current node as the next one.
            admin.Json("/WorkFlowApprove/Over", true, Step(again, "1", Find(again, "\"NodeIDSub\":(\\d+)"), "准"));
            Assert.Equal(pending, admin.Json("/Home/GetMessage", true, ("ID", "1")));

            string mine = starter.Get("/WorkFlow/ShowMyFlow");
            // Only the text from OverFlag_ up to this title is checked, so 结束 must belong to this
            // record.
            Assert.Contains("结束", Regex.Match(mine, "\\{OverFlag_:[^}]*" + title).Value.Replace("\\u0027", "'"));
            Assert.Contains(title, admin.Get("/WorkFlow/ShowAllFlows"));
            string id = Find(mine.Replace("\\u0027", "'"), "DataID_:'" + dataId + "',[^}]*ID_:'(\\d+)'");
            string record = starter.Get("/WorkForm/ShowForm_Read?ID=" + d.Flow + "&DataID=" + dataId + "&WorkFlowApproveID=" + id);
            // Opinions appear in the order given, after the start row with 0 and the starter's
            // name; (?s) lets .* cross lines.
            Assert.Matches("(?s)<td>0</td><td>" + starterName + "</td>.*<td>同意&#39;</td>.*<td>请补充&#39;</td>.*<td>准</td>", record);
            // The field Reason is shown under the lowercase key reason.
            Assert.Contains("\"reason\":\"事由\"", record);
        }

        [Fact]
        public void StartNodeRulesRefuseOrAdmitTheStarter()
        {
            var (user, userId, _) = NewUser();
            var onlyAdmin = new Designed(admin, startNode: "\"UserIDs\":\"1\",\"JionType\":\"并集\"");
            // The start rule names only user 1, so the new user is refused; Fill below asserts
            // that admin is let in.
            Assert.Equal("您没有权限发起该流程，或[]", user.Json("/WorkForm/SaveForm?WorkForm_ID_=" + onlyAdmin.Form + "&WorkFlow_ID_=" + onlyAdmin.Flow + "&DataID=", false, ("days", "1"), ("Reason", "r")));
            Fill(admin, onlyAdmin);

            // 交集 requires both department 1 and station 1, which NewUser gives.
            var sameDepartment = new Designed(admin, startNode: "\"DepartmentIDs\":\"1\",\"StationIDs\":\"1\",\"JionType\":\"交集\"");
            Assert.StartsWith("?WorkFlowInfoID=" + sameDepartment.Info + "&", Fill(user, sameDepartment));
            // a form posted without its data ID and a field, then saved again under its ID
            string saved = user.Json("/WorkForm/SaveForm?WorkForm_ID_=" + sameDepartment.Form + "&WorkFlow_ID_=" + sameDepartment.Flow, true, ("days", "2"));
            string dataId = Find(saved, "DataID=(\\w+)");
            // Saving again under the returned ID keeps that ID.
            Assert.Contains("&DataID=" + dataId + "&", user.Json("/WorkForm/SaveForm?WorkForm_ID_=" + sameDepartment.Form + "&WorkFlow_ID_=" + sameDepartment.Flow + "&DataID=" + dataId, true, ("days", "4"), ("Reason", "r")));

            // A second publish call on a published flow takes it out of use, so starting it is
            // then refused.
            admin.Json("/WorkFlow/publishWorkFlow", true, ("ID", sameDepartment.Flow));
            Assert.Equal("该流程未发布，不能使用，请联系管理员", user.Json("/WorkForm/SaveForm?WorkForm_ID_=" + sameDepartment.Form + "&WorkFlow_ID_=" + sameDepartment.Flow + "&DataID=", false, ("days", "1"), ("Reason", "r")));
        }

        [Fact]
        public void AdministratorSkipsSendsBackAndEndsAStep()
        {
            var d = new Designed(admin);
            // a line from the end node back to the start: the next steps are listed once round
            admin.Json("/GooFlow/Save", true, ("WorkFlowInfoID", d.Info), ("Param", d.Param("", "\"UserIDs\":\"1\",\"JionType\":\"并集\"")
                .Replace("\"lines\":{", "\"lines\":{\"" + d.Key + "_7\":{\"type\":\"sl\",\"from\":\"" + d.Key + "_3\",\"to\":\"" + d.Key + "_1\",\"name\":\"\"},")));
            var (starter, starterId, _) = NewUser();
            var (other, otherId, _) = NewUser();
            string title = Site.Unique("管理");
            // A save missing DataID and both node IDs fails with this message.
            Assert.Equal("提交信息不完整，请联系管理员", starter.Json("/WorkFlowApprove/Save", false, ("WorkFlowInfoID", d.Info), ("DataID", ""), ("SubUserID", starterId), ("RegUserID", "1"), ("NodeIDSub", ""), ("NodeIDReg", ""), ("title", "t")));
            Start(starter, d, "1", title + "'s");
            var (approve, page) = Open(admin, "1", title + "&#39;s");
            Assert.Contains(title + "\\u0027s]'", admin.Get("/WorkFlowApprove/getRootWorkFlowApproves"));
            // The end node is listed even with an unknown DataID.
            Assert.Contains("Name:'结束'", admin.Get("/WorkFlowApprove/SelectNextStep?WorkFlowApproveID=" + approve + "&DataID=x").Replace("\\u0027", "'"));
            Assert.DoesNotContain("<p></p>", admin.Get("/WorkFlowApprove/SelectRegUser_?WorkFlowApproveID=0"));
            // Next without a target node fails.
            admin.Json("/WorkFlowApprove/Next", false, Step(page, otherId, "", "x"));
            Assert.Contains(title, admin.Get("/WorkFlowApprove/Update?ID=" + approve + "&type=edit"));

            // ManageNext hands the step to another user at the current node.
            admin.Json("/WorkFlowApprove/ManageNext", true, ("WorkFlowApproveID", approve), ("RegUserID", otherId), ("NodeIDReg", Find(page, "\"NodeIDSub\":(\\d+)")));
            // The count follows the session: the same ID gives 1 to that user and 0 to the
            // starter.
            Assert.Equal("1", other.Json("/Home/GetMessage", true, ("ID", otherId)));
            Assert.Equal("0", starter.Json("/Home/GetMessage", true, ("ID", otherId)));
            // ManageBack takes the step back from that user.
            admin.Json("/WorkFlowApprove/ManageBack", true, ("WorkFlowApproveID", approve));
            Assert.Equal("0", other.Json("/Home/GetMessage", true, ("ID", otherId)));
            // The step record notes the administrator's action.
            Assert.Contains("管理员[admin]于", admin.Get("/WorkFlowApprove/Update?ID=" + approve + "&type=edit"));
            admin.Json("/WorkFlowApprove/ManageOver", true, ("WorkFlowApproveID", approve));
            // After ManageOver, the work leaves admin's desk.
            Assert.DoesNotContain("[" + title + "&#39;s]", admin.Get("/Home/ShowWork?ID=1"));
            Assert.Contains(title, admin.Xlsx("/WorkFlowApprove/Print"));
        }
    }
}
