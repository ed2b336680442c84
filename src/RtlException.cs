/*
 * Exception for device-library failures; ErrorCode holds the native return value when one is given
 * and is null otherwise.
 */
using System;

namespace ExtIO_RTLSDR_u8
{
    public class RtlException : ApplicationException
    {
        public int? ErrorCode { get; private set; }
        public RtlException() { }
        public RtlException(string message) : base(message) { }
        public RtlException(string message, int errorCode) : base(message) { ErrorCode = errorCode; }
        public RtlException(string message, Exception innerException) : base(message, innerException) { }
    }
}
