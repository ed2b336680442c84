using ExtIO_RTLSDR_u8;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Host
{
    /// <summary>
    /// Example host: does a receiver program's part, loading the plug-in and calling its entry
    /// points, one command a line from standard input.
    /// </summary>
    internal static unsafe class Program
    {
        /// <summary>
        /// Held in a static field for the whole run, because the function pointer given to the
        /// plug-in is only valid while this delegate is alive.
        /// </summary>
        static Delegate _callback;
        static readonly object _statsLock = new object();
        static int _blocks;
        static int _lastCount;
        static double _meanI;
        static double _meanQ;
        static bool _running;

        /// <summary>
        /// Prints each event at once and only counts data blocks.
        /// </summary>
        static void Callback(IntPtr cnt, IntPtr status, float IQoffs, void* IQdata)
        {
            // A negative count marks an event rather than data; status then carries its code.
            int count = (int)cnt;
            if (count < 0)
            {
                Console.WriteLine("event {0}", (int)status);
                return;
            }

            // Samples arrive as interleaved I/Q floats, so a block of count samples holds 2 *
            // count values. For example, 8192 samples are 16384 floats.
            float* data = (float*)IQdata;
            double sumI = 0, sumQ = 0;
            for (int i = 0; i < count; i++)
            {
                sumI += data[2 * i];
                sumQ += data[2 * i + 1];
            }
            // The stats command reads these on the main thread; the lock keeps the four values of
            // one block together.
            lock (_statsLock)
            {
                _blocks++;
                _lastCount = count;
                // This is double division, so a block of zero samples leaves the means NaN instead
                // of throwing.
                _meanI = sumI / count;
                _meanQ = sumQ / count;
            }
        }

        /// <summary>
        /// The settings window is a Windows Forms form and needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Mono hands back the delegate a pointer was made from, so it must be of ExtIO's type.
            var type = typeof(ExtIO).GetNestedType("WinradCallBackDelegate", BindingFlags.NonPublic);
            _callback = Delegate.CreateDelegate(type, typeof(Program).GetMethod(nameof(Callback), BindingFlags.NonPublic | BindingFlags.Static));
            // Registered before InitHW, so whatever the plug-in reports from then on has a
            // receiver.
            ExtIO.SetCallback(Marshal.GetFunctionPointerForDelegate(_callback));

            byte* name = stackalloc byte[16];
            byte* model = stackalloc byte[16];
            IntPtr hwType;
            if (ExtIO.InitHW(name, model, &hwType))
                Console.WriteLine("InitHW: name {0}, model {1}, type {2}", Text(name, 16), Text(model, 16), hwType);
            else
                Console.WriteLine("InitHW failed");
            Console.WriteLine("OpenHW: {0}", ExtIO.OpenHW());

            // Lines are read on a background thread; this thread makes every call and keeps the
            // settings window working in between.
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            });
            // It is a background thread, so one still blocked in ReadLine does not keep the
            // process alive after quit.
            reader.IsBackground = true;
            reader.Start();

            // IsCompleted turns true only once input has ended and every queued line was taken, so
            // lines sent before end of input still run.
            while (!lines.IsCompleted)
            {
                // The 20 ms wait below bounds how long the window goes without pumping its
                // messages.
                Application.DoEvents();
                string line;
                if (lines.TryTake(out line, 20) && !Run(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
                    break;
            }

            // Streaming is stopped before the device is closed, but only if a start was issued.
            if (_running)
                ExtIO.StopHW();
            ExtIO.CloseHW();
        }

        static string Text(byte* text, int length)
        {
            // This reads all length bytes, so the NULs after the text are trimmed off.
            return Marshal.PtrToStringAnsi((IntPtr)text, length).TrimEnd('\0');
        }

        static IntPtr Arg(string[] args, int index)
        {
            // Bad digits, a missing argument and, in a 32-bit process, a value too large for
            // IntPtr all throw here and land in Run's catch.
            return (IntPtr)long.Parse(args[index]);
        }

        /// <summary>
        /// Runs one command; false for quit.
        /// </summary>
        static bool Run(string[] args)
        {
            if (args.Length == 0)
                return true;
            // Only argument errors are caught below; any other exception ends the host.
            try
            {
                switch (args[0])
                {
                    case "start":
                        // Reset before StartHW rather than after, so no block delivered once
                        // streaming begins is left out of the count.
                        lock (_statsLock)
                            _blocks = 0;
                        Console.WriteLine("StartHW: {0}", ExtIO.StartHW(Arg(args, 1)));
                        _running = true;
                        break;
                    case "stop":
                        ExtIO.StopHW();
                        _running = false;
                        break;
                    case "lo":
                        if (args.Length > 1)
                            Console.WriteLine("SetHWLO: {0}", ExtIO.SetHWLO(Arg(args, 1)));
                        Console.WriteLine("GetHWLO: {0}", ExtIO.GetHWLO());
                        break;
                    case "sr":
                        Console.WriteLine("GetHWSR: {0}", ExtIO.GetHWSR());
                        break;
                    case "srates":
                        double rate;
                        // The plug-in answers nonzero for the first index past its list, which
                        // ends the loop.
                        for (int i = 0; (int)ExtIO.ExtIoGetSrates((IntPtr)i, &rate) == 0; i++)
                            Console.WriteLine("{0}: {1}", i, rate);
                        Console.WriteLine("current: {0}", ExtIO.ExtIoGetActualSrateIdx());
                        break;
                    case "srate":
                        Console.WriteLine("ExtIoSetSrate: {0}", ExtIO.ExtIoSetSrate(Arg(args, 1)));
                        break;
                    case "atts":
                        float attenuation;
                        for (int i = 0; (int)ExtIO.GetAttenuators((IntPtr)i, &attenuation) == 0; i++)
                            Console.WriteLine("{0}: {1} dB", i, attenuation);
                        Console.WriteLine("current: {0}", ExtIO.GetActualAttIdx());
                        break;
                    case "att":
                        Console.WriteLine("SetAttenuator: {0}", ExtIO.SetAttenuator(Arg(args, 1)));
                        break;
                    case "agcs":
                        byte* agc = stackalloc byte[16];
                        for (int i = 0; (int)ExtIO.ExtIoGetAGCs((IntPtr)i, agc) == 0; i++)
                            Console.WriteLine("{0}: {1}", i, Text(agc, 16));
                        Console.WriteLine("current: {0}", ExtIO.ExtIoGetActualAGCidx());
                        break;
                    case "agc":
                        Console.WriteLine("ExtIoSetAGC: {0}", ExtIO.ExtIoSetAGC(Arg(args, 1)));
                        break;
                    case "settings":
                        byte* description = stackalloc byte[1024];
                        byte* value = stackalloc byte[1024];
                        for (int i = 0; (int)ExtIO.ExtIoGetSetting((IntPtr)i, description, value) == 0; i++)
                            Console.WriteLine("{0} {1} {2}", i, Text(description, 1024), Text(value, 1024));
                        break;
                    case "set":
                        // The plug-in gets a NUL-terminated ASCII string. Since lines are split at
                        // spaces, a value cannot contain one.
                        fixed (byte* text = Encoding.ASCII.GetBytes(args[2] + "\0"))
                            ExtIO.ExtIoSetSetting(Arg(args, 1), text);
                        break;
                    case "gui":
                        // Any word other than show or hide toggles the window.
                        if (args[1] == "show")
                            ExtIO.ShowGUI();
                        else if (args[1] == "hide")
                            ExtIO.HideGUI();
                        else
                            ExtIO.SwitchGUI();
                        break;
                    case "status":
                        Console.WriteLine("GetStatus: {0}", ExtIO.GetStatus());
                        break;
                    case "stats":
                        lock (_statsLock)
                            Console.WriteLine("blocks {0}, samples {1}, mean I {2:F4}, mean Q {3:F4}", _blocks, _lastCount, _meanI, _meanQ);
                        break;
                    case "quit":
                        return false;
                    default:
                        Console.WriteLine("unknown command: {0}", args[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.WriteLine("{0}: missing or bad argument", args[0]);
            }
            return true;
        }
    }
}
