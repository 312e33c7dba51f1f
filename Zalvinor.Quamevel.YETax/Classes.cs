using Galrolor.Quamevel.HometaxPDF;
using Newtonsoft.Json.Linq;
using Zalvinor.Quamevel.Log;
using System;
using System.IO;
using System.Web;


namespace Zalvinor.Quamevel.YETax
{
    public class Classes
    {

        public class ResultObject
        {
            public string resultCode { get; set; }
            public object resultMsg { get; set; }
            public string systemDrive { get; set; }
        }

        public class MinionAgentParam
        {
            public string agent { get; set; }
            public object value { get; set; }
        }

        public class JsonObject
        {
            public string MainMethod { get; set; }
            public string Method { get; set; }
            public string AgentName { get; set; }
            public Params Params { get; set; }
        }

        public class Params
        {
            public string Agent { get; set; }
            public string AppID { get; set; }
            public string authentiCode { get; set; }
            public string certFilePassword { get; set; }
            public string certPath { get; set; }
            public string ContextRoot { get; set; }
            public string driveName { get; set; }
            public string encFileList { get; set; }
            public string filePath { get; set; }
            public string folderPath { get; set; }
            public string fromDriveName { get; set; }
            public string HostIP { get; set; }
            public string HostName { get; set; }
            public string HostPort { get; set; }
            public string IEClose { get; set; }
            public string IEHistoryDel { get; set; }
            public string ImgPath { get; set; }
            public string isCertExists { get; set; }
            public string Location { get; set; }
            public string mobilePubKey { get; set; }
            public string Name { get; set; }
            public string newCertFilePassword { get; set; }
            public string Param { get; set; }
            public string password { get; set; }
            public string Path { get; set; }
            public string PortalIP { get; set; }
            public string PortalPort { get; set; }
            public string PortalURL { get; set; }
            public string qrType { get; set; }
            public string RandomKey { get; set; }
            public string selectDisk { get; set; }
            public string SeqNum { get; set; }
            public string siteDomain_userID { get; set; }
            public string storagePubKey { get; set; }
            public string TimerSec { get; set; }
            public string toDriveName { get; set; }
            public string TokenID { get; set; }
            public string Type { get; set; }
            public string Url { get; set; }
            public string UserID { get; set; }
            public string VmIP { get; set; }
            public string VMName { get; set; }
            public string webIDPassword { get; set; }
            public string webPortalURL { get; set; }
            public string scrappingApiURL { get; set; }
            public string WebDomain { get; set; }
            public string globalType { get; set; }
            public string CompanyNo { get; set; }
            public string CompanyCode { get; set; }
            public string isCompanyChange { get; set; }
            public string report { get; set; }
        }
    }
}
