using System;

namespace Galrolor.Quamevel.HometaxPDF
{
    public class SmartaPdfException : Exception
    {
        public int ErrorCode { get; private set; }
        public string ErrorMsg { get; private set; }

        public SmartaPdfException(int code, string message) : base(message)
        {
            ErrorCode = code;
            ErrorMsg = message;
        }
    }
}
