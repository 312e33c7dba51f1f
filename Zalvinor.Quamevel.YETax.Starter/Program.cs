/*
 * Reads an encrypted argument from a "report" file next to the executable, decrypts it, deletes
 * the file and hands the plain text to the PDF conversion library. If the file is absent, it shows
 * a message box and exits.
 */
using System;
using System.IO;

namespace Zalvinor.Quamevel.YETax.Starter
{
    class Program
    {

        [STAThread]
        static void Main(string[] args)
        {
            string reportPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "report");
            if (File.Exists(reportPath))
            {
                string pArg = AES_decrypt(File.ReadAllText(reportPath));
                // The file is deleted right after it is read, so a later run with no new report
                // file shows the message box.
                File.Delete(reportPath);

                // 코드 중복 최소화를 위해 별도 라이브러리를 ReferencePath에 넣고 참조하여 사용한다.
                Galrolor.Quamevel.HometaxPDF.QuamevelHometaxPDF PDF = new Galrolor.Quamevel.HometaxPDF.QuamevelHometaxPDF();
                PDF.PdfConvertProcess(pArg);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("PDF 변환을 위해 전달된 파라미터가 없습니다. 재시도해주세요");
            }
        }

        /// <summary>
        /// Decodes the Base64 input, decrypts it with AES-256 in CBC mode with PKCS7 padding, and
        /// returns the result as UTF-8 text. Invalid Base64 throws FormatException, and bad padding
        /// throws when the stream closes.
        /// </summary>
        internal static string AES_decrypt(string Input)
        {
            var AES = new System.Security.Cryptography.RijndaelManaged();
            AES.KeySize = 256;
            AES.BlockSize = 128;

            var iv = new byte[16];
            AES.IV = iv;
            AES.Mode = System.Security.Cryptography.CipherMode.CBC;
            AES.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            AES.Key = System.Text.Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");

            var decrypt = AES.CreateDecryptor();
            byte[] xBuff = null;
            using (var ms = new MemoryStream())
            {
                // The final padded block is written to ms only when cs is disposed, which is why
                // ToArray runs after this using block.
                using (var cs = new System.Security.Cryptography.CryptoStream(ms, decrypt, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    byte[] xXml = Convert.FromBase64String(Input);
                    cs.Write(xXml, 0, xXml.Length);
                }

                xBuff = ms.ToArray();
            }

            String Output = System.Text.Encoding.UTF8.GetString(xBuff);
            return Output;
        }
    }
}
