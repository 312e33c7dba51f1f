using System;
using System.IO;

namespace Zalvinor.Quamevel.Log
{
    public class Log
    {
        /// <summary>
        /// QuamevelLog.initLogger 로 정해진 로그 파일을 이어 쓰고, 없으면 프로그램 폴더의 log\HometaxPDF_yyyyMMdd.log 에 쓴다.
        /// </summary>
        public static void Initialize()
        {
            if (LogFile.Folder == null)
            {
                LogFile.Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
                LogFile.Name = "HometaxPDF";
            }
        }

        public static void Debug(string message)
        {
            LogFile.Write("DEBUG", message);
        }

        public static void Info(string message)
        {
            LogFile.Write("INFO", message);
        }

        public static void Error(string message)
        {
            LogFile.Write("ERROR", message);
        }

        public static void Fatal(string message)
        {
            LogFile.Write("FATAL", message);
        }
    }
}
