using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace ExtIO_RTLSDR_u8
{
    /// <summary>
    /// The librtlsdr functions the plug-in calls. A device handle is the library's rtlsdr_dev_t
    /// pointer; frequencies and rates are in Hz, gains in tenths of a dB.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class NativeMethods
    {
        const string LibRtlSdr = "rtlsdr";

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint rtlsdr_get_device_count();

        [DllImport(LibRtlSdr, EntryPoint = "rtlsdr_get_device_name", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr rtlsdr_get_device_name_native(uint index);

        /// <summary>
        /// The library owns the returned text, so it is copied and never freed here.
        /// </summary>
        public static string rtlsdr_get_device_name(uint index)
        {
            return Marshal.PtrToStringAnsi(rtlsdr_get_device_name_native(index));
        }

        [DllImport(LibRtlSdr, EntryPoint = "rtlsdr_get_device_usb_strings", CallingConvention = CallingConvention.Cdecl)]
        static extern int rtlsdr_get_device_usb_strings_native(uint index, StringBuilder manufact, StringBuilder product, StringBuilder serial);

        /// <summary>
        /// The library fills each of the three buffers with up to 256 bytes.
        /// </summary>
        public static int rtlsdr_get_device_usb_strings(uint index, out string product, out string vendor, out string serial)
        {
            var manufactBuffer = new StringBuilder(256);
            var productBuffer = new StringBuilder(256);
            var serialBuffer = new StringBuilder(256);
            int err = rtlsdr_get_device_usb_strings_native(index, manufactBuffer, productBuffer, serialBuffer);
            product = productBuffer.ToString();
            vendor = manufactBuffer.ToString();
            serial = serialBuffer.ToString();
            return err;
        }

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_open(out IntPtr dev, uint index);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_close(IntPtr dev);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_center_freq(IntPtr dev, uint freq);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint rtlsdr_get_center_freq(IntPtr dev);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_freq_correction(IntPtr dev, int ppm);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_get_freq_correction(IntPtr dev);

        /// <summary>
        /// With gains null only the number of gain steps is returned.
        /// </summary>
        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_get_tuner_gains(IntPtr dev, [In, Out] int[] gains);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_tuner_gain(IntPtr dev, int gain);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_get_tuner_gain(IntPtr dev);

        /// <summary>
        /// Mode 0 is automatic gain, 1 manual.
        /// </summary>
        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_tuner_gain_mode(IntPtr dev, int manual);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_sample_rate(IntPtr dev, uint rate);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint rtlsdr_get_sample_rate(IntPtr dev);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_agc_mode(IntPtr dev, int on);

        /// <summary>
        /// 0 disabled, 1 I input, 2 Q input.
        /// </summary>
        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_direct_sampling(IntPtr dev, int on);

        /// <summary>
        /// Returns -2 when the tuner has no offset tuning.
        /// </summary>
        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_offset_tuning(IntPtr dev, int on);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_set_bias_tee(IntPtr dev, int on);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_get_bias_tee(IntPtr dev);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_reset_buffer(IntPtr dev);

        /// <summary>
        /// Blocks, calling cb with each block of bufLen bytes, until rtlsdr_cancel_async.
        /// </summary>
        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_read_async(IntPtr dev, RtlSdrReadAsyncDelegate cb, IntPtr ctx, uint bufNum, uint bufLen);

        [DllImport(LibRtlSdr, CallingConvention = CallingConvention.Cdecl)]
        public static extern int rtlsdr_cancel_async(IntPtr dev);
    }
}
