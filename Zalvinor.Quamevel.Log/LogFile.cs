using System;
using System.IO;
using System.Text;

namespace Zalvinor.Quamevel.Log
{
    /// <summary>
    /// QuamevelLog 과 Log 가 함께 쓰는 날짜별 로그 파일 (폴더\이름_yyyyMMdd.log)
    /// </summary>
    internal static class LogFile
    {
        private static readonly object sync = new object();

        internal static string Folder { get; set; }
        internal static string Name { get; set; }

        internal static void Write(string level, string message)
        {
            lock (sync)
            {
                DateTime now = DateTime.Now;
                Directory.CreateDirectory(Folder);
                string path = Path.Combine(Folder, string.Format("{0}_{1:yyyyMMdd}.log", Name, now));
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", now, level, message, Environment.NewLine), Encoding.UTF8);
            }
        }
    }
}
