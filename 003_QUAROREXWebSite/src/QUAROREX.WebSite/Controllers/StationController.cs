/*
 * Handles Station records for the web UI. It lists them as a JavaScript-style Rows literal for a
 * grid, loads one for the edit view, and saves or soft-deletes them through the service. It also
 * exports rows with DelFlag=0 to a temporary .xlsx download and renders a checkbox list for
 * picking stations. All data goes through StationService, which must be assigned before any action
 * runs. Grid and picker output are hand-built strings with each field encoded, and Print hands the
 * workbook to downloadfile, which streams it and then deletes the temporary file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using QUAROREX.Service.IService;
using QUAROREX.Model;
using QUAROREX.Tool;
using System.Collections;
using System.IO;
using System.Data;
using log4net;
namespace QUAROREX.WebSite.Controllers
{
    public class StationController : Controller
    {
        /// <summary>
        /// Backing field for StationService; in this class it is assigned only through the property
        /// setter, and every action dereferences it without a null check.
        /// </summary>
        private IStationService stationService;

        public IStationService StationService
        {
            get { return stationService; }
            set { stationService = value; }
        }

        //Station
        public void Print()
        {
            try
            {
                // The suffix is a 14-digit local timestamp plus a 32-hex-digit GUID, so concurrent
                // exports write to distinct temporary files under ~/File.
                string datetime = DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N");
                string file = Server.MapPath("~/File/Station_Temp_XLS" + datetime + ".xlsx");
                DataTable dt = new DataTable();
                string sql = "select * from Station WHERE DelFlag=0";
                // Only the first table of the returned DataSet is exported, and the query already
                // excludes rows with DelFlag set.
                dt = StationService.getStationsToDataTable(sql).Tables[0];
                ExcelHelper.x2007.TableToExcelForXLSX(dt, file);
                // downloadfile writes the workbook straight into this response and deletes it,
                // which is why Print returns void rather than an ActionResult.
                downloadfile(file);
            }
            catch (Exception e)
            {
                log.Error("导出Station数据错误:" + e.Message);
                // The error is logged and then rethrown with its original stack, so a failed
                // export still ends the request with an error.
                throw;
            }
        }


        //log记录
        ILog log = log4net.LogManager.GetLogger(typeof(StationController));

        // GET: /Station/

        public ActionResult Index()
        {
            return View();
        }
        // GET: /Station/Update/5

        public ActionResult Update(string ID, String type)
        {
            ViewData["ID"] = ID;
            ViewData["type"] = type;

            Station station = new Station();
            // An empty ID means a new record, and the view gets a blank Station with ID 0. A
            // non-numeric ID makes Convert.ToInt32 throw before any assignment, so the catch also
            // leaves the blank station with ID 0.
            if (ID != "")
            {
                try
                {
                    station = this.StationService.Get(Convert.ToInt32(ID));

                }
                catch (Exception ex)
                {
                    station.ID = 0;
                }

            }
            else
            {
                station.ID = 0;
            }
            ViewData["station"] = station;

            return View();
        }

        //根据岗位信息
        public string getRootStations()
        {
            // The result is a JavaScript object literal, not strict JSON: keys are unquoted and
            // strings are single-quoted, for example
            // {Rows:[{ID:3,Name:'A',description:'',Remarks:'',DelFlag:'0'}]}.
            string str = "{Rows:[";
            IList stations = this.StationService.getRootStations();
            str += this.childStations(stations);
            str += "]}";
            return str;
        }

        //获取岗位数据
        public string childStations(IList stations)
        {
            string str = "";
            // Stations with DelFlag set are skipped. A comma follows each kept entry unless it is
            // at the last index. With three stations where the third is deleted, the text ends
            // "{...},{...}," and the TrimEnd below drops that stray comma.
            for (int i = 0; i < stations.Count; i++)
            {
                Station station = (Station)stations[i];
                if (!station.DelFlag)
                {
                    string st = "{";
                    st += "ID:" + station.ID + ",";
                    // JavaScriptStringEncode escapes quotes and backslashes, so a name containing
                    // an apostrophe stays inside its single-quoted value.
                    st += "Name:'" + HttpUtility.JavaScriptStringEncode(station.Name) + "',";
                    st += "description:'" + HttpUtility.JavaScriptStringEncode(station.description) + "',";
                    st += "Remarks:'" + HttpUtility.JavaScriptStringEncode(station.Remarks) + "',";
                    String isDel = "0";
                    if (station.DelFlag)
                        isDel = "1";
                    st += "DelFlag:'" + isDel + "'";
                    st += "}";
                    str += st;
                    if (i < stations.Count - 1)
                    {
                        str += ",";
                    }
                }
            }
            return str.TrimEnd(',');//删除的记录在末尾时去掉多余的逗号
        }
        // Post: /Station/Save

        public JsonResult Save(Station station)
        {
            Station sta = new Station();
            try
            {
                // An ID above zero means an edit: the stored entity is loaded and only Name,
                // description, Remarks and DelFlag are copied onto it. Any other ID saves the
                // posted object itself as a new record.
                if (station.ID > 0)
                {
                    sta = this.StationService.Get(station.ID);
                    if (station.DelFlag)
                    {
                        // A delete request is refused while any user still references this
                        // station, and the early return skips SaveOrUpdate.
                        if (sta.Users.Count > 0)
                        {
                            LoginResultDTO result1 = new LoginResultDTO();
                            result1.Success = false;
                            result1.Message = "尚有用户在使用该岗位，不能删除";
                            result1.ReturnUrl = "";
                            return Json(result1);
                        }
                    }
                    sta.Name = station.Name;
                    sta.description = station.description;
                    sta.Remarks = station.Remarks;
                    sta.DelFlag = station.DelFlag;
                }
                else
                {
                    sta = station;
                }
                this.StationService.SaveOrUpdate(sta);
                LoginResultDTO result = new LoginResultDTO();
                result.Success = true;
                result.Message = "成功";
                result.ReturnUrl = "";
                return Json(result);
            }
            catch (Exception ex)
            {
                // Failures come back as a Success=false JSON body carrying the exception message,
                // not as an HTTP error status.
                LoginResultDTO result = new LoginResultDTO();
                result.Success = false;
                result.Message = ex.Message;
                result.ReturnUrl = "";
                return Json(result);
            }
        }


        // Dowfilename

        [NonAction]
        public void downloadfile(string s_path)
        {
            System.IO.FileInfo FileInfo = new System.IO.FileInfo(s_path);
            HttpContext.Response.ContentType = "application/ms-download";
            // Clear drops anything already buffered, so the file bytes form the whole response
            // body.
            HttpContext.Response.Clear();
            HttpContext.Response.AddHeader("Content-Type", "application/octet-stream");
            HttpContext.Response.Charset = "utf-8";
            // The file name is URL-encoded as UTF-8 before it goes into the attachment header.
            HttpContext.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(FileInfo.Name, System.Text.Encoding.UTF8));
            HttpContext.Response.AddHeader("Content-Length", FileInfo.Length.ToString());
            HttpContext.Response.WriteFile(FileInfo.FullName);
            // Flush sends the written file to the client before the temporary copy is removed from
            // disk on the next line.
            HttpContext.Response.Flush();
            System.IO.File.Delete(s_path);//临时导出文件已发出，删除
            HttpContext.Response.Clear();
            // CompleteRequest skips the remaining pipeline events once the body is sent.
            HttpContext.ApplicationInstance.CompleteRequest();
        }
        // 岗位选择

        public ActionResult SelectStation()
        {
            IList stations = this.StationService.getRootStations();
            string html = "";
            try
            {
                html = StationStr(stations);
            }
            catch (Exception ex)
            {
                // On failure the view shows the exception message in place of the markup.
                html = ex.Message;
            }

            ViewData["Html"] = html;
            return View();
        }

        //拼装结构组装HTML
        public string StationStr(IList StationList)
        {
            string str = "";
            try
            {
                // Each station becomes its own <ul><li> holding a checkbox whose value is the ID
                // and whose text attribute is the HTML-encoded name. An empty list yields an empty
                // string.
                if (StationList.Count > 0)
                {
                    for (int i = 0; i < StationList.Count; i++)
                    {
                        Station station = (Station)StationList[i];
                        string st = "<ul><li>";
                        st += "<input type=\"checkbox\" name=\"select\" value=\"" + station.ID + "\" text=\"" + HttpUtility.HtmlEncode(station.Name) + "\" />";
                        st += "<span><i class=\"icon-leaf\"></i>" + HttpUtility.HtmlEncode(station.Name) + "</span>";
                        st += "</li></ul>";
                        str += st;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return str;
        }
    }
}
