/*
 * Serves the workflow diagram editor. Two actions pass a workflow ID to their views. GetGooFlow
 * turns the first stored GooFlow of a workflow into JSON text holding title, nodes, lines, areas
 * and initNum, each element keyed by its key. Save takes the same JSON back in Param and writes it
 * through the node, line, area and GooFlow services. On save, existing nodes are flagged deleted
 * and then revived by key so their IDs persist, while lines and areas are deleted outright and
 * inserted anew. Only the first entry of WorkFlowInfo.GooFlows is ever read or written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using QUAROREX.Service.IService;
using QUAROREX.Model;
using QUAROREX.Tool;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QUAROREX.WebSite.Controllers
{
    public class GooFlowController : Controller
    {
        /// <summary>
        /// Set from outside the class; the actions call this and the other service properties below
        /// without null checks.
        /// </summary>
        public IWorkFlowInfoService WorkFlowInfoService { get; set; }
        ILog log = LogManager.GetLogger(typeof(GooFlowController));
        public IGooFlowService GooFlowService { get; set; }
        public INodeService NodeService { get; set; }
        public ILineService LineService { get; set; }
        public IAreaService AreaService { get; set; }
        /// <summary>
        /// 工作流配置
        /// </summary>
        /// <returns></returns>
        public ActionResult Index(string WorkFlowInfoID, string Title)
        {
            // The view receives the workflow ID and title through ViewData only; nothing is loaded
            // here.
            ViewData["WorkFlowInfoID"] = WorkFlowInfoID;
            ViewData["Title"] = Title;
            return View();
        }

        /// <summary>
        /// 设置工作流结构
        /// </summary>
        /// <returns></returns>
        public ActionResult Show(string WorkFlowInfoID, string NodeKey)
        {
            // NodeKey is handed to the view unchanged, with no lookup against the stored nodes.
            ViewData["WorkFlowInfoID"] = WorkFlowInfoID;
            ViewData["NodeKey"] = NodeKey;
            return View();
        }

        /// <summary>
        /// 获取流程
        /// </summary>
        /// <returns></returns>
        public string GetGooFlow(GooFlow gooFlow)
        {
            // The result stays empty when the ID is zero or negative, when no workflow is found,
            // or when it has no GooFlows, so the caller gets an empty body rather than JSON.
            string jsonResult = "";
            if (gooFlow.WorkFlowInfoID > 0)
            {
                WorkFlowInfo workFlowInfo = WorkFlowInfoService.Get(gooFlow.WorkFlowInfoID);
                if (workFlowInfo != null && workFlowInfo.GooFlows.Count > 0)
                {
                    //通过工作流主键获取所有流程
                    GooFlow entity = workFlowInfo.GooFlows[0];
                    if (null != workFlowInfo)
                    {
                        // The JSON is built by hand. For a flow titled T with one live node n1 and
                        // initNum 3, the result is {"title":"T","nodes":{"n1":{...}},"initNum":3},
                        // and the lines and areas sections are left out when their lists are
                        // empty.
                        jsonResult = "{";
                        // JavaScriptStringEncode escapes quotes, backslashes and control
                        // characters so that text values can sit inside the double-quoted JSON
                        // strings.
                        jsonResult += "\"title\":\"" + HttpUtility.JavaScriptStringEncode(entity.title) + "\"";
                        if (entity.Nodes.Count > 0)
                        {
                            jsonResult += ",\"nodes\":{";
                            //通过流程主键获取所有节点
                            foreach (Node node in entity.Nodes)
                            {
                                //是否删除
                                if (!node.DelFlag)
                                {
                                    // Nodes flagged DelFlag by an earlier Save are skipped, so
                                    // only the nodes that were present in the last saved diagram
                                    // reach the editor.
                                    string tempStr = "\"" + HttpUtility.JavaScriptStringEncode(node.key_);
                                    tempStr += "\":{";
                                    tempStr = tempStr + "\"name\":\"" + HttpUtility.JavaScriptStringEncode(node.name) + "\",";
                                    // Numeric fields are concatenated without quotes, so they
                                    // arrive as JSON numbers.
                                    tempStr = tempStr + "\"left\":" + node.left_ + ",";
                                    tempStr = tempStr + "\"top\":" + node.top_ + ",";
                                    tempStr = tempStr + "\"type\":\"" + HttpUtility.JavaScriptStringEncode(node.type) + "\",";
                                    tempStr = tempStr + "\"JionType\":\"" + HttpUtility.JavaScriptStringEncode(node.JionType) + "\",";
                                    tempStr = tempStr + "\"width\":" + node.width + ",";
                                    tempStr = tempStr + "\"height\":" + node.height + ",";
                                    tempStr = tempStr + "\"QUAROREX_Black\":\"" + HttpUtility.JavaScriptStringEncode(node.QUAROREX_Black) + "\",";
                                    tempStr = tempStr + "\"QUAROREX_Next\":\"" + HttpUtility.JavaScriptStringEncode(node.QUAROREX_Next) + "\",";
                                    tempStr = tempStr + "\"QUAROREX_Over\":\"" + HttpUtility.JavaScriptStringEncode(node.QUAROREX_Over) + "\",";
                                    tempStr = tempStr + "\"UserIDs\":\"" + HttpUtility.JavaScriptStringEncode(node.UserIDs) + "\",";
                                    tempStr = tempStr + "\"DepartmentIDs\":\"" + HttpUtility.JavaScriptStringEncode(node.DepartmentIDs) + "\",";
                                    tempStr = tempStr + "\"PositionsIDs\":\"" + HttpUtility.JavaScriptStringEncode(node.PositionsIDs) + "\",";
                                    tempStr = tempStr + "\"StationIDs\":\"" + HttpUtility.JavaScriptStringEncode(node.StationIDs) + "\",";
                                    tempStr = tempStr + "\"UserNames\":\"" + HttpUtility.JavaScriptStringEncode(node.UserNames) + "\",";
                                    tempStr = tempStr + "\"DepartmentNames\":\"" + HttpUtility.JavaScriptStringEncode(node.DepartmentNames) + "\",";
                                    tempStr = tempStr + "\"PositionsNames\":\"" + HttpUtility.JavaScriptStringEncode(node.PositionsNames) + "\",";
                                    tempStr = tempStr + "\"StationNames\":\"" + HttpUtility.JavaScriptStringEncode(node.StationNames) + "\",";
                                    tempStr = tempStr + "\"JionType\":\"" + HttpUtility.JavaScriptStringEncode(node.JionType) + "\",";
                                    tempStr = tempStr + "\"Require\":\"" + HttpUtility.JavaScriptStringEncode(node.Require) + "\",";
                                    tempStr = tempStr + "\"Step\":\"" + HttpUtility.JavaScriptStringEncode(node.Step) + "\",";
                                    tempStr = tempStr + "\"alt\":\"" + node.alt_ + "\"";
                                    tempStr = tempStr + "},";
                                    jsonResult = jsonResult + tempStr;
                                }
                            }
                            // If every node is flagged deleted, nothing was appended after "{", so
                            // there is no trailing comma to strip and the result is "nodes":{}.
                            if (jsonResult.EndsWith(","))
                            {
                                jsonResult = jsonResult.Substring(0, jsonResult.Length - 1);
                            }
                            jsonResult = jsonResult + "}";
                        }
                        //通过流程主键获取所有连线
                        if (entity.Lines.Count > 0)
                        {
                            jsonResult = jsonResult + ",\"lines\":{";
                            foreach (Line line in entity.Lines)
                            {
                                string tempStr = "\"" + HttpUtility.JavaScriptStringEncode(line.key_);
                                tempStr += "\":{";
                                tempStr = tempStr + "\"name\":\"" + HttpUtility.JavaScriptStringEncode(line.name) + "\",";
                                tempStr = tempStr + "\"type\":\"" + HttpUtility.JavaScriptStringEncode(line.type) + "\",";
                                tempStr = tempStr + "\"from\":\"" + HttpUtility.JavaScriptStringEncode(line.from_) + "\",";
                                tempStr = tempStr + "\"to\":\"" + HttpUtility.JavaScriptStringEncode(line.to_) + "\"";
                                tempStr = tempStr + "},";
                                jsonResult = jsonResult + tempStr;
                            }
                            // Cutting the last character without a check is sound here because the
                            // list is non-empty and every line entry ends with a comma.
                            jsonResult = jsonResult.Substring(0, jsonResult.Length - 1);
                            jsonResult = jsonResult + "}";
                        }
                        //通过流程主键获取所有区块
                        if (entity.Areas.Count > 0)
                        {
                            jsonResult = jsonResult + ",\"areas\":{";
                            foreach (Area area in entity.Areas)
                            {
                                string tempStr = "\"" + HttpUtility.JavaScriptStringEncode(area.key_);
                                tempStr += "\":{";
                                tempStr = tempStr + "\"name\":\"" + HttpUtility.JavaScriptStringEncode(area.name) + "\",";
                                tempStr = tempStr + "\"left\":" + area.left_ + ",";
                                tempStr = tempStr + "\"top\":" + area.top_ + ",";
                                tempStr = tempStr + "\"width\":" + area.width + ",";
                                tempStr = tempStr + "\"height\":" + area.height + ",";
                                tempStr = tempStr + "\"color\":\"" + HttpUtility.JavaScriptStringEncode(area.color) + "\"";
                                tempStr = tempStr + "},";
                                jsonResult = jsonResult + tempStr;
                            }
                            // Same as for lines: at least one area entry was added, and each ends
                            // with a comma.
                            jsonResult = jsonResult.Substring(0, jsonResult.Length - 1);
                            jsonResult = jsonResult + "}";
                        }
                        // initNum is always written, even when no nodes, lines or areas sections
                        // were produced.
                        jsonResult = jsonResult + ",\"initNum\":" + entity.initNum;
                        jsonResult = jsonResult + "}";
                    }
                }
            }
            return jsonResult;
        }

        /// <summary>
        /// 工作流配置
        /// </summary>
        /// <returns></returns>
        public JsonResult Save(GooFlow gooFlow)
        {
            // Any exception below, from parsing or from a service call, is turned into a failure
            // result by the catch. The catch itself does not undo writes already made.
            try
            {
                WorkFlowInfo workFlowInfo = new WorkFlowInfo();
                //工作流主键
                workFlowInfo = WorkFlowInfoService.Get(gooFlow.WorkFlowInfoID);
                //设置工作流对象
                gooFlow.WorkFlowInfo = workFlowInfo;
                //修改
                if (workFlowInfo.GooFlows.Count > 0)
                {
                    //保存工作流图形
                    workFlowInfo.GooFlows[0].Param = gooFlow.Param;
                    //通过工作流主键获取所有流程
                    gooFlow = workFlowInfo.GooFlows[0];
                    //修改节点 逻辑删除
                    if (gooFlow.Nodes.Count > 0)
                    {
                        // Every existing node is first marked deleted. The parse loop below clears
                        // the flag on nodes whose key appears again, so nodes absent from the new
                        // diagram stay flagged deleted.
                        foreach (Node node in gooFlow.Nodes)
                        {
                            node.DelFlag = true;
                            NodeService.Update(node);
                        }
                    }
                    //修改连线 物理删除
                    if (gooFlow.Lines.Count > 0)
                    {
                        foreach (Line line in gooFlow.Lines)
                        {
                            // Lines and areas are removed physically, which is why each one parsed
                            // below is always inserted through Save, never updated.
                            LineService.Delete(line.ID);
                        }
                    }
                    //修改区块 物理删除
                    if (gooFlow.Areas.Count > 0)
                    {
                        foreach (Area area in gooFlow.Areas)
                        {
                            AreaService.Delete(area.ID);
                        }
                    }
                }
                //解析Param
                JObject param = JObject.Parse(gooFlow.Param);
                //名称
                if (param["title"] != null)
                {
                    gooFlow.title = param["title"].ToString();
                }
                //槽开始流程节点
                if (param["initNum"] != null)
                {
                    // initNum is read as text and trimmed before conversion, so both 3 and "3"
                    // yield 3.
                    gooFlow.initNum = Convert.ToInt32(param["initNum"].ToString().Trim());
                }
                //解析Param-nodes
                string nodesStr = param["nodes"].ToString();
                // The raw nodes JSON is kept on the flow alongside the parsed Node entities.
                gooFlow.nodes_ = nodesStr;
                IList<Node> nodes = new List<Node>();
                //解析Param-nodes
                JObject nodesObject = JObject.Parse(nodesStr);
                if (nodesObject.Count > 0)
                {
                    //遍历
                    foreach (var property in nodesObject)
                    {
                        Node node = new Node();
                        if (gooFlow.Nodes != null)
                        {
                            if (gooFlow.Nodes.Count > 0)
                            {
                                //默认为 标记为有效
                                foreach (Node entity in gooFlow.Nodes)
                                {
                                    // Matching is by key_ against the stored nodes. For example,
                                    // posted key n1 reuses the stored n1 row with its ID and
                                    // clears DelFlag, while an unmatched key keeps the fresh Node
                                    // with ID 0.
                                    if (entity.key_.Equals(property.Key))
                                    {
                                        node = entity;
                                        node.DelFlag = false;
                                        break;
                                    }
                                }
                            }

                        }
                        node.key_ = property.Key;
                        // Each property value is reparsed for every field and must itself be a
                        // JSON object. Fields missing from it leave the reused node's stored value
                        // in place.
                        if (JObject.Parse(property.Value.ToString())["name"] != null)
                        {
                            node.name = JObject.Parse(property.Value.ToString())["name"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["type"] != null)
                        {
                            node.type = JObject.Parse(property.Value.ToString())["type"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["JionType"] != null)
                        {
                            node.JionType = JObject.Parse(property.Value.ToString())["JionType"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["QUAROREX_Black"] != null)
                        {
                            node.QUAROREX_Black = JObject.Parse(property.Value.ToString())["QUAROREX_Black"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["QUAROREX_Next"] != null)
                        {
                            node.QUAROREX_Next = JObject.Parse(property.Value.ToString())["QUAROREX_Next"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["QUAROREX_Over"] != null)
                        {
                            node.QUAROREX_Over = JObject.Parse(property.Value.ToString())["QUAROREX_Over"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["UserIDs"] != null)
                        {
                            node.UserIDs = JObject.Parse(property.Value.ToString())["UserIDs"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["DepartmentIDs"] != null)
                        {
                            node.DepartmentIDs = JObject.Parse(property.Value.ToString())["DepartmentIDs"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["StationIDs"] != null)
                        {
                            node.StationIDs = JObject.Parse(property.Value.ToString())["StationIDs"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["PositionsIDs"] != null)
                        {
                            node.PositionsIDs = JObject.Parse(property.Value.ToString())["PositionsIDs"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["UserNames"] != null)
                        {
                            node.UserNames = JObject.Parse(property.Value.ToString())["UserNames"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["DepartmentNames"] != null)
                        {
                            node.DepartmentNames = JObject.Parse(property.Value.ToString())["DepartmentNames"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["StationNames"] != null)
                        {
                            node.StationNames = JObject.Parse(property.Value.ToString())["StationNames"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["PositionsNames"] != null)
                        {
                            node.PositionsNames = JObject.Parse(property.Value.ToString())["PositionsNames"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["Require"] != null)
                        {
                            node.Require = JObject.Parse(property.Value.ToString())["Require"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["Step"] != null)
                        {
                            node.Step = JObject.Parse(property.Value.ToString())["Step"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["left"] != null)
                        {
                            node.left_ = Convert.ToDouble(JObject.Parse(property.Value.ToString())["left"].ToString().Trim());
                        }
                        if (JObject.Parse(property.Value.ToString())["top"] != null)
                        {
                            node.top_ = Convert.ToDouble(JObject.Parse(property.Value.ToString())["top"].ToString().Trim());
                        }
                        if (JObject.Parse(property.Value.ToString())["width"] != null)
                        {
                            node.width = Convert.ToDouble(JObject.Parse(property.Value.ToString())["width"].ToString().Trim());
                        }
                        if (JObject.Parse(property.Value.ToString())["height"] != null)
                        {
                            node.height = Convert.ToDouble(JObject.Parse(property.Value.ToString())["height"].ToString().Trim());
                        }
                        if (JObject.Parse(property.Value.ToString())["alt"] != null)
                        {
                            // Convert.ToBoolean accepts true or false in any letter case; other
                            // text throws.
                            node.alt_ = Convert.ToBoolean(JObject.Parse(property.Value.ToString())["alt"].ToString().Trim());
                        }
                        //保存或修改流程
                        if (node.ID > 0)
                        {
                            NodeService.Update(node);
                        }
                        else
                        {
                            node.ID = Convert.ToInt32(NodeService.Save(node));
                        }
                        nodes.Add(node);
                    }
                }

                // The collection now holds only the nodes from this post. Flagged-deleted nodes
                // were already written through NodeService above.
                gooFlow.Nodes = nodes;
                //解析Param-lines
                string linesStr = param["lines"].ToString();
                gooFlow.lines_ = linesStr;
                IList<Line> lines = new List<Line>();
                //解析Param-lines
                JObject linesObject = JObject.Parse(linesStr);
                if (linesObject.Count > 0)
                {
                    //遍历
                    foreach (var property in linesObject)
                    {
                        // A fresh Line is created for every key, because the old lines were
                        // deleted before parsing.
                        Line line = new Line();
                        line.key_ = property.Key;
                        if (JObject.Parse(property.Value.ToString())["name"] != null)
                        {
                            line.name = JObject.Parse(property.Value.ToString())["name"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["type"] != null)
                        {
                            line.type = JObject.Parse(property.Value.ToString())["type"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["from"] != null)
                        {
                            line.from_ = JObject.Parse(property.Value.ToString())["from"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["to"] != null)
                        {
                            line.to_ = JObject.Parse(property.Value.ToString())["to"].ToString();
                        }
                        //保存或修改流程
                        line.ID = Convert.ToInt32(LineService.Save(line));
                        lines.Add(line);
                    }
                }

                gooFlow.Lines = lines;
                //解析Param-areas
                string areasStr = param["areas"].ToString();
                gooFlow.areas_ = areasStr;
                IList<Area> areas = new List<Area>();
                //解析Param-areas
                JObject areasObject = JObject.Parse(areasStr);
                if (areasObject.Count > 0)
                {
                    //遍历
                    foreach (var property in areasObject)
                    {
                        // Areas follow the same pattern as lines: each one is a new entity saved
                        // as a new row.
                        Area area = new Area();
                        area.key_ = property.Key;
                        if (JObject.Parse(property.Value.ToString())["name"] != null)
                        {
                            area.name = JObject.Parse(property.Value.ToString())["name"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["color"] != null)
                        {
                            area.color = JObject.Parse(property.Value.ToString())["color"].ToString();
                        }
                        if (JObject.Parse(property.Value.ToString())["left"] != null)
                        {
                            area.left_ = Convert.ToDouble(JObject.Parse(property.Value.ToString())["left"].ToString().Trim());
                        }
                        if (JObject.Parse(property.Value.ToString())["top"] != null)
                        {
                            area.top_ = Convert.ToDouble(JObject.Parse(property.Value.ToString())["top"].ToString().Trim());
                        }
                        if (JObject.Parse(property.Value.ToString())["width"] != null)
                        {
                            area.width = Convert.ToDouble(JObject.Parse(property.Value.ToString())["width"].ToString().Trim());
                        }
                        if (JObject.Parse(property.Value.ToString())["height"] != null)
                        {
                            area.height = Convert.ToDouble(JObject.Parse(property.Value.ToString())["height"].ToString().Trim());
                        }
                        //保存或修改流程
                        area.ID = Convert.ToInt32(AreaService.Save(area));
                        areas.Add(area);
                    }
                }

                gooFlow.Areas = areas;
                //保存或修改流程
                if (gooFlow.ID > 0)
                {
                    GooFlowService.Update(gooFlow);
                }
                else
                {
                    gooFlow.ID = Convert.ToInt32(GooFlowService.Save(gooFlow));
                }

                // LoginResultDTO serves here as a generic success/message envelope; ReturnUrl is
                // left empty.
                LoginResultDTO resultDTO = new LoginResultDTO();
                resultDTO.Success = true;
                resultDTO.Message = "成功";
                resultDTO.ReturnUrl = "";
                return Json(resultDTO);

            }
            catch (Exception e)
            {
                LoginResultDTO resultDTO = new LoginResultDTO();
                resultDTO.Success = false;
                // The exception message is passed to the client as the failure message.
                resultDTO.Message = e.Message;
                resultDTO.ReturnUrl = "";
                return Json(resultDTO);
            }

        }
    }
}
