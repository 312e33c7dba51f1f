using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuamevelYETax.Tests
{
    public class AgentTests : ServerRun
    {
        /// <summary>
        /// A page's request: the JSON URL-encoded, then encrypted as the plug-in decrypts it.
        /// </summary>
        private static string Call(JObject request)
        {
            return new Zalvinor.Quamevel.YETax.QuamevelYETax().FunctionProxy(StarterTests.Report(Uri.EscapeDataString(request.ToString())));
        }

        /// <summary>
        /// The answer's code and its URL-decoded message.
        /// </summary>
        private static string Answer(string answer)
        {
            JObject json = JObject.Parse(answer);
            return json["resultCode"] + " " + Uri.UnescapeDataString((string)json["resultMsg"]);
        }

        private static void Shell(string command)
        {
            using (Process p = Process.Start(new ProcessStartInfo("sh", "-c '" + command + "'") { UseShellExecute = false }))
            {
                p.WaitForExit();
            }
        }

        [Fact]
        public void AgentCheckAnswersTrueAndBadRequestsTheirCodes()
        {
            Assert.Equal("0000 true", Answer(Call(new JObject(new JProperty("Method", "AgentCheck")))));
            Assert.Equal("E010 JSON 형식이 잘못되었습니다.", Answer(Call(new JObject(new JProperty("Params", new JObject())))));
            Assert.Equal("E001 시스템 에러입니다.", Answer(new Zalvinor.Quamevel.YETax.QuamevelYETax().FunctionProxy("not a request")));
        }

        [Fact]
        public void ConversionStartsTheInstalledStarterWithTheReport()
        {
            string home = "/Zalvinor/Quamevel/QuamevelYETax";
            Directory.CreateDirectory(home);
            foreach (string file in new[] { "QuamevelYETax2.exe", "Galrolor.Quamevel.HometaxPDF.dll", "Galrolor.Quamevel.HometaxPDF.dll.config", "libExportCustomFile.so", "Zalvinor.Quamevel.Log.dll", "Newtonsoft.Json.dll", "DotNetZip.dll" })
            {
                File.Copy(Path.Combine(StarterTests.Bin, file), Path.Combine(home, file), true);
            }
            Directory.CreateDirectory(Folder);
            Shell("ln -sfn / " + home + "/C: && ln -sfn / " + Folder + "/C:");
            string pdf = Pdf.Make(Folder, "lee.pdf", Pdf.FormXml("G107Y", "7703031234567", "이철수"), "770303");
            JObject param = Param(null, "1001");
            param["cd_emp"] = "E03";
            param["pdf_data"] = new JArray(new JObject(new JProperty("file_name", "lee.pdf"), new JProperty("file_data", Convert.ToBase64String(File.ReadAllBytes(pdf))), new JProperty("file_pw", "770303")));

            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Folder;
            try
            {
                Call(new JObject(new JProperty("Method", "ConversionHometaxPDF"), new JProperty("Params", new JObject(new JProperty("hometax_data", param.ToString())))));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            for (int i = 0; i < 120 && Requests("yetax/pdf/agent/result/").Length == 0; i++)
            {
                Thread.Sleep(500);
            }
            Assert.Equal("7703031234567", (string)Held("1001", "E03", 0, "lee.pdf")["doc"][0]["resid"]);
            Assert.False(File.Exists(Path.Combine(home, "report")));
        }

        [Fact]
        public void ViewPdfOpensTheFileWithTheDesktopsViewerOrSaysItIsMissing()
        {
            string opener = Path.Combine(Folder, "bin");
            Directory.CreateDirectory(opener);
            File.WriteAllText(Path.Combine(opener, "xdg-open"), "#!/bin/sh\nprintf %s \"$1\" > " + Folder + "/opened\n");
            Shell("chmod +x " + opener + "/xdg-open");
            Environment.SetEnvironmentVariable("PATH", opener + ":" + Environment.GetEnvironmentVariable("PATH"));
            string pdf = Pdf.Plain(Folder, "view.pdf");

            Assert.Equal("0000 PDF 뷰어 완료", Answer(Call(new JObject(new JProperty("Method", "ViewHometaxPDF"), new JProperty("Params", new JObject(new JProperty("hometax_data", pdf)))))));
            for (int i = 0; i < 20 && !File.Exists(Path.Combine(Folder, "opened")); i++)
            {
                Thread.Sleep(250);
            }
            Assert.Equal(pdf, File.ReadAllText(Path.Combine(Folder, "opened")));

            using (Windows windows = new Windows())
            {
                Call(new JObject(new JProperty("Method", "ViewHometaxPDF"), new JProperty("Params", new JObject(new JProperty("hometax_data", Path.Combine(Folder, "none.pdf"))))));
                Assert.Contains("파일이 존재하지 않습니다.", string.Join("\n", windows.Texts));
            }
        }
    }
}
