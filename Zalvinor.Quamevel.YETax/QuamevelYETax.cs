using System;

using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Web;
using Galrolor.Quamevel.HometaxPDF;
using Newtonsoft.Json.Linq;
using Zalvinor.Quamevel.Log;

namespace Zalvinor.Quamevel.YETax
{
    public class QuamevelYETax
    {
        private QuamevelHometaxPDF pdf;
        private Type classType = typeof(QuamevelYETax);
        public QuamevelYETax()
        {
            string path = string.Format(@"{0}\Zalvinor\Quamevel\SS\YETax\", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            QuamevelLog.initLogger("QuamevelYETaxAgent", path, string.Format(@"{0}:\zalvinor\Quamevel", QuamevelYETaxUtil.systemDrive));
            QuamevelLog.Delete(path, 5);
            QuamevelLog.LogWrite(classType, QuamevelLog.Level.INFO, "\r\n\r\nQuamevel ScrapingAgent Start");
            pdf = new QuamevelHometaxPDF();
        }

        public string FunctionProxy(string value)
        {
            string retVal = string.Empty;
            try
            {
                JObject data = JObject.Parse(HttpUtility.UrlDecode(QuamevelYETaxUtil.AES_decrypt(value)).Replace("*", @":"));
                if (data.Property("Method") == null)
                {
                    retVal = QuamevelYETaxUtil.resultData("E010", "JSON 형식이 잘못되었습니다.");
                    return retVal;
                }

                switch (data.Property("Method").Value.ToString())
                {
                  case "AgentCheck":
                    retVal = QuamevelYETaxUtil.resultData("0000", "true");
                    break;
                  case "ConversionHometaxPDF":
                    JObject jsonPdf = JObject.Parse(data.Property("Params").Value.ToString());

                    QuamevelLog.LogWrite(classType, QuamevelLog.Level.INFO, "\r\n\r\nPDF 변환 시작");
                    
                    String report = jsonPdf.Property("hometax_data").Value.ToString();
                    report = QuamevelYETaxUtil.AES_encrypt(report);
                    File.WriteAllText(string.Format("{0}:\\Zalvinor\\Quamevel\\QuamevelYETax\\report", QuamevelYETaxUtil.systemDrive), report);

                    try
                    {
                        foreach (Process p in Process.GetProcessesByName("QuamevelYETax2"))
                        {
                            p.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        QuamevelLog.LogWrite(classType, QuamevelLog.Level.FATAL, string.Format("QuamevelYETax2 Process Kill 오류 발생 : {0}", ex.ToString()));
                    }

                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = string.Format("{0}:\\Zalvinor\\Quamevel\\QuamevelYETax\\QuamevelYETax2.exe", QuamevelYETaxUtil.systemDrive);
                    psi.WorkingDirectory = string.Format("{0}:\\Zalvinor\\Quamevel\\QuamevelYETax", QuamevelYETaxUtil.systemDrive);
                    Process.Start(psi);
                    break;
                  case "ViewHometaxPDF": 
                    JObject jsonRtn = JObject.Parse(data.Property("Params").Value.ToString());

                    QuamevelLog.LogWrite(classType, QuamevelLog.Level.INFO, "\r\n\r\nPDF 뷰어 시작");

                    pdf.ViewPDF(jsonRtn.Property("hometax_data").Value.ToString());
                    retVal = QuamevelYETaxUtil.resultData("0000", "PDF 뷰어 완료");
                    QuamevelLog.LogWrite(classType, QuamevelLog.Level.INFO, "PDF 뷰어 완료");
                    break;
                  default:
                    break;
                }
            }
            catch (Exception ex)
            {
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.FATAL, string.Format("FunctionProxy 오류 발생 : {0}", ex.ToString()));
                retVal = QuamevelYETaxUtil.resultData("E001", "시스템 에러입니다.");
            }
            return retVal;
        }
    }
}
