using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Web;
using System.Security;
using System.Security.Cryptography;

using Newtonsoft.Json;
using Zalvinor.Quamevel.Log;

namespace Zalvinor.Quamevel.YETax
{
    class QuamevelYETaxUtil
    {
        public static readonly string systemDrive = GetSystemDriveLabel();

        private const string UPDATER_PATH = @"\Zalvinor\Quamevel\QuamevelUpdater\QuamevelUpdater.exe";
        private const string AGENT_PATH = @"\Zalvinor\Quamevel\";
        
        public static string SerializeJSon(object obj)
        {
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.NullValueHandling = NullValueHandling.Ignore;

            return JsonConvert.SerializeObject(obj, setting);
        }

        public static T DeserializeJson<T>(string jsonString) where T : class
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        /// <summary>
        /// 에이전트 함수 결과값 생성
        /// </summary>
        public static string resultData(string resultCode, string resultMsg)
        {
            var resultObject = new
            {
                resultCode = HttpUtility.UrlEncode(resultCode),
                resultMsg = HttpUtility.UrlEncode(resultMsg).Replace("+", "%20"),
            };

            return SerializeJSon(resultObject);
        }

        public static string AES_decrypt(string Input)     //AES 복호화
        {
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            RijndaelCipher.KeySize = 256;
            RijndaelCipher.BlockSize = 128;
            RijndaelCipher.Mode = CipherMode.CBC;
            RijndaelCipher.Padding = PaddingMode.PKCS7;
            RijndaelCipher.Key = System.Text.Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");
            RijndaelCipher.IV = new byte[16];

            ICryptoTransform transform = RijndaelCipher.CreateDecryptor();
            byte[] xBuff = null;
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    byte[] xXml = Convert.FromBase64String(Input);
                    cs.Write(xXml, 0, xXml.Length);
                }

                xBuff = ms.ToArray();
            }
            string Output = System.Text.Encoding.UTF8.GetString(xBuff);
            return Output;
        }

        public static string AES_encrypt(string Input)     //AES 암호화
        {
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            RijndaelCipher.KeySize = 256;
            RijndaelCipher.BlockSize = 128;
            RijndaelCipher.Mode = CipherMode.CBC;
            RijndaelCipher.Padding = PaddingMode.PKCS7;
            RijndaelCipher.Key = System.Text.Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER_32_BYTES____");
            RijndaelCipher.IV = new byte[16];

            ICryptoTransform transform2 = RijndaelCipher.CreateEncryptor(RijndaelCipher.Key, RijndaelCipher.IV);
            byte[] xBuff = null;
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, transform2, CryptoStreamMode.Write))
                {
                    byte[] xXml = System.Text.Encoding.UTF8.GetBytes(Input);
                    cs.Write(xXml, 0, xXml.Length);
                }

                xBuff = ms.ToArray();
            }
            String Output = Convert.ToBase64String(xBuff);
            return Output;

        }

        private static string GetSystemDriveLabel()
        {
            try
            {
                return string.Format(@"{0}", (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "C")[0]);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
    }
}
