// Stand-in for the business server that PrintApp talks to: templates, data rows, saving a
// template and the newest version, answered in that server's JSON shape from data.json beside
// it. Its one argument is the address to listen on, e.g. http://localhost:5081/
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Backend
{
    public static class Program
    {
        private static JObject data;

        public static void Main(string[] args)
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Backend: " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] reply = Encoding.UTF8.GetBytes(Answer(context.Request).ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        private static JObject Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path == "/ver")
            {
                return Reply(0, "", new JArray(data["version"]));
            }
            if (request.Headers["token"] != (string)data["token"])
            {
                return new JObject { ["ret"] = 401, ["msg"] = "token无效", ["data"] = null };
            }
            NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            JToken template = data["templates"][request.QueryString["id"] ?? ""];
            switch (path)
            {
                case "/mb":
                    return template == null ? Reply(1, "模板不存在", null) : Reply(0, "", new JArray(template));
                case "/save":
                    if (template == null)
                    {
                        return Reply(1, "模板不存在", null);
                    }
                    template["moban"] = form["mb_nr"];
                    return Reply(0, "保存成功", null);
                case "/data":
                case "/list":
                    if (string.IsNullOrEmpty(form["id"]))
                    {
                        return Reply(1, "未选择数据", null);
                    }
                    string[] ids = form["id"].Split(',');
                    JObject list = new JObject { ["list"] = new JArray(data["rows"].Where(row => ids.Contains((string)row["id"]))) };
                    return Reply(0, "", path == "/data" ? new JArray(list) : (JToken)list);
                default:
                    return Reply(1, "未知接口", null);
            }
        }

        private static JObject Reply(int code, string msg, JToken result)
        {
            return new JObject
            {
                ["ret"] = 200,
                ["msg"] = "",
                ["data"] = new JObject { ["code"] = code, ["msg"] = msg, ["data"] = result },
            };
        }
    }
}
