using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuamevelYETax.Tests
{
    public class PickerJobsTests : ServerRun
    {
        private static readonly string Ini = Path.Combine(Application.StartupPath, "HometaxPDF.ini");

        private string RunWith(JObject param, string ini, string fileNames = null)
        {
            File.WriteAllText(Ini, ini);
            using (Windows windows = new Windows(Windows.Press(fileNames)))
            {
                Run(param);
                return string.Join("\n", windows.Texts);
            }
        }

        private static JObject Swym0112(string gubun, string extData)
        {
            JObject param = Param("swym0112", "1001");
            param["gubun"] = gubun;
            param["ext_data"] = extData;
            param["cd_emp"] = "E01";
            param["password"] = "900101";
            return param;
        }

        private string[] Noti()
        {
            return Requests("swym0112/pdf/result/").Select(r => (string)r["form"]["noti_state"]).ToArray();
        }

        [Fact]
        public void SingleUploadSendsThePicksOfTheChosenForms()
        {
            string other = Path.Combine(Folder, "other");
            string g107 = Pdf.Make(other, "g107.pdf", Pdf.FormXml("G107Y", "9001011234567", "홍길동"), "900101");
            string j101 = Pdf.Make(other, "j101.pdf", Pdf.FormXml("J101Y", "9001011234567", "홍길동"), "900101");
            Directory.CreateDirectory(Folder);

            string seen = RunWith(Swym0112("single", "Chk2"), "[swym0112]\nfilepath=" + Folder, "\"" + g107 + "\" \"" + j101 + "\"");

            Assert.Contains("\n" + Path.GetFileName(Folder) + "\n", seen);
            Assert.Equal(new[] { g107 }, ((JObject)Server.State["json"]["1001"]["E01"][0]).Properties().Select(p => p.Name).ToArray());
            Assert.Equal("전송성공", (string)Requests("swym0112/pdf/status/").Single()["form"]["cd_error"]);
            Assert.Equal(new[] { "0", "2" }, Noti().Distinct().ToArray());
            Assert.Contains("filepath=" + other, File.ReadAllText(Ini));
            Assert.DoesNotContain("9001011234567", LogText());

            RunWith(Swym0112("single", "Chk2"), "[swym0112]\nfilepath=" + other, "j101.pdf");
            Assert.Single(Requests("swym0112/pdf/agent/"));
            Assert.Equal("PDF -> JSON 변환된 데이터가 없습니다.", (string)Requests("swym0112/pdf/status/").Last()["form"]["cd_error"]);
        }

        [Fact]
        public void SingleUploadWithAWrongPasswordSendsOnlyTheError()
        {
            Pdf.Make(Folder, "locked.pdf", Pdf.FormXml("G107Y", "9001011234567", "홍길동"), "other");

            RunWith(Swym0112("single", ""), "[swym0112]\nfilepath=" + Folder, "locked.pdf");

            Assert.Contains("비밀번호가 틀립니다.", Requests("swym0112/pdf/status/").Select(r => (string)r["form"]["cd_error"]));
            Assert.Empty(Requests("swym0112/pdf/agent/"));
        }

        [Fact]
        public void MultiUploadMatchesTheFolderToEmployeesAndFamily()
        {
            Pdf.Make(Folder, "hong.pdf", Pdf.FormXml("G107Y", "9001011234567", "홍길동"), "900101");
            Pdf.Make(Folder, "son.pdf", Pdf.FormXml("G107Y", "1501013234567", "홍아들"), "900101");
            JObject param = Swym0112("multi", "");
            param["emplist"] = JArray.Parse("[{\"cd_emp\":\"E01\",\"nm_krname\":\"홍길동\",\"file_password\":\"900101\"},{\"cd_emp\":\"E03\",\"nm_krname\":\"이철수\",\"file_password\":\"770303\"}]");

            RunWith(param, "[swym0112]\nfolderpath=" + Folder);

            JObject held = (JObject)Server.State["json"]["1001"]["E01"][0];
            Assert.Equal(new[] { "hong.pdf", "son.pdf" }, held.Properties().Select(p => Path.GetFileName(p.Name)).OrderBy(n => n).ToArray());
            JObject[] statuses = Requests("swym0112/pdf/status/");
            Assert.Equal("전송성공", (string)statuses.Single(r => (string)r["form"]["cd_emp"] == "E01")["form"]["cd_error"]);
            Assert.Equal("해당 사원에 대한 데이터가 없습니다.", (string)statuses.Single(r => (string)r["form"]["cd_emp"] == "E03")["form"]["cd_error"]);
            Assert.DoesNotContain("9001011234567", LogText());

            Directory.CreateDirectory(Path.Combine(Folder, "empty"));
            Assert.Contains("해당경로에 PDF파일이 없습니다.다시 확인 바랍니다.", RunWith(param, "[swym0112]\nfolderpath=" + Path.Combine(Folder, "empty")));
        }

        [Fact]
        public void FolderOfSimplifiedDocumentsRegistersTheGoodOnesFromTheirLatestRow()
        {
            Pdf.Make(Folder, "good.pdf", Pdf.SimpleXml("2025", "9001011234567", "홍길동", "1234567890", "가나상사", "20250331", "20251231", "20250630"), null);
            Pdf.Make(Folder, "old.pdf", Pdf.SimpleXml("2024", "9001011234567", "홍길동", "1234567890", "가나상사", "20241231"), null);
            Pdf.Make(Folder, "form.pdf", Pdf.FormXml("G107Y", "9001011234567", "홍길동"), null);
            Pdf.Make(Folder, "mixed.pdf", Pdf.SimpleXml("2025", "9001011234567", "홍길동", "1234567890", "가나상사", "20251231").Replace("<att_Resid>9001011234567", "<att_Resid>8502022345678"), null);

            string seen = RunWith(Param("swym0117_dir", "1001"), "[swym0117]\nDirectoryPath=" + Folder);

            JObject good = (JObject)JArray.Parse((string)Requests("swym0112/batch/pdf/agent/upload/").Single()["form"]["simple_file"]).Single();
            Assert.Equal("가나상사20251231", (string)good["nm_krcom"]);
            Assert.Equal("9001011234567", (string)good["no_social"]);
            Assert.Contains("old.pdf | 사용 가능한 원천년도 파일이 아닙니다. (2024)", seen);
            Assert.Contains("form.pdf | 간편 공제신고서 파일이 아닙니다.", seen);
            Assert.Contains("mixed.pdf | PDF 파일 내 doc 에 명시된 주민번호와 명세서상 주민번호가 맞지 않습니다.", seen);
            Assert.Contains("불러오기를 완료하였습니다.", seen);
        }

        private void Register(string noBiz, string noSocial, string filePath)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                client.UploadString(Api + "swym0112/batch/pdf/agent/upload/", "simple_file=" + System.Uri.EscapeDataString(new JArray(new JObject(new JProperty("file_path", filePath), new JProperty("no_biz", noBiz), new JProperty("nm_krname", "사원"), new JProperty("no_social", noSocial))).ToString()));
            }
        }

        [Fact]
        public void BatchUploadSendsTheRegisteredFilesAndListsTheFailures()
        {
            string good = Pdf.Make(Folder, "good.pdf", Pdf.SimpleXml("2025", "9001011234567", "홍길동", "1234567890", "가나상사", "20251231"), null);
            Register("1234567890", "9001011234567", good);
            Register("1234567890", "6001011234567", good);
            Register("1234567890", "8502022345678", Path.Combine(Folder, "missing.pdf"));
            Register("3234567890", "9901011234567", good);
            JObject param = Param("swym0117_upload", "1001");
            param["ext_data"] = "{\"cno_list\":[1001,1003]}";

            string seen = RunWith(param, "");

            Assert.Contains("good.pdf", ((JObject)Server.State["json"]["1001"]["E01"][0]).Properties().Single().Name);
            Assert.Contains("주민번호가 동일한 사원정보가 없습니다.", seen);
            Assert.Contains("파일이 존재하지 않습니다.", seen);
            Assert.Contains("조회 가능한 사원이 없습니다.", seen);
            Assert.Single(Requests("swym0112/batch/pdf/agent/end/"));

            param["ext_data"] = "{\"cno_list\":[]}";
            Assert.Contains("전송할 회사 리스트가 없습니다.", RunWith(param, ""));
            param["ext_data"] = "{}";
            Assert.Contains("전송을 위한 기본정보 구성이 누락되었습니다.", RunWith(param, ""));
        }
    }
}
