using Zalvinor.Quamevel.Log;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;


namespace Galrolor.Quamevel.HometaxPDF.common
{
    public class S3_NEW
    {
        private string _Cno = "";
        private string _Auth = "";
        private string _Hash_key = "";
        private string _Host_Api = "";

        public S3_NEW(string cno, string auth, string hash_key, string host_api)
        {
            _Cno = cno;
            _Auth = auth;
            _Hash_key = hash_key;
            _Host_Api = host_api;            
        }




        public bool IssueSignature(string isAlAuthorize, string S3Key, string contentType, ref Signature signature, string service = "yetaxS")
        {
            bool result = false;
            try
            {
                string apiUrl_signature = "/ObjectStorageCommon/services/common";
                var timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime()).TotalSeconds).ToString();
                SHA256Managed crypt = new SHA256Managed();
                byte[] crypto = crypt.ComputeHash(Encoding.ASCII.GetBytes(_Hash_key + timestamp)); //hash_key , header timestamp

                string transaction_id = GetRandomPassword(10);
                string param_value = string.Format("{0}{1}{2}", apiUrl_signature, timestamp, transaction_id); //api 경로 , timestamp , transaction_id(random 값)                
                byte[] auth_bytes = Encoding.ASCII.GetBytes(param_value);

                string key = Convert.ToBase64String(crypto); //디지털 시그니처를 만들때 사용된 해쉬값, 파라미터 
                // Signature 생성을 위한 HMAC-SHA256 활용
                HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
                string quamevel_sign = Convert.ToBase64String(hmac.ComputeHash(auth_bytes));

                string quamevelHost = "";
                if (_Host_Api.Contains("dev")) { quamevelHost = "http://dev.api.storage.example"; }
                else { quamevelHost = "https://api.storage.example"; }

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create($"{quamevelHost}{apiUrl_signature}");
                req.ContentType = "text/plain;charset=UTF-8";
                req.Method = "POST";
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.UserAgent = "smarta-print-extension";
                req.Accept = "*/*";
                req.Proxy = null;
                req.KeepAlive = true;
                req.Headers.Add("service", "objectStorageService");
                string method = "getUploadSignature";
                if (S3Key == "")
                {
                    req.Headers.Add("method", "getUploadSignature");
                    S3Key = Guid.NewGuid().ToString();
                }
                else
                {
                    req.Headers.Add("method", "getDownloadSignature");
                    method = "getDownloadSignature";
                }
                req.Headers.Add("Authorization", $"Bearer {_Auth}");
                req.Headers.Add("clientId", "QuamevelPrint");
                req.Headers.Add("Accept-Charset", "UTF-8");
                req.Headers.Add("timestamp", timestamp);
                req.Headers.Add("quamevel-sign", quamevel_sign);
                req.Headers.Add("cno", _Cno);
                req.Headers.Add("transaction-id", transaction_id);

                string parsedContent = $"isPublicURL=true&isAlAuthorize={isAlAuthorize}&BucketType=C&cno={_Cno}&FileName={S3Key}&ServiceCode={service}&user_id=advisory&UserAgent=smarta-hometaxPDF-simulation";
                if (method == "getUploadSignature")
                {
                    parsedContent = $"isAlAuthorize={isAlAuthorize}&Content-Type={contentType}&cno={_Cno}&ServiceKey=&ServiceCode={service}&BucketType=C&FileName={S3Key}&isPublicURL=true&UserAgent=smarta-hometaxPDF-simulation";
                }

                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    streamWriter.Write(parsedContent);
                    streamWriter.Flush();
                }

                //response
                using (HttpWebResponse resFunc = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(resFunc.GetResponseStream()))
                    {
                        var responseStream_f = sr.ReadToEnd();
                        JObject obj = JObject.Parse(responseStream_f);

                        if (obj["serverMsg"].ToString() == "success" && ((JArray)obj["resultList"]).Count() > 0)
                        {
                            JObject res_signature = (JObject)((JArray)obj["resultList"])[0];
                            signature.Auth = res_signature["Auth"].ToString();
                            signature.Date = res_signature["Date"].ToString();
                            signature.Url = res_signature["url"].ToString();
                            result = true;
                        }
                        else
                        {
                            // ERR 실패메세지  
                            throw new Exception(responseStream_f);
                        }
                    }
                }
                req = null;
            }
            catch (Exception ex)
            {
                throw new Exception("IssueSignature : " + ex.Message + "");
            }

            return result;
        }


        public bool DownloadFile(Signature _signature, string file_path)
        {
            bool result = false;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(TransformS3URL(_signature.Url));
                req.Method = "GET";
                req.UserAgent = "PostmanRuntime/7.6.1";
                req.Accept = "*/*";
                req.Headers.Add("Authorization", _signature.Auth);
                req.Headers.Add("x-amz-date", _signature.Date);
                req.Headers.Add("accept-encoding", "gzip, deflate, br");
                using (WebResponse fileResp = req.GetResponse())
                {
                    long contentLength = long.Parse(fileResp.Headers["Content-Length"]);
                    using (var sr = new BinaryReader(fileResp.GetResponseStream()))
                    {
                        using (var sw = new FileStream(file_path, FileMode.CreateNew, FileAccess.Write))
                        {
                            long bufferSize = 4096;
                            long bytesRemaining = contentLength;
                            while (bytesRemaining > 0)
                            {
                                int actualBufferSize = (int)((bytesRemaining < bufferSize) ? bytesRemaining : bufferSize);
                                var buffer = sr.ReadBytes(actualBufferSize);
                                sw.Write(buffer, 0, actualBufferSize);
                                bytesRemaining -= actualBufferSize;
                            }

                            result = true;
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("S3FileDownload : " + ex.ToString() + "");
            }

            return result;
        }

        private string TransformS3URL(string originalURL)
        {
            return originalURL;
        }


        public bool UploadFile(string isAlAuthorize, string _contentType, string _filePath, Signature _signature, string service = "yetax")
        {
            bool result = false;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(TransformS3URL(_signature.Url));
                req.Method = "PUT";
                req.ContentType = _contentType;
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.UserAgent = "PostmanRuntime/7.6.1";
                req.Accept = "*/*";
                req.Headers.Add("Authorization", _signature.Auth);
                req.Headers.Add("x-amz-date", _signature.Date);
                req.Headers.Add("accept-encoding", "gzip, deflate");
                using (Stream reqStream = req.GetRequestStream())
                using (FileStream fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        reqStream.Write(buffer, 0, bytesRead);
                    }
                }
                using (WebResponse resFunc = req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(resFunc.GetResponseStream()))
                    {
                        var responseStream_f = sr.ReadToEnd();

                        aftupload(isAlAuthorize, _filePath, _signature, service);

                        result = true;
                    }
                }
                req = null;
            }
            catch (Exception ex)
            {
                throw new Exception("S3FileUpload : " + ex.Message + "");
            }

            return result;
        }


        public bool aftupload(string isAlAuthorize, string _filePath, Signature _signature, string service = "yetax")
        {
            string orgFileName = "";
            int start_idx = _signature.Url.LastIndexOf('/');
            if (start_idx > 0) { orgFileName = _signature.Url.Substring(start_idx + 1); }
            string extension = Path.GetExtension(_filePath).Replace(".", "");
            string realname = Path.GetFileName(_filePath);

            string apiUrl_signature = "/ObjectStorageCommon/services/common";
            string timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime()).TotalSeconds).ToString();
            try
            {
                SHA256Managed crypt = new SHA256Managed();
                byte[] crypto = crypt.ComputeHash(Encoding.ASCII.GetBytes(_Hash_key + timestamp));

                string transaction_id = GetRandomPassword(10);
                string param_value = $"{apiUrl_signature}{timestamp}{transaction_id}";
                byte[] auth_bytes = Encoding.ASCII.GetBytes(param_value);

                string key = Convert.ToBase64String(crypto);
                // Signature 생성을 위한 HMAC-SHA256 활용
                HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
                string quamevel_sign = Convert.ToBase64String(hmac.ComputeHash(auth_bytes));
                string quamevelHost = "";

                if (_Host_Api.Contains("dev")) { quamevelHost = "http://dev.api.storage.example"; } else { quamevelHost = "https://api.storage.example"; }

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(quamevelHost + apiUrl_signature);
                req.ContentType = "text/plain;charset=UTF-8";
                req.Method = "POST";
                req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                req.UserAgent = "smarta-print-extension";
                req.Accept = "*/*";
                req.Proxy = null;
                req.KeepAlive = true;
                req.Headers.Add("service", "objectStorageService");
                req.Headers.Add("method", "setFileUploadSuccess");
                req.Headers.Add("Authorization", $"Bearer {_Auth}");
                req.Headers.Add("clientId", "QuamevelPrint");
                req.Headers.Add("Accept-Charset", "UTF-8");
                req.Headers.Add("timestamp", timestamp);
                req.Headers.Add("quamevel-sign", quamevel_sign);
                req.Headers.Add("cno", _Cno);
                req.Headers.Add("transaction-id", transaction_id);
                using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                {
                    string parsedContent = $"isAlAuthorize={isAlAuthorize}&BucketType=C&ServiceKey=&ServiceCode={service}&cno={_Cno}&FileName={orgFileName}&Ext={extension}&realFileName={realname}&isPublicURL=true";
                    

                    streamWriter.Write(parsedContent);
                    streamWriter.Flush();
                }

                using (HttpWebResponse resFunc = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(resFunc.GetResponseStream()))
                    {
                        string responseStream_f = sr.ReadToEnd();
                        JObject obj = JObject.Parse(responseStream_f);

                        if (obj["serverMsg"].ToString() == "success") return true;
                    }
                }
                req = null;
            }
            catch (Exception ex)
            {
                throw new Exception("aftupload : " + ex.ToString() + "");
            }

            return false;
        }


        public string GetRandomPassword(int _totLen)
        {
            Random rand = new Random();
            const string input = "abcdefghijklmnopqrstuvwxyz0123456789";
            var chars = Enumerable.Range(0, _totLen)
                                   .Select(x => input[rand.Next(0, input.Length)]);
            return new string(chars.ToArray());
        }
    }
}
