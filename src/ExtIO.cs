/*
 * Exposes the entry points the native host calls. Each method takes raw pointers and IntPtr
 * integers, calls the matching ExtIO_Proxy method, and turns its result into the host's numeric
 * convention, mostly 0 for success and -1 for failure or end of list. Every call runs inside
 * ExecSafe, so exceptions are logged and replaced by a fallback result instead of reaching the
 * host. The host's callback, stored by SetCallback, is the only shared state. NotifyWinrad uses it
 * to push sample buffers and change events back, and these are silently dropped until SetCallback
 * has run. Strings cross the boundary as fixed-size ASCII byte buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace ExtIO_RTLSDR_u8
{
    /// <summary>
    /// Event codes sent through the callback's status argument. Their values equal the
    /// WinradHwStatus members for sample-rate change (100), LO change (101), attenuator change
    /// (125), start (107) and stop (108).
    /// </summary>
    public enum WinradEvent
    {
        SRCHANGE = 100,
        LOCHANGE = 101,

        ATTCHANGE = 125,

        START = 107,
        STOP = 108,
    }

    internal class ExtIO
    {
        /// <summary>
        /// Cdecl signature of the host's callback: a count, a status code, an offset and a pointer
        /// to sample data. SuppressUnmanagedCodeSecurity skips the per-call security stack walk on
        /// the sample path.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate void WinradCallBackDelegate(IntPtr cnt, IntPtr status, float IQoffs, void* IQdata);

        /// <summary>
        /// Null until SetCallback runs, so both NotifyWinrad overloads do nothing before then.
        /// </summary>
        static WinradCallBackDelegate _callback;

        /// <summary>
        /// Writes a banner and a blank trace line once, before any member of the class is first
        /// used.
        /// </summary>
        static ExtIO()
        {
            Logger.Trace("ExtIO_RTLSDR# - ExtIO plugin for RTLSDR (c)2019 teldaro");
            Logger.Trace();
        }

        /// <summary>
        /// Event form of the callback: count -1 marks the call as an event, the event code goes in
        /// the status argument, and no data pointer is passed.
        /// </summary>
        public unsafe static void NotifyWinrad(WinradEvent evtId)
        {
            ExecSafe(() => _callback?.Invoke((IntPtr)(-1), (IntPtr)(int)evtId, 0, null));
        }

        /// <summary>
        /// Data form: the count is len and the status is 0, and the pointer is passed straight
        /// through without copying.
        /// </summary>
        public unsafe static void NotifyWinrad(void* data, int len)
        {
            ExecSafe(() => _callback?.Invoke((IntPtr)len, (IntPtr)0, 0, data));
        }

        #region ExtIO API support

        public static void SetCallback(IntPtr myCallBack)
        {
            ExecSafe(() =>
            {
                // Wraps the native function pointer in a managed delegate. A zero pointer makes
                // GetDelegateForFunctionPointer throw; ExecSafe logs it and the previous callback
                // stays.
                _callback = (WinradCallBackDelegate)Marshal.GetDelegateForFunctionPointer(myCallBack, typeof(WinradCallBackDelegate));
            });
        }

        /// <summary>
        /// Writes the hardware type code and 16 bytes each into the name and model buffers. When
        /// the proxy fails, nothing is written and false is returned.
        /// </summary>
        public unsafe static bool InitHW(byte* pName, byte* pModel, IntPtr* pType)
        {
            return ExecSafe(() =>
            {
                Logger.Trace("{0}", nameof(InitHW));

                WinradHwType hwType;
                string name, model;
                if (!ExtIO_Proxy.InitHW(out name, out model, out hwType))
                    return false;

                *pType = (IntPtr)(int)hwType;
                text2ptr(name, pName, 16);
                text2ptr(model, pModel, 16);
                return true;
            }, false);
        }

        public static bool OpenHW()
        {
            return ExecSafe(() =>
            {
                Logger.Trace("{0}", nameof(OpenHW));

                return ExtIO_Proxy.OpenHW();
            }, false);
        }

        public static void CloseHW()
        {
            ExecSafe(() =>
            {
                Logger.Trace("{0}", nameof(CloseHW));

                ExtIO_Proxy.CloseHW();
            });
        }

        public static IntPtr StartHW(IntPtr freq)
        {
            return ExecSafe(() =>
            {
                Logger.Trace("{0}: {1}", nameof(StartHW), freq);

                // ToInt32 followed by a uint cast keeps the bit pattern in the default unchecked
                // context, so a value arriving as int -2147483648 becomes 2147483648 Hz. A 64-bit
                // value outside int range makes ToInt32 throw, and ExecSafe returns -1.
                int packetSize = ExtIO_Proxy.StartHW((uint)freq.ToInt32());
                Logger.Trace("   {0}() = {1}", nameof(StartHW), packetSize);
                // The proxy's buffer length goes back to the host as the block size.
                return (IntPtr)packetSize;
            }, (IntPtr)(-1));
        }

        public static void StopHW()
        {
            ExecSafe(() =>
            {
                Logger.Trace("{0}", nameof(StopHW));

                ExtIO_Proxy.StopHW();
            });
        }

        public static void ShowGUI()
        {
            ExecSafe(() =>
            {
                Logger.Trace("{0}", nameof(ShowGUI));

                ExtIO_Proxy.ShowGUI();
            });
        }

        public static void HideGUI()
        {
            ExecSafe(() =>
            {
                Logger.Trace("{0}", nameof(HideGUI));

                ExtIO_Proxy.HideGUI();
            });
        }

        public static void SwitchGUI()
        {
            ExecSafe(() =>
            {
                Logger.Trace("{0}", nameof(SwitchGUI));

                ExtIO_Proxy.SwitchGUI();
            });
        }

        public static IntPtr GetStatus()
        {
            return ExecSafe(() =>
            {
                WinradHwStatus status = ExtIO_Proxy.GetStatus();
                return (IntPtr)(int)status;
            }, (IntPtr)(-1));
        }

        public static IntPtr SetHWLO(IntPtr freq)
        {
            return ExecSafe(() =>
            {
                Logger.Trace("{0}: {1}", nameof(SetHWLO), freq);

                // Answers 0 only when the view model ends up holding exactly the requested
                // frequency.
                return ExtIO_Proxy.SetHWLO((uint)freq.ToInt32()) ? (IntPtr)0 : (IntPtr)(-1);
            }, (IntPtr)(-1));
        }

        public static IntPtr GetHWLO()
        {
            return ExecSafe(() =>
            {
                uint hwlo = ExtIO_Proxy.GetHWLO();
                Logger.Trace("{0}: {1}", nameof(GetHWLO), hwlo);
                return (IntPtr)hwlo;
            }, IntPtr.Zero);
        }

        public static IntPtr GetHWSR()
        {
            return ExecSafe(() =>
            {
                uint hwsr = ExtIO_Proxy.GetHWSR();
                Logger.Trace("{0}: {1}", nameof(GetHWSR), hwsr);
                return (IntPtr)hwsr;
            }, IntPtr.Zero);
        }

        public static unsafe IntPtr ExtIoGetSrates(IntPtr srate_idx, double* samplerate)
        {
            return ExecSafe(() =>
            {
                int[] values = ExtIO_Proxy.ExtIoGetSrates();
                int i = (int)srate_idx;
                // For example, with rates {250000, 1024000}, index 1 writes 1024000.0 and returns
                // 0, while index 2 returns -1 to end the host's enumeration.
                if (values == null || i < 0 || i >= values.Length)
                    return (IntPtr)(-1);

                *samplerate = values[i];
                return (IntPtr)(0);
            }, (IntPtr)(-1));
        }

        public static IntPtr ExtIoSetSrate(IntPtr srate_idx)
        {
            return ExecSafe(() =>
            {
                Logger.Trace("{0}: {1}", nameof(ExtIoSetSrate), srate_idx);

                if (ExtIO_Proxy.ExtIoSetSrate((int)srate_idx))
                    return (IntPtr)(0);

                return (IntPtr)(-1);
            }, (IntPtr)(-1));
        }

        public static IntPtr ExtIoGetActualSrateIdx()
        {
            return ExecSafe(() =>
            {
                int index = ExtIO_Proxy.ExtIoGetActualSrateIdx();
                Logger.Trace("{0}: {1}", nameof(ExtIoGetActualSrateIdx), index);
                return (IntPtr)index;
            }, (IntPtr)(-1));
        }

        /// <summary>
        /// Returns -1 for an index past the end, which tells the host the list of attenuations
        /// (here the tuner gains in dB) is over.
        /// </summary>
        public static unsafe IntPtr GetAttenuators(IntPtr atten_idx, float* attenuation)
        {
            return ExecSafe(() =>
            {
                float[] values = ExtIO_Proxy.GetAttenuators();
                int i = (int)atten_idx;
                if (values == null || i < 0 || i >= values.Length)
                    return (IntPtr)(-1);

                *attenuation = values[i];
                return (IntPtr)(0);
            }, (IntPtr)(-1));
        }

        public static IntPtr SetAttenuator(IntPtr atten_idx)
        {
            return ExecSafe(() =>
            {
                Logger.Trace("{0}: {1}", nameof(SetAttenuator), atten_idx);

                if (ExtIO_Proxy.SetAttenuator((int)atten_idx))
                    return (IntPtr)(0);

                return (IntPtr)(-1);
            }, (IntPtr)(-1));
        }

        public static IntPtr GetActualAttIdx()
        {
            return ExecSafe(() =>
            {
                int index = ExtIO_Proxy.GetActualAttIdx();
                Logger.Trace("{0}: {1}", nameof(GetActualAttIdx), index);
                return (IntPtr)index;
            }, (IntPtr)(-1));
        }

        /// <summary>
        /// The name buffer receives exactly 16 bytes; -1 past the end ends the host's list.
        /// </summary>
        public static unsafe IntPtr ExtIoGetAGCs(IntPtr agc_idx, byte* text)
        {
            return ExecSafe(() =>
            {
                string[] names = ExtIO_Proxy.ExtIoGetAGCs();
                int i = (int)agc_idx;
                if (names == null || i < 0 || i >= names.Length)
                    return (IntPtr)(-1);

                text2ptr(names[i], text, 16);
                return (IntPtr)(0);
            }, (IntPtr)(-1));
        }

        public static IntPtr ExtIoSetAGC(IntPtr agc_idx)
        {
            return ExecSafe(() =>
            {
                Logger.Trace("{0}: {1}", nameof(ExtIoSetAGC), agc_idx);

                if (ExtIO_Proxy.ExtIoSetAGC((int)agc_idx))
                    return (IntPtr)(0);

                return (IntPtr)(-1);
            }, (IntPtr)(-1));
        }

        public static IntPtr ExtIoGetActualAGCidx()
        {
            return ExecSafe(() =>
            {
                int index = ExtIO_Proxy.ExtIoGetActualAGCidx();
                Logger.Trace("{0}: {1}", nameof(ExtIoGetActualAGCidx), index);
                return (IntPtr)index;
            }, (IntPtr)(-1));
        }

        /// <summary>
        /// Each buffer receives exactly 1024 zero-padded bytes. Past the last setting the proxy
        /// returns false, the buffers are left untouched and -1 is returned.
        /// </summary>
        public static unsafe IntPtr ExtIoGetSetting(IntPtr idx, byte* pDescription, byte* pValue)
        {
            return ExecSafe(() =>
            {
                string description, value;
                if (ExtIO_Proxy.ExtIoGetSetting((int)idx, out description, out value))
                {
                    text2ptr(description, pDescription, 1024);
                    text2ptr(value, pValue, 1024);

                    return (IntPtr)0;
                }
                return (IntPtr)(-1);
            }, (IntPtr)(-1));
        }

        public static unsafe void ExtIoSetSetting(IntPtr idx, byte* pValue)
        {
            ExecSafe(() =>
            {
                // A null pointer becomes a null string, which the proxy treats as a failed parse
                // or as false. Otherwise at most 1024 bytes are read.
                var value = pValue == null ? null : ptr2text(pValue, 1024);
                ExtIO_Proxy.ExtIoSetSetting((int)idx, value);
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Writes exactly bufferLength bytes: the ASCII bytes of text, then zeros. Longer text is
        /// cut to bufferLength with no terminating zero, so the 16-character plugin name fills its
        /// 16-byte buffer completely. Non-ASCII characters become '?', and a null text throws
        /// inside the caller's ExecSafe.
        /// </summary>
        unsafe static void text2ptr(string text, byte* pBuffer, int bufferLength)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(text);
            for (int i = 0; i < bufferLength; i++)
                pBuffer[i] = i < buffer.Length ? buffer[i] : (byte)0;
        }

        /// <summary>
        /// Stops at the first zero byte or after bufferLength bytes, whichever comes first. For
        /// example, the bytes 'A', 'B', 0 decode to AB.
        /// </summary>
        unsafe static string ptr2text(byte* pBuffer, int bufferLength)
        {
            var buffer = new List<byte>();
            for (int i = 0; i < bufferLength; i++)
            {
                if (pBuffer[i] == 0)
                    break;

                buffer.Add(pBuffer[i]);
            }

            return Encoding.ASCII.GetString(buffer.ToArray());
        }

        /// <summary>
        /// Logs any exception instead of letting it unwind into the native caller.
        /// </summary>
        static void ExecSafe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Returns errorResult when the action throws. Callers pass -1, 0 or false as the failure
        /// value the host expects.
        /// </summary>
        static T ExecSafe<T>(Func<T> action, T errorResult)
        {
            try
            {
                return action();
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return errorResult;
            }
        }
        #endregion
    }
}
