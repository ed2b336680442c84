/*
 * Declares the cdecl callback that receives a raw byte buffer, its length and a context pointer,
 * along with the tuner chip types.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ExtIO_RTLSDR_u8
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
    public unsafe delegate void RtlSdrReadAsyncDelegate(
        byte* buf,
        uint len,
        IntPtr ctx);

    public enum RtlSdrTunerType
    {
        Unknown = 0,
        E4000 = 1,
        FC0012 = 2,
        FC0013 = 3,
        FC2580 = 4,
        R820T = 5,
    }
}
