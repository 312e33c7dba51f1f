using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace QuamevelYETax.Tests
{
    public class StarterTests
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The report as 001 writes it (QuamevelYETaxUtil.AES_encrypt).
        /// </summary>
        public static string Report(string json)
        {
            Type util = typeof(Zalvinor.Quamevel.YETax.QuamevelYETax).Assembly.GetType("Zalvinor.Quamevel.YETax.QuamevelYETaxUtil");
            return (string)util.GetMethod("AES_encrypt").Invoke(null, new object[] { json });
        }

        [Fact]
        public void StarterWithoutReportSaysNoParameterWasPassed()
        {
            File.Delete(Path.Combine(System.Windows.Forms.Application.StartupPath, "report"));
            MethodInfo main = Assembly.Load("QuamevelYETax2").GetType("Zalvinor.Quamevel.YETax.Starter.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            using (Windows windows = new Windows())
            {
                main.Invoke(null, new object[] { new string[0] });
                Assert.Contains("PDF 변환을 위해 전달된 파라미터가 없습니다. 재시도해주세요", string.Join("\n", windows.Texts));
            }
        }

        [Fact]
        public void StarterRunsTheProgressWindowFromTheAgentsReport()
        {
            string report = Path.Combine(Bin, "report");
            File.WriteAllText(report, Report("{\"menu\":\"test_progress\"}"));
            Stopwatch watch = Stopwatch.StartNew();
            using (Process p = Process.Start(new ProcessStartInfo("mono", "QuamevelYETax2.exe") { WorkingDirectory = Bin, UseShellExecute = false }))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            Assert.False(File.Exists(report));
            Assert.True(watch.Elapsed.TotalSeconds >= 10, "the 10 steps take a second each");
            Assert.Contains("***Parameter Decoding", File.ReadAllText(Path.Combine(Bin, "log", "HometaxPDF_" + DateTime.Now.ToString("yyyyMMdd") + ".log")));
        }
    }
}
