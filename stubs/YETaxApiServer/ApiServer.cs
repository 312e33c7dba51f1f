// Stand-in for the year-end tax web API and its object storage, which cannot be had here.
// It answers the calls the agent makes, from its own data file (data.json) and from what it receives,
// and keeps all it received in State, readable at GET /stub/state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace YETaxApiServer
{
    public class ApiServer
    {
        public const string StorageHost = "dev.api.storage.example";
        private const string StoragePath = "/ObjectStorageCommon/services/common";

        private readonly HttpListener listener = new HttpListener();
        private readonly JArray companies;
        private readonly Dictionary<string, string> keys = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> objects = new Dictionary<string, byte[]>();
        private readonly Random random = new Random();

        /// <summary>
        /// requests: every API call (method, path, cno, form); json: the decrypted j_data by cno and cd_emp;
        /// objects: the names of the stored files; done: the batch targets marked done; registered: the files of swym0117_dir.
        /// </summary>
        public readonly JObject State = new JObject(new JProperty("requests", new JArray()), new JProperty("json", new JObject()), new JProperty("objects", new JArray()), new JProperty("done", new JArray()), new JProperty("registered", new JArray()));

        public ApiServer(string dataFile, int port)
        {
            companies = (JArray)JObject.Parse(File.ReadAllText(dataFile))["companies"];
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", StorageHost, port));
        }

        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            ApiServer server = new ApiServer(data, args.Length > 1 ? int.Parse(args[1]) : 80);
            server.Start();
            Console.WriteLine("year-end tax API and storage stand-in on http://{0}/ (Ctrl+C ends it)", StorageHost);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            int status = 200;
            byte[] answer;
            try
            {
                lock (State)
                {
                    answer = Handle(context.Request, context.Response);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                answer = Encoding.UTF8.GetBytes(ex.Message);
            }
            if (answer == null)
            {
                status = 404;
                answer = new byte[0];
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private byte[] Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            if (path.StartsWith("/storage/"))
            {
                return Storage(request.HttpMethod, HttpUtility.UrlDecode(path.Substring("/storage/".Length)), body);
            }
            if (path == "/stub/state")
            {
                return Utf8(State.ToString());
            }
            NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            string cno = request.Headers["cno"];
            if (path == StoragePath)
            {
                return Utf8(Signature(request.Headers["method"], cno, form["FileName"]).ToString(Formatting.None));
            }
            JObject record = new JObject(new JProperty("method", request.HttpMethod), new JProperty("path", path), new JProperty("cno", cno), new JProperty("form", new JObject(form.AllKeys.Select(k => new JProperty(k, form[k])))));
            ((JArray)State["requests"]).Add(record);
            string route = path.Substring(path.IndexOf("/api/") + "/api/".Length);
            switch (route)
            {
                case "yetax/encrypt/":
                case "swym0112/pdf/encrypt/":
                    keys[cno] = new string(Enumerable.Range(0, 32).Select(i => "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789"[random.Next(62)]).ToArray());
                    return Json(new JObject(new JProperty("key", keys[cno])));
                case "yetax/pdf/agent/":
                case "yetax/pdf/agent/pdfscrp/":
                case "swym0112/pdf/agent/":
                case "swym0112/batch/pdf/agent/process/":
                    string json = Decrypt(form["j_data"], keys[cno]);
                    record["j_data"] = JObject.Parse(json);
                    JObject byCno = (JObject)State["json"][cno] ?? (JObject)(State["json"][cno] = new JObject());
                    JArray byEmp = (JArray)byCno[form["cd_emp"] ?? ""] ?? (JArray)(byCno[form["cd_emp"] ?? ""] = new JArray());
                    byEmp.Add(JObject.Parse(json));
                    return Json(new JObject(new JProperty("result", "received"), new JProperty("cd_emp", form["cd_emp"])));
                case "yetax/provision/pdfscrp/target/":
                    if (request.HttpMethod == "PUT")
                    {
                        ((JArray)State["done"]).Add(new JObject(new JProperty("cno", cno), new JProperty("cd_emp", form["cd_emp"])));
                        return Json(new JObject(new JProperty("result", "done")));
                    }
                    JObject company = Company(cno);
                    return Json(new JObject(new JProperty("data", new JArray(company["employees"].Where(e => (string)e["tax_yn"] == form["tax_yn"]).Select(e => new JObject(new JProperty("no_social", e["no_social"]), new JProperty("cd_emp", e["cd_emp"]))))), new JProperty("file_password", company["zip_password"])));
                case "yetax/pdf/info/pdfscrp/":
                    return Json(new JObject(new JProperty("cd_emp", form["cd_emp"]), new JProperty("pdf_appoint", JArray.Parse(form["pdf_appoint"]))));
                case "swym0112/getdata/get_emp_fam/":
                    string[] wanted = form["cd_emp"].Split(',');
                    return Json(new JArray(Company(cno)["employees"].Where(e => wanted.Contains((string)e["cd_emp"])).SelectMany(e => new[] { e }.Concat(e["family"]).Select(p => Row(e["cd_emp"], p["no_social"], p["nm_krname"])))));
                case "swym0112/batch/chk/emp/":
                    return Json(new JArray(Company(cno)["employees"].Select(e => Row(e["cd_emp"], e["no_social"], e["nm_krname"]))));
                case "swym0112/batch/pdf/agent/upload/":
                    foreach (JObject file in JArray.Parse(form["simple_file"]))
                    {
                        JObject owner = (JObject)companies.FirstOrDefault(c => (string)c["no_biz"] == (string)file["no_biz"]);
                        if (owner != null)
                        {
                            ((JArray)State["registered"]).Add(new JObject(new JProperty("cno", owner["cno"]), new JProperty("no_biz", owner["no_biz"]), new JProperty("nm_krcom", owner["nm_krcom"]), new JProperty("nm_krname", file["nm_krname"]), new JProperty("no_social", file["no_social"]), new JProperty("file_path", file["file_path"])));
                        }
                    }
                    return Json(new JObject(new JProperty("result", "registered")));
                case "swym0112/batch/pdf/agent/start/":
                    string[] cnos = form["cd_emp"].Split(',');
                    return Json(new JArray(State["registered"].Where(r => cnos.Contains((string)r["cno"]))));
                case "yetax/pdf/agent/result/":
                case "yetax/pdf/agent/result/pdfscrp/":
                case "yetax/provision/pdfscrp/state/":
                case "swym0112/pdf/status/":
                case "swym0112/pdf/result/":
                case "swym0112/batch/pdf/agent/end/":
                    return Json(new JObject(new JProperty("result", "recorded")));
            }
            return null;
        }

        private JObject Company(string cno)
        {
            return (JObject)companies.First(c => (string)c["cno"] == cno);
        }

        private static JObject Row(JToken cdEmp, JToken noSocial, JToken name)
        {
            return new JObject(new JProperty("cd_emp", cdEmp), new JProperty("no_social", noSocial), new JProperty("nm_krname", name));
        }

        /// <summary>
        /// getUploadSignature and getDownloadSignature give a url on this server with its own Auth;
        /// setFileUploadSuccess answers success for a stored file.
        /// </summary>
        private JObject Signature(string method, string cno, string fileName)
        {
            string name = cno + "/" + fileName;
            if (method == "setFileUploadSuccess" || method == "getDownloadSignature")
            {
                if (!objects.ContainsKey(name))
                {
                    return new JObject(new JProperty("serverMsg", "no such file: " + name));
                }
                if (method == "setFileUploadSuccess")
                {
                    return new JObject(new JProperty("serverMsg", "success"));
                }
            }
            JObject signature = new JObject(new JProperty("Auth", Guid.NewGuid().ToString("N")), new JProperty("Date", DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ")), new JProperty("url", string.Format("http://{0}/storage/{1}", StorageHost, name)));
            return new JObject(new JProperty("serverMsg", "success"), new JProperty("resultList", new JArray(signature)));
        }

        /// <summary>
        /// PUT /storage/cno/FileName stores the bytes, GET serves them.
        /// </summary>
        private byte[] Storage(string method, string name, byte[] body)
        {
            if (method == "PUT")
            {
                objects[name] = body;
                ((JArray)State["objects"]).Add(new JObject(new JProperty("name", name), new JProperty("size", body.Length)));
                return Utf8("stored");
            }
            byte[] data;
            return objects.TryGetValue(name, out data) ? data : null;
        }

        private static string Decrypt(string input, string key)
        {
            RijndaelManaged aes = new RijndaelManaged() { KeySize = 256, BlockSize = 128, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7, Key = Encoding.UTF8.GetBytes(key) };
            byte[] data = Convert.FromBase64String(input);
            return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }

        private static byte[] Json(JToken token)
        {
            return Utf8(token.ToString(Formatting.None));
        }

        private static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
