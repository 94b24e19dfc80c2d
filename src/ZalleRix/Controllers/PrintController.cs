/*
 * ASP.NET Core API controller under api/Print, with the MyCorsPolicy CORS policy, that renders
 * FastReport templates to PDF. getPdf and getPdfbase64 fetch the template from Mburl with the
 * caller's token, and getPdfbase64 may also fetch records from Dataurl. base64 and filestream take
 * template and records directly in the request body and go through ExportPdf. Every path builds a
 * table with one string column per Zd field_name, registers it as "a", prepares the report and
 * exports the PDF to memory. Unlike HttpApi, the private fetchers here throw on failure instead of
 * returning null, so each action decides how errors are reported.
 */
using FastReport;
using FastReport.Utils;
using ZalleRix.Common;
using ZalleRix.Model;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using System.Data;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using FastReport.Export.Pdf;

namespace ZalleRix.Controllers
{
    [EnableCors("MyCorsPolicy")]
    [Route("api/[controller]")]
    [ApiController]
    public class PrintController : ControllerBase
    {

        /// <summary>
        /// demo
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("sendMsg")]
        public IActionResult sendMsg(MqttModel model)
        {
            // Does no work. It returns code 0 and echoes back the Cmd it received.
            return new JsonResult(new { code = 0, msg = "ok" , cmd = model.Cmd });
        }

        [HttpPost("getPdf")]
        public async Task<FileResult> getPdfAsync(MqttModel model)
        {
            try
            {

                // CallMbDataAsync throws rather than returning null, so mbmodel is usable here.
                // Any failure goes to the catch below, which rethrows with a prefix, leaving the
                // error unhandled by this action.
                MbModel mbmodel = await CallMbDataAsync(model.Mburl, model.Token);

                Report report = new FastReport.Report();
                report.LoadFromString(mbmodel.Moban);


                DataTable table = new DataTable();
                foreach (var item in mbmodel.Zd)
                {
                    table.Columns.Add(item["field_name"], typeof(String));
                }
                // Rows come from the records embedded in the template response, not from a
                // separate data call.
                foreach (var item in mbmodel.Data)
                {
                    DataRow row = table.NewRow();
                    foreach (var zd in mbmodel.Zd)
                    {
                        // Null values become empty strings so every cell holds a string, matching
                        // the column types above.
                        row[zd["field_name"]] = item[zd["field_name"]] == null ? "" : item[zd["field_name"]].ToString();
                    }
                    table.Rows.Add(row);
                }
                report.LoadFromString(mbmodel.Moban);                //载入屏幕模板文件到报表
                // The template must name its data source "a" to pick up these rows.
                report.RegisterData(table, "a");                     //绑定数据源
                report.Prepare();

                var pdfExport = new PDFExport()
                {
                    ImagesOriginalResolution = true, //存图片清晰度
                    PrintOptimized = true,  //优化打印
                    EmbeddingFonts = true, //确保已安装字体可用
                    Title = "示例生成的PDF",  //文档属性里的标题
                    Creator =  "示例供应链",  //文档属性里的创建者
                    Producer = "示例"   //文档属性里的应用程序
                };
               MemoryStream memoryStream = new MemoryStream();
                // Export writes the whole PDF into the stream. ToArray copies the bytes regardless
                // of stream position, so the stream can be disposed before the response is sent.
                report.Export(pdfExport, memoryStream);
                report.Dispose();
                Byte[] b = memoryStream.ToArray();
                memoryStream.Dispose();
                Console.WriteLine("MemoryStream已释放");
                // Returned inline with the application/pdf content type and no download file name.
                return new FileContentResult(b, "application/pdf");
            }
            catch (Exception ex)
            {
                throw new Exception("异常:" + ex.Message);
            }

       
        }

        [HttpPost("getPdfbase64")]
        public async Task<IActionResult> getPdfbase64(MqttModel model)
        {
            try
            {
                MbModel mbmodel = await CallMbDataAsync(model.Mburl, model.Token);

                FastReport.Report report = new FastReport.Report();
                report.LoadFromString(mbmodel.Moban);


                DataTable table = new DataTable();
                foreach (var item in mbmodel.Zd)
                {
                    table.Columns.Add(item["field_name"], typeof(String));
                }
                // Splitting only decides whether any ids were given. Any non-empty string yields
                // at least one element, so null or empty Dataids selects the embedded records. For
                // "3,7" the split gives two ids, yet the original string "3,7" is what gets sent.
                var ids = string.IsNullOrEmpty(model.Dataids) ? new string[0] : Regex.Split(model.Dataids, ",");
                if (ids.Length > 0)
                {
                    // CallDataAsync throws on any API failure, so data is non-null here and errors
                    // reach the catch below.
                    var data = await CallDataAsync(model.Dataurl, model.Token, model.Dataids);
                    foreach (var item in data)
                    {
                        DataRow row = table.NewRow();
                        foreach (var zd in mbmodel.Zd)
                        {
                            row[zd["field_name"]] = item[zd["field_name"]] == null ? "" : item[zd["field_name"]].ToString();
                        }
                        table.Rows.Add(row);
                    }
                }
                else
                {
                    foreach (var item in mbmodel.Data)
                    {
                        DataRow row = table.NewRow();
                        foreach (var zd in mbmodel.Zd)
                        {
                            row[zd["field_name"]] = item[zd["field_name"]] == null ? "" : item[zd["field_name"]].ToString();
                        }
                        table.Rows.Add(row);
                    }
                }

                report.LoadFromString(mbmodel.Moban);                //载入屏幕模板文件到报表
                report.RegisterData(table, "a");                     //绑定数据源
                report.Prepare();

                var pdfExport = new PDFExport()
                {
                    ImagesOriginalResolution = true, //存图片清晰度
                    PrintOptimized = true,  //优化打印
                    EmbeddingFonts = true, //确保已安装字体可用
                    Title = "示例生成的PDF",  //文档属性里的标题
                    Creator = "示例供应链",  //文档属性里的创建者
                    Producer = "示例"   //文档属性里的应用程序
                };
                MemoryStream memoryStream = new MemoryStream();
                report.Export(pdfExport, memoryStream);
                report.Dispose();
                // The PDF bytes are placed in a one-entry array as property pdf. The JSON
                // serializer writes a byte array as a base64 string, giving data: [{ pdf: "..."
                // }].
                var result = new JsonArray { new { pdf = memoryStream.ToArray() } };
                memoryStream.Dispose();
                Console.WriteLine("MemoryStream已释放");
                return new JsonResult(new { code = 0, msg = "ok", data = result });

            }catch (Exception ex)
            {
                // Failures still produce a normal JSON response, with code 1, the exception
                // message and an empty data array. Clients must check code rather than the HTTP
                // status.
                return new JsonResult(new { code = 1, msg = ex.Message, data = new JsonArray() });
            }
        }

        /// <summary>
        /// Posts the id string as form field id and reads the reply as DataModel, whose
        /// Data.Data.List is the record list itself. HttpRequestException is rewrapped as a plain
        /// Exception with the same message. Other exceptions pass through unchanged.
        /// </summary>
        private async Task<List<Dictionary<string, object>>> CallDataAsync(string apiUrl, string token, string ids)
        {
            var clientHandler = new HttpClientHandler();

            using (HttpClient client = new HttpClient(clientHandler))
            {
                client.DefaultRequestHeaders.Add("token", token);
                var formContent = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", ids } });
                try
                {
                    HttpResponseMessage response = await client.PostAsync(apiUrl, formContent);
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var jo = GetDataModel(responseBody);
                    if (jo == null)
                    {
                        throw new HttpRequestException("JSON格式异常");
                    }
                    if (jo.Ret != 200)
                    {
                        throw new HttpRequestException(jo.Msg);
                    }
                    if (jo.Data.Code != 0)
                    {
                        throw new HttpRequestException(jo.Data.Msg);
                    }

                    // Each record is a dictionary keyed by field name, read later by the
                    // template's field_name entries.
                    return jo.Data.Data.List;
                }
                catch (HttpRequestException e)
                {
                    throw new Exception(e.Message);
                }
            }

        }

        /// <summary>
        /// Performs the same status, Ret and Code checks as HttpApi.CallMbDataAsync but throws
        /// instead of showing a message box. The first inner data entry becomes the returned model.
        /// </summary>
        private async Task<MbModel> CallMbDataAsync(string apiUrl, string token)
        {
            var clientHandler = new HttpClientHandler();
            using (HttpClient client = new HttpClient(clientHandler))
            {
                client.DefaultRequestHeaders.Add("token", token);
                try
                {
                    HttpResponseMessage response = await client.GetAsync(apiUrl);
                    response.EnsureSuccessStatusCode();
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var jo = GetJsonModel(responseBody);
                    if (jo == null)
                    {
                        throw new HttpRequestException("JSON格式异常");
                    }
                    if (jo.Ret != 200)
                    {
                        throw new HttpRequestException(jo.Msg);
                    }

                    if (jo.Data.Code != 0)
                    {
                        throw new HttpRequestException(jo.Data.Msg);
                    }

                    var mb = GetMbJson(JsonConvert.SerializeObject(jo.Data.Data.First()));
                    if (mb == null)
                    {
                        throw new HttpRequestException("MBJSON格式异常");
                    }
                    return mb;

                }
                catch (HttpRequestException e)
                {
                    throw new Exception(e.Message);
                }
            }
        }
        /// <summary>
        /// Returns null for null or empty input, which the caller reports as a JSON format error.
        /// </summary>
        public static JsonModel GetJsonModel(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<JsonModel>(json);
        }

        public static DataModel GetDataModel(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<DataModel>(json);
        }

        public static MbModel GetMbJson(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<MbModel>(json);
        }

        /// <summary>
        /// Renders a report from a PdfModel supplied in the request body, with no remote calls.
        /// Returns an open MemoryStream positioned after the PDF data. The caller owns it and must
        /// dispose it, and ToArray is used because it ignores the position.
        /// </summary>
        private MemoryStream ExportPdf(PdfModel model)
        {
            try
            {
                DataTable table = new DataTable();
                foreach (var item in model.Zd)
                {
                    table.Columns.Add(item["field_name"], typeof(String));
                }
                foreach (var item in model.Data)
                {
                    DataRow row = table.NewRow();
                    foreach (var zd in model.Zd)
                    {
                        // Null values become empty strings. Field lookup follows the order of
                        // model.Zd, not the order of keys in each record.
                        row[zd["field_name"]] = item[zd["field_name"]] == null ? "" : item[zd["field_name"]].ToString();
                    }
                    table.Rows.Add(row);
                }

                Report report = new FastReport.Report();

                report.LoadFromString(model.Moban);                //载入屏幕模板文件到报表
                Console.WriteLine("载入模板完成");
                report.RegisterData(table, "a");                     //绑定数据源
                Console.WriteLine("绑定数据源完成");

                report.Prepare();
                Console.WriteLine("渲染完成");
                var pdfExport = new PDFExport()
                {
                    PrintOptimized = true,//优化打印
                    EmbeddingFonts = true, //确保已安装字体可用
                    Title = "示例生成的PDF", //文档属性里的标题
                    PdfCompliance = PDFExport.PdfStandard.PdfX_4,
                    Creator = "示例供应链",//文档属性里的创建者
                    Producer = "示例" //文档属性里的应用程序
                };

                MemoryStream memoryStream = new MemoryStream();
                report.Export(pdfExport, memoryStream);
                Console.WriteLine("导出成功");
                report.Dispose();
                Console.WriteLine("Report已释放");
                return memoryStream;
            }
            catch (Exception ex)
            {
                // Wraps every failure with a prefixed message, so both callers receive a plain
                // Exception.
                throw new Exception("异常:" + ex.Message);

            }

        }

        /// <summary>
        /// 返回base64格式
        /// </summary>
        /// <param name="model">Pdf实体</param>
        /// <returns></returns>
        [HttpPost("base64")]
        public async Task<IActionResult> base64([FromBody] PdfModel model)
        {
            try
            {
                // ExportPdf runs synchronously, since this action awaits nothing.
                var memoryStream = ExportPdf(model);
                var result = new JsonArray { new { pdf = memoryStream.ToArray() } };
                memoryStream.Dispose();
                Console.WriteLine("MemoryStream已释放");
                return new JsonResult(new { code = 0, msg = "ok", data = result });
            }
            catch (Exception ex)
            {
                Console.WriteLine("导出失败：" + ex.Message);
                return new JsonResult(new { code = 1, msg = ex.Message, data = new JsonArray() });
            }
        }

        /// <summary>
        /// 返回文件流
        /// </summary>
        /// <param name="model">Pdf实体</param>
        /// <returns></returns>
        [HttpPost("filestream")]
        public async Task<FileResult> filestream([FromBody] PdfModel model)
        {
            try
            {
                var memoryStream = ExportPdf(model);
                // A fresh GUID file name keeps each download's name unique. Passing a name to File
                // makes the response a named attachment.
                var fileName = Guid.NewGuid().ToString() + ".pdf";
                var result = memoryStream.ToArray();
                memoryStream.Dispose();
                Console.WriteLine("MemoryStream已释放");
                return File(result, "application/pdf", fileName);

            }
            catch (Exception ex)
            {
                Console.WriteLine("导出失败：" + ex.Message);
                // Unlike base64, failures here are rethrown and so leave the action unhandled
                // instead of returning a code 1 JSON body.
                throw new Exception("异常:" + ex.Message);
            }

        }
    }
}
