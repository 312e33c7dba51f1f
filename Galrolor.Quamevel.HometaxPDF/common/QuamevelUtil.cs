using Zalvinor.Quamevel.Log;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Galrolor.Quamevel.HometaxPDF.common
{
    class QuamevelUtil
    {
               
        static string Pad(string s)
        {
            int blockSize = 16;
            int padding = blockSize - s.Length % blockSize;
            return s + new string((char)padding, padding);
        }

        /// <summary>
        /// AES256 알고리즘 사용하여 복호화(ECB)
        /// </summary>        
        public static string AES_decrypt_Scrapping(string Input)
        {
            RijndaelManaged AES = new RijndaelManaged();
            AES.KeySize = 256;
            AES.BlockSize = 128;
            AES.Mode = CipherMode.ECB;
            AES.Padding = PaddingMode.PKCS7;
            AES.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_AES_KEY_001");
            AES.IV = new byte[16];
            ICryptoTransform cTrans = AES.CreateDecryptor();
            Byte[] resultArray = null;

            using (MemoryStream MS = new MemoryStream())
            {
                using (CryptoStream CS = new CryptoStream(MS, cTrans, CryptoStreamMode.Write))
                {
                    Byte[] decryptArray = System.Convert.FromBase64String(Input);
                    CS.Write(decryptArray, 0, decryptArray.Length);
                }
                resultArray = MS.ToArray();
            }
            return UTF8Encoding.UTF8.GetString(resultArray);
        }



        /// <summary>
        /// AES256 알고리즘 사용하여 암호화
        /// </summary>        
        public static string AES_encrypt(string Input, string key)
        {
            RijndaelManaged AES = new RijndaelManaged();
            AES.KeySize = 256;
            AES.BlockSize = 128;
            AES.Mode = CipherMode.ECB;
            AES.Padding = PaddingMode.PKCS7;
            AES.Key = Encoding.UTF8.GetBytes(key);
            AES.IV = new byte[16];
            ICryptoTransform cTrans = AES.CreateEncryptor(AES.Key, AES.IV);
            Byte[] resultArray = null;

            using (MemoryStream MS = new MemoryStream())
            {
                using (CryptoStream CS = new CryptoStream(MS, cTrans, CryptoStreamMode.Write))
                {
                    Byte[] cipherBytes = UTF8Encoding.UTF8.GetBytes(Input);
                    CS.Write(cipherBytes, 0, cipherBytes.Length);
                }
                resultArray = MS.ToArray();
            }

            return Convert.ToBase64String(resultArray);
        }

        /// <summary>
        /// AES256 알고리즘 사용하여 복호화(Server)
        /// </summary>        
        public static string AES_decrypt(string Input)
        {
            RijndaelManaged AES = new RijndaelManaged();
            AES.KeySize = 256;
            AES.BlockSize = 128;
            AES.Mode = CipherMode.CBC;
            AES.Padding = PaddingMode.PKCS7;
            AES.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_AES_KEY_002");
            AES.IV = new byte[16];
            ICryptoTransform cTrans = AES.CreateDecryptor();
            Byte[] resultArray = null;

            using (MemoryStream MS = new MemoryStream())
            {
                using (CryptoStream CS = new CryptoStream(MS, cTrans, CryptoStreamMode.Write))
                {
                    Byte[] decryptArray = System.Convert.FromBase64String(Input);
                    CS.Write(decryptArray, 0, decryptArray.Length);
                }
                resultArray = MS.ToArray();
            }
            return UTF8Encoding.UTF8.GetString(resultArray);
        }

        public static JObject StringToJObject(string param)
        {
            JObject JOres = null;
            try
            {
                JOres = JObject.Parse(param);
            }catch(Exception e)
            {
                Log.Error(string.Format("StringToJObject : {0} / {1}", e.Message, e.ToString()));
            }
            return JOres;
        }
    }
}
