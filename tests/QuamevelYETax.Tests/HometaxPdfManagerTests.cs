using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Galrolor.Quamevel.HometaxPDF.common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuamevelYETax.Tests
{
    public class HometaxPdfManagerTests
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "quamevel-tests", "manager");
        private static readonly string Xml = Pdf.FormXml("G107Y", "900101-1234567", "홍길동");
        private readonly HometaxPdfManager manager = new HometaxPdfManager();

        [Fact]
        public void ReadsTheEmbeddedXmlWithThePasswordFromPathOrBytes()
        {
            string pdf = Pdf.Make(Folder, "locked.pdf", Xml, "pw1234");
            string error;

            byte[] xml = manager.ConvertPdfToXml(pdf, "pw1234", out error);
            Assert.Equal("", error);
            Assert.Equal(Xml, Encoding.UTF8.GetString(xml));

            string json = manager.ConvertPdfToXml(File.ReadAllBytes(pdf), "pw1234", out error);
            Assert.Equal("", error);
            Assert.Equal("900101-1234567", (string)JObject.Parse(json)["doc"][0]["resid"]);

            json = manager.ConvertPdfToXml(Pdf.Make(Folder, "open.pdf", Xml, null), out error);
            Assert.Equal("홍길동", (string)JObject.Parse(json)["doc"][0]["name"]);
        }

        [Fact]
        public void SaysWhatIsWrongWithThePdf()
        {
            string error;
            string locked = Pdf.Make(Folder, "locked.pdf", Xml, "pw1234");
            Assert.Null(manager.ConvertPdfToXml(locked, "wrong", out error));
            Assert.Equal("비밀번호가 틀립니다.", error);
            Assert.Equal("", manager.ConvertPdfToXml(File.ReadAllBytes(locked), "wrong", out error));
            Assert.Equal("비밀번호가 틀립니다.", error);
            Assert.Null(manager.ConvertPdfToXml(Pdf.Plain(Folder, "plain.pdf"), "", out error));
            Assert.Equal("국세청에서 발급된 전자문서가 아닙니다.", error);
            Assert.Null(manager.ConvertPdfToXml(Path.Combine(Folder, "missing.pdf"), "", out error));
            Assert.Equal("파일이 없거나 손상된 PDF 파일입니다.", error);
        }

        [Fact]
        public void AcceptsOnlyTheChosenFormsAndTheEmployeesResidentNumber()
        {
            byte[] xml = Encoding.UTF8.GetBytes(Xml);
            string error;
            Assert.NotEmpty(manager.ConvertXmlToJson(xml, "9001011234567", new List<string> { "G107Y" }, out error));
            Assert.Equal("", error);
            Assert.Empty(manager.ConvertXmlToJson(xml, "800101-1234567", new List<string> { "G107Y" }, out error));
            Assert.Equal("주민번호가 다릅니다", error);
            Assert.Empty(manager.ConvertXmlToJson(xml, "900101-1234567", new List<string> { "A102Y" }, out error));
            Assert.Equal("해당서식이 아닙니다", error);
            Assert.Empty(manager.ConvertXmlToJson(xml, new List<string> { "A102Y" }, out error));
            Assert.Equal("해당서식이 아닙니다", error);

            byte[] simple = Encoding.UTF8.GetBytes(Pdf.SimpleXml("2025", "9001011234567", "홍길동", "1234567890", "회사", "20251231"));
            Assert.NotEmpty(manager.ConvertXmlToJson(simple, "900101-1234567", new List<string> { "A101Y" }, out error));
            Assert.Equal("", error);
            Assert.Empty(manager.ConvertXmlToJson(xml, "900101-1234567", new List<string> { "A101Y" }, out error));
            Assert.Equal("해당서식이 아닙니다", error);
        }

        [Fact]
        public void ConvertTypeChoosesTablesOrTheXmlTree()
        {
            byte[] xml = Encoding.UTF8.GetBytes(Xml);
            string error;
            JObject tables = JObject.Parse(manager.ConvertXmlToJson(xml, new List<string> { "G107Y" }, out error));
            Assert.Equal("1000", (string)tables["data"][0]["amt"]);

            manager.ConvertType = 1;
            JObject tree = JObject.Parse(manager.ConvertXmlToJson(xml, new List<string> { "G107Y" }, out error));
            Assert.Equal("1000", (string)tree["yesone"]["form"]["man"]["data"]["@amt"]);
        }

        [Fact]
        public void DataTableBecomesAnArrayOfRows()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cd_emp");
            dt.Columns.Add("no_social");
            dt.Rows.Add("E01", "9001011234567");
            Assert.Equal("[{\"cd_emp\":\"E01\",\"no_social\":\"9001011234567\"}]", manager.ConvertDataTabletoString(dt));
        }
    }
}
