/*
 * Holds the data types and helpers that sit around PDF handling. PDFParameter carries string
 * fields plus a batch of base64 PDFs, which DecodeBase64PdfData turns into bytes. The two invoker
 * classes show a PDF multi-select dialog or a folder dialog behind a hidden topmost owner form.
 * QuamevelWebManager sends form-encoded POST or query-string GET calls, each signed with a value
 * derived from the caller's sign string, a Unix-seconds timestamp and a fresh transaction id. Both
 * calls add that timestamp to the caller's JObject and return the response text, or the sentinel
 * "APIERROR" after a WebException. Resources builds one ResourceManager for the assembly on first
 * use.
 */
using Galrolor.Quamevel.HometaxPDF.Properties;
using Zalvinor.Quamevel.Log;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Galrolor.Quamevel.HometaxPDF
{
    /// <summary>
    /// A plain holder of three strings with no behavior of its own.
    /// </summary>
    public class Signature
    {
        public string Auth { get; set; }

        public string Date { get; set; }

        public string Url { get; set; }
    }
    /// <summary>
    /// One PDF entry: file_data is base64 text, and file_dec_data stays null until Decode runs;
    /// nothing here checks file_size or file_pw against the data.
    /// </summary>
    internal class PdfData
    {
        public string file_name { get; set; }

        public string file_data { get; set; }

        public string file_pw { get; set; }

        public byte[] file_dec_data { get; set; }

        public int file_size { get; set; }

        /// <summary>
        /// Fills file_dec_data with the bytes of file_data; a null or malformed string throws from
        /// Convert.FromBase64String and leaves the old value in place.
        /// </summary>
        public void Decode()
        {
            file_dec_data = Convert.FromBase64String(file_data);
        }
    }


    /// <summary>
    /// java script 에서 ajax 요청과 동시에 엑셀에 사용된 파라미터 정보들..
    /// </summary>
    internal struct PDFParameter
    {
        public string cno { get; set; }
        public string ccode { get; set; }

        /// <summary>
        /// 실질적으로 소득공제용도(yyyy)로 사용된다..
        /// </summary>
        public string ym_insa { get; set; }
        public string token { get; set; }
        public string user_id { get; set; }
        public string quamevel_sign { get; set; }
        public string api { get; set; }

        /// <summary>
        /// 사원코드..
        /// </summary>
        public string cd_emp { get; set; }

        /// <summary>
        /// pdf 파일 변환 종류
        /// 0 -> 원격서버에 API User를 이용하여 변환
        /// 1 -> 로컬의 DLL 파일 이용
        /// </summary>
        public string ty_convert { get; set; }

        /// <summary>
        /// 수임신고 유무
        /// T -> 수임신고자
        /// F -> 사업자등록증 등록자
        /// </summary>
        public string isalauthorize { get; set; }

        public string auth_scid { get; set; }

        public string ty_menu { get; set; }

        /// <summary>
        /// 이미 존재하는 파일이 있을 경우, file(1).pdf 형태로 리디렉터링 해주기 위한 파일명
        /// </summary>
        public string newfilename { get; set; }

        /// <summary>
        /// 선택된 원본 파일명
        /// </summary>
        public string orgfilename { get; set; }

        /// <summary>
        /// 자바스크립트의 Dynamsoft로 여러개의 파일첨부를 할 경우, pdf 파일들이 json 데이터로 묶이게 된다..
        /// </summary>
        public PdfData[] pdf_data { get; set; }

        /// <summary>
        /// Concat 문자를 이용..
        /// </summary>
        public string cno_taxnum { get; set; }

        public string menu { get; set; }
        public string ext_data { get; set; }
        public string ext_data1 { get; set; }
        public string password { get; set; }
        public string gubun { get; set; }
        public DataTable emplist { get; set; }

        /// <summary>
        /// PDFParameter is a struct but PdfData is a class, so decoding changes the shared PdfData
        /// objects, and every copy of this struct sees the decoded bytes.
        /// </summary>
        public void DecodeBase64PdfData()
        {
            if (pdf_data != null)
            {
                // Files decode in order; the first failure stops the loop, so earlier entries stay
                // decoded and later ones keep a null file_dec_data.
                for (int inx = 0; inx < pdf_data.Length; inx++)
                {
                    try
                    {
                        pdf_data[inx].Decode();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("###예외내용: " + ex.Message);
                        Log.Error("###파일명: " + pdf_data[inx].file_name);
                        Log.Error("###파일데이터: " + pdf_data[inx].file_data);

                        // The original exception is replaced by a generic one, so only the log
                        // keeps its message and the failing file's name.
                        throw new Exception("Base64 Decoding 과정에서 문제가 발생하였습니다.");
                    }
                }
            }
        }

    }

    /// <summary>
    /// 차후 필요한 경우에 파일 다이얼로그 인보크 전용..
    /// </summary>
    public class Invoker
    {
        /// <summary>
        /// The constructor creates only one of these two dialog fields, chosen by gubun; the other
        /// stays null.
        /// </summary>
        public OpenFileDialog InvokeDialog;
        public FolderBrowserDialog InvokeFolderDialog;
        private DialogResult InvokeResult;
        private int gubun;
        private string path;

        public Invoker(int _gubun, string _path)
        {
            gubun = _gubun;

            // gubun 0 selects file picking; every other value selects folder picking.
            if (_gubun == 0)
                InvokeDialog = new OpenFileDialog();
            else
                InvokeFolderDialog = new FolderBrowserDialog();

            path = _path;
        }

        /// <summary>
        /// Shows the dialog on the calling thread, which must be STA because WinForms dialogs
        /// require it; the chosen paths stay readable on the public dialog fields.
        /// </summary>
        public DialogResult Invoke()
        {
            if (gubun == 0)
            {
                // A zero-size, borderless, minimized, topmost form owns the dialog so that the
                // dialog opens above other windows; the using block disposes the form once the
                // dialog closes.
                using (Form f = new Form() { TopMost = true, WindowState = FormWindowState.Minimized, ShowInTaskbar = true, Size = new System.Drawing.Size(0, 0), FormBorderStyle = FormBorderStyle.None })
                {
                    InvokeDialog.Multiselect = true; //여러개의 파일을 등록 가능하도록 설정한다.	
                    InvokeDialog.DefaultExt = "pdf"; //확장명을 PDF로 사용한다.
                    InvokeDialog.Filter = "pdf files (*.pdf)|*.pdf"; //pdf 파일만 선택 가능하도록 필터링한다.
                    InvokeDialog.InitialDirectory = path; //초기 디렉터리는 전달받은 경로로 한다.
                    // Reading f.Handle creates the owner's window handle before it is passed on
                    // and before ShowDialog uses the form.
                    Win32ApiHelper.ForceForegroundWindow(f.Handle);

                    InvokeResult = InvokeDialog.ShowDialog(f);
                }
            }
            else
            {
                using (Form f = new Form() { TopMost = true, WindowState = FormWindowState.Minimized, ShowInTaskbar = true, Size = new System.Drawing.Size(0, 0), FormBorderStyle = FormBorderStyle.None })
                {
                    // The folder dialog starts at path; no filter or multi-select applies in this
                    // branch.
                    InvokeFolderDialog.SelectedPath = path;
                    Win32ApiHelper.ForceForegroundWindow(f.Handle);

                    InvokeResult = InvokeFolderDialog.ShowDialog(f);
                }
            }

            return InvokeResult;
        }
    }

    /// <summary>
    /// c# 기본 다이얼로그가 STA ApartMentState 인 경우에..
    /// 메인 프로세스가 종료되는 증상이 발견되어서..
    /// Dll 내부에 Thread로 호출하여 종료되지 않도록 처리함..
    /// </summary>
    public class Invoker_old
    {
        public OpenFileDialog InvokeDialog;
        public FolderBrowserDialog InvokeFolderDialog;
        /// <summary>
        /// Each instance owns one thread, created in the constructor; a Thread can start only once,
        /// so Invoke works once per instance and a second call throws ThreadStateException.
        /// </summary>
        private Thread InvokeThread;
        private DialogResult InvokeResult;
        private int gubun;
        private string path;

        public Invoker_old(int _gubun, string _path)
        {
            gubun = _gubun;

            if (_gubun == 0)
                InvokeDialog = new OpenFileDialog();
            else
                InvokeFolderDialog = new FolderBrowserDialog();

            path = _path;

            InvokeThread = new Thread(new ThreadStart(InvokeMethod));
            // The apartment state must be set before Start; the dialog then runs on an STA thread
            // whatever the caller's apartment is.
            InvokeThread.SetApartmentState(ApartmentState.STA);

            // The result stays None unless InvokeMethod reaches ShowDialog.
            InvokeResult = DialogResult.None;
        }

        public DialogResult Invoke()
        {
            InvokeThread.Start();
            // Join blocks the caller until the dialog closes, so InvokeResult is read only after
            // the worker thread has written it.
            InvokeThread.Join();

            return InvokeResult;
        }

        /// <summary>
        /// The same dialog setup as Invoker.Invoke, but it runs on InvokeThread.
        /// </summary>
        private void InvokeMethod()
        {
            if (gubun == 0)
            {
                using (Form f = new Form() { TopMost = true, WindowState = FormWindowState.Minimized, ShowInTaskbar = true, Size = new System.Drawing.Size(0, 0), FormBorderStyle = FormBorderStyle.None })
                {
                    InvokeDialog.Multiselect = true; //여러개의 파일을 등록 가능하도록 설정한다.	
                    InvokeDialog.DefaultExt = "pdf"; //확장명을 PDF로 사용한다.
                    InvokeDialog.Filter = "pdf files (*.pdf)|*.pdf"; //pdf 파일만 선택 가능하도록 필터링한다.
                    InvokeDialog.InitialDirectory = path; //초기 디렉터리는 전달받은 경로로 한다.
                    Win32ApiHelper.ForceForegroundWindow(f.Handle);

                    InvokeResult = InvokeDialog.ShowDialog(f);
                }
            }
            else
            {
                using (Form f = new Form() { TopMost = true, WindowState = FormWindowState.Minimized, ShowInTaskbar = true, Size = new System.Drawing.Size(0, 0), FormBorderStyle = FormBorderStyle.None })
                {
                    InvokeFolderDialog.SelectedPath = path;
                    Win32ApiHelper.ForceForegroundWindow(f.Handle);

                    InvokeResult = InvokeFolderDialog.ShowDialog(f);
                }
            }
        }
    }
}

namespace Galrolor.Quamevel.HometaxPDF.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {

        /// <summary>
        /// Created on the first read of ResourceManager and reused afterwards.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // No lock guards this check, so concurrent first calls may each build a manager;
                // the field ends up holding one of them, and later calls reuse it.
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Galrolor.Quamevel.HometaxPDF.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}

namespace Galrolor.Quamevel.HometaxPDF
{
    /// <summary>
    /// Two strings, cno and ccode, with no behavior.
    /// </summary>
    internal struct WebParams
    {
        public string cno { get; set; }
        public string ccode { get; set; }
    }

    /// <summary>
    /// API끼리를 연결해주는 역할을 수행..
    /// </summary>
    class QuamevelWebManager
    {
        /// <summary>
        /// Sent as the User-Agent of every request from both API methods.
        /// </summary>
        private const string API_USER_AGENT = "QuamevelHometaxPDF";
        /// <summary>
        /// Sent unchanged in the client-id header of every request; it takes no part in the
        /// signature.
        /// </summary>
        private const string API_CLIENT_ID = "<CLIENT_ID>";

        /// <summary>
        /// Sends jObject as a UTF-8 form-encoded body to apiURL using the HTTP verb in method, and
        /// returns the response text or "APIERROR" after a WebException.
        /// </summary>
        public string API_POST(string apiURL, JObject jObject, string quamevelSign, string token, string cno, string method = "POST")
        {
            string strReturn = string.Empty;
            string tranID = string.Empty;

            try
            {
                // A malformed apiURL throws UriFormatException, which is not a WebException, so it
                // leaves this method uncaught.
                Uri uri = new Uri(apiURL);

                Guid tranGuid = System.Guid.NewGuid();
                // The transaction id is the GUID's 32 hex digits without dashes; it is both signed
                // and sent in the transaction-id header, so the two must stay the same value.
                tranID = tranGuid.ToString().Replace("-", "");

                // Only the path is signed, without host or query; a URL with path /x/y and a query
                // string signs just "/x/y".
                string url = uri.LocalPath;

                DateTime Jan1St1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Whole seconds since the Unix epoch in UTC, written in decimal; 100.7 seconds
                // after the epoch gives "100". The same string is signed, sent as a header and
                // added to the body.
                string timestamp = ((long)((DateTime.UtcNow - Jan1St1970).TotalSeconds)).ToString();

                SHA256 sha256 = SHA256.Create();
                // The HMAC key is the ASCII bytes of the 44-character base64 text of
                // SHA-256(quamevelSign + timestamp), and the message is path + timestamp +
                // transaction id. Encoding.ASCII turns any non-ASCII character into '?', so the
                // receiver must build both strings the same way.
                HMACSHA256 hmac256 = new HMACSHA256(Encoding.ASCII.GetBytes(Convert.ToBase64String(sha256.ComputeHash(Encoding.ASCII.GetBytes(quamevelSign + timestamp)))));
                byte[] data = Encoding.ASCII.GetBytes(url + timestamp + tranID);

                // From here on quamevelSign holds the computed signature, not the caller's value.
                // The error log below therefore records the derived header value.
                quamevelSign = Convert.ToBase64String(hmac256.ComputeHash(data));

                // Adds or overwrites "timestamp" on the caller's own object, so it appears in the
                // body and in the error log below.
                jObject["timestamp"] = timestamp;

                StringBuilder sb = new StringBuilder();

                // Each top-level pair becomes key=value; values are URL-encoded as UTF-8, keys are
                // written as they are, and nested objects or arrays are sent as their JSON text.
                foreach (KeyValuePair<string, JToken> pair in jObject)
                    sb.AppendFormat("{0}={1}&", pair.Key, HttpUtility.UrlEncode(pair.Value.ToString(), Encoding.UTF8));

                // Drops the trailing '&'; the timestamp key added above guarantees at least one
                // pair, so the body is never empty here.
                sb.Length--;

                byte[] sendData = Encoding.UTF8.GetBytes(sb.ToString());

                HttpWebRequest webRequest = WebRequest.Create(uri) as HttpWebRequest;

                webRequest.Method = method;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the UTF-8 byte count written below, not the character
                // count.
                webRequest.ContentLength = sendData.Length;
                webRequest.KeepAlive = true;

                // This overload takes a single "name:value" string and splits it at the colon.
                webRequest.Headers.Add("Accept-Charset:UTF-8");
                webRequest.Headers.Add("Authorization", "Bearer " + token);
                webRequest.Headers.Add("quamevel-sign", quamevelSign);
                webRequest.Headers.Add("client-id", API_CLIENT_ID);
                webRequest.Headers.Add("transaction-id", tranID);
                webRequest.Headers.Add("cno", cno);
                webRequest.Headers.Add("timestamp", timestamp);

                webRequest.UserAgent = API_USER_AGENT;

                // The body must be written and the stream closed before GetResponse sends the
                // request and waits for the reply.
                using (Stream dataStream = webRequest.GetRequestStream())
                {
                    dataStream.Write(sendData, 0, sendData.Length);
                }

                using (HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        strReturn = reader.ReadToEnd();
                    }
                }
            }
            catch (WebException webEx)
            {
                Log.Error("URL : " + apiURL);
                Log.Error("PARAMETER : " + jObject.ToString());
                Log.Error("QUAMEVEL_SIGN : " + quamevelSign);
                Log.Error("TranID : " + tranID);

                try
                {
                    // webEx.Response is null when no response arrived, as on a timeout; the status
                    // read then throws, and the inner catch logs the fallback message instead.
                    using (WebResponse wResponse = webEx.Response)
                    {
                        HttpWebResponse response = (HttpWebResponse)wResponse;

                        Log.Error(string.Format("Error code: {0}", response.StatusCode));
                        using (Stream data = wResponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            Log.Error(reader.ReadToEnd());
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Log.Error("POST 호출중 오류가 발생하였으나 오류정보 수신중 또 다시 오류가 발생하였습니다.\r\n\r\n" + ex2.Message);
                }

                // Callers can tell failure apart only by this exact string, since the status code
                // and error body go only to the log.
                strReturn = "APIERROR";
            }

            return strReturn;
        }

        /// <summary>
        /// Like API_POST, but the pairs go into the query string and no body is sent; the setup
        /// runs outside the try, so only errors from sending and reading become "APIERROR".
        /// </summary>
        public string API_GET(string apiURL, JObject jObject, string quamevelSign, string token, string cno)
        {
            string strReturn = string.Empty;

            Uri uri = new Uri(apiURL);

            Guid tranGuid = System.Guid.NewGuid();
            // Unlike API_POST, the transaction id here is only the first 10 of the 32 hex digits,
            // and this shortened value is both signed and sent.
            string tranID = tranGuid.ToString().Replace("-", "").Substring(0, 10);

            string url = uri.LocalPath;

            DateTime Jan1St1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            string timestamp = ((long)((DateTime.UtcNow - Jan1St1970).TotalSeconds)).ToString();

            SHA256 sha256 = SHA256.Create();
            HMACSHA256 hmac256 = new HMACSHA256(Encoding.ASCII.GetBytes(Convert.ToBase64String(sha256.ComputeHash(Encoding.ASCII.GetBytes(quamevelSign + timestamp)))));
            byte[] data = Encoding.ASCII.GetBytes(url + timestamp + tranID);

            quamevelSign = Convert.ToBase64String(hmac256.ComputeHash(data));

            // Changes the caller's JObject in the same way as API_POST.
            jObject["timestamp"] = timestamp;

            StringBuilder sb = new StringBuilder();

            // The query goes right after apiURL, so the requested path stays the signed one.
            sb.Append("?");

            foreach (KeyValuePair<string, JToken> pair in jObject)
                sb.AppendFormat("{0}={1}&", pair.Key, HttpUtility.UrlEncode(pair.Value.ToString(), Encoding.UTF8));

            // Removes the last '&'; timestamp is always present, so at least one pair comes before
            // it.
            sb.Length--;

            apiURL += sb.ToString();

            try
            {
                HttpWebRequest webRequest = WebRequest.Create(apiURL) as HttpWebRequest;

                webRequest.Method = "GET";
                webRequest.KeepAlive = true;

                webRequest.Headers.Add("Accept-Charset:UTF-8");
                webRequest.Headers.Add("Authorization", "Bearer " + token);
                webRequest.Headers.Add("quamevel-sign", quamevelSign);
                webRequest.Headers.Add("client-id", API_CLIENT_ID);
                webRequest.Headers.Add("transaction-id", tranID);
                webRequest.Headers.Add("cno", cno);
                webRequest.Headers.Add("timestamp", timestamp);

                webRequest.UserAgent = API_USER_AGENT;

                // The body is read as UTF-8 whatever charset the response declares.
                using (HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse)
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("UTF-8")))
                {
                    strReturn = reader.ReadToEnd();
                }
            }
            catch (WebException webEx)
            {
                Log.Error("URL : " + apiURL);
                Log.Error("PARAMETER : " + jObject.ToString());
                Log.Error("QUAMEVEL_SIGN : " + quamevelSign);
                Log.Error("TranID : " + tranID);

                try
                {
                    using (WebResponse wResponse = webEx.Response)
                    {
                        HttpWebResponse response = (HttpWebResponse)wResponse;

                        Log.Error(string.Format("Error code: {0}", response.StatusCode));
                        using (Stream dataStream = wResponse.GetResponseStream())
                        using (var reader = new StreamReader(dataStream))
                        {
                            Log.Error(reader.ReadToEnd());
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Log.Error("GET 호출중 오류가 발생하였으나 오류정보 수신중 또 다시 오류가 발생하였습니다.\r\n\r\n" + ex2.Message);
                }

                strReturn = "APIERROR";
            }

            return strReturn;
        }

        /// <summary>
        /// Joins two URL parts with one slash when neither side supplies it: ("a","b") and
        /// ("a/","b") both give "a/b". A null preUrl counts as empty, so (null,"b") gives "/b", and
        /// an empty lastUrl returns preUrl unchanged.
        /// </summary>
        public string CombineUrl(string preUrl, string lastUrl)
        {
            string ret = preUrl;
            if (ret == null)
                ret = string.Empty;

            if (!ret.EndsWith("/") && !string.IsNullOrEmpty(lastUrl) && !lastUrl.StartsWith("/"))
                ret += "/";

            if (!string.IsNullOrEmpty(lastUrl))
                ret += lastUrl;

            return ret;
        }
    }
}
