/*
 * Web API controller that logs in to the platform, stores uploaded files under the site's
 * FileUpload folder, and renders a maintenance report image for a PLC serial number. ExportPlc
 * first calls RunProxy with the configured platform settings. It then reads and updates the
 * dt_maintplc row through DataCenter.db_proxy. Upload and ExportPlc catch their errors and return
 * them as a Result with ErrorCode -1 and the exception text, so the request itself does not fail.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using AlarmCenter.DataCenter;
using DtPolicy;
using ElevatorApiEx.Models;
using Newtonsoft.Json;
using Stimulsoft.Report;

namespace ElevatorApiEx.Controllers
{
    public class ValExController : ApiController
    {
        /// <summary>
        /// Extensions that Upload accepts, compared without regard to case; a null or unlisted
        /// Format is rejected.
        /// </summary>
        private static readonly string[] Formats = { "txt", "jpg", "jpeg", "png", "gif", "bmp", "pdf", "doc", "docx", "xls", "xlsx", "zip", "rar", "mp3", "mp4", "amr" };

        [HttpGet]
        public string Tst()
        {
            return HostingEnvironment.MapPath("~/ba2.png");
        }

        /// <summary>
        /// 登录平台
        /// </summary>
        /// <param name="ip">平台服务器IP</param>
        /// <param name="Name">账号</param>
        /// <param name="pwd">密码</param>
        /// <returns>登录名</returns>
        public string RunProxy(string ip, string Name, string pwd)
        {
            // The caller must pass the configured platform address; any other value ends the
            // request with 403 before any login is tried.
            if (ip != ConfigurationManager.AppSettings["PlatformIp"])
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
            // Login happens only when the shared proxy is not already working, so later calls
            // reuse that session whatever credentials they pass.
            if (!DataCenter.ProxyIsOk)
            {
                DataCenter.RunProxy(ip, Name, pwd, ClientType.StandardProgram_Current, true);
            }
            return DataCenter.proxy.GetUserName2SF();
        }

        /// <summary>
        /// 统一文件上传接口
        /// </summary>
        [HttpPost]
        public Result Upload(UploadFile info)
        {
            try
            {
                string path = HostingEnvironment.MapPath("~");
                string relativePath = $@"/FileUpload{(string.IsNullOrEmpty(info.Path) ? "" : $"/{info.Path}")}/{Guid.NewGuid().ToString("n")}.{info.Format}";
                // The trailing separator stops the prefix test from matching a sibling folder such
                // as FileUploadX.
                string uploadRoot = Path.GetFullPath(path + "/FileUpload").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // GetFullPath resolves ".." segments, so a Path of "../bin" lands outside
                // uploadRoot and fails the check below.
                string fullPath = Path.GetFullPath(path + relativePath);
                if (!fullPath.StartsWith(uploadRoot, StringComparison.OrdinalIgnoreCase)
                    || (info.Format != null && info.Format.IndexOfAny(new[] { '/', '\\' }) >= 0)
                    || !Formats.Contains(info.Format, StringComparer.OrdinalIgnoreCase))
                {
                    return new Result { ErrorCode = -1, Message = "文件路径无效" };
                }
                // FileMode.Create overwrites an existing file, but the GUID name makes a clash
                // unlikely; a missing subfolder makes this throw, and the catch reports it.
                using (FileStream fs = new FileStream(fullPath, FileMode.Create))
                {
                    fs.Write(info.Data, 0, info.Data.Length);
                }
                // The path is returned relative to the site root with forward slashes: Path "docs"
                // and Format "pdf" give "/FileUpload/docs/<32 hex digits>.pdf".
                return new Result { ErrorCode = 0, Message = relativePath };
            }
            catch (Exception ex)
            {
                // A null info or a null Data also ends here, as NullReferenceException text.
                return new Result { ErrorCode = -1, Message = ex.ToString() };
            }
        }

        /// <summary>
        /// 导出PLC
        /// </summary>
        /// <param name="code">标识</param>
        /// <returns>导出图片路径</returns>
        [HttpGet]
        public string ExportPlc(string code)
        {
            //是否导出过
            try
            {
                // This reads the same PlatformIp setting that RunProxy compares against, so the
                // address check passes.
                RunProxy(ConfigurationManager.AppSettings["PlatformIp"], ConfigurationManager.AppSettings["PlatformName"], ConfigurationManager.AppSettings["PlatformPwd"]);
                // Doubling single quotes keeps the code inside the SQL literal: a'b becomes
                // 'a''b'.
                string safeCode = (code ?? "").Replace("'", "''");
                string sql = $@"select pic from dt_maintplc where serialnum='{safeCode}'";
                var dt = DataCenter.db_proxy.GetDataTableFromSQL(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return JsonConvert.SerializeObject(new Result { ErrorCode = -1, Message="连接失败" });
                }
                string rPath = dt.Rows[0][0] is DBNull ? "" : dt.Rows[0][0].ToString();
                // A serial number that already has a stored picture path gets that path back and
                // is not rendered again.
                if (rPath != "")//已经导出过
                {
                    return JsonConvert.SerializeObject(new Result { ErrorCode = 1, Message = rPath });
                }
                string rootpath = HostingEnvironment.MapPath("~");
                string relativePath = $@"/FileUpload/Reports/{Guid.NewGuid().ToString("n")}.jpg";
                DataSource ds = new DataSource();
                object dataRows = ds.GetData(null);
                StiReport report = new StiReport();
                // The wbd.mrt template must exist in FileUpload/Reports, and the image is written
                // to the same folder under a new GUID name.
                report.Load(rootpath + "/FileUpload/Reports/wbd.mrt");
                report.RegData("DataSource", dataRows);
                report.Render();
                report.ExportDocument(StiExportFormat.Image, rootpath + relativePath);

                // Storing the path sends the next call for this code through the early return
                // above; fresh and cached results both use ErrorCode 1.
                sql = $@"update dt_maintplc set pic='{relativePath}' where serialnum='{safeCode}'";
                DataCenter.db_proxy.ExecuteSQL(sql);

                return JsonConvert.SerializeObject(new Result { ErrorCode = 1, Message = relativePath });
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new Result { ErrorCode = -1, Message = ex.ToString() });
            }
        }
    }
}
