using System;
using System.IO;
using System.Linq;
using System.Net;
using Galrolor.Quamevel.HometaxPDF;
using Newtonsoft.Json.Linq;
using YETaxApiServer;
using Zalvinor.Quamevel.Log;

namespace QuamevelYETax.Tests
{
    /// <summary>
    /// A test that runs a job against the stand-in server, started fresh for each test.
    /// </summary>
    public abstract class ServerRun : IDisposable
    {
        public const string Api = "http://dev.api.storage.example/api/";
        protected readonly ApiServer Server = new ApiServer(Path.Combine(StarterTests.Bin, "data.json"), 80);
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "quamevel-tests", Guid.NewGuid().ToString("N"));

        protected ServerRun()
        {
            QuamevelLog.initLogger("HometaxPDF", Folder, Folder);
            Server.Start();
        }

        /// <summary>
        /// What the run logged today, in the test's own folder.
        /// </summary>
        protected string LogText()
        {
            return File.ReadAllText(Path.Combine(Folder, "HometaxPDF_" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }

        /// <summary>
        /// The parameter a page sends, as the starter hands it to PdfConvertProcess.
        /// </summary>
        protected static JObject Param(string menu, string cno)
        {
            return new JObject(new JProperty("menu", menu), new JProperty("cno", cno), new JProperty("ym_insa", "2025"), new JProperty("user_id", "tester"), new JProperty("token", "token"), new JProperty("quamevel_sign", "sign"), new JProperty("api", Api));
        }

        protected static void Run(JObject param)
        {
            new QuamevelHometaxPDF().PdfConvertProcess(param.ToString());
        }

        protected JObject[] Requests(string route)
        {
            return Server.State["requests"].Cast<JObject>().Where(r => ((string)r["path"]).EndsWith("/api/" + route)).ToArray();
        }

        /// <summary>
        /// The JSON of one converted PDF that the server decrypted for cno and cd_emp.
        /// </summary>
        protected JObject Held(string cno, string cdEmp, int index, string pdfName)
        {
            return JObject.Parse((string)Server.State["json"][cno][cdEmp][index][pdfName]);
        }

        protected static void PutObject(string name, byte[] data)
        {
            using (WebClient client = new WebClient())
            {
                client.UploadData("http://" + ApiServer.StorageHost + "/storage/" + name, "PUT", data);
            }
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
