using System;

namespace PsrApi
{
    public enum PsrApiExceptionCode
    {
        Unauthorized,
        Forbidden,
        ConnectionToServerDown
    }

    /// <summary>
    /// An error of the client library, such as a refused or unreadable server response.
    /// </summary>
    public class PsrApiException : Exception
    {
        public PsrApiException(PsrApiExceptionCode exceptionCode) : this(exceptionCode, exceptionCode.ToString(), null)
        {
        }

        public PsrApiException(PsrApiExceptionCode exceptionCode, string message, Exception innerException) : base(message, innerException)
        {
            ExceptionCode = exceptionCode;
        }

        public PsrApiExceptionCode ExceptionCode { get; }
    }

    /// <summary>
    /// A fault the server reported in its response body.
    /// </summary>
    public class PsrServiceException : Exception
    {
        public PsrServiceException(string message) : base(message)
        {
        }

        public int? ExceptionCode { get; set; }

        public string AdditionalData { get; set; }

        public string FaultCode { get; set; }

        public string FaultNameSpace { get; set; }
    }
}
