using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuamevelYETax.Tests
{
    public class UploadJobsTests : ServerRun
    {
        [Fact]
        public void PdfsSentByThePageArriveDecryptedWithTheirResult()
        {
            string pdf = Pdf.Make(Folder, "hong.pdf", Pdf.FormXml("G107Y", "9001011234567", "홍길동"), "900101");
            JObject param = Param(null, "1001");
            param["cd_emp"] = "E01";
            param["pdf_data"] = new JArray(new JObject(new JProperty("file_name", "hong.pdf"), new JProperty("file_data", Convert.ToBase64String(File.ReadAllBytes(pdf))), new JProperty("file_pw", "900101")));
            Run(param);

            Assert.Equal("9001011234567", (string)Held("1001", "E01", 0, "hong.pdf")["doc"][0]["resid"]);
            Assert.Equal("1", (string)Requests("yetax/pdf/agent/result/").Single()["form"]["ty_result"]);
            Assert.DoesNotContain("9001011234567", LogText());
        }

        [Fact]
        public void PdfDataThatIsNotBase64EndsInAFailedResult()
        {
            JObject param = Param(null, "1001");
            param["pdf_data"] = new JArray(new JObject(new JProperty("file_name", "bad.pdf"), new JProperty("file_data", "not base64!"), new JProperty("file_pw", "")));
            Run(param);

            JObject result = (JObject)Requests("yetax/pdf/agent/result/").Single()["form"];
            Assert.Equal("0", (string)result["ty_result"]);
            Assert.Equal("Base64 Decoding 과정에서 문제가 발생하였습니다.", (string)result["cd_error"]);
            Assert.Empty(Requests("yetax/pdf/agent/"));
        }

        [Fact]
        public void GetRequestsThePathItSigns()
        {
            object web = Activator.CreateInstance(typeof(Galrolor.Quamevel.HometaxPDF.QuamevelHometaxPDF).Assembly.GetType("Galrolor.Quamevel.HometaxPDF.QuamevelWebManager"));
            web.GetType().GetMethod("API_GET").Invoke(web, new object[] { Api + "swym0112/getdata/get_emp_fam", new JObject(new JProperty("cno", "1001")), "sign", "token", "1001" });

            Assert.Equal("/api/swym0112/getdata/get_emp_fam", (string)Server.State["requests"].Single()["path"]);
        }

        private JObject Batch(string menu, string zipPassword)
        {
            string zip = Path.Combine(Folder, "batch.zip");
            using (ZipFile file = new ZipFile())
            {
                file.Password = zipPassword;
                file.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                file.AddFile(Pdf.Make(Folder, "hong.pdf", Pdf.FormXml("G107Y", "9001011234567", "홍길동"), null), "");
                file.AddFile(Pdf.Make(Folder, "kim.pdf", Pdf.FormXml("G107Y", "8502022345678", "김영희"), null), "");
                file.AddFile(Pdf.Make(Folder, "other.pdf", Pdf.FormXml("G107Y", "6001011234567", "남남"), null), "");
                file.Save(zip);
            }
            PutObject("1001/batch-" + menu + ".zip", File.ReadAllBytes(zip));
            JObject param = Param(menu, "1001");
            param["newfilename"] = "batch-" + menu + ".zip";
            param["isalauthorize"] = "true";
            return param;
        }

        private string[] States()
        {
            return Requests("yetax/provision/pdfscrp/state/").Select(r => (string)r["form"]["status"]).Distinct().ToArray();
        }

        [Fact]
        public void BatchScrappingMatchesTheZipsPdfsToTheTargets()
        {
            Run(Batch("yetax_batch_scrapping", "zip1001"));

            Assert.Equal(new[] { "5", "6", "7", "8" }, States());
            Assert.Equal("9001011234567", (string)Held("1001", "E01", 0, "hong.pdf")["doc"][0]["resid"]);
            Assert.Equal(new[] { "E01" }, Server.State["done"].Select(d => (string)d["cd_emp"]).ToArray());
            Assert.Equal("hong.pdf", (string)JArray.Parse((string)Requests("yetax/pdf/info/pdfscrp/").Single()["form"]["pdf_appoint"])[0]["file_name"]);
            Assert.Equal(2, Server.State["objects"].Count());

            Run(Batch("yetax_tax_batch_scrapping", "zip1001"));
            Assert.Equal("8502022345678", (string)Held("1001", "E02", 0, "kim.pdf")["doc"][0]["resid"]);
        }

        [Fact]
        public void BatchScrappingWithoutTheZipOrItsPasswordEndsInState99()
        {
            JObject param = Batch("yetax_batch_scrapping", "wrong");
            param.Remove("newfilename");
            Run(param);
            Assert.Equal("E3001", (string)Requests("yetax/provision/pdfscrp/state/").Last()["form"]["auth_err_code"]);

            Run(Batch("yetax_batch_scrapping", "wrong"));
            JObject last = (JObject)Requests("yetax/provision/pdfscrp/state/").Last()["form"];
            Assert.Equal("99", (string)last["status"]);
            Assert.Equal("E3004", (string)last["auth_err_code"]);
            Assert.Empty(Requests("yetax/pdf/agent/pdfscrp/"));
        }
    }
}
