/*
 * Renders the start page and the signed-in user's pending workflow approvals. Each data action
 * reads the user ID from the "User" cookie written at login and queries WorkFlowApprove rows for
 * that RegUserID that have no RegTime, OverFlag 0 and DelFlag 0. Main passes that list to its
 * view, GetMessage returns only its count as JSON, and ShowWork renders it as an HTML table. The
 * user and workflow services are injected through properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using QUAROREX.Model;
using QUAROREX.Tool;
using QUAROREX.Service.IService;
using log4net;


namespace QUAROREX.WebSite.Controllers
{
    public class HomeController : Controller
    {
        #region 初始化属性

        /// <summary>
        /// Both backing fields are filled only through the public properties below.
        /// </summary>
        private IUserService _UserService;
        private IWorkFlowApproveService _WorkFlowApproveService;


        public IUserService UserService { get { return _UserService; } set { _UserService = value; } }
        public IWorkFlowApproveService WorkFlowApproveService { get { return _WorkFlowApproveService; } set { _WorkFlowApproveService = value; } }

        #endregion




        public ActionResult Index()
        {
            return View();
        }



        public ActionResult Main()
        {
            // Without the cookie, Main renders its view with no user and no message list in
            // ViewData.
            HttpCookie user = Request.Cookies["User"];
            if (user != null)
            {
                Model.User currentuser = UserService.Get(Convert.ToInt32(user["ID"]));
                ViewData["user"] = currentuser;

                // An item counts as pending when RegTime is null and it is neither finished
                // (OverFlag) nor deleted (DelFlag).
                IList list = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove WHERE RegUserID=" + Convert.ToInt32(user["ID"]) + " AND RegTime is null AND OverFlag=0 AND DelFlag=0");
                ViewData["MessageList"] = list;
            }
            return View();
        }

        public String GetServerDateTime()
        {
            // Returns the server's local time as text, e.g. "2024-01-31 09:05:00"; the format
            // string fixes 24-hour time with zero padding.
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }


        public JsonResult GetMessage(string ID)
        {
            // The ID parameter is always replaced by the cookie value. This line is outside the
            // try, so a missing cookie raises NullReferenceException instead of returning a
            // failure DTO.
            ID = Request.Cookies["User"]["ID"];//只看自己的待办
            Model.User currentuser = UserService.Get(Convert.ToInt32(ID));
            try
            {
                IList list = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove WHERE RegUserID=" + Convert.ToInt32(ID) + " AND RegTime is null AND OverFlag=0 AND DelFlag=0");
                LoginResultDTO r = new LoginResultDTO();
                r.Success = true;

                // Message carries the pending count as text, e.g. "3".
                r.Message = list.Count.ToString();
                r.ReturnUrl = "";

                return Json(r);
            }
            catch (Exception ex)
            {
                LoginResultDTO r = new LoginResultDTO();
                r.Success = false;
                r.Message = "失败:" + ex.Message;
                r.ReturnUrl = "";

                return Json(r);
            }
        }


        public ActionResult ShowWork(string ID)
        {
            // The cookie overrides the parameter here as well, and a missing cookie throws before
            // the try.
            ID = Request.Cookies["User"]["ID"];//只看自己的待办
            int count = 0;
            string html = "";
            Model.User currentuser = UserService.Get(Convert.ToInt32(ID));
            try
            {
                IList works = WorkFlowApproveService.FindIListTByHql("FROM WorkFlowApprove WHERE RegUserID=" + Convert.ToInt32(ID) + " AND RegTime is null AND OverFlag=0 AND DelFlag=0");

                if (works.Count > 0)
                {
                    count = works.Count;
                    // The header row shows the count, e.g. 您有[3]项待办工作 for three items.
                    html = html + "<table class='bordered'><tr><th>您有[" + count + "]项待办工作</th></tr>";

                    for (int i = 0; i < works.Count; i++)
                    {
                        WorkFlowApprove workItem = (WorkFlowApprove)works[i];
                        // Each link calls openForm with the workflow name, workflow ID, data ID
                        // and approval ID. The string values are JavaScript-encoded, HTML-encoded
                        // and then JavaScript-encoded again; the numeric IDs are written as they
                        // are.
                        html = html + "<tr><td style='border:1px solid #e0e0e0'><a href='#' onclick=\\\"openForm('" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(workItem.WorkFlowInfo.WorkFlow.Name))) + "','" + workItem.WorkFlowInfo.WorkFlow.ID + "','" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(workItem.DataID))) + "','" + workItem.ID + "');\\\"  >" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(workItem.Title)) + "</a></td></tr>";

                    }
                    html = html + "</table>";

                }

            }
            catch (Exception ex)
            {
                // On failure the exception message replaces the table, and count keeps whatever
                // value it had reached.
                html = ex.Message;
            }
            ViewData["Works"] = html;
            ViewData["count"] = count;
            return View();
        }
    }
}
