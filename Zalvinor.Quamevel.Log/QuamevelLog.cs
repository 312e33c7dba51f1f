using System;
using System.IO;

namespace Zalvinor.Quamevel.Log
{
    public class QuamevelLog
    {
        public enum Level
        {
            INFO,
            FATAL
        }

        public static void initLogger(string name, string folder, string agentFolder)
        {
            LogFile.Name = name;
            LogFile.Folder = folder;
        }

        /// <summary>
        /// folder 안의 로그 파일 중 days 일보다 오래된 파일을 지운다.
        /// </summary>
        public static void Delete(string folder, int days)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*.log"))
            {
                if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-days))
                {
                    File.Delete(file);
                }
            }
        }

        public static void LogWrite(Type type, Level level, string message)
        {
            LogFile.Write(level.ToString(), string.Format("{0} - {1}", type.FullName, message));
        }
    }
}
