/*
 * Converts PDF files to XML and then JSON, and sends the results to a web API behind a desktop
 * flow of dialogs, a splash progress window and message boxes. PdfConvertProcess deserializes the
 * parameter string into _parameter and dispatches on its lowercased menu. The targets are a folder
 * scan, a per-company upload, a single- or multi-employee pick-and-send flow, a batch job that
 * downloads and unzips an archive, or a default path that converts PDFs carried in the parameter
 * itself. The handlers read _parameter, and those that convert forms also read _taxFormCodeList,
 * so they must run after that deserialization and, where forms are filtered, after
 * MakeFormCodeList. Most sends of converted data follow one order: request a key from an encrypt
 * endpoint, AES-encrypt the JSON with it, post it, then report a result or status. The last-used
 * folders are kept in an INI file next to the executable.
 */
using Galrolor.Quamevel.HometaxPDF.common;
using Zalvinor.Quamevel.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Galrolor.Quamevel.HometaxPDF
{
    /// <summary>
    /// Holds one run's state: the deserialized parameter, the form-code filter, the dialog guard
    /// and the simple-mode flag. One handler sets these fields and the helpers it calls read them,
    /// so reusing an instance keeps isSimple and _taxFormCodeList from the previous call until they
    /// are rebuilt.
    /// </summary>
    public class QuamevelHometaxPDF
    {
        /// <summary>
        /// Filled only by PdfConvertProcess() from _param_string. The other handlers dereference it
        /// without a null check, so they must only run after PdfConvertProcess has set it.
        /// </summary>
        private PDFParameter _parameter;
        /// <summary>
        /// Raw JSON text of the parameter, supplied by the string constructor or by
        /// PdfConvertProcess(string), and deserialized into _parameter on each PdfConvertProcess()
        /// call.
        /// </summary>
        private string _param_string;
        /// <summary>
        /// Form codes passed to ConvertXmlToJson to choose which forms are kept. Each
        /// MakeFormCodeList call rebuilds it from scratch, and it stays null until the first such
        /// call.
        /// </summary>
        private List<string> _taxFormCodeList;
        /// <summary>
        /// Full path of HometaxPDF.ini in the startup folder. ReadIniFile and WriteIniFile use it
        /// to remember the last folder chosen for each menu.
        /// </summary>
        private string inipath;
        /// <summary>
        /// Backing field of dlgOpenState; it starts false, so the first dialog request is allowed.
        /// </summary>
        private bool m_dlgOpenState = false;
        /// <summary>
        /// Guard that keeps a second file or folder dialog from opening while one is in use.
        /// PdfConvertProcessSwym0112 and FolderBrowserDialog check it, set it to true before
        /// showing a dialog and set it back to false when they leave. The setter logs every change,
        /// which helps trace a flag left set.
        /// </summary>
        public bool dlgOpenState
        {
            get
            {
                return m_dlgOpenState;
            }
            set
            {
                Log.Info("####DlgOpenState: " + value.ToString());
                m_dlgOpenState = value;
            }
        }
        /// <summary>
        /// True when only form A101Y is wanted: MakeFormCodeList then keeps that single code, and
        /// the swym0112 sends carry ty_simple 2 instead of 1.
        /// </summary>
        private bool isSimple = false;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Visual styles are enabled before any splash or dialog is created, and logging is started
        /// before the first Log.Info. This constructor leaves _param_string unset, so a later
        /// PdfConvertProcess(string) call must supply the parameter.
        /// </summary>
        public QuamevelHometaxPDF()
        {
            //프로세스디자인 적용-스플래쉬폼에서 사용
            Application.EnableVisualStyles();
            Log.Initialize();
            Log.Info("\r\n\r\n##########Quamevel Hometax PDF Start##############");
            inipath = Path.Combine(Application.StartupPath, @"HometaxPDF.ini");
        }

        /// <summary>
        /// Same setup as the parameterless constructor, but it also stores the parameter JSON, so
        /// PdfConvertProcess() can then be called with no argument.
        /// </summary>
        public QuamevelHometaxPDF(String param)
        {
            //프로세스디자인 적용-스플래쉬폼에서 사용
            Application.EnableVisualStyles();
            Log.Initialize();
            Log.Info("\r\n\r\n##########Quamevel Hometax PDF Start##############");
            _param_string = param;
            param = null;
            inipath = Path.Combine(Application.StartupPath, @"HometaxPDF.ini");
        }

        public void PdfConvertProcess(string param)
        {
            // An empty string keeps the parameter given to the constructor. Any other value,
            // including null, replaces it before the shared overload deserializes it.
            if(param != "")
            {
                _param_string = param;
                param = null;
            }
            PdfConvertProcess();
        }

        /// <summary>
        /// Success entry: the identity fields are filled, str_result is empty and cd_result is 0.
        /// PdfConvertProcessSwym0117_dir later uses that 0 to tell successes from failures.
        /// </summary>
        private void AddResultJson(JArray list, string fileName, string noBiz, string nmKrcom, string nmEmp, string noSocial)
        {
            AddResultJson(list, fileName, noBiz, nmKrcom, nmEmp, noSocial, "", 0);
        }

        /// <summary>
        /// Failure entry: the identity fields are left empty, the message goes into str_result and
        /// the caller's code into cd_result. The fileName slot may hold a file path or any label
        /// for the failed item.
        /// </summary>
        private void AddResultJson(JArray list, string fileName, string strError, int errorCode)
        {
            AddResultJson(list, fileName, "", "", "", "", strError, errorCode);
        }

        /// <summary>
        /// Appends one JSON object with fixed keys. The upload handler reads file_path and
        /// str_result back from these objects, and the folder handler also reads cd_result, so the
        /// key names must stay in step with those readers.
        /// </summary>
        private void AddResultJson(JArray list, string fileName, string noBiz, string nmKrcom, string nmEmp, string noSocial, string strResult, int errorCode)
        {
            JObject tmpObj = new JObject();
            tmpObj["file_path"] = fileName;
            tmpObj["no_biz"] = noBiz;
            tmpObj["nm_krcom"] = nmKrcom;
            tmpObj["nm_krname"] = nmEmp;
            tmpObj["no_social"] = noSocial;
            tmpObj["str_result"] = strResult;
            tmpObj["cd_result"] = errorCode;
            list.Add(tmpObj);
        }

        /// <summary>
        /// Uploads already-collected PDFs for a list of companies. The comma-joined company list
        /// goes to the batch start endpoint, and the returned rows are grouped by cno. For each
        /// company it fetches an encryption key and an employee list; for each row it converts the
        /// file, matches employees by no_social, encrypts the result and posts it. Failures go into
        /// error_array instead of stopping the run. A final end call closes the batch, and then the
        /// finally block shows the collected errors or a completion message.
        /// </summary>
        public void PdfConvertProcessSwym0117_upload()
        {
            // cno_taxnum is overwritten with cno, so the start and end calls below use the
            // caller's own company number.
            _parameter.cno_taxnum = _parameter.cno;
            // ext_data must be a JSON object holding a cno_list array. Without that list the whole
            // try block is skipped and only the closing message box runs.
            JObject extParam = (JObject)JsonConvert.DeserializeObject(_parameter.ext_data);
            JArray error_array = new JArray();
            if(extParam != null && extParam["cno_list"] != null)
            {
                try
                {
                    SplashWindow.SplashShow();
                    SplashWindow.SetMessage("기본정보를 구성하는중입니다.");
                    QuamevelWebManager web_manager = new QuamevelWebManager();
                    JArray cnoList = (JArray)extParam["cno_list"];
                    // An empty list becomes error 421. The SmartaPdfException catch below records
                    // it as a single code-500 entry.
                    if(cnoList.Count == 0)
                    {
                        throw new SmartaPdfException(421, "전송할 회사 리스트가 없습니다.");
                    }
                    Dictionary<string, DataTable> dicEmpList = new Dictionary<string, DataTable>();
                    int totalCount = 0;
                    string txtCno = "";
                    // Builds the cd_emp value from the company numbers joined with commas. For
                    // items A and B the loop gives "A,B," and the Substring drops the last comma,
                    // leaving "A,B". The empty-list check above guarantees at least one comma to
                    // remove.
                    foreach (JToken jtemp in cnoList)
                    {
                        txtCno += jtemp.ToString() + ",";
                    }
                    txtCno = txtCno.Substring(0, txtCno.Length - 1);
                    var empDic = new { cno_taxnum = _parameter.cno_taxnum, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, cd_emp = txtCno };
                    DataTable empDt = null;
                    JObject empParam = JObject.FromObject(empDic);
                    string url = web_manager.CombineUrl(_parameter.api, "swym0112/batch/pdf/agent/start/");
                    // The start endpoint returns a table of rows to process; the code below reads
                    // cno, file_path, no_social, no_biz, nm_krcom and nm_krname from them. A null
                    // or empty table leaves dicEmpList empty, so nothing is uploaded but the end
                    // call still runs.
                    empDt = JsonConvert.DeserializeObject<DataTable>(web_manager.API_POST(url, empParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno_taxnum, "POST"));
                    if (empDt != null && empDt.Rows.Count > 0)
                    {
                        totalCount += empDt.Rows.Count;
                        foreach(DataRow dr in empDt.Rows)
                        {
                            // Splits the table by company. The first time a cno is seen, the
                            // default view is filtered to that cno and copied into its own table,
                            // so each dictionary value holds all of that company's rows. Later
                            // rows with a known cno are skipped because their rows are already
                            // copied. Setting RowFilter changes only the view, not the Rows
                            // collection being enumerated.
                            if(!dicEmpList.ContainsKey(dr["cno"].ToString()))
                            {
                                empDt.DefaultView.RowFilter = "cno = " + dr["cno"].ToString();
                                dicEmpList[dr["cno"].ToString()] = empDt.DefaultView.ToTable();
                            }
                        }
                    }
                    // Simple mode makes MakeFormCodeList ignore its argument and keep only A101Y.
                    isSimple = true;
                    MakeFormCodeList("");
                    HometaxPdfManager hometaxPdfManager = new HometaxPdfManager();
                    SplashWindow.SplashClose();
                    // The splash is reopened with the total row count as its range, so SetPos can
                    // advance once per row across all companies.
                    SplashWindow.SplashShow(totalCount);
                    SplashWindow.SetMessage("연말정산 업로드를 시작합니다.");
                    DataTable empInfo = null;
                    // Progress counter that must end at totalCount; a company skipped below
                    // therefore adds its whole row count at once.
                    int curPos = 0;
                    foreach (string cno in dicEmpList.Keys)
                    {
                        string key = "";
                        DataTable dtListData = dicEmpList[cno];
                        // Fresh parameters for each company. In the row loop below, cd_emp,
                        // no_social and j_data are written into this same object for each post,
                        // replacing the previous employee's values.
                        empParam = JObject.FromObject(new { cno = cno, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id });
                        try
                        {
                            url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/encrypt/");
                            // Key request for this company. An empty response object or an empty
                            // key becomes error 451; otherwise the key is used for every encrypt
                            // call on this company's rows.
                            JObject ret_key = JObject.Parse(web_manager.API_POST(url, empParam, _parameter.quamevel_sign, _parameter.token, cno, "POST"));
                            if (ret_key.Count == 0 || string.IsNullOrEmpty(ret_key["key"].ToString()))
                            {
                                throw new SmartaPdfException(451, "PDF 전송용 암호화 인증키 생성에 실패하였습니다");
                            }
                            key = ret_key["key"].ToString();

                            url = web_manager.CombineUrl(_parameter.api, "swym0112/batch/chk/emp/");
                            string str_emp = web_manager.API_POST(url, empParam, _parameter.quamevel_sign, _parameter.token, cno, "POST");
                            // The previous company's employee table is disposed before being
                            // replaced. An empty employee list becomes error 452.
                            if(empInfo != null)
                            {
                                empInfo.Dispose();
                            }
                            empInfo = JsonConvert.DeserializeObject<DataTable>(str_emp);
                            if(empInfo.Rows.Count == 0)
                            {
                                throw new SmartaPdfException(452, "조회 가능한 사원이 없습니다.");
                            }
                        }
                        catch(SmartaPdfException se)
                        {
                            // Key or employee failure for one company. Progress jumps by the
                            // company's row count (3 rows move curPos from 5 to 8), one summary
                            // entry with that count is recorded, and the loop moves on to the next
                            // company.
                            curPos += dicEmpList[cno].Rows.Count;
                            AddResultJson(error_array, string.Format("[{0}] {1} : {2} 건 정보 실패", dtListData.Rows[0]["no_biz"], dtListData.Rows[0]["nm_krcom"], dicEmpList[cno].Rows.Count), se.ErrorMsg, se.ErrorCode);
                            continue;
                        }
                        
                        // Each row is one PDF. Every outcome below either sends it or adds one
                        // error entry with a code from 453 to 456, and continue moves on to the
                        // next row.
                        foreach (DataRow dr in dtListData.Rows)
                        {
                            SplashWindow.SetPos(++curPos);
                            SplashWindow.SetMessage(string.Format("[{0}] {1} 정보 올리는중...", dr["nm_krcom"], dr["nm_krname"]));
                            if (File.Exists(dr["file_path"].ToString()))
                            {
                                // Matches the file to this company's employees by resident number;
                                // the filter text wraps the row value in single quotes. When more
                                // than one employee matches, the same file is sent once for each
                                // of them.
                                DataRow[] empArr = empInfo.Select(string.Format("no_social = '{0}'", dr["no_social"]));
                                if (empArr != null && empArr.Length != 0)
                                {
                                    string error = "";
                                    Log.Info("******Convert Pdf To XML : " + dr["file_path"]);
                                    // The PDF is converted to XML once, with no password, and the
                                    // result is reused for every matching employee.
                                    byte[] xmlBytes = hometaxPdfManager.ConvertPdfToXml(dr["file_path"].ToString(), "", out error);
                                    if (string.IsNullOrEmpty(error))
                                    {
                                        foreach (DataRow empDr in empArr)
                                        {
                                            try
                                            {
                                                // Conversion keeps only the forms in
                                                // _taxFormCodeList. The payload is a JSON object
                                                // keyed by file path with the converted JSON text as
                                                // the value, the same shape the swym0112 flows send.
                                                string json = hometaxPdfManager.ConvertXmlToJson(xmlBytes, _taxFormCodeList, out error);
                                                JObject jsonInfo = new JObject();
                                                jsonInfo.Add(dr["file_path"].ToString(), json);
                                                empParam["cd_emp"] = empDr["cd_emp"].ToString();
                                                empParam["no_social"] = dr["no_social"].ToString();
                                                // Encrypted with the key fetched for this company at
                                                // the encrypt step, so the key and the cno used in
                                                // the post must stay paired.
                                                empParam["j_data"] = QuamevelUtil.AES_encrypt(jsonInfo.ToString(), key);
                                                url = web_manager.CombineUrl(_parameter.api, "swym0112/batch/pdf/agent/process/");
                                                // The reply text "APIERROR" counts as a failed send
                                                // and is raised as code 500; the catch below records
                                                // it as 453 for this employee.
                                                if (web_manager.API_POST(url, empParam, _parameter.quamevel_sign, _parameter.token, cno, "POST") == "APIERROR")
                                                {
                                                    throw new SmartaPdfException(500, "간편 데이터 전송에 실패하였습니다. (API 500)");
                                                }
                                            }
                                            catch (Exception se)
                                            {
                                                // Any failure for one employee is logged and
                                                // recorded with code 453, and the next matching
                                                // employee is still tried.
                                                Log.Error(string.Format("[453] SEND ERROR - [{0}] {1} : {2}", dtListData.Rows[0]["no_biz"], dtListData.Rows[0]["nm_krcom"], dr["file_path"]));
                                                Log.Error(se.Message + "\n" + se.StackTrace);
                                                AddResultJson(error_array, string.Format("[{0}] {1} : {2}", dtListData.Rows[0]["no_biz"], dtListData.Rows[0]["nm_krcom"], dr["file_path"]), string.Format("[{0}] {1} - 정보 보내기중 문제가 발생하였습니다.", empDr["cd_emp"], empDr["nm_krname"]), 453);
                                                continue;
                                            }
                                        }
                                    } else
                                    {
                                        // The PDF manager reported a conversion error: it is
                                        // recorded as 454 and the remaining rows continue.
                                        AddResultJson(error_array, string.Format("[{0}] {1} : {2}", dtListData.Rows[0]["no_biz"], dtListData.Rows[0]["nm_krcom"], dr["file_path"]), "PDF변환에 실패하였습니다.", 454);
                                        continue;
                                    }
                                }
                                else
                                {
                                    // No employee has the row's no_social: recorded as 455.
                                    AddResultJson(error_array, string.Format("[{0}] {1} : {2}", dtListData.Rows[0]["no_biz"], dtListData.Rows[0]["nm_krcom"], dr["file_path"]), "주민번호가 동일한 사원정보가 없습니다.", 455);
                                    continue;
                                }
                            } else
                            {
                                // The file is missing on disk: recorded as 456 without any API
                                // call.
                                AddResultJson(error_array, string.Format("[{0}] {1} : {2}", dtListData.Rows[0]["no_biz"], dtListData.Rows[0]["nm_krcom"], dr["file_path"]), "파일이 존재하지 않습니다.", 456);
                                continue;
                            }
                        }
                    }
                    //전송완료 결과
                    empParam = JObject.FromObject(new { cno_taxnum = _parameter.cno_taxnum, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, cd_emp = txtCno });
                    // Closes the batch with the same cno_taxnum, ym_insa, user_id and company list
                    // sent to the start endpoint. It runs even when every row failed.
                    url = web_manager.CombineUrl(_parameter.api, "swym0112/batch/pdf/agent/end/");
                    web_manager.API_POST(url, empParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno_taxnum, "POST");
                    // Returning here still runs the finally block, which shows the result.
                    return;
                }
                catch (SmartaPdfException e)
                {
                    // An exception that escapes the per-company handling, including error 421,
                    // ends the run with one code-500 entry. The catch runs before finally, so this
                    // entry appears in the error grid.
                    Log.Error("[500] ERROR - 알 수 없는 오류 발생");
                    Log.Error(e.Message + "\n" + e.StackTrace);
                    AddResultJson(error_array, "작업중 알 수 없는 오류 발생", e.Message, 500);
                    return;
                }
                catch (Exception e)
                {
                    Log.Error("[500] ERROR - 알 수 없는 오류 발생");
                    Log.Error(e.Message + "\n" + e.StackTrace);
                    AddResultJson(error_array, "작업중 알 수 없는 오류 발생", e.Message, 500);
                    return;
                }
                finally
                {
                    //닫기
                    SplashWindow.SplashClose();
                    // Builds a two-column table from every collected entry: file_path is shown as
                    // the target and str_result as the error text. With no entries, only the
                    // completion message appears.
                    DataTable info = new DataTable();
                    info.Columns.Add("file_path", typeof(string));
                    info.Columns.Add("str_result", typeof(string));
                    foreach (JObject o in error_array)
                    {
                        info.Rows.Add(o["file_path"].ToString(), o["str_result"].ToString());
                    }
                    SplashWindow.SplashClose();
                    if (info.Rows.Count > 0)
                    {
                        GridDlg gd = new GridDlg();
                        gd.SetTitle(" PDF 파일 오류 검토 및 결과 창");
                        gd.SetDataTable(info, new string[] { "작업 대상", "오류 내용" });
                        gd.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show("업로드 작업을 완료하였습니다.");
                    }
                }
            }
            // Reached only when ext_data lacks cno_list, because every path through the try block
            // returns.
            MessageBox.Show("전송을 위한 기본정보 구성이 누락되었습니다.");
        }

        /// <summary>
        /// Scans a user-chosen folder for PDFs and checks each one against the selected year and
        /// its own A101Y form. Files that pass become success entries holding path, business
        /// number, names and resident number, and are sent in one post; failed files are listed in
        /// an error grid first. Nothing in this method encrypts the payload or reads
        /// _taxFormCodeList.
        /// </summary>
        public void PdfConvertProcessSwym0117_dir() {
            _parameter.cno_taxnum = _parameter.cno;
            string directoryPath = string.Empty;
            using (Form form = new Form())
            {
                form.TopMost = true;
                form.TopLevel = true;
                // The last folder chosen for swym0117 seeds the folder dialog; an empty string
                // comes back when the INI file or key is missing.
                directoryPath = ReadIniFile("swym0117", "DirectoryPath");
                Invoker invoker = new Invoker(1, directoryPath);
                DialogResult dr = invoker.Invoke();
                // Cancelling the dialog ends the method before any file is read or any API call is
                // made.
                if (dr != DialogResult.OK)
                {
                    return; 
                }
                // The chosen folder is saved so the next run starts there.
                directoryPath = invoker.InvokeFolderDialog.SelectedPath;
                WriteIniFile("swym0117", "DirectoryPath", directoryPath);
            }
            JArray error_array = new JArray();
            QuamevelWebManager web_manager = new QuamevelWebManager();

            Log.Info("***Convert Pdf To Json");
            HometaxPdfManager hometaxPdfManager = new HometaxPdfManager();
            // Only the top level of the folder is searched, and the file count sets the splash
            // range.
            string[] filearrary = Directory.GetFiles(directoryPath, "*.pdf");
            SplashWindow.SplashShow(filearrary.Length);
            int curPos = 0;
            foreach (string pdfPath in filearrary)
            {
                SplashWindow.SetPos(++curPos);
                SplashWindow.SetMessage(string.Format("{0} 를 분석중입니다.", Path.GetFileName(pdfPath)));
                try
                {
                    string error = "";
                    Log.Info("******Convert Pdf To XML : " + pdfPath);
                    // PDF to XML with no password. A non-empty error becomes code 400 carrying the
                    // manager's own text.
                    byte[] xmlBytes = hometaxPdfManager.ConvertPdfToXml(pdfPath, "", out error);
                    if (string.IsNullOrEmpty(error))
                    {
                        // The XML bytes are read as UTF-8 and bare line feeds are turned into CR
                        // LF before the text is loaded.
                        string xmlText = Encoding.UTF8.GetString(xmlBytes);
                        xmlText = xmlText.Replace("\n", "\r\n");
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(xmlText);
                        XmlNode docType = xmlDocument.SelectSingleNode("/yesone/doc/doc_type");
                        XmlNode docResid = xmlDocument.SelectSingleNode("/yesone/doc/att_Resid");
                        // Checks run in order, each with its own code: doc_type and a non-empty
                        // att_Resid must exist (401), att_year must equal ym_insa as exact text
                        // (402), and the resident number must match the chosen A101Y record (404).
                        if (docType != null && docResid != null && !string.IsNullOrEmpty(docResid.InnerText))
                        {
                            XmlNode docYear = xmlDocument.SelectSingleNode("/yesone/doc/att_year");
                            if (docYear != null && docYear.InnerText == _parameter.ym_insa)
                            {
                                XmlNodeList formNodes = xmlDocument.SelectNodes("/yesone/form");
                                XmlNode formNode = null;
                                // Takes the first form whose form_cd is A101Y. Without one,
                                // formNode stays null, the ChildNodes access throws, and the
                                // general catch records code 499.
                                foreach (XmlNode node in formNodes)
                                {
                                    if (node.Attributes["form_cd"].Value == "A101Y")
                                    {
                                        formNode = node;
                                        break;
                                    }
                                }
                                XmlNodeList manNodes = formNode.ChildNodes;
                                XmlNode empNode = manNodes[0];
                                // Picks the child with the latest dtyEndDt, comparing values as
                                // integers; on a tie the earlier node is kept. With 20230630 and
                                // 20231231 the second record wins. A missing attribute or a
                                // non-numeric value throws and ends up in the 499 catch.
                                string endDt = manNodes[0].Attributes["dtyEndDt"].Value;
                                foreach (XmlNode node in manNodes)
                                {
                                    if (int.Parse(endDt) < int.Parse(node.Attributes["dtyEndDt"].Value))
                                    {
                                        empNode = node;
                                        endDt = node.Attributes["dtyEndDt"].Value;
                                    }
                                }
                                if (docResid != null && !string.IsNullOrEmpty(docResid.InnerText) && empNode != null)
                                {
                                    string no_social = docResid.InnerText;
                                    // The record's resnoEncCntn must equal the document-level
                                    // resident number text exactly.
                                    if (empNode.Attributes["resnoEncCntn"].Value == no_social)
                                    {
                                        string nmEmp = empNode.Attributes["tnm"].Value;
                                        string krEmp = empNode.Attributes["fnm"].Value;
                                        string noBiz = empNode.Attributes["bsnoEncCntn"].Value;
                                        // Argument order maps tnm to nm_krcom, fnm to nm_krname
                                        // and bsnoEncCntn to no_biz; continue skips the error
                                        // branches below.
                                        AddResultJson(error_array, pdfPath, noBiz, nmEmp, krEmp, no_social);
                                        continue;
                                    }
                                    else
                                    {
                                        throw new SmartaPdfException(404, "PDF 파일 내 doc 에 명시된 주민번호와 명세서상 주민번호가 맞지 않습니다.");
                                    }
                                }
                                else
                                {
                                    throw new SmartaPdfException(403, string.Format("사업자번호 혹은 기본 데이터 정보가 없습니다. ({0})", docResid != null ? docResid.InnerText : "NULL"));
                                }
                            }
                            else
                            {
                                throw new SmartaPdfException(402, string.Format("사용 가능한 원천년도 파일이 아닙니다. ({0})", docYear != null ? docYear.InnerText : "NULL"));
                            }
                        }
                        else
                        {
                            throw new SmartaPdfException(401, "간편 공제신고서 파일이 아닙니다.");
                        }
                    }
                    else
                    {
                        throw new SmartaPdfException(400, error);
                    }
                }
                catch (SmartaPdfException e)
                {
                    // Known check failures keep their own code and message.
                    AddResultJson(error_array, pdfPath, e.ErrorMsg, e.ErrorCode);
                }
                catch (Exception e)
                {
                    // Any other failure, such as an XML parse error or a missing attribute, is
                    // recorded as 499 with the exception message.
                    AddResultJson(error_array, pdfPath, e.Message, 499);
                }
            }
            DataTable info = new DataTable();
            info.Columns.Add("file_path", typeof(string));
            info.Columns.Add("str_result", typeof(string));
            JArray errInfo = new JArray();
            // Splits the entries. cd_result 0 marks a success, which goes into errInfo for upload;
            // every other entry is shown in the grid by file name only.
            foreach (JObject o in error_array)
            {
                if(o["cd_result"].ToString() == "0")
                {
                    errInfo.Add(o);
                }
                else
                {
                    string filename = Path.GetFileName(o["file_path"].ToString());
                    info.Rows.Add(filename, o["str_result"].ToString());
                }
            }
            SplashWindow.SplashClose();
            // The grid is modal, so the upload below waits until the user closes it.
            if (info.Rows.Count > 0)
            {
                GridDlg gd = new GridDlg();
                gd.SetTitle(" PDF 파일 오류 검토 및 결과 창");
                gd.SetDataTable(info, new string[] { "파일 이름", "오류 내용" });
                gd.ShowDialog();
            }
            try
            {
                isSimple = true;
                // Successes are sent unencrypted, as the JSON text of errInfo in simple_file; with
                // none, the text of an empty array is sent. A failure here is logged and shown but
                // not rethrown.
                JObject api_param = JObject.FromObject(new
                {
                    cno_taxnum = _parameter.cno_taxnum,
                    ym_insa = _parameter.ym_insa,
                    user_id = _parameter.user_id,
                    simple_file = errInfo.ToString()
                });
                string url = web_manager.CombineUrl(_parameter.api, "swym0112/batch/pdf/agent/upload/");
                web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno_taxnum, "POST");
                MessageBox.Show("불러오기를 완료하였습니다.");
            }
            catch (Exception e)
            {
                Log.Fatal("파일 불러오기 실패");
                Log.Fatal(e.Message + "\n" + e.StackTrace);
                MessageBox.Show("파일정보 저장중 문제가 발생하였습니다.");
            }
        }

        /// <summary>
        /// Entry point for a run. It decodes the parameter JSON, lower-cases menu, and then either
        /// hands off to a dedicated handler or runs a flow inline. swym0117_dir, swym0117_upload
        /// and swym0112 go to their own methods, and test_progress only exercises the splash. The
        /// two batch scrapping menus run the archive flow below; any other value, including null,
        /// converts the PDFs carried in pdf_data.
        /// </summary>
        public void PdfConvertProcess()
        {
            QuamevelWebManager web_manager = new QuamevelWebManager();
            string url = string.Empty;
            JArray error_array = new JArray();
            Log.Info("***Parameter Decoding");
            // Overwrites any earlier _parameter, so a second call on the same instance starts from
            // the new JSON.
            _parameter = JsonConvert.DeserializeObject<PDFParameter>(_param_string);
            // Lower-casing makes the comparisons below case-insensitive. A null or empty menu is
            // left as it is and falls through to the default conversion.
            if (!string.IsNullOrEmpty(_parameter.menu))
            {
                _parameter.menu = _parameter.menu.ToLower();
            }
            if (_parameter.menu == "swym0117_dir")
            {
                this.PdfConvertProcessSwym0117_dir();
                return;

            }
            if (_parameter.menu == "swym0117_upload")
            {
                this.PdfConvertProcessSwym0117_upload();
                return;

            }
            if (_parameter.menu == "swym0112")
            {
                this.PdfConvertProcessSwym0112();
                return;
            }
            if(_parameter.menu == "test_progress")
            {
                SplashWindow.SplashShow(10);
                // Ten steps one second apart, at positions 0 to 9; nothing is converted or sent.
                for(int i = 0; i < 10; i++)
                {
                    SplashWindow.SetPos(i);
                    SplashWindow.SetMessage(string.Format("afdsfdsafdsfsd  {0} test 중...", i));
                    System.Threading.Thread.Sleep(1000);
                }
                SplashWindow.SplashClose();
                return;
            }
            // Batch flow. Every step reports to the state endpoint with a PUT: status 5 at the
            // start, 6 once the archive is unpacked, 7 with sc07 set to the matched file count,
            // sc09 raised for each processed file, and 8 at the end. A failure sets status 99 with
            // an error code and returns: E3001 for download problems, E3002 for an archive with no
            // PDF, E3003 for targets, E3004 for unpacking, and E1000 from the outer catch.
            if (_parameter.menu == "yetax_batch_scrapping" || _parameter.menu == "yetax_tax_batch_scrapping")
            {
                try
                {
                    Log.Info("***StartUpdate");
                    // The file loop below reuses pdf_data[0] for every PDF, so at least one
                    // element must exist.
                    if (_parameter.pdf_data == null)
                    {
                        _parameter.pdf_data = new PdfData[] { new PdfData() };
                    }
                    url = web_manager.CombineUrl(_parameter.api, "yetax/provision/pdfscrp/state/");
                    // api_param is the single state object reused for every later PUT, so fields
                    // set at one step (status, sc07, sc09, auth_err) carry into the next.
                    var pdfScrap = new { cno = _parameter.cno, user_id = _parameter.user_id, ym_insa = _parameter.ym_insa, ty_menu = _parameter.ty_menu, auth_scid = _parameter.auth_scid, status = "5", sc07 = "0", sc09 = "0", auth_err = "", auth_err_code = "00000" };
                    JObject api_param = JObject.FromObject(pdfScrap);
                    web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                    Log.Info("***TargetList Setting");
                    JArray target_array = new JArray();
                    string pdfPassword = "";
                    string jsonUrl = web_manager.CombineUrl(_parameter.api, "yetax/provision/pdfscrp/target/");
                    var jsonSendData = new { cno = _parameter.cno, ym_insa = _parameter.ym_insa };
                    JObject target_param = JObject.FromObject(jsonSendData);
                    // tax_yn is y only for yetax_tax_batch_scrapping. The response must hold a
                    // data array of targets with no_social and cd_emp, plus a file_password used
                    // for the archive.
                    if (_parameter.menu == "yetax_tax_batch_scrapping")
                    {
                        target_param["tax_yn"] = "y";
                    }
                    else
                    {
                        target_param["tax_yn"] = "n";
                    }
                    try
                    {
                        string jsonResult = web_manager.API_POST(jsonUrl, target_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                        JObject jsonObject = JObject.Parse(jsonResult);
                        target_array = (JArray)jsonObject["data"];
                        pdfPassword = jsonObject["file_password"].ToString();
                        // An empty target list, or a failing target request, ends the run with
                        // E3003 before anything is downloaded.
                        if (target_array.Count == 0)
                        {
                            Log.Info("***Target Select Fail");
                            api_param["status"] = "99";
                            api_param["auth_err"] = "간소화 자료 일괄제공 대상 으로 설정된 사원이 없습니다. ";
                            api_param["auth_err_code"] = "E3003";
                            web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                            return;
                        }
                    }
                    catch (Exception te)
                    {
                        Log.Info("***Target Select Fail");
                        Log.Error(te.ToString());
                        api_param["status"] = "99";
                        api_param["auth_err"] = "간소화 자료 일괄제공 대상 조회 중 오류가 발생 했습니다. == " + te.ToString();
                        api_param["auth_err_code"] = "E3003";
                        web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                        return;
                    }

                    Log.Info("***Zip File DownLoad Parameter Check");
                    // newfilename names the object to download and is required. orgfilename only
                    // names the local zip and its extraction folder, and defaults to the year
                    // followed by a fixed suffix.
                    if (_parameter.newfilename == null || _parameter.newfilename == "")
                    {
                        Log.Info("***ZipFile Download Fail");
                        api_param["status"] = "99";
                        api_param["auth_err"] = "일괄 PDF다운로드 정보가 없습니다.";
                        api_param["auth_err_code"] = "E3001";
                        web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                        return;
                    }
                    if (_parameter.orgfilename == null || _parameter.orgfilename == "")
                    {
                        _parameter.orgfilename = _parameter.ym_insa + "년압축파일.zip";
                    }
                    Log.Info("***Zip File DownLoad from S3");
                    S3_NEW s3 = new S3_NEW(_parameter.cno, _parameter.token, _parameter.quamevel_sign, _parameter.api);
                    Signature sigRet = new Signature();
                    // The work area is batch_scrap_pdf\yetax\<cno> under the startup folder.
                    // IsPathUnder rejects a cno that resolves outside that base, such as one
                    // containing ..\, before the folder is deleted recursively; the second check
                    // does the same for orgfilename.
                    string scrapBasePath = Path.Combine(Application.StartupPath, @"batch_scrap_pdf\yetax");
                    string savePath = Path.Combine(Application.StartupPath, @"batch_scrap_pdf\yetax\" + _parameter.cno);
                    if (!IsPathUnder(scrapBasePath, savePath))
                    {
                        throw new Exception("잘못된 저장 경로입니다.");
                    }
                    // Deleting the company's folder first means files from an earlier run are
                    // never matched again.
                    if (Directory.Exists(savePath))
                    {
                        Directory.Delete(savePath, true);
                    }
                    // Layout: the archive is saved as zip\<orgfilename> and extracted into
                    // pdf\<orgfilename>, a folder named after the zip file.
                    string zipPath = Path.Combine(savePath, @"zip");
                    string zipOrgFilePath = Path.Combine(zipPath, _parameter.orgfilename);
                    string PdfPath = Path.Combine(savePath, @"pdf\" + _parameter.orgfilename);
                    if (!IsPathUnder(zipPath, zipOrgFilePath) || !IsPathUnder(Path.Combine(savePath, "pdf"), PdfPath))
                    {
                        throw new Exception("잘못된 파일 이름입니다.");
                    }
                    Directory.CreateDirectory(zipPath);
                    // A signature is needed first. DownloadFile runs only if IssueSignature
                    // succeeded, and either a false result or a missing file ends the run with
                    // E3001.
                    bool S3DownRet = s3.IssueSignature(_parameter.isalauthorize, _parameter.newfilename, "application/zip", ref sigRet, "yetax");
                    if (S3DownRet == true)
                    {
                        S3DownRet = s3.DownloadFile(sigRet, zipOrgFilePath);
                    }
                    if (S3DownRet == false || File.Exists(zipOrgFilePath) == false)
                    {
                        Log.Info("***ZipFile Download Fail");
                        api_param["status"] = "99";
                        api_param["auth_err"] = "일괄 pdf 다운로드에 실패 했습니다.";
                        api_param["auth_err_code"] = "E3001";
                        web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                        return;
                    }
                    FileInfo fileInfo = new System.IO.FileInfo(zipOrgFilePath);
                    // A file under 1000 bytes counts as an empty download and also ends the run
                    // with E3001.
                    if (fileInfo.Length < 1000)
                    {
                        Log.Info("***ZipFile Download Fail");
                        api_param["status"] = "99";
                        api_param["auth_err"] = "zip파일 용량이 0 입니다.";
                        api_param["auth_err_code"] = "E3001";
                        web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                        return;
                    }
                    // Entry names in the archive are decoded as EUC-KR, and the password from the
                    // target response is set only when it is non-empty. Existing files are
                    // overwritten silently during extraction.
                    System.Text.Encoding enc = Encoding.GetEncoding("euc-kr");
                    Log.Info("***UnZip File");
                    try
                    {
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipOrgFilePath, enc))
                        {
                            if (pdfPassword != "")
                            {
                                zip.Password = pdfPassword;
                            }
                            zip.ExtractAll(PdfPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                            zip.Dispose();
                        }
                    }
                    catch (Exception ue)
                    {
                        Log.Info("***UnZip Fail");
                        Log.Error(ue.ToString());
                        api_param["status"] = "99";
                        api_param["auth_err"] = "압축파일 해제 에러 (" + pdfPassword + ") == " + ue.ToString();
                        api_param["auth_err_code"] = "E3004";
                        web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                        return;
                    }
                    var dirInfo = new DirectoryInfo(PdfPath);
                    // PDFs are collected from every subfolder of the extraction folder; finding
                    // none gives E3002.
                    var fileList = dirInfo.GetFiles("*.pdf", SearchOption.AllDirectories);
                    if (fileList.Length == 0)
                    {
                        Log.Info("***Empty ZipFile");
                        api_param["status"] = "99";
                        api_param["auth_err"] = "일괄 PDF의 Zip파일 PDF파일 없음";
                        api_param["auth_err_code"] = "E3002";
                        web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                        return;
                    }
                    api_param["status"] = "6";
                    web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                    Log.Info("***Check no_social with PDF");
                    JArray process_array = new JArray();
                    // Matching pass. Each PDF is converted on its own by loading it into
                    // pdf_data[0] and calling MakeJsonToPdfData, and its doc[0].resid is then
                    // compared with the targets' no_social. The first target with the same number
                    // is kept; a file that matches no target is dropped without a report.
                    for (int sc07_i = 0; sc07_i < fileList.Length; sc07_i++)
                    {
                        var fileInfo_Tmp = fileList[sc07_i];
                        byte[] MSFileByte = File.ReadAllBytes(fileInfo_Tmp.FullName);
                        _parameter.pdf_data[0].file_data = Convert.ToBase64String(MSFileByte);
                        _parameter.pdf_data[0].file_dec_data = MSFileByte;
                        _parameter.pdf_data[0].file_name = fileInfo_Tmp.Name;
                        // error_array is shared across iterations. Any conversion error throws,
                        // and the outer catch turns it into status 99 with E1000, which stops the
                        // whole batch.
                        string t_jsonData = MakeJsonToPdfData(ref error_array);
                        if (error_array.Count > 0)
                        {
                            throw new Exception("PDF -> JSON 변환과정에서 오류가 발생하였습니다.");
                        }
                        else if (string.IsNullOrEmpty(t_jsonData))
                        {
                            throw new Exception("PDF -> JSON 변환된 데이터가 없습니다.");
                        }
                        // The returned object maps the file name to the converted JSON held as a
                        // string, so that value is parsed a second time to reach doc.
                        var jsonObj = JObject.Parse(JObject.Parse(t_jsonData)[fileInfo_Tmp.Name].ToString());
                        var no_social = jsonObj["doc"][0]["resid"].ToString();
                        var nm_krname = jsonObj["doc"][0]["name"].ToString();
                        foreach (JObject jCheckObj in target_array)
                        {
                            if (jCheckObj["no_social"].ToString() == no_social)
                            {
                                process_array.Add(JObject.FromObject(new { cd_emp = jCheckObj["cd_emp"].ToString(), file_name = _parameter.pdf_data[0].file_name, nm_krname = nm_krname, json_data = t_jsonData, file_size = fileInfo_Tmp.Length, no_social = no_social, file_path = fileInfo_Tmp.FullName }));
                                break;
                            }
                        }
                    }

                    // No file matched any target: the run ends with E3003 and nothing is uploaded.
                    if (process_array.Count == 0)
                    {
                        Log.Info("***No Matching Data");
                        api_param["status"] = "99";
                        api_param["auth_err"] = "해당되는 사원이 없습니다.";
                        api_param["auth_err_code"] = "E3003";
                        web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                        return;
                    }
                    api_param["status"] = "7";
                    api_param["sc07"] = process_array.Count.ToString();
                    api_param["sc09"] = "0";
                    web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");

                    Log.Info("***PDF File Upload and Make data");
                    string url_pdf = web_manager.CombineUrl(_parameter.api, "yetax/pdf/info/pdfscrp/");
                    // Upload pass, one matched file at a time. Each failure is handled inside the
                    // loop, so one employee's error does not stop the others.
                    for (int sc09_i = 0; sc09_i < process_array.Count; sc09_i++)
                    {
                        try
                        {
                            JObject jPdfArry = (JObject)process_array[sc09_i];
                            try
                            {
                                // A fresh signature with an empty name is issued for each upload
                                // and overwrites sigRet, whose Url is used for the file key below.
                                // An upload failure still advances sc09 and skips the file.
                                S3DownRet = s3.IssueSignature(_parameter.isalauthorize, "", "application/pdf", ref sigRet, "yetax");
                                if (S3DownRet == true)
                                {
                                    S3DownRet = s3.UploadFile(_parameter.isalauthorize, "application/pdf", jPdfArry["file_path"].ToString(), sigRet, "yetax");
                                }
                                if (S3DownRet == false)
                                {
                                    throw new Exception("S3 업로드 실패");
                                }
                            }
                            catch (Exception pe)
                            {
                                Log.Info("***pdf file upload fail(" + jPdfArry["cd_emp"] + "/" + jPdfArry["file_name"]);
                                Log.Error(pe.ToString());
                                api_param["sc09"] = sc09_i + 1;
                                web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                                continue;
                            }
                            string file_key = "";
                            // The file key is the text after the last slash of the signed URL: for
                            // .../bucket/abc123 it is abc123. A URL with no slash, or with its
                            // only slash at index 0, leaves the key empty.
                            int idx = sigRet.Url.LastIndexOf('/');
                            if (idx > 0)
                            {
                                file_key = sigRet.Url.Substring(idx + 1);
                            }
                            // ty_cert is 1 only when isalauthorize is exactly the text "true". The
                            // pdf_appoint entry records the upload time, name, size and key of
                            // this one file.
                            var InfoArry = new { ym_insa = _parameter.ym_insa, ty_cert = _parameter.isalauthorize == "true" ? "1" : "0", cno = _parameter.cno, ccode = _parameter.ccode, user_id = _parameter.user_id, quamevel_sign = _parameter.quamevel_sign, cd_emp = jPdfArry["cd_emp"].ToString(), ty = "pdf", pdf_appoint = (new JArray(JObject.FromObject(new { dt_create = DateTime.Now.ToString("yyyyMMdd HHmm"), file_name = jPdfArry["file_name"].ToString(), file_size = jPdfArry["file_size"].ToString(), cert_state = "0", file_key = file_key }))) };
                            JObject jsonParam_PDF = JObject.FromObject(InfoArry);

                            string ret = web_manager.API_POST(url_pdf, jsonParam_PDF, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                            JArray jret = new JArray();
                            if (ret.StartsWith("["))
                            {
                                jret = (JArray)JsonConvert.DeserializeObject(ret);
                            }
                            else
                            {
                                jret.Add(JObject.Parse(ret));
                            }
                            // PdfConvertProcessYETAX fetches a key using jsonParam_PDF, encrypts
                            // this file's converted JSON and, for these menus, posts it to the
                            // pdfscrp endpoints. Along the way it adds and then removes j_data on
                            // that object and sets its ty_result.
                            PdfConvertProcessYETAX(web_manager, url, jsonParam_PDF, jPdfArry["json_data"].ToString());
                            // 조회 건 수 Update
                            api_param["sc09"] = sc09_i + 1;
                            // After a successful file, sc09 becomes the 1-based count of files
                            // handled so far, and the target parameters are sent again as a PUT
                            // with this cd_emp.
                            web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                            target_param["cd_emp"] = jPdfArry["cd_emp"].ToString();
                            web_manager.API_POST(jsonUrl, target_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                            continue;
                        }
                        catch (Exception e)
                        {
                            // A failure after the upload is reported to the agent result endpoint
                            // with ty_result 0 and the message in cd_error; if that report also
                            // fails, it is only logged. sc09 is not advanced here, but the final
                            // step sets it to sc07 regardless.
                            Log.Error("***Total Error");
                            Log.Error(e.ToString());
                            try
                            {
                                JObject jsonParam = JObject.FromObject(new { cno = _parameter.cno, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, cd_emp = _parameter.cd_emp, ext_data = _parameter.ext_data, ty_result = "0", cd_error = e.Message });
                                if (!string.IsNullOrEmpty(_parameter.cno_taxnum))
                                {
                                    if (_parameter.cno != _parameter.cno_taxnum)
                                    {
                                        jsonParam["cno_taxnum"] = _parameter.cno_taxnum;
                                    }
                                }
                                string resultUrl = web_manager.CombineUrl(_parameter.api, "yetax/pdf/agent/result/");
                                web_manager.API_POST(resultUrl, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                            }
                            catch (Exception ee)
                            {
                                Log.Fatal("PDF 변환과정중 오류가 발생하여 오류내역을 서버에 전송하려했으나 아래의 이유로 실패하였습니다.\r\n\r\n" + ee.Message);
                            }
                        }
                    }
                    //db status 업로드 완료 기록
                    api_param["status"] = "8";
                    // Completion sets status 8 and copies sc07 into sc09, whatever number of files
                    // failed.
                    api_param["sc09"] = api_param["sc07"];
                    web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                }
                catch (Exception e)
                {
                    // Any exception escaping the steps above reports status 99 with E1000 and the
                    // full exception text. If this report itself fails, the exception is not
                    // caught here.
                    Log.Error(e.Message);
                    url = web_manager.CombineUrl(_parameter.api, "yetax/provision/pdfscrp/state/");
                    var pdfScrap = new { cno = _parameter.cno, user_id = _parameter.user_id, ym_insa = _parameter.ym_insa, ty_menu = _parameter.ty_menu, auth_scid = _parameter.auth_scid, status = "99", auth_err = e.ToString(), auth_err_code = "E1000" };
                    JObject api_param = JObject.FromObject(pdfScrap);
                    web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "PUT");
                }
                Log.Info("***end Process");
                return;
            }
            try
            {
                Log.Info("***File Base64 Decoding");
                // Default path: the PDFs arrive inside the parameter. DecodeBase64PdfData runs
                // first because MakeJsonToPdfData reads each entry's file_dec_data.
                _parameter.DecodeBase64PdfData();
                JObject jsonParam = JObject.FromObject(new { cno = _parameter.cno, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, cd_emp = _parameter.cd_emp, ext_data = _parameter.ext_data });
                // cno_taxnum is sent only when it is set and differs from cno; the same rule
                // applies wherever a result is reported.
                if (!string.IsNullOrEmpty(_parameter.cno_taxnum))
                {
                    if (_parameter.cno != _parameter.cno_taxnum)
                    {
                        jsonParam["cno_taxnum"] = _parameter.cno_taxnum;
                    }
                }
                Log.Info("***Convert Pdf To Json");
                // All files are converted together into one JSON object keyed by file name, and a
                // single conversion error rejects the whole request.
                string t_jsonData = MakeJsonToPdfData(ref error_array);
                if (error_array.Count > 0)
                {
                    throw new Exception("PDF -> JSON 변환과정에서 오류가 발생하였습니다.");
                }
                else if (string.IsNullOrEmpty(t_jsonData))
                {
                    throw new Exception("PDF -> JSON 변환된 데이터가 없습니다.");
                }
                // url is still empty here; PdfConvertProcessYETAX chooses its own endpoints.
                PdfConvertProcessYETAX(web_manager, url, jsonParam, t_jsonData);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                try
                {
                    // Failure report: the request fields plus ty_result 0 and the error text in
                    // cd_error, posted to the agent result endpoint.
                    JObject jsonParam = JObject.FromObject(new { cno = _parameter.cno, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, cd_emp = _parameter.cd_emp, ext_data = _parameter.ext_data, ty_result = "0", cd_error = ex.Message });
                    if (!string.IsNullOrEmpty(_parameter.cno_taxnum))
                    {
                        if (_parameter.cno != _parameter.cno_taxnum)
                        {
                            jsonParam["cno_taxnum"] = _parameter.cno_taxnum;
                        }
                    }
                    url = web_manager.CombineUrl(_parameter.api, "yetax/pdf/agent/result/");
                    web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                }
                catch (Exception ee)
                {
                    Log.Fatal("PDF 변환과정중 오류가 발생하여 오류내역을 서버에 전송하려했으나 아래의 이유로 실패하였습니다.\r\n\r\n" + ee.Message);
                }
            }
        }

        /// <summary>
        /// Sends one converted JSON payload. It fetches a key from the encrypt endpoint using
        /// jsonParam, encrypts the payload into j_data and posts it to the endpoint chosen by menu;
        /// it then drops j_data, sets ty_result 1 and posts the success report. The url argument is
        /// overwritten before use. jsonParam is changed in place, so a caller reusing it sees
        /// ty_result 1 afterwards. Any failure throws to the caller, which reports ty_result 0.
        /// </summary>
        private void PdfConvertProcessYETAX(QuamevelWebManager web_manager, string url, JObject jsonParam, string result)
        {
            url = web_manager.CombineUrl(_parameter.api, "yetax/encrypt/");
            Log.Info("***GET Key");
            string ret = web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
            Log.Debug("***RET GET KEY : " + ret);
            var retObj = JObject.Parse(ret);
            // An empty JSON object in the reply means no key was issued.
            if (retObj.Count == 0)
            {
                throw new Exception("암호화 인증키 호출 실패");
            }
            jsonParam["j_data"] = QuamevelUtil.AES_encrypt(result, retObj["key"].ToString());
            if (_parameter.menu == "swym0112")
            {
                url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/agent/");
            }
            else if (_parameter.menu == "yetax_batch_scrapping" || _parameter.menu == "yetax_tax_batch_scrapping")
            {
                url = web_manager.CombineUrl(_parameter.api, "yetax/pdf/agent/pdfscrp/");
            }
            else
            {
                url = web_manager.CombineUrl(_parameter.api, "yetax/pdf/agent/");
            }
            Log.Info("***POST Json Data");
            Log.Info(jsonParam["j_data"].ToString());
            ret = web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
            Log.Debug("***RET POST Json Data : " + ret);
            Log.Info("***POST Success Result");
            // The success report carries the request fields without the encrypted payload.
            jsonParam.Remove("j_data");
            jsonParam["ty_result"] = "1";
            if (_parameter.menu == "yetax_batch_scrapping" || _parameter.menu == "yetax_tax_batch_scrapping")
            {
                url = web_manager.CombineUrl(_parameter.api, "yetax/pdf/agent/result/pdfscrp/");
            }
            else
            {
                url = web_manager.CombineUrl(_parameter.api, "yetax/pdf/agent/result/");
            }
            ret = web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
            Log.Debug("***RET POST Success Result : " + ret);
            Log.Info("\r\n##########Quamevel Hometax PDF End##############\r\n");
        }

        /// <summary>
        /// Handles the swym0112 menu, with gubun deciding two things by substring. If it contains
        /// simple, simple mode is set (only A101Y, ty_simple 2). If it contains multi, the
        /// folder-based MultiProcess runs; otherwise the user picks one or more PDFs, all sent for
        /// a single employee. SendNoti reports step 0 after selection, step 1 after reading (multi
        /// only) and step 2 when finished; a cancelled single-file dialog sends no notice.
        /// </summary>
        public void PdfConvertProcessSwym0112()
        {
            QuamevelWebManager web_manager = new QuamevelWebManager();
            string url = string.Empty;
            JArray error_array = new JArray();

            if (_parameter.gubun.Contains("simple"))
            {
                isSimple = true;
            }
            else
            {
                isSimple = false;
            }
            // Must run before any conversion, since ConvertXmlToJson filters by _taxFormCodeList;
            // ext_data here is the comma list of Chk tokens.
            MakeFormCodeList(_parameter.ext_data);
            if (_parameter.gubun.Contains("multi"))
            {
                Log.Info("####Multi SWYM0112 Start!!!");
                try
                {
                    MultiProcess();
                }
                catch (Exception ex)
                {
                    SplashWindow.SplashClose();
                    Log.Fatal(ex.Message);
                }
                // Step 2 is sent even after MultiProcess throws. The catch above also closes the
                // splash that MultiProcess may have left open.
                SendNoti(web_manager, 2);
                Log.Info("####Multi SWYM0112 Start!!!");
                return;
            }
            Log.Info("####Single SWYM0112 Start!!!");
            // If a dialog is already open, the single-file flow skips everything and reaches only
            // the final log line.
            if (!dlgOpenState)
            {
                dlgOpenState = true;
                try
                {
                    // Mode 0 opens a file dialog starting in the last saved file folder. The
                    // folder of the first selected file (FileName) is then saved back.
                    Invoker invoker = new Invoker(0, ReadIniFile("swym0112", "filepath"));
                    DialogResult dr = invoker.Invoke();
                    if (dr == DialogResult.OK)
                    {
                        SendNoti(web_manager, 0);
                        string lastdirectory = Path.GetDirectoryName(invoker.InvokeDialog.FileName);
                        WriteIniFile("swym0112", "filepath", lastdirectory);
                        string[] file_arr = invoker.InvokeDialog.FileNames;
                        JObject xml_sum = new JObject();
                        HometaxPdfManager hometaxPdfManager = new HometaxPdfManager();
                        // Without a given cd_emp, the first employee row supplies both the
                        // employee code and the PDF password. An explicit cd_emp keeps
                        // _parameter.password as it was passed.
                        if (string.IsNullOrEmpty(_parameter.cd_emp))
                        {
                            _parameter.cd_emp = _parameter.emplist.Rows[0]["cd_emp"].ToString();
                            _parameter.password = _parameter.emplist.Rows[0]["file_password"].ToString();
                        }
                        Log.Info("***Convert Pdf To Json");
                        string xml = "";
                        foreach (string sfile_name in file_arr)
                        {
                            string error = "";
                            string json = "";
                            Log.Info("******Convert Pdf To XML : " + sfile_name);
                            // Every file is opened with the same password. Converted JSON is
                            // stored under the full file path; an empty result is skipped without
                            // an error, while a PDF error is collected with the file name.
                            byte[] xmlBytes = hometaxPdfManager.ConvertPdfToXml(sfile_name, _parameter.password, out error);
                            if (string.IsNullOrEmpty(error))
                            {
                                json = hometaxPdfManager.ConvertXmlToJson(xmlBytes, _taxFormCodeList, out error);
                                Log.Fatal(sfile_name);
                                Log.Fatal("******Json Length : " + json.Length);
                                if (!string.IsNullOrEmpty(json))
                                {
                                    xml_sum.Add(sfile_name, json);
                                }
                                continue;
                            }
                            else
                            {
                                Log.Error(string.Format("******File Name : {0}, Error String : {1}", sfile_name, error));
                                error_array.Add(JObject.FromObject(new { file_name = sfile_name, err_str = error }));
                            }
                        }
                        xml = xml_sum.ToString();
                        try
                        {
                            JObject jsonParam = JObject.FromObject(new
                            {
                                cno = _parameter.cno,
                                ym_insa = _parameter.ym_insa,
                                user_id = _parameter.user_id,
                                cd_emp = _parameter.cd_emp,
                                ext_data = _parameter.ext_data,
                                ty_simple = isSimple == true ? 2 : 1,
                                ext_data1 = _parameter.ext_data1
                            });
                            if (!string.IsNullOrEmpty(_parameter.cno_taxnum))
                            {
                                if (_parameter.cno != _parameter.cno_taxnum)
                                {
                                    jsonParam["cno_taxnum"] = _parameter.cno_taxnum;
                                }
                            }
                            // Any file error sends one failure result per failed file and then
                            // fails the whole selection, so the files that did convert are not
                            // sent either.
                            if (error_array.Count > 0)
                            {
                                foreach (JObject jsonObj in error_array)
                                {
                                    SendResult(web_manager, _parameter.cd_emp, 1, jsonObj["file_name"].ToString(), jsonObj["err_str"].ToString());
                                }
                                throw new Exception("PDF -> JSON 변환과정에서 오류가 발생하였습니다.");
                            }
                            else if (xml_sum.Count == 0)
                            {
                                throw new Exception("PDF -> JSON 변환된 데이터가 없습니다.");
                            }
                            //	변환 성공시 암호화 시퀀스 + json 웹서버에 전송
                            //  1. 웹서버측에 암호화키 요청
                            //  2. 웹서버측에서 암호화키 가져옴
                            //	3. 가져온 암호화키로 전송할 데이터 암호화해서 전송
                            url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/encrypt/");
                            Log.Info("***GET Key");
                            string ret = web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                            Log.Debug("***RET GET KEY : " + ret);
                            var retObj = JObject.Parse(ret);
                            if (retObj.Count == 0)
                            {
                                SendResult(web_manager, _parameter.cd_emp, 1, "", "데이터 암호화 실패");
                                throw new Exception("암호화 인증키 호출 실패");
                            }
                            // All selected files go into one encrypted payload for one cd_emp.
                            jsonParam["j_data"] = QuamevelUtil.AES_encrypt(xml, retObj["key"].ToString());
                            url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/agent/");
                            Log.Info("***POST Json Data");
                            Log.Info(jsonParam["j_data"].ToString());
                            ret = web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                            Log.Debug("***RET POST Json Data : " + ret);
                            SendResult(web_manager, _parameter.cd_emp, 0, "", "전송성공");
                            Log.Info("\r\n##########Quamevel Hometax PDF End##############\r\n");
                        }
                        catch (Exception e)
                        {
                            // On failure the dialog guard is released and one overall failure
                            // result is posted; if that post fails, it is only logged.
                            dlgOpenState = false;
                            Log.Error(e.Message);
                            try
                            {
                                SendResult(web_manager, _parameter.cd_emp, 1, "", e.Message);
                            }
                            catch (Exception ee)
                            {
                                Log.Fatal("PDF 변환과정중 오류가 발생하여 오류내역을 서버에 전송하려했으나 아래의 이유로 실패하였습니다.\r\n\r\n" + ee.Message);
                            }
                        }
                        SendNoti(web_manager, 2);
                    }
                    // Released after the dialog closes, whether or not files were chosen.
                    dlgOpenState = false;
                }
                catch (Exception ex)
                {
                    SendNoti(web_manager, 2);
                    Log.Fatal(ex.Message);
                    dlgOpenState = false;
                }

            }
            Log.Info("####Single SWYM0112 End!!!");
        }
        /// <summary>
        /// Converts every entry of _parameter.pdf_data from bytes, using its own file_pw. It
        /// returns the JSON text of an object that maps file_name to the converted string; failed
        /// files are left out and added to errList with file_name and err_str. If no file converts,
        /// the result is the text of an empty object, not an empty string, so callers check errList
        /// first. Two entries with the same file_name make JObject.Add throw.
        /// </summary>
        public string MakeJsonToPdfData(ref JArray errList)
        {
            // The list is passed by ref, so a null argument is replaced and the caller receives
            // the new list.
            if (errList == null) errList = new JArray();
            JObject xml_sum = new JObject();

            string xml;
            string err_str;
            HometaxPdfManager hometaxPdfManager = new HometaxPdfManager();
            try
            {
                // ty_convert selects the manager's conversion mode. A null value makes Int32.Parse
                // throw as well, and the default mode is kept in that case too.
                hometaxPdfManager.ConvertType = Int32.Parse(_parameter.ty_convert);
            }catch
            {
                //만약 숫자가 안날아 온다면 무시하고 기본 변환모드로 넘어감 (별도 에러 FLAG는 넣지 않음)
            }
            foreach (PdfData pdfData in _parameter.pdf_data)
            {
                Log.Info("******Convert Pdf To XML : " + pdfData.file_name);
                // This overload takes bytes and returns text, which is stored directly as the JSON
                // value for this file.
                xml = hometaxPdfManager.ConvertPdfToXml(pdfData.file_dec_data, pdfData.file_pw, out err_str);
                if (string.IsNullOrEmpty(err_str))
                {
                    Log.Fatal(pdfData.file_name);
                    Log.Fatal("******Json Length : " + xml.Length);
                    xml_sum.Add(pdfData.file_name, xml);
                }
                else
                {
                    Log.Error(string.Format("******File Name : {0}, Error String : {1}", pdfData.file_name, err_str));
                    errList.Add(JObject.FromObject(new { file_name = pdfData.file_name, err_str = err_str }));
                    continue;
                }
            }
            return xml_sum.ToString();
        }

        /// <summary>
        /// Folder mode for several employees. Each PDF in the chosen folder is tried against
        /// candidate rows until one row's resident number and password fit, and is then added to
        /// that row's cd_emp bucket. The candidates are the employee list itself in simple mode,
        /// otherwise a family list from the API. Afterwards one key is fetched, and each employee
        /// in emplist gets either an encrypted post of its bucket or a failure result. A cancelled
        /// or empty folder returns without any notice.
        /// </summary>
        private void MultiProcess()
        {
            QuamevelWebManager web_manager = new QuamevelWebManager();
            string url = string.Empty;
            string[] file_path = FolderBrowserDialog();
            string txtCd_emp = "";
            // Employee codes joined with commas (rows 100 and 200 give 100,200), sent as cd_emp
            // when the family list is requested.
            foreach (DataRow row in _parameter.emplist.Rows)
            {
                if (txtCd_emp != "")
                {
                    txtCd_emp += ",";
                }
                txtCd_emp += row["cd_emp"].ToString();
            }
            var jsonSendData = new { cno = _parameter.cno, ym_insa = _parameter.ym_insa, cd_emp = txtCd_emp };
            JObject api_param = JObject.FromObject(jsonSendData);
            Dictionary<string, JObject> dirsum = new Dictionary<string, JObject>();

            if (file_path != null)
            {
                //가족별 구분 리스트 전부 가져옴
                DataTable dtFm_list = null;
                // In simple mode the employee rows themselves are the candidates, so emplist needs
                // a no_social column. Otherwise each returned row carries cd_emp and no_social,
                // and several rows can share one cd_emp.
                if (isSimple)
                {
                    dtFm_list = _parameter.emplist.Copy();
                }
                else
                {
                    url = web_manager.CombineUrl(_parameter.api, "swym0112/getdata/get_emp_fam/");
                    Log.Info("***GET Family");
                    dtFm_list = JsonConvert.DeserializeObject<DataTable>(web_manager.API_POST(url,
                                                                        api_param,
                                                                        _parameter.quamevel_sign,
                                                                        _parameter.token, _parameter.cno, "POST"));
                    Log.Info("***GET Family End");
                }
                
                SendNoti(web_manager, 0);
                // The range is files times candidate rows. A file that matches breaks out of its
                // row loop early, so the bar may stop short of the end.
                SplashWindow.SplashShow(file_path.Length * dtFm_list.Rows.Count);
                int curPos = 0;
                //각 파일별로 파일 읽기를 진행
                string nmCheckColumn = (dtFm_list.Rows.Count > 0 && dtFm_list.Columns.Contains("nm_krname")) ? "nm_krname" : "cd_emp";
                foreach (string pdfPath in file_path)
                {
                    JObject json = null;
                    var last_cd_emp = "";
                    var pdf_password = "";
                    string fileName = Path.GetFileName(pdfPath);
                    foreach (DataRow row in dtFm_list.Rows)
                    {
                        SplashWindow.SetPos(++curPos);
                        SplashWindow.SetMessage(string.Format("[{0}] 파일과 [{1} 사원] 정보 일치여부 확인 중", fileName, row[nmCheckColumn]));
                        string errString = string.Empty;
                        // The password is looked up in emplist only when cd_emp differs from the
                        // previous row, so consecutive rows of one employee reuse it. If no
                        // employee row is found, the password is empty.
                        if (row["cd_emp"].ToString() != last_cd_emp)
                        {
                            last_cd_emp = row["cd_emp"].ToString();
                            DataRow[] drArray = _parameter.emplist.Select(string.Format("cd_emp='{0}'", row["cd_emp"].ToString()));
                            if (drArray.Length > 0)
                            {
                                pdf_password = drArray[0]["file_password"].ToString();
                            }
                            else
                            {
                                pdf_password = "";
                            }
                        }
                        // CheckFile returns the converted JSON with an empty error, or an error
                        // text.
                        string xmlString = CheckFile(pdfPath, pdf_password, row["no_social"].ToString(), out errString);
                        // The error text decides the outcome. The resident-number mismatch message
                        // means the next row is tried silently. No error assigns the file to this
                        // row's cd_emp and stops the search, so a file goes to at most one
                        // employee. Wrong-password and wrong-form messages are also silent, and
                        // any other error posts a failure result for the file before the search
                        // continues.
                        if (errString != "주민번호가 다릅니다")
                        {
                            if (errString == string.Empty)
                            {
                                // An employee's first file creates its bucket; later files are
                                // added under their own path keys.
                                if (!dirsum.ContainsKey(row["cd_emp"].ToString()))
                                {
                                    json = new JObject();
                                    json.Add(pdfPath, xmlString);
                                    dirsum.Add(row["cd_emp"].ToString(), json);
                                    break;
                                }
                                else
                                {
                                    dirsum[row["cd_emp"].ToString()].Add(pdfPath, xmlString);
                                    break;
                                }
                            }
                            else
                            {
                                if (errString != "비밀번호가 틀립니다." && errString != "해당서식이 아닙니다")
                                {
                                    SendResult(web_manager, "", 1, pdfPath, errString);
                                }
                            }
                        }
                    }
                }
                SplashWindow.SplashClose();
                // Second phase: the splash restarts with one step per employee, and step 1 tells
                // the server that reading is done.
                SplashWindow.SplashShow(_parameter.emplist.Rows.Count);
                curPos = 0;
                //파일 읽기가 끝나면 웹서버측에 전송결과 알림 후 json 전송
                SendNoti(web_manager, 1);
                var encryptParam = new { cno = _parameter.cno, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, ext_data = _parameter.ext_data, ty_simple = isSimple == true ? 2 : 1 };
                JObject jsonParam = JObject.FromObject(encryptParam);
                if (!string.IsNullOrEmpty(_parameter.cno_taxnum))
                {
                    if (_parameter.cno != _parameter.cno_taxnum)
                    {
                        jsonParam["cno_taxnum"] = _parameter.cno_taxnum;
                    }
                }

                //	변환 성공시 암호화 시퀀스 + json 웹서버에 전송
                //  1. 웹서버측에 암호화키 요청
                //  2. 웹서버측에서 암호화키 가져옴
                //	3. 가져온 암호화키로 전송할 데이터 암호화해서 전송
                url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/encrypt/");
                Log.Info("***GET Key");
                string ret = web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                Log.Debug("***RET GET KEY : " + ret);
                // One key serves every employee in this run. An empty reply posts a failure and
                // throws to PdfConvertProcessSwym0112, which closes the splash.
                var retObj = JObject.Parse(ret);
                if (retObj.Count == 0)
                {
                    SendResult(web_manager, "", 1, "", "데이터 암호화 실패");
                    throw new Exception("암호화 인증키 호출 실패");
                }
                //전송할 사원 리스트 만큼 for
                foreach (DataRow row in _parameter.emplist.Rows)
                {
                    SplashWindow.SetPos(++curPos);
                    SplashWindow.SetMessage(string.Format("[{0} 사원] 국세청 PDF 데이터 전송중", row["nm_krname"]));
                    string tmpEmp = row["cd_emp"].ToString();
                    jsonParam["cd_emp"] = tmpEmp;
                    // An employee with no bucket gets a failure result instead of a post.
                    if (!dirsum.ContainsKey(tmpEmp))
                    {
                        SendResult(web_manager, tmpEmp, 1, "", "해당 사원에 대한 데이터가 없습니다.");
                    }
                    else
                    {
                        string json = dirsum[tmpEmp].ToString();
                        if (string.IsNullOrEmpty(json))
                        {
                            SendResult(web_manager, tmpEmp, 1, "", "해당 사원에 대한 데이터가 없습니다.");
                        } else
                        {
                            try
                            {
                                // Each employee's files go into one payload keyed by path.
                                // jsonParam is reused, so cd_emp and j_data are replaced on each
                                // pass; a failed post records a failure for that employee and the
                                // loop goes on.
                                jsonParam["j_data"] = QuamevelUtil.AES_encrypt(json, retObj["key"].ToString());
                                url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/agent/");
                                Log.Info("***POST Json Data");
                                Log.Info(jsonParam["j_data"].ToString());
                                ret = web_manager.API_POST(url, jsonParam, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                                Log.Debug("***RET POST Json Data : " + ret);
                                SendResult(web_manager, tmpEmp, 0, "", "전송성공");
                            }
                            catch (Exception e)
                            {
                                //결과를 허브에 업로드 하다가 오류가 발생함
                                SendResult(web_manager, tmpEmp, 1, "", e.Message);
                                continue;
                            }
                        }
                    }
                }
                SplashWindow.SplashClose();
            }
        }

        /// <summary>
        /// Converts one PDF with the given password and, if that works, converts the XML with the
        /// overload that also takes no_social. The first failing step leaves its text in errString,
        /// and the return value stays empty unless both steps succeed. MultiProcess compares this
        /// error text with fixed messages, so they must match the manager's wording exactly.
        /// </summary>
        private string CheckFile(string filename, string password, string no_social, out string errString)
        {
            string xml = string.Empty;
            HometaxPdfManager hometaxPdfManager = new HometaxPdfManager();
            byte[] xmlBytes = hometaxPdfManager.ConvertPdfToXml(filename, password, out errString);
            if (string.IsNullOrEmpty(errString))
            {
                xml = hometaxPdfManager.ConvertXmlToJson(xmlBytes, no_social, _taxFormCodeList, out errString);
                if (string.IsNullOrEmpty(errString))
                {
                    Log.Fatal(filename);
                    Log.Fatal("******Json Length : " + xml.Length);
                }
            }
            return xml;
        }

        /// <summary>
        /// Shows the folder dialog for swym0112 and returns the top-level PDF paths in the chosen
        /// folder. It returns null when a dialog is already open, on cancel, for a missing folder,
        /// when there are no PDFs, or on an exception; the missing-folder and no-PDF cases also
        /// show a message. The chosen folder is saved before it is checked.
        /// </summary>
        private string[] FolderBrowserDialog()
        {
            //사용자가 UI에서 확인 버튼을 누른 후에 로직이 진행될 수 있도록 체크
            string dir = ReadIniFile("swym0112", "folderpath");
            if (!dlgOpenState)
            {
                dlgOpenState = true;
                try
                {
                    Invoker invoker = new Invoker(1, dir);
                    DialogResult dr = invoker.Invoke();
                    if (dr == DialogResult.OK)
                    {
                        // The guard is released as soon as the user confirms, before the folder
                        // checks run.
                        dlgOpenState = false;
                        string directory = invoker.InvokeFolderDialog.SelectedPath;
                        WriteIniFile("swym0112", "folderpath", invoker.InvokeFolderDialog.SelectedPath);
                        if (Directory.Exists(directory) == false)
                        {
                            MessageBox.Show("PDF파일 경로를 찾을 수 없습니다. 다시 확인 바랍니다.");
                            return null;
                        }
                        string[] file_path = Directory.GetFiles(directory, "*.pdf");
                        if (file_path.Length == 0)
                        {
                            MessageBox.Show("해당경로에 PDF파일이 없습니다.다시 확인 바랍니다.");
                            return null;
                        }
                        return file_path;
                    }
                }
                catch (Exception ex)
                {
                    dlgOpenState = false;
                    Log.Fatal(ex.Message);
                }
                dlgOpenState = false;
            }

            return null;
        }
        /// <summary>
        /// Rebuilds the form-code filter. Simple mode keeps only A101Y whatever the argument, and
        /// an empty argument or {} gives the full list. Otherwise the argument is split on commas
        /// and each Chk token adds its codes; unknown tokens add nothing.
        /// </summary>
        private void MakeFormCodeList(string ext_data)
        {
            _taxFormCodeList = new List<string>();

            if (isSimple)
            {
                _taxFormCodeList.Add("A101Y");
                return;
            }
            // Full list when no selection is given: the union of every Chk group below, with each
            // code once.
            if (string.IsNullOrEmpty(ext_data) || ext_data == "{}")
            {
                _taxFormCodeList.Add("A102Y");
                _taxFormCodeList.Add("A102M");
                _taxFormCodeList.Add("G107Y");
                _taxFormCodeList.Add("G107M");
                _taxFormCodeList.Add("G207Y");
                _taxFormCodeList.Add("G207M");
                _taxFormCodeList.Add("G307Y");
                _taxFormCodeList.Add("G307M");
                _taxFormCodeList.Add("G407Y");
                _taxFormCodeList.Add("G407M");
                _taxFormCodeList.Add("G108Y");
                _taxFormCodeList.Add("G108M");
                _taxFormCodeList.Add("G208Y");
                _taxFormCodeList.Add("G208M");
                _taxFormCodeList.Add("G308Y");
                _taxFormCodeList.Add("G308M");
                _taxFormCodeList.Add("G408Y");
                _taxFormCodeList.Add("G408M");
                _taxFormCodeList.Add("G109Y");
                _taxFormCodeList.Add("G109M");
                _taxFormCodeList.Add("G209Y");
                _taxFormCodeList.Add("G209M");
                _taxFormCodeList.Add("G309Y");
                _taxFormCodeList.Add("G309M");
                _taxFormCodeList.Add("G409Y");
                _taxFormCodeList.Add("G409M");
                _taxFormCodeList.Add("G110Y");
                _taxFormCodeList.Add("G110M");
                _taxFormCodeList.Add("G210M");
                _taxFormCodeList.Add("G310Y");
                _taxFormCodeList.Add("G310M");
                _taxFormCodeList.Add("G410Y");
                _taxFormCodeList.Add("G410M");
                _taxFormCodeList.Add("G111Y");
                _taxFormCodeList.Add("G111M");
                _taxFormCodeList.Add("G211M");
                _taxFormCodeList.Add("G311Y");
                _taxFormCodeList.Add("G311M");
                _taxFormCodeList.Add("G411Y");
                _taxFormCodeList.Add("G411M");
                _taxFormCodeList.Add("G112Y");
                _taxFormCodeList.Add("G112M");
                _taxFormCodeList.Add("G212M");
                _taxFormCodeList.Add("G312Y");
                _taxFormCodeList.Add("G312M");
                _taxFormCodeList.Add("G412Y");
                _taxFormCodeList.Add("G412M");
                _taxFormCodeList.Add("J101Y");
                _taxFormCodeList.Add("J101M");
                _taxFormCodeList.Add("J203Y");
                _taxFormCodeList.Add("J203M");
                _taxFormCodeList.Add("L102Y");
                _taxFormCodeList.Add("L102D");
                _taxFormCodeList.Add("J301Y");
                _taxFormCodeList.Add("J301M");
                _taxFormCodeList.Add("J501Y");
                _taxFormCodeList.Add("J501M");
                _taxFormCodeList.Add("B101Y");
                _taxFormCodeList.Add("B101D");
                _taxFormCodeList.Add("B201Y");
                _taxFormCodeList.Add("B201M");
                _taxFormCodeList.Add("D101Y");
                _taxFormCodeList.Add("D101M");
                _taxFormCodeList.Add("E102Y");
                _taxFormCodeList.Add("E102M");
                _taxFormCodeList.Add("F102Y");
                _taxFormCodeList.Add("F102M");
                _taxFormCodeList.Add("E103Y");
                _taxFormCodeList.Add("E103M");
                _taxFormCodeList.Add("F103Y");
                _taxFormCodeList.Add("F103M");
                _taxFormCodeList.Add("C102Y");
                _taxFormCodeList.Add("C102M");
                _taxFormCodeList.Add("C202Y");
                _taxFormCodeList.Add("C202M");
                _taxFormCodeList.Add("C301Y");
                _taxFormCodeList.Add("C301M");
                _taxFormCodeList.Add("C401Y");
                _taxFormCodeList.Add("C401M");
                _taxFormCodeList.Add("C501Y");
                _taxFormCodeList.Add("C501M");
                _taxFormCodeList.Add("K101M");
                _taxFormCodeList.Add("N101Y");
                _taxFormCodeList.Add("N101M");
                _taxFormCodeList.Add("N102Y");
                _taxFormCodeList.Add("N102M");
                _taxFormCodeList.Add("O101M");
                _taxFormCodeList.Add("P102M");
                _taxFormCodeList.Add("Q101Y");
                _taxFormCodeList.Add("Q102M");
                _taxFormCodeList.Add("R101M");
                _taxFormCodeList.Add("S101M");
                _taxFormCodeList.Add("T101M");
                return;
            }
            // Tokens are compared exactly, so " Chk2" with a leading space after a comma matches
            // nothing. Overlapping tokens add codes twice: Chk3 together with Chk13 adds J101Y and
            // J101M twice.
            string[] strSplitItem = ext_data.Split(new char[] { ',' });
            foreach (string strItem in strSplitItem)
            {
                switch (strItem)
                {
                    case "Chk1":
                        _taxFormCodeList.Add("A102Y");
                        _taxFormCodeList.Add("A102M");
                        break;
                    case "Chk2":
                        _taxFormCodeList.Add("G107Y");
                        _taxFormCodeList.Add("G107M");
                        _taxFormCodeList.Add("G207Y");
                        _taxFormCodeList.Add("G207M");
                        _taxFormCodeList.Add("G307Y");
                        _taxFormCodeList.Add("G307M");
                        _taxFormCodeList.Add("G407Y");
                        _taxFormCodeList.Add("G407M");
                        _taxFormCodeList.Add("G108Y");
                        _taxFormCodeList.Add("G108M");
                        _taxFormCodeList.Add("G208Y");
                        _taxFormCodeList.Add("G208M");
                        _taxFormCodeList.Add("G308Y");
                        _taxFormCodeList.Add("G308M");
                        _taxFormCodeList.Add("G408Y");
                        _taxFormCodeList.Add("G408M");
                        _taxFormCodeList.Add("G109Y");
                        _taxFormCodeList.Add("G109M");
                        _taxFormCodeList.Add("G209Y");
                        _taxFormCodeList.Add("G209M");
                        _taxFormCodeList.Add("G309Y");
                        _taxFormCodeList.Add("G309M");
                        _taxFormCodeList.Add("G409Y");
                        _taxFormCodeList.Add("G409M");
                        _taxFormCodeList.Add("G110Y");
                        _taxFormCodeList.Add("G110M");
                        _taxFormCodeList.Add("G210M");
                        _taxFormCodeList.Add("G310Y");
                        _taxFormCodeList.Add("G310M");
                        _taxFormCodeList.Add("G410Y");
                        _taxFormCodeList.Add("G410M");
                        _taxFormCodeList.Add("G111Y");
                        _taxFormCodeList.Add("G111M");
                        _taxFormCodeList.Add("G211M");
                        _taxFormCodeList.Add("G311Y");
                        _taxFormCodeList.Add("G311M");
                        _taxFormCodeList.Add("G411Y");
                        _taxFormCodeList.Add("G411M");
                        _taxFormCodeList.Add("G112Y");
                        _taxFormCodeList.Add("G112M");
                        _taxFormCodeList.Add("G212M");
                        _taxFormCodeList.Add("G312Y");
                        _taxFormCodeList.Add("G312M");
                        _taxFormCodeList.Add("G412Y");
                        _taxFormCodeList.Add("G412M");
                        break;
                    case "Chk3":
                        _taxFormCodeList.Add("J101Y");
                        _taxFormCodeList.Add("J101M");
                        _taxFormCodeList.Add("J203Y");
                        _taxFormCodeList.Add("J203M");
                        break;
                    case "Chk4":
                        _taxFormCodeList.Add("L102Y");
                        _taxFormCodeList.Add("L102D");
                        break;
                    case "Chk5":
                        _taxFormCodeList.Add("J301Y");
                        _taxFormCodeList.Add("J301M");
                        break;
                    case "Chk6":
                        _taxFormCodeList.Add("B101Y");
                        _taxFormCodeList.Add("B101D");
                        _taxFormCodeList.Add("B201Y");
                        _taxFormCodeList.Add("B201M");
                        break;
                    case "Chk7":
                        _taxFormCodeList.Add("D101Y");
                        _taxFormCodeList.Add("D101M");
                        _taxFormCodeList.Add("E102Y");
                        _taxFormCodeList.Add("E102M");
                        _taxFormCodeList.Add("F102Y");
                        _taxFormCodeList.Add("F102M");
                        _taxFormCodeList.Add("E103Y");
                        _taxFormCodeList.Add("E103M");
                        _taxFormCodeList.Add("F103Y");
                        _taxFormCodeList.Add("F103M");
                        break;
                    case "Chk8":
                        _taxFormCodeList.Add("C102Y");
                        _taxFormCodeList.Add("C102M");
                        _taxFormCodeList.Add("C202Y");
                        _taxFormCodeList.Add("C202M");
                        _taxFormCodeList.Add("C301Y");
                        _taxFormCodeList.Add("C301M");
                        _taxFormCodeList.Add("C401Y");
                        _taxFormCodeList.Add("C401M");
                        _taxFormCodeList.Add("C501Y");
                        _taxFormCodeList.Add("C501M");
                        break;
                    case "Chk9":
                        _taxFormCodeList.Add("K101M");
                        break;
                    case "Chk10":
                        _taxFormCodeList.Add("N101Y");
                        _taxFormCodeList.Add("N101M");
                        _taxFormCodeList.Add("N102Y");
                        _taxFormCodeList.Add("N102M");
                        break;
                    case "Chk11":
                        _taxFormCodeList.Add("O101M");
                        break;
                    case "Chk12":
                        _taxFormCodeList.Add("P102M");
                        break;
                    case "Chk13":
                        _taxFormCodeList.Add("J101Y");
                        _taxFormCodeList.Add("J101M");
                        break;
                    case "Chk14":
                        _taxFormCodeList.Add("J203Y");
                        _taxFormCodeList.Add("J203M");
                        break;
                    case "Chk15":
                        _taxFormCodeList.Add("Q101Y");
                        _taxFormCodeList.Add("Q102M");
                        break;
                    case "Chk16":
                        _taxFormCodeList.Add("J501Y");
                        _taxFormCodeList.Add("J501M");
                        break;
                    case "Chk17":
                        _taxFormCodeList.Add("R101M");
                        break;
                    case "Chk18":
                        _taxFormCodeList.Add("S101M");
                        break;
                    case "Chk19":
                        _taxFormCodeList.Add("T101M");
                        break;
                }
            }
        }

        #region ini config
        /// <summary>
        /// Returns the value at section/key, or an empty string when the file is missing or
        /// anything else fails; other errors are logged first. Callers pass the result straight to
        /// dialogs as the start folder.
        /// </summary>
        private string ReadIniFile(string section, string key)
        {
            IniFile ini = new IniFile();
            try
            {
                ini.Load(inipath, false); // "HomeTaxPDF.ini" 파일을 읽어 IniFile 로 불러옵니다.
                IniValue value = ini[section][key];  // Section[Item] 의 값을 읽습니다.
                return value.ToString();
            }
            catch (FileNotFoundException)
            {
                return "";
            }
            catch (Exception ex)
            {
                Log.Error("###INI Read Error :" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Loads the existing INI file if it can, sets one key and rewrites the whole file. A load
        /// failure is ignored, so the file is then written from whatever Load left, possibly only
        /// this key. Save errors are only logged.
        /// </summary>
        private void WriteIniFile(string section, string key, string value)
        {
            IniFile ini = new IniFile();
            try
            {
                try
                {
                    ini.Load(inipath, false);
                }
                catch(Exception)
                {
                    
                }
                ini[section][key] = value; // [Section][Item] = "Value" 값을 설정합니다.
                ini.Save(inipath, FileMode.Create); // IniFile 의 내용을 "HometaxPDF.ini" 에 저장 합니다. 파일이 존재하지 않으면 File 을 생성합니다.
            }
            catch (Exception ex)
            {
                Log.Error("###INI Write Error :" + ex.Message);
            }
        }
        #endregion

        #region 결과 전송 결과
        // 결과 전송
        private void SendResult(QuamevelWebManager web_manager, string cd_emp, int ty_status, string file_name, string ty_message)
        {
            // Posts one status row for an employee and file to the swym0112 status endpoint. Every
            // call here passes ty_result 0 for success or 1 for failure, and cd_error carries the
            // message text. Exceptions from API_POST are not caught here, so callers wrap the call
            // where a failed report must not stop them.
            Log.Info("***POST Result: " + ty_message);
            JObject api_param = JObject.FromObject(new { cno = _parameter.cno, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, cd_emp = cd_emp, ty_result = ty_status, file_name = file_name, cd_error = ty_message });
            string url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/status/");
            string ret = web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
            Log.Debug("***RET POST Success Result : " + ret);
        }
        #endregion
        #region 과거 pdf빌더 방식의 noti 그리고 온리원에 통지하기 스프링전송
        /// <summary>
        /// Posts a progress notice with the step number, ty_simple fixed at 1, and ty_upload 2 in
        /// multi mode or 1 otherwise. Failures are logged and shown in a message box but never
        /// rethrown, so a notice cannot break the upload flow.
        /// </summary>
        private void SendNoti(QuamevelWebManager web_manager, int noti_step)
        {
            try
            {
                Log.Info("***Send Noti***:" + noti_step);
                JObject api_param = JObject.FromObject(new { cno = _parameter.cno, ym_insa = _parameter.ym_insa, user_id = _parameter.user_id, noti_state = noti_step, ty_simple = 1 });
                if (_parameter.gubun.Contains("multi"))
                {
                    api_param["ty_upload"] = 2;
                }
                else
                {
                    api_param["ty_upload"] = 1;
                }
                string url = web_manager.CombineUrl(_parameter.api, "swym0112/pdf/result/");
                web_manager.API_POST(url, api_param, _parameter.quamevel_sign, _parameter.token, _parameter.cno, "POST");
                Log.Info("***Send Noti End***");
            }
            catch (Exception e)
            {
                Log.Fatal("Noti:" + e.Message);
                MessageBox.Show(e.Message);
            }
        }
        #endregion

        /// <summary>
        /// True when path resolves inside baseDir. A separator is appended to the base so a sibling
        /// sharing its prefix fails: with base C:\app\scrap, C:\app\scrap2\x is rejected while
        /// C:\app\scrap\x passes. The base itself also fails, because its full path lacks the
        /// trailing separator. The comparison ignores case.
        /// </summary>
        private static bool IsPathUnder(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the PDF in the system viewer, or shows a message if the file is missing. On Unix
        /// the path is quoted and passed as the argument to xdg-open; elsewhere the file path
        /// itself is started with an empty argument string.
        /// </summary>
        public void ViewPDF(string filepath)
        {
            if (!File.Exists(filepath))
            {
                MessageBox.Show(filepath + "\r\n파일이 존재하지 않습니다.");
                return;
            }
            // Mono 의 셸 실행은 데스크톱 뷰어를 띄우지 못하므로 Linux 에서는 xdg-open 으로 연다.
            bool unix = Environment.OSVersion.Platform == PlatformID.Unix;
            System.Diagnostics.Process.Start(unix ? "xdg-open" : filepath, unix ? "\"" + filepath + "\"" : "");
        }
    }
}
