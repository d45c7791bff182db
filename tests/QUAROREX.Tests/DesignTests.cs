using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace QUAROREX.Tests
{
    /// <summary>Workflow design: flow and form types, forms and the designer, workflows, versions, the flow designer.</summary>
    public class DesignTests
    {
        private readonly Site site = Site.Admin();

        [Theory]
        [InlineData("WorkFlowType", "getRootWorkFlowTypes", "WorkFlow", "WorkFlowTypeID", "尚有流程在使用该类型，不能删除")]
        [InlineData("WorkFormType", "getRootWorkFormTypes", "WorkForm", "WorkFormTypeID", "尚有表单在使用该类型，不能删除")]
        public void TypesListExportAndRefuseDeleteWhileUsed(string controller, string list, string user, string userField, string refusal)
        {
            string name = Site.Unique("类型");
            string type = site.Add(controller, list, name);
            site.Json("/" + controller + "/Save", true, ("ID", type), ("DelFlag", "false"), ("Name", name + "'s"), ("description", "说明"));
            Assert.Contains("Name:'" + name + "\\u0027s',description:'说明'", site.Get("/" + controller + "/" + list));
            Assert.Contains("{id:" + type + ",pid:0,text:'" + name + "\\u0027s',}", site.Get("/" + controller + "/Get" + controller + "s"));
            Assert.Contains(name, site.Xlsx("/" + controller + "/Print"));
            site.Add(user, "getRoot" + user + "s", Site.Unique("用"), (userField, type));
            Assert.Equal(refusal, site.Json("/" + controller + "/Save", false, ("ID", type), ("DelFlag", "true")));
        }

        [Fact]
        public void FormDesignerCreatesTheDataTableAndStoresFields()
        {
            var d = new Designed(site);
            Assert.Equal("<input name=\"days\" /><textarea name=\"Reason\"></textarea>", Uri.UnescapeDataString(site.Get("/WorkForm/GetInnerHtml?WorkFormID=" + d.Form)));
            Assert.Contains("days,Reason,id,delflag,createtime", site.Xlsx("/WorkForm/Print"));
            // The table JEWorkForm_N exists now: saving the design again leaves it as it is.
            Assert.Equal("已修改表单，但尚未修改数据表，请手动同步", site.Json("/WorkForm/SaveInnerHtml", false, ("WorkFormID", d.Form), ("param", "x"), ("dataFiled", "{\"a\":{\"id\":\"a\"}}")));
            Assert.Contains("Name:'" + d.FormName + "'", site.Get("/WorkForm/getRootWorkForms"));
            Assert.Contains("ID:" + d.Form + ",Name:'" + d.FormName + "'", site.Get("/WorkForm/getWorkFormsByWorkFormType?ID=" + d.FormType));
            Assert.Contains("'/WorkForm/getRootWorkFormTypes', '" + d.FormType + "'", site.Get("/WorkForm/Update?ID=" + d.Form + "&type=edit"));
            Assert.Equal(HttpStatusCode.OK, site.Send("/WorkForm/Update?ID=999999&type=edit").StatusCode);
        }

        [Fact]
        public void WorkflowsListByTypeAndFormPublishAndExport()
        {
            var d = new Designed(site);
            string flows = site.Get("/WorkFlow/getWorkFlowsByWorkForm?ID=" + d.Form);
            Assert.Contains("ID:" + d.Flow + ",", flows);
            Assert.Contains("WorkForm:'" + d.FormName + "'", flows);
            Assert.Contains("ID:" + d.Flow + ",Name:'" + d.FlowName + "'", site.Get("/WorkFlow/getWorkFlowsByWorkFlowType?ID=" + d.FlowType));
            Assert.Contains("'/WorkFlow/getRootWorkForms', '" + d.Form + "'", site.Get("/WorkFlow/Update?ID=" + d.Flow + "&type=edit"));
            Assert.Equal(HttpStatusCode.OK, site.Send("/WorkFlow/Update?ID=999999&type=edit").StatusCode);
            Assert.Contains("Status:'已发布',version:'1'", site.Get("/WorkFlow/getRootWorkFlows").Split("ID:" + d.Flow + ",")[1]);
            site.Json("/WorkFlow/publishWorkFlow", true, ("ID", d.Flow));
            Assert.Contains("Status:'未发布'", site.Get("/WorkFlow/getRootWorkFlows").Split("ID:" + d.Flow + ",")[1].Split('}')[0]);
            Assert.Contains(d.FlowName, site.Xlsx("/WorkFlow/Print"));
        }

        [Fact]
        public void VersionsAreNumberedAndPublished()
        {
            var d = new Designed(site);
            site.Json("/WorkFlowInfo/Save", true, ("ID", "0"), ("DelFlag", "false"), ("Name", "v2"), ("WorkFlowID", d.Flow));
            string infos = site.Get("/WorkFlowInfo/getRootWorkFlowInfos?WorkFlowID=" + d.Flow + "&version=1");
            Assert.Contains("Name:'v1',WorkFlow:", infos);
            Assert.Contains("version:'1[使用中]'", infos);
            Assert.Contains("version:'2'", infos);
            string v2 = Site.IdOf(infos, "v2");
            site.Json("/WorkFlowInfo/publishWorkFlowInfo", true, ("ID", v2));
            Assert.Contains("version:'2[使用中]'", site.Get("/WorkFlowInfo/getRootWorkFlowInfos?WorkFlowID=" + d.Flow + "&version=2"));
            Assert.Contains("ID:" + v2 + ",Name:'v2'", site.Get("/WorkFlowInfo/getWorkFlowInfosByWorkFlow?ID=" + d.Flow));
            Assert.Contains("ID:" + d.Flow + ",", site.Get("/WorkFlowInfo/getRootWorkFlows?WorkFlowID=" + d.Flow));
            Assert.Contains("v2", site.Xlsx("/WorkFlowInfo/Print"));
            // a version named with an apostrophe, then deleted
            site.Json("/WorkFlowInfo/Save", true, ("ID", "0"), ("DelFlag", "false"), ("Name", "v3'"), ("WorkFlowID", d.Flow));
            string v3 = Regex.Match(site.Get("/WorkFlowInfo/getRootWorkFlowInfos?WorkFlowID=" + d.Flow + "&version=2"), "ID:(\\d+),Name:'v3\\\\u0027'").Groups[1].Value;
            Assert.Contains("ID:" + v3 + ",Name:'v3\\u0027'", site.Get("/WorkFlowInfo/getWorkFlowInfosByWorkFlow?ID=" + d.Flow));
            site.Json("/WorkFlowInfo/Save", true, ("ID", v3), ("DelFlag", "true"), ("Name", "v3"));
            Assert.DoesNotContain(",]", site.Get("/WorkFlowInfo/getWorkFlowInfosByWorkFlow?ID=" + d.Flow));
        }

        [Fact]
        public void FlowDesignerSavesAndReplacesNodesLinesAndAreas()
        {
            var d = new Designed(site);
            var flow = Designed.Flowchart(site, d.Info);
            Assert.Equal("start round", flow.GetProperty("nodes").GetProperty(d.Key + "_1").GetProperty("type").GetString());
            Assert.Equal("1", flow.GetProperty("nodes").GetProperty(d.Key + "_2").GetProperty("UserIDs").GetString());
            Assert.Equal(2, flow.GetProperty("lines").EnumerateObject().Count());
            Assert.Equal("red", flow.GetProperty("areas").GetProperty(d.Key + "_6").GetProperty("color").GetString());

            site.Json("/GooFlow/Save", true, ("WorkFlowInfoID", d.Info), ("Param", d.Param("", "\"UserIDs\":\"\",\"name\":\"复\\\"核\"", withEnd: false)));
            flow = Designed.Flowchart(site, d.Info);
            Assert.Equal("复\"核", flow.GetProperty("nodes").GetProperty(d.Key + "_2").GetProperty("name").GetString());
            Assert.Single(flow.GetProperty("lines").EnumerateObject());
            Assert.Single(flow.GetProperty("areas").EnumerateObject());
            Assert.Equal("", site.Post("/GooFlow/GetGooFlow", ("WorkFlowInfoID", "999999")));
            Assert.Contains("流程图", site.Get("/GooFlow/Show?WorkFlowInfoID=" + d.Info + "&NodeKey=" + d.Key + "_2"));
        }
    }
}
