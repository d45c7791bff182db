using System.Text.Json;

namespace QUAROREX.Tests
{
    /// <summary>A workflow designed through the design screens: a form with fields days and Reason,
    /// a flow with a start node, a task node and an end node, and its published version.</summary>
    public class Designed
    {
        /// <summary>
        /// Node, line and area keys all start with Key, so two designs share node keys only when
        /// one is given the other's Key.
        /// </summary>
        public string FormType, Form, FlowType, Flow, Info, FormName, FlowName, Key = Site.Unique("k");

        public Designed(Site site, string startNode = "", string taskNode = "\"UserIDs\":\"1\",\"JionType\":\"并集\"", string key = null)
        {
            // A given key replaces the generated one; RunTests uses this to build two flows with
            // identical node keys.
            Key = key ?? Key;
            FormType = site.Add("WorkFormType", "getRootWorkFormTypes", Site.Unique("表单类"));
            Form = site.Add("WorkForm", "getRootWorkForms", FormName = Site.Unique("请假单"), ("WorkFormTypeID", FormType));
            site.Json("/WorkForm/SaveInnerHtml", true, ("WorkFormID", Form), ("param", Uri.EscapeDataString("<input name=\"days\" /><textarea name=\"Reason\"></textarea>")),
                ("dataFiled", "{\"days\":{\"id\":\"days\"},\"Reason\":{\"id\":\"Reason\"}}"));
            FlowType = site.Add("WorkFlowType", "getRootWorkFlowTypes", Site.Unique("流程类"));
            Flow = site.Add("WorkFlow", "getRootWorkFlows", FlowName = Site.Unique("请假流程"), ("WorkFlowTypeID", FlowType), ("WorkFormID", Form));
            site.Json("/WorkFlowInfo/Save", true, ("ID", "0"), ("DelFlag", "false"), ("Name", "v1"), ("WorkFlowID", Flow));
            // IdOf takes the first row named v1 in this flow's version list.
            Info = Site.IdOf(site.Get("/WorkFlowInfo/getRootWorkFlowInfos?WorkFlowID=" + Flow + "&version=0"), "v1");
            site.Json("/GooFlow/Save", true, ("WorkFlowInfoID", Info), ("Param", Param(startNode, taskNode)));
            site.Json("/WorkFlowInfo/publishWorkFlowInfo", true, ("ID", Info));
            site.Json("/WorkFlow/publishWorkFlow", true, ("ID", Flow));
        }

        public string Param(string startNode, string taskNode, bool withEnd = true)
        {
            string k = Key;
            return "{\"title\":\"请假\",\"nodes\":{"
                + "\"" + k + "_1\":{\"name\":\"申请\",\"type\":\"start round\",\"left\":10,\"top\":10,\"width\":24,\"height\":24" + (startNode == "" ? "" : "," + startNode) + "},"
                + "\"" + k + "_2\":{\"name\":\"审批\",\"type\":\"task\",\"left\":100,\"top\":10,\"width\":86,\"height\":24," + taskNode + "},"
                + "\"" + k + "_3\":{\"name\":\"结束\",\"type\":\"end round\",\"left\":200,\"top\":10,\"width\":24,\"height\":24}},"
                + "\"lines\":{\"" + k + "_4\":{\"type\":\"sl\",\"from\":\"" + k + "_1\",\"to\":\"" + k + "_2\",\"name\":\"\"}"
                + (withEnd ? ",\"" + k + "_5\":{\"type\":\"sl\",\"from\":\"" + k + "_2\",\"to\":\"" + k + "_3\",\"name\":\"\"}" : "") + "},"
                + "\"areas\":{\"" + k + "_6\":{\"name\":\"区\",\"left\":0,\"top\":0,\"width\":300,\"height\":100,\"color\":\"red\"}},\"initNum\":7}";
        }

        public static JsonElement Flowchart(Site site, string info)
        {
            return JsonDocument.Parse(site.Post("/GooFlow/GetGooFlow", ("WorkFlowInfoID", info))).RootElement;
        }
    }
}
