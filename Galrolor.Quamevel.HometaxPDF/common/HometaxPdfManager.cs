/*
 * Pulls an embedded XML attachment out of PDF files through native DLL exports and turns it into
 * JSON text. Each extraction first calls a size function, allocates a buffer of exactly that many
 * bytes, then calls the matching buffer function; a non-positive size is a status code that some
 * paths map to a message in errorData. The ConvertXmlToJson overloads parse the XML and may check
 * the form codes, and for one overload an id attribute against resid, before serializing. They
 * serialize either the whole document or each DataSet table, as ConvertType selects. Separately, a
 * signature-check return code is mapped to a message, and ConvertDataTabletoString turns table
 * rows into a JSON array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Xml;
using System.Windows.Forms;
using System.Data;
using System.Web.Script.Serialization;

namespace Galrolor.Quamevel.HometaxPDF.common
{
    public class HometaxPdfManager
    {
        /// <summary>
        /// ConvertPdfToXml 함수를 통해서
        /// 불러온 XML파일 데이터를 .Net에서 Xml 이나 Json 형식으로
        /// 변환해주기 위해서 지정해주는 타입..
        /// 정의되지 않은 경우에는 Json으로 출력해준다..
        /// 
        /// 0 -> JSON
        /// 1 -> XML
        /// </summary>
        private int _convertType = 0;

        #region DLL 선언

        /// <summary>
        /// The DLL paths are relative, so they resolve against the process's current directory when
        /// the first call loads them; every call here passes "XML" as szName and 0 for bAnsi.
        /// </summary>
        [DllImport(".\\ExportCustomFile.dll")]
        public static extern int NTS_GetFileSize(
            [MarshalAs(UnmanagedType.LPStr)] string szIn,
            [MarshalAs(UnmanagedType.LPStr)] string szPassword, 
            [MarshalAs(UnmanagedType.LPStr)] string szName,
            int bAnsi);

        [DllImport(".\\ExportCustomFile.dll")]
        public static extern int NTS_GetFileBuf(
            [MarshalAs(UnmanagedType.LPStr)] string szIn, 
            [MarshalAs(UnmanagedType.LPStr)] string szPassword,
            [MarshalAs(UnmanagedType.LPStr)] string szName,
            [Out, In] Byte[] pcBuffer, 
            int bAnsi);

        [DllImport(".\\ExportCustomFile.dll")]
        public static extern int NTS_GetFile(
            [MarshalAs(UnmanagedType.LPStr)]string szIn,
            [MarshalAs(UnmanagedType.LPStr)]string szPassword,
            [MarshalAs(UnmanagedType.LPStr)]string szName,
            [MarshalAs(UnmanagedType.LPStr)]string szOut,
            int bAnsi);

        /// <summary>
        /// Takes the PDF path and four caller buffers for the DLL to fill; only the return code is
        /// used below.
        /// </summary>
        [DllImport(".\\DSTSPDFSig_C.dll")]
        public static extern int DSTSPdfSigVerifyF([MarshalAs(UnmanagedType.LPStr)] string pram1, Byte[] pram2, Byte[] pram3, Byte[] pram4, Byte[] pram5);
        /// <summary>
        /// The Ex variants take the PDF as a byte array plus its length instead of a path.
        /// </summary>
        [DllImport(".\\ExportCustomFile.dll", EntryPoint = "NTS_GetFileBufEx")]
        public static extern int NTS_GetFileBufEx(byte[] szIn, int data_len, [MarshalAs(UnmanagedType.LPStr)] string szPassword, [MarshalAs(UnmanagedType.LPStr)] string szName, [Out, In] Byte[] pcBuffer, int bAnsi);

        [DllImport(".\\ExportCustomFile.dll", EntryPoint = "NTS_GetFileSizeEx")]
        public static extern int NTS_GetFileSizeEx(
            byte[] szIn,
            int data_len,
            [MarshalAs(UnmanagedType.LPStr)] string szPassword,
            [MarshalAs(UnmanagedType.LPStr)] string szName,
            int bAnsi);
        #endregion

        public int ConvertType
        {
            get
            {
                return _convertType;
            }
            set
            {
                _convertType = value;
            }
        }

        /// <summary>
        /// This extracts the embedded "XML" attachment from in-memory PDF bytes using the given
        /// password. It returns an empty string for null or empty input, with no error text, and
        /// for a non-positive size, whose DLL error code becomes the error text.
        /// </summary>
        public string ConvertPdfToXml(byte[] pdf_bytes, string pdf_password, out string errorData)
        {
            errorData = string.Empty;
            if (pdf_bytes != null && pdf_bytes.Length > 0)
            {
                // The first call only reports the needed size, or a non-positive status code.
                int fileSize = NTS_GetFileSizeEx(pdf_bytes, pdf_bytes.Length, pdf_password, "XML", 0);
                if (fileSize > 0)
                {
                    byte[] buf = new byte[fileSize];

                    // The buffer call's return replaces fileSize, so a failure here reaches
                    // ConvertXmlToJson as its code and yields no JSON.
                    fileSize = NTS_GetFileBufEx(pdf_bytes, pdf_bytes.Length, pdf_password, "XML", buf, 0);
                    return ConvertXmlToJson(buf, fileSize, out errorData);
                }
                // The null buffer is never read, because ConvertXmlToJson decodes only when the
                // size is positive; the code becomes errorData, so -200 gives the password
                // message, while an unlisted code leaves it empty.
                return ConvertXmlToJson(null, fileSize, out errorData);
            }
            return "";
        }

        /// <summary>
        /// Hometax PDF 파일에서 XML 데이터를 추출한 다음에
        /// Json 문자열로 변환하여 반환한다.
        /// </summary>
        /// <param name="path">Hometax PDF 파일이 존재하는 경로</param>
        /// <param name="errorData">외부로 반환할 에러 데이터</param>
        /// <returns></returns>
        public string ConvertPdfToXml(string path, out string errorData)
        {
            // Uses an empty password; unlike the byte overload, a non-positive size returns ""
            // with errorData left empty, so the DLL status is lost.
            errorData = string.Empty;
            if (string.IsNullOrEmpty(path) == false)
            {
                int fileSize = NTS_GetFileSize(path, "", "XML", 0);

                if (fileSize > 0)
                {
                    byte[] buf = new byte[fileSize];

                    // The buffer call's result is passed on as the size, so a failing buffer call
                    // has its code mapped to errorData.
                    fileSize = NTS_GetFileBuf(path, "", "XML", buf, 0);

                    return ConvertXmlToJson(buf, fileSize, out errorData);
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the raw XML bytes instead of JSON, or null on failure with errorData set for the
        /// four known codes.
        /// </summary>
        public byte[] ConvertPdfToXml(string path, string pdf_password, out string errorData)
        {
            errorData = string.Empty;
            if (string.IsNullOrEmpty(path) == false)
            {
                int fileSize = NTS_GetFileSize(path, pdf_password, "XML", 0);

                if (fileSize > 0)
                {
                    byte[] buf = new byte[fileSize];

                    fileSize = NTS_GetFileBuf(path, pdf_password, "XML", buf, 0);

                    if (fileSize > 0)
                    {
                        return buf;
                    }
                }

                // fileSize holds the result of whichever call ran last: the size call's code if it
                // failed, otherwise the buffer call's code. Other codes, including 0, give null
                // with errorData empty.
                if (fileSize == -10)
                {
                    errorData = "파일이 없거나 손상된 PDF 파일입니다.";
                }
                else if (fileSize == -11)
                {
                    errorData = "국세청에서 발급된 전자문서가 아닙니다.";
                }
                else if (fileSize == -13)
                {
                    errorData = "추출용 버퍼가 유효하지 않습니다.";
                }
                else if (fileSize == -200)
                {
                    errorData = "비밀번호가 틀립니다.";
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the first man node against resid and the form codes against formcodeList before
        /// serializing; any mismatch returns an empty string with errorData set.
        /// </summary>
        public string ConvertXmlToJson(byte[] xmlBuffer, string resid, List<string> formcodeList, out string errorData)
        {
            string xmlReturn = string.Empty;
            errorData = string.Empty;

            // xmlBuffer must not be null; the whole array is decoded as UTF-8.
            string str = Encoding.UTF8.GetString(xmlBuffer);

            str = str.Replace("\n", "\r\n");

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml fetches no external DTDs or entities; malformed XML still
            // throws XmlException to the caller.
            xmlDoc.XmlResolver = null;

            xmlDoc.LoadXml(str);

            XmlNodeList resIdList = xmlDoc.SelectNodes(@"/yesone/form/man");
            // If the document has no man node, the id check is skipped and only the form code test
            // below applies.
            if (resIdList.Count > 0)
            {
                // When formcodeList holds "A101Y", the id is read from resnoEncCntn instead of
                // resid; dashes are removed on both sides, so "12-34" matches "1234".
                if(formcodeList.Contains("A101Y") == true)
                {
                    //근로소득원천징수영수증의 경우
                    if (resIdList[0].Attributes["resnoEncCntn"] == null)
                    {
                        errorData = "해당서식이 아닙니다";
                        return xmlReturn;
                    }
                    else if (resid.Replace("-", "") != resIdList[0].Attributes["resnoEncCntn"].Value.Replace("-", ""))
                    {
                        errorData = "주민번호가 다릅니다";
                        return xmlReturn;
                    }
                }
                else
                {
                    if (resIdList[0].Attributes["resid"] == null)
                    {
                        errorData = "해당서식이 아닙니다";
                        return xmlReturn;
                    }
                    else if (resid.Replace("-", "") != resIdList[0].Attributes["resid"].Value.Replace("-", ""))
                    {
                        errorData = "주민번호가 다릅니다";
                        return xmlReturn;
                    }
                }
            }

            bool bIsFormSame = false;
            var nodeList = xmlDoc.SelectNodes(@"/yesone/form");
            foreach (XmlNode item in nodeList)
            {
                // The first attribute of each form element is taken as its code, whatever its
                // name; one match in formcodeList is enough.
                string formcode = item.Attributes[0].Value;
                if (formcodeList.Contains(formcode) == true)
                {
                    bIsFormSame = true;
                    break;
                }
            }

            if(bIsFormSame == false)
            {
                errorData = "해당서식이 아닙니다";
                return xmlReturn;
            }

            if(this.ConvertType != 0) //JSON 으로 출력
            {
                xmlReturn = JsonConvert.SerializeXmlNode(xmlDoc);
            }
            else //Dictionary -> DataTable 분기
            {
                // DataSet.ReadXml infers tables from the element structure, and each table becomes
                // a "tableName": array pair in the hand-built object.
                XmlNodeReader nr = new XmlNodeReader(xmlDoc);

                DataSet ds = new DataSet();
                ds.ReadXml(nr);

                StringBuilder sb = new StringBuilder();

                sb.Append("{");
                foreach (DataTable dt in ds.Tables)
                {
                    sb.AppendFormat("\"{0}\": {1},", dt.TableName, JsonConvert.SerializeObject(dt));
                }
                // Removes the comma after the last table entry before the object is closed.
                sb.Length--;
                sb.Append("}");

                xmlReturn = sb.ToString();
            }

            return xmlReturn;
        }

        /// <summary>
        /// The same parsing, form code check and serialization as the overload above, without any
        /// id check.
        /// </summary>
        public string ConvertXmlToJson(byte[] xmlBuffer, List<string> formcodeList, out string errorData)
        {
            string xmlReturn = string.Empty;
            errorData = string.Empty;

            string str = Encoding.UTF8.GetString(xmlBuffer);

            str = str.Replace("\n", "\r\n");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.LoadXml(str);

            bool bIsFormSame = false;
            var nodeList = xmlDoc.SelectNodes(@"/yesone/form");
            foreach (XmlNode item in nodeList)
            {
                string formcode = item.Attributes[0].Value;
                if (formcodeList.Contains(formcode) == true)
                {
                    bIsFormSame = true;
                    break;
                }
            }

            if (bIsFormSame == false)
            {
                errorData = "해당서식이 아닙니다";
                return xmlReturn;
            }

            if (this.ConvertType != 0) //JSON 으로 출력
            {
                xmlReturn = JsonConvert.SerializeXmlNode(xmlDoc);
            }
            else //Dictionary -> DataTable 분기
            {
                XmlNodeReader nr = new XmlNodeReader(xmlDoc);

                DataSet ds = new DataSet();
                ds.ReadXml(nr);

                StringBuilder sb = new StringBuilder();

                sb.Append("{");
                foreach (DataTable dt in ds.Tables)
                {
                    sb.AppendFormat("\"{0}\": {1},", dt.TableName, JsonConvert.SerializeObject(dt));
                }
                sb.Length--;
                sb.Append("}");

                xmlReturn = sb.ToString();
            }

            return xmlReturn;
        }

        /// <summary>
        /// Only the sign of xmlSize matters: a positive value means the buffer, sized exactly by
        /// the caller, is decoded in full; otherwise xmlSize is a DLL status code mapped to
        /// errorData.
        /// </summary>
        public string ConvertXmlToJson(byte[] xmlBuffer, int xmlSize, out string errorData)
        {
            string xmlReturn = string.Empty;
            errorData = string.Empty;

            if (xmlSize > 0)
            {
                string str = Encoding.UTF8.GetString(xmlBuffer);

                str = str.Replace("\n", "\r\n");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                xmlDoc.LoadXml(str);

                if (this.ConvertType != 0)
                {
                    xmlReturn = JsonConvert.SerializeXmlNode(xmlDoc);
                }
                else //Dictionary -> DataTable 분기
                {
                    XmlNodeReader nr = new XmlNodeReader(xmlDoc);

                    DataSet ds = new DataSet();
                    ds.ReadXml(nr);

                    StringBuilder sb = new StringBuilder();

                    sb.Append("{");
                    foreach (DataTable dt in ds.Tables)
                    {
                        sb.AppendFormat("\"{0}\": {1},", dt.TableName, JsonConvert.SerializeObject(dt));
                    }
                    sb.Length--;
                    sb.Append("}");

                    xmlReturn = sb.ToString();
                }
            }
            else
            {
                // Only -10, -11, -13 and -200 have messages; other codes, and a size of 0, return
                // an empty string with errorData empty.
                if (xmlSize == -10)
                {
                    errorData = "파일이 없거나 손상된 PDF 파일입니다.";
                }
                else if (xmlSize == -11)
                {
                    errorData = "국세청에서 발급된 전자문서가 아닙니다.";
                }
                else if (xmlSize == -13)
                {
                    errorData = "추출용 버퍼가 유효하지 않습니다.";
                }
                else if (xmlSize == -200)
                {
                    errorData = "비밀번호가 틀립니다.";
                }
            }

            return xmlReturn;
        }

        /// <summary>
        /// Runs the native signature check on the file at path and turns its return code into a
        /// message; the four filled buffers are never read.
        /// </summary>
        private string VerifyPdf(string path)
        {
            Int64 nRet = 0;
            string strRet = string.Empty;

            Byte[] pGubun = new Byte[1024];		//발행기관 구분코드
            Byte[] pDisinfo = new Byte[1024];	//발행기관 고유식별번호
            Byte[] pWdate = new Byte[1024];		//전자서명 시각
            Byte[] pErrcode = new Byte[1024];	//에러

            nRet = DSTSPdfSigVerifyF(path, pGubun, pDisinfo, pWdate, pErrcode);

            // Subtracting 2101 maps returns 2101 to 2109 onto cases 0 to 8, so 2104 gives case 3.
            // Every other value, including 0, falls to default, which embeds the raw code.
            switch (nRet - 2101)
            {
                case 0:
                    {
                        strRet = string.Format("문서가 변조되었습니다.");
                    }
                    break;
                case 1:
                    {
                        strRet = string.Format("TSA 서명 검증에 실패하였습니다.");
                    }
                    break;
                case 2:
                    {
                        strRet = string.Format("지원하지 않는 해쉬알고리즘 입니다.");
                    }
                    break;
                case 3:
                    {
                        strRet = string.Format("해당 파일을 읽을 수 없습니다.");
                    }
                    break;
                case 4:
                    {
                        strRet = string.Format("서명검증을 위한 API 처리 오류입니다.");
                    }
                    break;
                case 5:
                    {
                        strRet = string.Format("타임스탬프 토큰 데이터 파싱 오류입니다.");
                    }
                    break;
                case 6:
                    {
                        strRet = string.Format("TSA 인증서 처리 오류입니다.");
                    }
                    break;
                case 7:
                    {
                        strRet = string.Format("타임스탬프가 적용되지 않은 파일입니다.");
                    }
                    break;
                case 8:
                    {
                        strRet = string.Format("인증서 검증에 실패 하였습니다.");
                    }
                    break;
                default:
                    strRet = string.Format("에러코드 미정의 error - [{0}]", nRet);
                    break;
            }

            return strRet;
        }

        /// <summary>
        /// Each row becomes a dictionary keyed by column name, and the list serializes as a JSON
        /// array of objects; an empty table gives "[]".
        /// </summary>
        public string ConvertDataTabletoString(DataTable dt)
        {
            //Serialize DataTable from DBNull to null due to javascript can not accept it.
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

            Dictionary<string, object> row = null;

            foreach (DataRow item in dt.Rows)
            {
                row = new Dictionary<string, object>();
                
                foreach (DataColumn col in dt.Columns)
                {
                    row.Add(col.ColumnName, item[col]);
                }
                rows.Add(row);
            }
            // The serializer's default MaxJsonLength applies, so a result above that limit throws
            // InvalidOperationException instead of returning.
            return serializer.Serialize(rows);
        }
    }
}
