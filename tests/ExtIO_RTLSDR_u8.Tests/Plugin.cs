using ExtIO_RTLSDR_u8;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace ExtIO_RTLSDR_u8.Tests
{
    /// <summary>
    /// Does the host's part: hands ExtIO a callback and calls InitHW, and records what reaches the
    /// callback.
    /// </summary>
    internal static unsafe class Plugin
    {
        public static readonly List<int> Events = new List<int>();
        public static readonly List<float[]> Blocks = new List<float[]>();
        static Delegate _callback;

        static void Callback(IntPtr cnt, IntPtr status, float IQoffs, void* IQdata)
        {
            lock (Events)
            {
                if ((int)cnt < 0)
                {
                    Events.Add((int)status);
                    return;
                }
                var block = new float[(int)cnt * 2];
                Marshal.Copy((IntPtr)IQdata, block, 0, block.Length);
                Blocks.Add(block);
            }
        }

        /// <summary>
        /// Starts the plug-in as a newly started host would, with the stand-in reporting the given
        /// number of dongles; the saved settings go back to their defaults unless kept.
        /// </summary>
        public static bool Init(int devices = 2, bool keepSettings = false)
        {
            Environment.SetEnvironmentVariable("RTLSDR_STUB_DEVICES", devices.ToString());
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // A host calls InitHW once; forgetting the open device lets InitHW open it again.
            typeof(ExtIO_Proxy).GetField("_deviceIndex", flags).SetValue(null, -1);
            if (!keepSettings)
            {
                var settings = typeof(ExtIO_Proxy).GetField("_settings", flags).GetValue(null);
                foreach (var field in typeof(ExtIO_Settings).GetFields())
                    field.SetValue(settings, field.GetValue(new ExtIO_Settings()));
            }

            // Mono hands back the delegate a pointer was made from, so it must be of ExtIO's type.
            var type = typeof(ExtIO).GetNestedType("WinradCallBackDelegate", BindingFlags.NonPublic);
            _callback = Delegate.CreateDelegate(type, typeof(Plugin).GetMethod(nameof(Callback), flags));
            ExtIO.SetCallback(Marshal.GetFunctionPointerForDelegate(_callback));

            byte* name = stackalloc byte[16];
            byte* model = stackalloc byte[16];
            IntPtr hwType;
            bool result = ExtIO.InitHW(name, model, &hwType);
            Name = Marshal.PtrToStringAnsi((IntPtr)name, 16).TrimEnd('\0');
            Model = Marshal.PtrToStringAnsi((IntPtr)model, 16).TrimEnd('\0');
            HwType = (int)hwType;
            Clear();
            return result;
        }

        public static string Name { get; private set; }
        public static string Model { get; private set; }
        public static int HwType { get; private set; }

        public static void Clear()
        {
            lock (Events)
            {
                Events.Clear();
                Blocks.Clear();
            }
        }

        /// <summary>
        /// Waits until at least count blocks have come, and returns them.
        /// </summary>
        public static float[][] WaitForBlocks(int count)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                lock (Events)
                {
                    if (Blocks.Count >= count || watch.Elapsed > TimeSpan.FromSeconds(10))
                        return Blocks.ToArray();
                }
                Thread.Sleep(10);
            }
        }

        public static string Setting(int index)
        {
            string description, value;
            ExtIO_Proxy.ExtIoGetSetting(index, out description, out value);
            return value;
        }

        public static void SetSetting(int index, string value)
        {
            byte[] text = System.Text.Encoding.ASCII.GetBytes(value + "\0");
            fixed (byte* pText = text)
                ExtIO.ExtIoSetSetting((IntPtr)index, pText);
        }
    }
}
