/*
 * Runs an approval workflow in which each business record, keyed by DataID, gets a chain of
 * WorkFlowApprove rows, each holding a Node, a submitter, an approver and a parent link to the
 * step before it. Save opens a chain with a root row and a first pending step. Next and Black
 * stamp the current step and append the following one. Over and ManageOver flag every row of the
 * DataID as finished, and ManageBack soft-deletes all steps after a chosen one. The selection
 * actions walk the GooFlow graph of Nodes and Lines and filter users by node rules into JavaScript
 * object-literal strings (unquoted keys, single-quoted values) for their views. getUserStrByNode
 * writes the NodeIDReg field as a side effect, and the same action reads it afterwards.
 */
using QUAROREX.Model;
using QUAROREX.Service.IService;
using QUAROREX.Tool;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace QUAROREX.WebSite.Controllers
{
    /// <summary>
    /// Every JSON-returning action answers with a LoginResultDTO whose Success, Message and
    /// ReturnUrl are filled by hand. Exceptions inside their try blocks become Success=false
    /// carrying the exception message rather than an error response.
    /// </summary>
    public class WorkFlowApproveController : Controller
    {
        #region 清离变量和类
        #region 依赖注入对象
        /// <summary>
        /// Backing fields for the service dependencies, assigned through the public setters below
        /// rather than a constructor. The actions call them with no null checks, so all five must
        /// be set before a request is handled.
        /// </summary>
        private IUserService userService;
        private IGooFlowService gooFlowService;
        private INodeService nodeService;
        private IWorkFlowApproveService workFlowApproveService;
        private IWorkFlowInfoService workFlowInfoService;


        public IUserService UserService
        {
            get { return userService; }
            set { userService = value; }
        }
        public IGooFlowService GooFlowService
        {
            get { return gooFlowService; }
            set { gooFlowService = value; }
        }
        public INodeService NodeService
        {
            get { return nodeService; }
            set { nodeService = value; }
        }
        public IWorkFlowApproveService WorkFlowApproveService
        {
            get { return workFlowApproveService; }
            set { workFlowApproveService = value; }
        }
        public IWorkFlowInfoService WorkFlowInfoService
        {
            get { return workFlowInfoService; }
            set { workFlowInfoService = value; }
        }
        #endregion

        /// <summary>
        /// Per-instance scratch values. SelectRegUser sets NodeIDSub when a start node matches, and
        /// getUserStrByNode sets NodeIDReg to the node whose users it listed. Both are then copied
        /// into ViewData by the same action. In Save, Next, Black, Over and ManageNext, parameters
        /// with these names hide the fields.
        /// </summary>
        private string NodeIDSub = "";
        private string NodeIDReg = "";
        /// <summary>
        /// Used only by Print to record export failures.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(WorkFlowApproveController));
        #endregion
        #region 导出
        /// <summary>
        /// 导出EXCEL
        /// </summary>
        /// <returns></returns>
        public void Print()
        {
            // Exports every non-deleted WorkFlowApprove row to a temporary .xlsx file and streams
            // it to the client. On error it logs the message and rethrows, so the request fails
            // instead of returning a partial file.
            try
            {
                // A 14-digit timestamp followed by the 32 hex digits of a GUID in "N" format keeps
                // concurrent exports from picking the same file name.
                string filename = DateTime.Now.ToString("yyyyMMddHHmmss") + (Guid.NewGuid().ToString("N"));
                // The name is appended directly to the "WorkFlowApprove_Temp_XLS" prefix inside
                // the ~/File folder, so that folder must exist and be writable.
                string path = Server.MapPath("~/File/WorkFlowApprove_Temp_XLS" + filename + ".xlsx");
                DataTable dt = new DataTable();
                string StrSql = "select * from WorkFlowApprove WHERE DelFlag=0";

                // The raw SQL result is read from the first table of the returned DataSet. Every
                // column of the table goes into the sheet as selected.
                dt = WorkFlowApproveService.FindIDataSetTBySql(StrSql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt, path);
                // downloadfile writes the file to the response and deletes it afterwards, so no
                // temporary export stays on disk after a successful download.
                downloadfile(path);
            }
            catch (Exception e)
            {
                log.Error("导出WorkFlowApprove数据错误:" + e.Message);
                throw;
            }
        }
        #endregion

        #region 首页
        /// <summary>
        /// 首页
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            return View();
        }


        #endregion

        #region 增加/修改
        /// <summary>
        /// 弹出框
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public ActionResult Update(string ID, string type, string WorkFlowID)
        {
            // The incoming values are echoed to the view unchanged, including WorkFlowID, which
            // this action does not otherwise use.
            ViewData["ID"] = ID;
            ViewData["type"] = type;
            ViewData["WorkFlowID"] = WorkFlowID;

            WorkFlowApprove workFlowApprove = new WorkFlowApprove();
            // Only an empty string counts as "new". A null ID passes this test, and
            // Convert.ToInt32(null) yields 0, so Get(0) is called.
            if (ID != "")
            {
                try
                {
                    // A non-numeric ID makes Convert.ToInt32 throw. That exception, like any
                    // failure inside Get, leaves the blank record with ID 0, so the view opens in
                    // "new" mode instead of failing.
                    workFlowApprove = WorkFlowApproveService.Get(Convert.ToInt32(ID));
                }
                catch (Exception)
                {
                    workFlowApprove.ID = 0;
                }
            }
            else
            {
                workFlowApprove.ID = 0;
            }
            // The key says workFlowInfo, but the value is the WorkFlowApprove loaded or created
            // above.
            ViewData["workFlowInfo"] = workFlowApprove;
            return View();
        }
        /// <summary>
        /// 保存流程信息
        /// </summary>
        /// <param name="WorkFlowInfoID"></param>
        /// <param name="DataID"></param>
        /// <param name="SubUserID"></param>
        /// <param name="RegUserID"></param>
        /// <param name="NodeIDSub"></param>
        /// <param name="NodeIDReg"></param>
        /// <returns></returns>
        public JsonResult Save(string WorkFlowInfoID, string DataID, string SubUserID, string RegUserID, string NodeIDSub, string NodeIDReg, string title)
        {
            // Starts a new approval chain for DataID. It writes two rows: the root, standing for
            // the submitter at node NodeIDSub, and the first pending step, addressed to RegUserID
            // at node NodeIDReg.
            WorkFlowApprove root = new WorkFlowApprove();
            // Only empty strings are rejected. Null values pass and reach Convert.ToInt32 as 0.
            // NodeIDSub and NodeIDReg are not checked here and fail inside the try if they are not
            // numeric.
            if ("".Equals(WorkFlowInfoID) || "".Equals(DataID) || "".Equals(SubUserID) || "".Equals(RegUserID))
            {
                LoginResultDTO re1 = new LoginResultDTO();
                re1.Success = false;
                re1.Message = "提交信息不完整，请联系管理员";
                re1.ReturnUrl = "";
                return Json(re1);
            }
            try
            {
                Node nodesub = NodeService.Get(Convert.ToInt32(NodeIDSub));
                Node nodereg = NodeService.Get(Convert.ToInt32(NodeIDReg));
                // A single timestamp string is shared by BeginTime and SubTime of both rows, so
                // the root and its first step carry identical times.
                string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                WorkFlowInfo workFlowInfo = WorkFlowInfoService.Get(Convert.ToInt32(WorkFlowInfoID));
                User SubUser = UserService.Get(Convert.ToInt32(SubUserID));
                User RegUser = UserService.Get(Convert.ToInt32(RegUserID));
                root.WorkFlowInfo = workFlowInfo;
                root.SubUser = SubUser;
                root.DataID = DataID;
                root.BeginTime = logDate;
                root.SubTime = logDate;
                // Title pattern: submitter name, "于", time, "发起的", form name, then the caller's
                // title in brackets. A user A submitting form F with title T yields
                // "A于<time>发起的F[T]". This throws if workFlowInfo has no WorkFlow or WorkForm.
                root.Title = SubUser.Name + "于" + logDate + "发起的" + workFlowInfo.WorkFlow.WorkForm.Name + "[" + title + "]";
                root.Node = nodesub;//当前节点
                // The root is saved first and its returned ID is written back, so the pending step
                // below can point to a persisted parent.
                root.ID = Convert.ToInt32(WorkFlowApproveService.Save(root));

                WorkFlowApprove wfa = new WorkFlowApprove();
                wfa.WorkFlowInfo = workFlowInfo;
                wfa.SubUser = SubUser;
                wfa.SubTime = logDate;
                wfa.BeginTime = logDate;
                wfa.RegUser = RegUser;
                wfa.DataID = DataID;
                wfa.Node = nodereg;//当前节点
                wfa.Title = SubUser.Name + "于" + logDate + "发起的" + workFlowInfo.WorkFlow.WorkForm.Name + "[" + title + "]";
                // Parent link from the first pending step to the root. Later steps chain from here
                // through Next, Black and ManageNext.
                wfa.parent = root;
                WorkFlowApproveService.Save(wfa);

                LoginResultDTO re = new LoginResultDTO();
                re.Success = true;
                re.Message = "成功";
                re.ReturnUrl = "";
                return Json(re);
            }
            catch (Exception e)
            {
                LoginResultDTO re = new LoginResultDTO();
                re.Success = false;
                re.Message = e.Message;
                re.ReturnUrl = "";
                return Json(re);
            }

        }

        /// <summary>
        /// 保存流程信息
        /// </summary>
        /// <param name="WorkFlowInfoID"></param>
        /// <param name="DataID"></param>
        /// <param name="SubUserID"></param>
        /// <param name="RegUserID"></param>
        /// <param name="NodeIDSub"></param>
        /// <param name="NodeIDReg"></param>
        /// <returns></returns>
        public JsonResult Next(string WorkFlowInfoID, string DataID, string SubUserID, string RegUserID, string NodeIDSub, string NodeIDReg, string title, string WorkFlowApproveID, string info)
        {
            // Moves the chain forward: stamps the current step (WorkFlowApproveID) with approval
            // time and opinion, then appends a new step for RegUserID at node NodeIDReg.
            WorkFlowApprove root = new WorkFlowApprove();

            if ("".Equals(WorkFlowInfoID) || "".Equals(DataID) || "".Equals(SubUserID) || "".Equals(RegUserID))
            {
                LoginResultDTO re1 = new LoginResultDTO();
                re1.Success = false;
                re1.Message = "提交信息不完整，请联系管理员";
                re1.ReturnUrl = "";
                return Json(re1);
            }
            try
            {
                // WorkFlowApproveID is not part of the empty-string check above. A bad value
                // throws here and is reported through the catch.
                root = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
                Node nodesub = NodeService.Get(Convert.ToInt32(NodeIDSub));
                Node nodereg = NodeService.Get(Convert.ToInt32(NodeIDReg));
                string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                User SubUser = UserService.Get(Convert.ToInt32(SubUserID));
                User RegUser = UserService.Get(Convert.ToInt32(RegUserID));
                // Only the current step gets RegTime and Info. Its RegUser stays as it was when
                // the step was created.
                root.RegTime = logDate;//审批时间
                root.Info = info;
                WorkFlowApproveService.SaveOrUpdate(root);

                WorkFlowApprove wfa = new WorkFlowApprove();
                wfa.WorkFlowInfo = root.WorkFlowInfo;
                wfa.SubUser = SubUser;
                wfa.SubTime = logDate;
                // BeginTime, DataID, Title and WorkFlowInfo come from the current step, so every
                // step in a chain keeps the root's start time and title.
                wfa.BeginTime = root.BeginTime;
                wfa.RegUser = RegUser;
                wfa.DataID = root.DataID;
                wfa.Node = nodereg;//当前节点
                wfa.Title = root.Title;
                // The new step's parent is the step just approved, not the chain root, so parent
                // links form a linked list back to the root.
                wfa.parent = root;
                WorkFlowApproveService.Save(wfa);

                LoginResultDTO re = new LoginResultDTO();
                re.Success = true;
                re.Message = "成功";
                re.ReturnUrl = "";
                return Json(re);
            }
            catch (Exception e)
            {
                LoginResultDTO re = new LoginResultDTO();
                re.Success = false;
                re.Message = e.Message;
                re.ReturnUrl = "";
                return Json(re);
            }

        }

        /// <summary>
        /// Same flow as Next, except the current step is written with Update instead of
        /// SaveOrUpdate. The target node comes entirely from NodeIDReg, so sending a chain back to
        /// an earlier node depends only on what the client submits.
        /// </summary>
        public JsonResult Black(string WorkFlowInfoID, string DataID, string SubUserID, string RegUserID, string NodeIDSub, string NodeIDReg, string title, string WorkFlowApproveID, string info)
        {
            WorkFlowApprove root = new WorkFlowApprove();

            if ("".Equals(WorkFlowInfoID) || "".Equals(DataID) || "".Equals(SubUserID) || "".Equals(RegUserID))
            {
                LoginResultDTO re1 = new LoginResultDTO();
                re1.Success = false;
                re1.Message = "提交信息不完整，请联系管理员";
                re1.ReturnUrl = "";
                return Json(re1);
            }
            try
            {
                root = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
                Node nodesub = NodeService.Get(Convert.ToInt32(NodeIDSub));
                Node nodereg = NodeService.Get(Convert.ToInt32(NodeIDReg));
                string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                User SubUser = UserService.Get(Convert.ToInt32(SubUserID));
                User RegUser = UserService.Get(Convert.ToInt32(RegUserID));
                root.RegTime = logDate;//审批时间
                root.Info = info;
                WorkFlowApproveService.Update(root);

                WorkFlowApprove wfa = new WorkFlowApprove();
                wfa.WorkFlowInfo = root.WorkFlowInfo;
                wfa.SubUser = SubUser;
                wfa.SubTime = logDate;
                wfa.BeginTime = root.BeginTime;
                wfa.RegUser = RegUser;
                wfa.DataID = root.DataID;
                wfa.Node = nodereg;//当前节点
                wfa.Title = root.Title;
                wfa.parent = root;
                WorkFlowApproveService.Save(wfa);

                LoginResultDTO re = new LoginResultDTO();
                re.Success = true;
                re.Message = "成功";
                re.ReturnUrl = "";
                return Json(re);
            }
            catch (Exception e)
            {
                LoginResultDTO re = new LoginResultDTO();
                re.Success = false;
                re.Message = e.Message;
                re.ReturnUrl = "";
                return Json(re);
            }

        }


        /// <summary>
        /// Finishes a chain: stamps the current step like Next does, then marks every row sharing
        /// its DataID as over. No new step is created.
        /// </summary>
        public JsonResult Over(string WorkFlowInfoID, string DataID, string SubUserID, string RegUserID, string NodeIDSub, string NodeIDReg, string title, string WorkFlowApproveID, string info)
        {

            WorkFlowApprove root = new WorkFlowApprove();

            if ("".Equals(WorkFlowInfoID) || "".Equals(DataID) || "".Equals(SubUserID) || "".Equals(RegUserID))
            {
                LoginResultDTO re1 = new LoginResultDTO();
                re1.Success = false;
                re1.Message = "提交信息不完整，请联系管理员";
                re1.ReturnUrl = "";
                return Json(re1);
            }
            try
            {
                root = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
                Node nodesub = NodeService.Get(Convert.ToInt32(NodeIDSub));
                Node nodereg = NodeService.Get(Convert.ToInt32(NodeIDReg));
                string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                User SubUser = UserService.Get(Convert.ToInt32(SubUserID));
                User RegUser = UserService.Get(Convert.ToInt32(RegUserID));
                root.RegTime = logDate;//审批时间
                root.Info = info;
                WorkFlowApproveService.Update(root);
                // Single quotes in DataID are doubled to stay inside the HQL literal (O'B becomes
                // 'O''B'), and a null DataID matches ''. DelFlag is not filtered, so soft-deleted
                // steps are closed as well.
                IList wfas = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove Where DataID='" + (root.DataID ?? "").Replace("'", "''") + "'");
                if (wfas.Count > 0)
                {
                    foreach (var obj in wfas)
                    {
                        WorkFlowApprove approve = (WorkFlowApprove)obj;
                        // Every row gets the same EndTime. The current step, already updated
                        // above, is loaded again here and updated a second time.
                        approve.OverFlag = true;
                        approve.EndTime = logDate;
                        WorkFlowApproveService.Update(approve);
                    }
                }
                LoginResultDTO re = new LoginResultDTO();
                re.Success = true;
                re.Message = "成功";
                re.ReturnUrl = "";
                return Json(re);
            }
            catch (Exception e)
            {
                LoginResultDTO re = new LoginResultDTO();
                re.Success = false;
                re.Message = e.Message;
                re.ReturnUrl = "";
                return Json(re);
            }
        }
        #endregion

        #region  流程审批后退选择审批
        /// <summary>
        /// Lists the steps that came before WorkFlowApproveID for the same DataID, oldest first, as
        /// a JavaScript array string for the back-selection view. No earlier steps leaves "step"
        /// empty.
        /// </summary>
        public ActionResult SelectBackStep(string WorkFlowApproveID, string DataID)
        {
            string step = "";
            // The ID-based filter and ordering treat a larger ID as a later step, which holds as
            // long as IDs grow in insertion order.
            string hql = "FROM WorkFlowApprove WHERE DelFlag=0 AND DataID='" + (DataID ?? "").Replace("'", "''") + "' AND ID<" + Convert.ToInt32(WorkFlowApproveID) + " order by ID";
            IList li = WorkFlowApproveService.FindIListTByHql(hql);
            if (li.Count > 0)
            {
                step = "[";
                for (int i = 0; i < li.Count; i++)
                {
                    // The first row is the chain root, which Save creates without a RegUser, so
                    // its "RegUserName" shows the submitter. The other rows use RegUser and throw
                    // if it is null.
                    if (i == 0)
                    {
                        // Names, opinions and node names go through JavaScriptStringEncode so
                        // quotes cannot end the single-quoted literal. SubTime is inserted raw.
                        step += "{ID:'" + ((WorkFlowApprove)li[i]).ID + "',RegUserName:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).SubUser.Name) + "',SubTime:'" + ((WorkFlowApprove)li[i]).SubTime + "',info:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).Info) + "',NodeName:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).Node.name) + "'},";
                    }
                    else
                    {
                        // Only the last element is written without a trailing comma. Three rows
                        // with IDs 10, 11, 12 give "[{ID:'10',...},{ID:'11',...},{ID:'12',...}]".
                        // A single row goes through the first branch instead and keeps its comma:
                        // "[{...},]".
                        if (i == li.Count - 1)
                        {
                            step += "{ID:'" + ((WorkFlowApprove)li[i]).ID + "',RegUserName:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).RegUser.Name) + "',SubTime:'" + ((WorkFlowApprove)li[i]).SubTime + "',info:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).Info) + "',NodeName:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).Node.name) + "'}";
                        }
                        else
                        {

                            step += "{ID:'" + ((WorkFlowApprove)li[i]).ID + "',RegUserName:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).RegUser.Name) + "',SubTime:'" + ((WorkFlowApprove)li[i]).SubTime + "',info:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).Info) + "',NodeName:'" + HttpUtility.JavaScriptStringEncode(((WorkFlowApprove)li[i]).Node.name) + "'},";
                        }
                    }
                }
                step += "]";
            }
            ViewData["step"] = step;
            return View();
        }
        #endregion

        #region 流程审批后选择下个环节
        /// <summary>
        /// Builds the tree of nodes reachable from the current step's node along Lines of the same
        /// GooFlow, wrapped as "{Rows:[...]}". A step with no node leaves "step" empty.
        /// </summary>
        public ActionResult SelectNextStep(string WorkFlowApproveID, string DataID)
        {
            string step = "";
            WorkFlowApprove workFlowApprove = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));

            if (workFlowApprove.Node != null)
            {
                step = "{Rows:[";
                // Raw SQL joins each Line to its target node by key within one GooFlowID. Each
                // result row is an object[] of ID, name and key_, which childNodes reads by
                // position.
                string sql = "select a.ID,a.name,a.key_ from Node a inner join Line b on a.key_=b.to_ where a.DelFlag=0  and b.from_='" + workFlowApprove.Node.key_ + "' and a.GooFlowID=b.GooFlowID and b.GooFlowID=" + workFlowApprove.Node.GooFlow.ID;
                IList li = NodeService.FindIListTBySql(sql);
                // The current node's ID is passed as the parent, so first-level children get PID
                // equal to it.
                step += childNodes(li, workFlowApprove.Node.ID.ToString());
                step += "]}";
            }
            ViewData["step"] = step;
            return View();
        }

        /// <summary>
        /// Depth-first expansion of the graph. It emits one object per target node with ID, PID,
        /// Name, key and, when the node has outgoing lines and has not already been expanded, a
        /// children array.
        /// </summary>
        public string childNodes(IList Nodes, string ID, string path = ",")
        {
            // Example: starting from node 5, path is ",5,". Child 7 is expanded with ",5,7,", and
            // a line back to 5 is then output as a leaf because ",5," is found. The string is
            // passed by value, so sibling branches do not see each other's visits and a node
            // reachable two ways appears in both.
            path += ID + ",";//已展开的节点：流程有环时不再重复展开
            string step = "";
            for (int i = 0; i < Nodes.Count; i++)
            {
                object[] node = (object[])Nodes[i];
                string s = "{";
                s += "ID:" + node[0] + ",";
                s += "PID:" + ID + ",";
                s += "Name:'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(node[1])) + "',";
                s += "key:'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(node[2])) + "'";
                // The outgoing lines of each child are looked up in the GooFlow that the child
                // itself belongs to, found through a subquery on its ID. The query runs even for
                // nodes that will not be expanded.
                string sql = "select a.ID,a.name,a.key_ from Node a inner join Line b on a.key_=b.to_ where a.DelFlag=0  and b.from_='" + node[2] + "' and a.GooFlowID=b.GooFlowID and b.GooFlowID=(select GooFlowID from Node where ID=" + node[0] + ")";
                IList li = NodeService.FindIListTBySql(sql);
                if (li.Count > 0 && !path.Contains("," + node[0] + ","))
                {
                    s += ",children:[";
                    s += childNodes(li, node[0].ToString(), path);
                    s += "]";
                }
                s += "}";
                step += s;
                // Commas go only between elements, so the result never ends with one and the
                // caller can wrap it in brackets directly.
                if (i < Nodes.Count - 1)
                {
                    step += ",";
                }
            }
            return step;
        }
        #endregion

        #region 审批后选择提交流程选择审批人
        /// <summary>
        /// Offers the approvers for the step after the current one. It is rendered with the shared
        /// SelectRegUser view.
        /// </summary>
        public ActionResult SelectRegUser_(string WorkFlowApproveID)
        {
            try
            {
                WorkFlowApprove workFlowApprove = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
                Node node = workFlowApprove.Node;
                GooFlow gooFlow = node.GooFlow;
                // getUsersStr follows the first Line leaving this node and, through
                // getUserStrByNode, sets NodeIDReg to the target node. It must run before
                // NodeIDReg is read below. When no line matches, the data is empty and NodeIDReg
                // stays "".
                string data = getUsersStr(gooFlow.Lines, node.key_);
                ViewData["Data"] = data;
                ViewData["NodeIDSub"] = node.ID;
                ViewData["NodeIDReg"] = NodeIDReg;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing step, node or GooFlow, is shown through
                // ViewData["Err"], and the view still renders with whatever was set before the
                // error.
                ViewData["Err"] = e.Message;
            }
            return View("SelectRegUser");
        }
        #endregion

        #region 获取会签下个节点用户
        /// <summary>
        /// Lists the users allowed on node NodeID directly, without following any Line.
        /// </summary>
        public ActionResult SelectRegUserByNode(string NodeID, string NodeIDSub)
        {
            try
            {
                Node node = NodeService.Get(Convert.ToInt32(NodeID));
                string data = getUserStrByNode(node);
                ViewData["Data"] = data;
                // Both NodeIDSub and NodeIDReg in ViewData end up as the loaded node's ID, because
                // getUserStrByNode sets NodeIDReg to that same node.
                ViewData["NodeIDSub"] = node.ID;
                ViewData["NodeIDReg"] = NodeIDReg;
            }
            catch (Exception e)
            {
                ViewData["Err"] = e.Message;
            }
            return View("SelectRegUser");
        }
        #endregion

        #region 发起申请后选择提交流程选择审批人
        /// <summary>
        /// For a new application, picks the start node that SubUserID may use in the first GooFlow
        /// of the workflow, then lists the approvers of the node that follows it.
        /// </summary>
        public ActionResult SelectRegUser(string WorkFlowInfoID, string DataID, string SubUserID)
        {
            string data = "";
            try
            {
                WorkFlowInfo workFlowInfo = WorkFlowInfoService.Get(Convert.ToInt32(WorkFlowInfoID));
                User SubUser = UserService.Get(Convert.ToInt32(SubUserID));
                IList<GooFlow> GooFlows = workFlowInfo.GooFlows;
                if (GooFlows.Count > 0)
                {
                    // Only the first GooFlow is considered. Any others attached to the
                    // WorkFlowInfo are ignored.
                    GooFlow GooFlow = GooFlows[0];
                    IList<Node> Nodes = GooFlow.Nodes;
                    IList<Line> Lines = GooFlow.Lines;
                    IList<Node> StartNodes = new List<Node>();
                    if (Nodes.Count > 0)
                    {
                        foreach (Node node in Nodes)
                        {
                            // A start node is recognised only by the exact type string "start
                            // round".
                            if ("start round".Equals(node.type))
                            {
                                StartNodes.Add(node);
                            }
                        }
                        if (StartNodes.Count > 0)
                        {
                            if (Lines.Count > 0)
                            {
                                foreach (Node node in StartNodes)
                                {
                                    {
                                        // A start node with no user, department, station or
                                        // position rule accepts any submitter and is taken as soon
                                        // as it is reached in list order.
                                        if ("".Equals(node.UserIDs) && "".Equals(node.DepartmentIDs) && "".Equals(node.StationIDs) && "".Equals(node.PositionsIDs))
                                        {
                                            data = getUsersStr(Lines, node.key_);
                                            NodeIDSub = node.ID.ToString();
                                            break;
                                        }
                                        // Split on an empty string returns one empty entry. For
                                        // that reason every Contains below is guarded by a
                                        // non-empty check, so an unset rule cannot match by
                                        // accident. Entries are compared as exact strings, so "3,
                                        // 8" holds " 8" and would not match user 8.
                                        string[] UserIDs = node.UserIDs.Split(',');
                                        string[] DepartmentIDs = node.DepartmentIDs.Split(',');
                                        string[] StationIDs = node.StationIDs.Split(',');
                                        string[] PositionsIDs = node.PositionsIDs.Split(',');
                                        // "并集" selects union semantics, where any one set rule
                                        // that matches is enough. Every other value requires all
                                        // set rules to match.
                                        if ("并集".Equals(node.JionType))
                                        {
                                            // && binds tighter than ||, so each rule is tested
                                            // only when set, and SubUser.Department, Station or
                                            // Positions is dereferenced only for a rule that is
                                            // present. Example: UserIDs "3,8" and DepartmentIDs
                                            // "2" for user 8 in department 5 pass here through the
                                            // user rule.
                                            if (!"".Equals(node.UserIDs) && UserIDs.Contains(SubUser.ID.ToString()) ||
                                            !"".Equals(node.DepartmentIDs) && DepartmentIDs.Contains(SubUser.Department.ID.ToString()) ||
                                            !"".Equals(node.StationIDs) && StationIDs.Contains(SubUser.Station.ID.ToString()) ||
                                            !"".Equals(node.PositionsIDs) && PositionsIDs.Contains(SubUser.Positions.ID.ToString()))
                                            {
                                                data = getUsersStr(Lines, node.key_);
                                                NodeIDSub = node.ID.ToString();
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Each set rule must match, and an empty rule counts
                                            // as satisfied. The same user 8 in department 5 fails
                                            // here, since 5 is not in "2".
                                            if ((("".Equals(node.UserIDs) || UserIDs.Contains(SubUser.ID.ToString())) &&
                                                ("".Equals(node.DepartmentIDs) || DepartmentIDs.Contains(SubUser.Department.ID.ToString())) &&
                                                ("".Equals(node.StationIDs) || StationIDs.Contains(SubUser.Station.ID.ToString())) && (("".Equals(node.PositionsIDs) || PositionsIDs.Contains(SubUser.Positions.ID.ToString())))))
                                            {
                                                // The break ends the loop over start nodes, so the
                                                // first matching one wins. If none match, data stays
                                                // "" and NodeIDSub keeps its initial empty value.
                                                data = getUsersStr(Lines, node.key_);
                                                NodeIDSub = node.ID.ToString();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                data = "";
                            }
                        }
                        else
                        {
                            data = "";
                        }
                    }
                    else
                    {
                        data = "";
                    }
                }
                else
                {
                    data = "";
                }
            }
            catch (Exception e)
            {
                ViewData["Err"] = e.Message;
            }
            ViewData["Data"] = data;
            // NodeIDSub and NodeIDReg are read from the fields filled during this request.
            // NodeIDReg is "" unless getUsersStr reached getUserStrByNode.
            ViewData["NodeIDSub"] = NodeIDSub;
            ViewData["NodeIDReg"] = NodeIDReg;
            return View();
        }
        #endregion

        #region 获取下个审批人
        /// <summary>
        /// Returns the approver list for the node reached by the first Line whose from_ equals
        /// key_, in list order. Other outgoing lines are not considered. It returns "" when no line
        /// leads to an existing node.
        /// </summary>
        public string getUsersStr(IList<Line> Lines, string key_)
        {
            string data = "";
            foreach (Line line in Lines)
            {
                if (line.from_.Equals(key_))
                {
                    // The subquery limits the target node to a GooFlow that owns this particular
                    // line, so equal keys in different graphs are not mixed up.
                    IList Nodes = NodeService.FindIListTByHql("FROM Node WHERE key_='" + line.to_ + "' AND GooFlow.ID IN (SELECT g.ID FROM GooFlow g JOIN g.Lines l WHERE l.ID=" + line.ID + ")");
                    if (Nodes.Count > 0)
                    {
                        Node nextNode = (Node)Nodes[0];
                        data = getUserStrByNode(nextNode);
                        // Only the first resolvable line is used, and its call to getUserStrByNode
                        // also sets NodeIDReg.
                        break;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Builds a JavaScript array string "[{text:'Name',id:5},...]" of the active users allowed
        /// on nextNode, and records the node's ID in NodeIDReg for the calling action.
        /// </summary>
        public string getUserStrByNode(Node nextNode)
        {
            string data = "";
            NodeIDReg = nextNode.ID.ToString();

            string sql = "";
            //判断设置了几种审批人方式
            if (!("".Equals(nextNode.UserIDs) && "".Equals(nextNode.DepartmentIDs) && "".Equals(nextNode.StationIDs) && "".Equals(nextNode.PositionsIDs)))
            {
                if ("并集".Equals(nextNode.JionType))
                {
                    string sqlUser = "";
                    // Each ID list is inserted as written inside IN (...), so the node fields must
                    // hold comma-separated numeric IDs.
                    if (!"".Equals(nextNode.UserIDs)) sqlUser += "or  a.ID in (" + nextNode.UserIDs + ") ";
                    if (!"".Equals(nextNode.DepartmentIDs)) sqlUser += "or  b.ID in (" + nextNode.DepartmentIDs + ") ";
                    if (!"".Equals(nextNode.StationIDs)) sqlUser += "or  c.ID in (" + nextNode.StationIDs + ") ";
                    if (!"".Equals(nextNode.PositionsIDs)) sqlUser += "or  d.ID in (" + nextNode.PositionsIDs + ") ";
                    // Every clause starts with "or", and Substring(2) drops the leading one.
                    // UserIDs "3" plus DepartmentIDs "2" give "or  a.ID in (3) or  b.ID in (2) ",
                    // which becomes "  a.ID in (3) or  b.ID in (2) ".
                    sqlUser = sqlUser.Substring(2, sqlUser.Length - 2);
                    // The inner joins to Department, Station and Positions mean that a user
                    // lacking any of the three is never listed, even when matched by user ID
                    // alone.
                    sql = "Select a.Name text,a.ID id from Users a inner join Department b on a.DepartmentID=b.ID inner join Station c on a.StationID=c.ID inner join Positions d on a.PositionsID=d.id WHERE a.DelFlag=0 and (" + sqlUser + ")";
                }
                else
                {
                    string sqlUser = "";
                    if (!"".Equals(nextNode.UserIDs)) sqlUser += "and  a.ID in (" + nextNode.UserIDs + ") ";
                    if (!"".Equals(nextNode.DepartmentIDs)) sqlUser += "and  b.ID in (" + nextNode.DepartmentIDs + ") ";
                    if (!"".Equals(nextNode.StationIDs)) sqlUser += "and  c.ID in (" + nextNode.StationIDs + ") ";
                    if (!"".Equals(nextNode.PositionsIDs)) sqlUser += "and  d.ID in (" + nextNode.PositionsIDs + ") ";
                    // Same scheme for intersection: Substring(3) removes the leading "and" from
                    // the first clause.
                    sqlUser = sqlUser.Substring(3, sqlUser.Length - 3);
                    sql = "Select a.Name text,a.ID id from Users a inner join Department b on a.DepartmentID=b.ID inner join Station c on a.StationID=c.ID inner join Positions d on a.PositionsID=d.id WHERE a.DelFlag=0 and (" + sqlUser + ")";
                }
            }
            else
            {
                sql = "Select a.Name text,a.ID id from Users a where a.DelFlag=0";
            }
            // Raw SQL rows come back as object[] with the name at index 0 and the ID at index 1,
            // as the column order of both queries requires.
            IList RegUsers = UserService.FindIListTBySql(sql);
            if (RegUsers.Count > 0)
            {
                data = "[";
                foreach (var user in RegUsers)
                {
                    // The name is encoded for a single-quoted literal. The ID is written unquoted
                    // as a number.
                    data += "{text:'" + HttpUtility.JavaScriptStringEncode(((object[])user)[0].ToString()) + "',id:" + ((object[])user)[1].ToString() + "},";
                }
                // Drops the comma after the last element. With no users the method returns ""
                // rather than "[]".
                data = data.Substring(0, data.Length - 1);
                data += "]";
            }
            return data;
        }
        #endregion

        public string SaveNext()
        {
            string res = "";
            return res;
        }

        #region  流程管理员退回
        /// <summary>
        /// Administrator rollback. The chosen step stays, and every later step of the same DataID
        /// is soft-deleted, so the chosen one becomes the latest non-deleted step again.
        /// </summary>
        public JsonResult ManageBack(string WorkFlowApproveID)//退回
        {
            try
            {
                // The logged-in user comes from the "User" cookie and its "ID" value. Without the
                // cookie the action reports "登陆超时".
                HttpCookie cookie = Request.Cookies["User"]; 
                if (cookie != null)//有登陆用户
                {
                    User LoginUser = UserService.Get(Convert.ToInt32(cookie["ID"]));
                    string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    WorkFlowApprove root = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
                    // A step still waiting for approval has no RegUser. It is filled with the
                    // submitter and the current time so the step reads as handled.
                    if (root.RegUser == null)//审批人为空，默认为提交人
                    {
                        root.RegUser = root.SubUser;
                        root.RegTime = logDate;
                    }
                    root.description = "管理员["+ LoginUser.Name +"]于["+ logDate + "]退回该流程";
                    WorkFlowApproveService.Update(root);

                    //删除退回后的审批环节
                    IList wfas = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove Where DataID='" + (root.DataID ?? "").Replace("'", "''") + "' AND DelFlag=0 AND ID>" + Convert.ToInt32(WorkFlowApproveID));
                    if (wfas.Count > 0)
                    {
                        foreach (var obj in wfas)
                        {
                            WorkFlowApprove approve = (WorkFlowApprove)obj;
                            // Removal is a soft delete: DelFlag is set and a description records
                            // which administrator removed the row and when.
                            approve.DelFlag = true;
                            approve.description = "管理员[" + LoginUser.Name + "]于[" + logDate + "]退回流程操作时删掉该步骤";
                            WorkFlowApproveService.Update(approve);
                        }
                    }
                }
                else
                {
                    LoginResultDTO reserr = new LoginResultDTO();
                    reserr.Success = false;
                    reserr.Message = "登陆超时";
                    reserr.ReturnUrl = "";
                    return Json(reserr);
                }

                LoginResultDTO re = new LoginResultDTO();
                re.Success = true;
                re.Message = "成功";
                re.ReturnUrl = "";
                return Json(re);
            }
            catch (Exception e)
            {
                LoginResultDTO re = new LoginResultDTO();
                re.Success = false;
                re.Message = e.Message;
                re.ReturnUrl = "";
                return Json(re);
            }
        }
        #endregion

        #region  流程管理员结束
        /// <summary>
        /// Administrator close of a chain. Unlike Over, it leaves RegTime and Info of the chosen
        /// step alone and only records a description before flagging every row of the DataID.
        /// </summary>
        public JsonResult ManageOver(string WorkFlowApproveID)
        {
            try
            {
                HttpCookie cookie = Request.Cookies["User"]; 

                if (cookie != null)//有登陆用户
                {
                    User LoginUser = UserService.Get(Convert.ToInt32(cookie["ID"]));
                    string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    WorkFlowApprove root = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
                    root.description = "管理员[" + LoginUser.Name + "]于[" + logDate + "]结束流程";
                    WorkFlowApproveService.Update(root);

                    // DelFlag is not filtered, so steps that ManageBack soft-deleted are also
                    // given OverFlag and EndTime.
                    IList wfas = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove Where DataID='" + (root.DataID ?? "").Replace("'", "''") + "'");
                    if (wfas.Count > 0)
                    {
                        foreach (var obj in wfas)
                        {
                            WorkFlowApprove approve = (WorkFlowApprove)obj;
                            approve.OverFlag = true;
                            approve.EndTime = logDate;
                            WorkFlowApproveService.Update(approve);
                        }
                    }
                }
                else
                {
                    LoginResultDTO reserr = new LoginResultDTO();
                    reserr.Success = false;
                    reserr.Message = "登陆超时";
                    reserr.ReturnUrl = "";
                    return Json(reserr);
                }


                LoginResultDTO re = new LoginResultDTO();
                re.Success = true;
                re.Message = "成功";
                re.ReturnUrl = "";
                return Json(re);
            }
            catch (Exception e)
            {
                LoginResultDTO re = new LoginResultDTO();
                re.Success = false;
                re.Message = e.Message;
                re.ReturnUrl = "";
                return Json(re);
            }
        }
        #endregion

        #region 流程管理员下个环节跳过流程
        /// <summary>
        /// 保存流程信息
        /// </summary>
        /// <param name="WorkFlowApproveID"></param>
        /// <param name="RegUserID"></param>
        /// <param name="NodeIDReg"></param>
        /// <returns></returns>
        public JsonResult ManageNext(string WorkFlowApproveID, string RegUserID, string NodeIDReg)
        {

            // Administrator skip: notes on the current step that it was skipped and appends a new
            // step for RegUserID at NodeIDReg, submitted in the administrator's name.
            HttpCookie cookie = Request.Cookies["User"];

            // These two lookups run before the try, so a non-numeric ID or a failing Get ends the
            // action with an exception instead of a Json failure.
            WorkFlowApprove root = WorkFlowApproveService.Get(Convert.ToInt32(WorkFlowApproveID));
            Node nodereg = NodeService.Get(Convert.ToInt32(NodeIDReg));
            if ("".Equals(RegUserID))
            {
                LoginResultDTO re1 = new LoginResultDTO();
                re1.Success = false;
                re1.Message = "提交信息不完整，请联系管理员";
                re1.ReturnUrl = "";
                return Json(re1);
            }
            try
            {
                string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The cookie is not checked for null here. A missing cookie throws inside the try
                // and is returned as Success=false with that exception's message.
                User SubUser = UserService.Get(Convert.ToInt32(cookie["ID"]));
                User RegUser = UserService.Get(Convert.ToInt32(RegUserID));
                root.description = "管理员[" + SubUser.Name + "]于[" + logDate + "]跳过此步骤";
                // Only the description changes on the skipped step. Its RegUser and RegTime stay
                // as they were.
                WorkFlowApproveService.Update(root);

                WorkFlowApprove wfa = new WorkFlowApprove();
                wfa.WorkFlowInfo = root.WorkFlowInfo;
                wfa.SubUser = SubUser;
                wfa.SubTime = logDate;
                wfa.BeginTime = root.BeginTime;
                wfa.RegUser = RegUser;
                wfa.DataID = root.DataID;
                wfa.Node = nodereg;//当前节点
                wfa.Title = root.Title;
                wfa.parent = root;
                WorkFlowApproveService.Save(wfa);

                LoginResultDTO re = new LoginResultDTO();
                re.Success = true;
                re.Message = "成功";
                re.ReturnUrl = "";
                return Json(re);
            }
            catch (Exception e)
            {
                LoginResultDTO re = new LoginResultDTO();
                re.Success = false;
                re.Message = e.Message;
                re.ReturnUrl = "";
                return Json(re);
            }

        }

        #endregion

        #region 流程管理员导出excel表格
        /// <summary>
        /// NonAction keeps MVC from routing requests to this helper. It is only called from Print.
        /// </summary>
        [NonAction]
        public void downloadfile(string s_path)
        {
            FileInfo fileinfo = new FileInfo(s_path);
            // The first content type is replaced by the header added below. Clear discards
            // anything already buffered so the file is the only body.
            HttpContext.Response.ContentType = "application/ms-download";
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // The file name is URL-encoded as UTF-8 so non-ASCII characters survive in the header.
            HttpContext.Response.AddHeader("Content-Disposition",
                                           "attachment;filename=" +
                                           HttpUtility.UrlEncode(fileinfo.Name,
                                                               System.Text.Encoding.UTF8));
            // Content-Length is taken from the file size on disk before the file is written to the
            // response.
            HttpContext.Response.AddHeader("Content-Length", fileinfo.Length.ToString());
            HttpContext.Response.WriteFile(fileinfo.FullName);
            // Flush sends the buffered response, file included, before the temporary file is
            // deleted on the next line.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            // CompleteRequest skips the rest of the pipeline, so nothing further is appended after
            // the file bytes.
            HttpContext.ApplicationInstance.CompleteRequest();
        }

        #endregion 

        /// <summary>
        /// Returns every non-deleted WorkFlowApprove as a flat "{Rows:[...]}" list. Parent links
        /// are not turned into nesting.
        /// </summary>
        public string getRootWorkFlowApproves()
        {
            string res = "{Rows:[";

            IList workFlowApproves = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove WHERE  DelFlag=0 ");
            res += childWorkFlowApproves(workFlowApproves);
            res += "]}";
            return res;
        }

        /// <summary>
        /// Serialises each row to an object literal with name, title, node, times, users, opinion
        /// and remarks, skipping any row whose DelFlag is set.
        /// </summary>
        public string childWorkFlowApproves(IList workFlowApproves)
        {
            string json = "";
            for (int i = 0; i < workFlowApproves.Count; i++)
            {
                WorkFlowApprove workFlowApprove = (WorkFlowApprove)workFlowApproves[i];
                string s;
                if (!workFlowApprove.DelFlag)
                {
                    s = "{";
                    s += "ID:" + workFlowApprove.ID + ",";
                    s += "Name:'" + HttpUtility.JavaScriptStringEncode(workFlowApprove.Name) + "',";
                    s += "Title:'" + HttpUtility.JavaScriptStringEncode(workFlowApprove.Title) + "',";
                    // A positive TypeFlag shows the fixed label "会签" in place of the node name.
                    // Otherwise Node must not be null.
                    if (workFlowApprove.TypeFlag > 0)
                        s += "Node:'会签',";
                    else
                        s += "Node:'" + HttpUtility.JavaScriptStringEncode(workFlowApprove.Node.name) + "',";
                    s += "BeginTime:'" + workFlowApprove.BeginTime + "',";
                    s += "EndTime:'" + workFlowApprove.EndTime + "',";
                    s += "SubUser:'" + HttpUtility.JavaScriptStringEncode(workFlowApprove.SubUser.Name) + "',";
                    s += "SubTime:'" + workFlowApprove.SubTime + "',";
                    // RegUser is null for a root row and for a step still pending, and shows as an
                    // empty string.
                    s += "RegUser:'" + HttpUtility.JavaScriptStringEncode(workFlowApprove.RegUser == null ? "" : workFlowApprove.RegUser.Name) + "',";
                    s += "RegTime:'" + workFlowApprove.RegTime + "',";
                    s += "Info:'" + HttpUtility.JavaScriptStringEncode(workFlowApprove.Info) + "',";
                    s += "Remarks:'" + HttpUtility.JavaScriptStringEncode(workFlowApprove.Remarks) + "',";
                    // Deleted rows are skipped above, so this always writes "0".
                    String DelFlag = "0";
                    if (workFlowApprove.DelFlag) DelFlag = "1";
                    s += "DelFlag:'" + DelFlag + "'";
                    s += "}";
                    json += s;
                    // The comma is decided by index in the full list. A deleted row in the middle
                    // only skips its own element: A, B(deleted), C give "{A},{C}".
                    if (i < workFlowApproves.Count - 1)
                    {
                        json += ",";
                    }
                }
            }
            return json.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }
    }



}
