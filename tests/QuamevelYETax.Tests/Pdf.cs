using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace QuamevelYETax.Tests
{
    /// <summary>
    /// Hometax-kind PDFs made with qpdf: the XML embedded as "XML", protected with a user password.
    /// </summary>
    public static class Pdf
    {
        public static string Make(string folder, string fileName, string xml, string password)
        {
            Directory.CreateDirectory(folder);
            string xmlPath = Path.Combine(folder, fileName + ".xml");
            string plain = Path.Combine(folder, fileName + ".plain");
            string pdf = Path.Combine(folder, fileName);
            File.WriteAllText(xmlPath, xml, new UTF8Encoding(false));
            Qpdf("--empty", "--add-attachment", xmlPath, "--key=XML", "--filename=XML", "--", plain);
            if (password == null)
            {
                File.Copy(plain, pdf, true);
            }
            else
            {
                Qpdf(plain, "--encrypt", password, "owner", "256", "--", pdf);
            }
            File.Delete(plain);
            File.Delete(xmlPath);
            return pdf;
        }

        /// <summary>
        /// A PDF with no embedded file.
        /// </summary>
        public static string Plain(string folder, string fileName)
        {
            Directory.CreateDirectory(folder);
            string pdf = Path.Combine(folder, fileName);
            Qpdf("--empty", pdf);
            return pdf;
        }

        /// <summary>
        /// A document of one form whose man row carries the resident number.
        /// </summary>
        public static string FormXml(string formCd, string resid, string name)
        {
            return string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><yesone><doc><resid>{1}</resid><name>{2}</name></doc><form form_cd=\"{0}\"><man resid=\"{1}\" name=\"{2}\"><data amt=\"1000\"/></man></form></yesone>", formCd, resid, name);
        }

        /// <summary>
        /// A simplified deduction document (A101Y) of the year with one row per end date.
        /// </summary>
        public static string SimpleXml(string year, string resid, string name, string noBiz, string company, params string[] endDates)
        {
            StringBuilder rows = new StringBuilder();
            foreach (string endDt in endDates)
            {
                rows.AppendFormat("<man dtyEndDt=\"{0}\" resnoEncCntn=\"{1}\" tnm=\"{2}\" fnm=\"{3}\" bsnoEncCntn=\"{4}\"/>", endDt, resid, company + endDt, name, noBiz);
            }
            return string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><yesone><doc><doc_type>01</doc_type><att_Resid>{1}</att_Resid><att_year>{0}</att_year><resid>{1}</resid><name>{2}</name></doc><form form_cd=\"A101Y\">{3}</form></yesone>", year, resid, name, rows);
        }

        private static void Qpdf(params string[] args)
        {
            StringBuilder line = new StringBuilder();
            foreach (string a in args)
            {
                line.Append(" \"").Append(a).Append('"');
            }
            using (Process p = Process.Start(new ProcessStartInfo("qpdf", line.ToString()) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new Exception("qpdf" + line + " exited " + p.ExitCode);
                }
            }
        }
    }
}
