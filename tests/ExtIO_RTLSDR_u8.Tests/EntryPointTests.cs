using ExtIO_RTLSDR_u8;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace ExtIO_RTLSDR_u8.Tests
{
    /// <summary>
    /// The entry points as the host calls them, against the stand-in dongle.
    /// </summary>
    public unsafe class EntryPointTests : IDisposable
    {
        /// <summary>
        /// The plug-in's state is static and shared by every test, so a test that fails mid-stream
        /// must not leave it running for the next.
        /// </summary>
        public void Dispose()
        {
            if (ExtIO_Proxy.ViewModel != null && ExtIO_Proxy.ViewModel.IsRunning)
                ExtIO.StopHW();
        }

        /// <summary>
        /// Even indices hold I, and the sum is divided by the number of pairs. For example, 16384
        /// floats give 8192.
        /// </summary>
        static double MeanI(float[] block)
        {
            double sum = 0;
            for (int i = 0; i < block.Length; i += 2)
                sum += block[i];
            return sum / (block.Length / 2);
        }

        [Fact]
        public void InitHW_IdentifiesThePlugInAndOpensDevice0()
        {
            Assert.True(Plugin.Init());
            Assert.Equal("ExtIO_RTLSDR_u8#", Plugin.Name);
            Assert.Equal("MODEL", Plugin.Model);
            Assert.Equal(7, Plugin.HwType);
            Assert.Equal(0, ExtIO_Proxy.DeviceIndex);
            // Device 0 lists 29 gain values; the attenuator test below uses 28 as the last valid
            // index.
            Assert.Equal(29, ExtIO_Proxy.ViewModel.GainValues.Length);
            Assert.True(ExtIO.OpenHW());
            Assert.Equal(0, (int)ExtIO.GetStatus());
        }

        [Fact]
        public void InitHW_WithoutDongle_ReturnsFalse()
        {
            // With no dongle present, InitHW fails and no view model is made.
            Assert.False(Plugin.Init(devices: 0));
            Assert.Null(ExtIO_Proxy.ViewModel);
        }

        [Fact]
        public void StartHW_SendsBlocksOfThePacketSizeConvertedByTheTable()
        {
            Plugin.Init();
            // StartHW returns the packet size, the number of I/Q pairs in each block.
            Assert.Equal(8192, (int)ExtIO.StartHW((IntPtr)90000000));
            Assert.Equal(90000000, (int)ExtIO.GetHWLO());
            var blocks = Plugin.WaitForBlocks(3);
            ExtIO.StopHW();

            Assert.True(blocks.Length >= 3);
            foreach (var block in blocks)
            {
                Assert.Equal(8192 * 2, block.Length);
                // Each value is (byte - 127) / 128 for a byte of the stand-in.
                Assert.All(block, v => Assert.Equal(Math.Round(v * 128) / 128, v, 6));
                // This inverts the conversion: byte 0 gives -127/128 and byte 255 gives 1, so
                // every value maps back into 0..255.
                Assert.All(block, v => Assert.InRange(v * 128 + 127, 0, 255));
            }
            // The raw stream carries a small positive offset in I, which the DC-removal test needs
            // to see shrink.
            Assert.InRange(MeanI(blocks[0]), 0.02, 0.05);
            Assert.False(ExtIO_Proxy.ViewModel.IsRunning);
        }

        [Fact]
        public void RemoveDc_TakesTheOffsetOutOfTheStream()
        {
            Plugin.Init();
            Plugin.SetSetting(8, "1");
            ExtIO.StartHW((IntPtr)100000000);
            // 150 blocks give the removal time to settle. The last block's mean must fall below a
            // tenth of the first's.
            var blocks = Plugin.WaitForBlocks(150);
            ExtIO.StopHW();

            Assert.True(Math.Abs(MeanI(blocks.Last())) < Math.Abs(MeanI(blocks[0])) / 10);
        }

        [Fact]
        public void SetHWLO_TunesOrReportsARefusedFrequency()
        {
            Plugin.Init();
            Assert.Equal(0, (int)ExtIO.SetHWLO((IntPtr)433920000));
            Assert.Equal(433920000, (int)ExtIO.GetHWLO());

            // A frequency the tuner refuses returns -1 and leaves the LO unchanged.
            Assert.Equal(-1, (int)ExtIO.SetHWLO((IntPtr)10000000));
            Assert.Equal(433920000, (int)ExtIO.GetHWLO());
        }

        [Fact]
        public void SampleRates_ListSetAndReadBack()
        {
            Plugin.Init();
            var rates = Enumerable.Range(0, 10).Select(i =>
            {
                double rate = 0;
                return (int)ExtIO.ExtIoGetSrates((IntPtr)i, &rate) == 0 ? rate : -1;
            }).ToArray();
            // There are nine rates. Index 9 is past the end, and -1 here marks that the call
            // failed.
            Assert.Equal(new double[] { 250000, 960000, 1028571, 1200000, 1440000, 1800000, 2400000, 2880000, 3200000, -1 }, rates);

            Assert.Equal(0, (int)ExtIO.ExtIoSetSrate((IntPtr)3));
            Assert.Equal(3, (int)ExtIO.ExtIoGetActualSrateIdx());
            Assert.Equal(1200000, (int)ExtIO.GetHWSR());
            Assert.Equal(-1, (int)ExtIO.ExtIoSetSrate((IntPtr)9));
            Assert.Equal(3, (int)ExtIO.ExtIoGetActualSrateIdx());
        }

        [Fact]
        public void Settings_RoundTripAndReachTheNextOpenedDevice()
        {
            Plugin.Init();
            byte* description = stackalloc byte[1024];
            byte* value = stackalloc byte[1024];
            var names = Enumerable.Range(0, 11).Select(i =>
            {
                Assert.Equal(0, (int)ExtIO.ExtIoGetSetting((IntPtr)i, description, value));
                return Marshal.PtrToStringAnsi((IntPtr)description);
            }).ToArray();
            Assert.Equal(new[] { "SampleRate", "BufferLength", "HWLO", "DirectSampling", "TunerAGC", "RTLAGC",
                "OffsetTunung", "GainIndex", "DcRemove", "ShowLog", "FreqCorrection" }, names);
            Assert.Equal(-1, (int)ExtIO.ExtIoGetSetting((IntPtr)11, description, value));

            var saved = new[] { "1200000", "16384", "145000000", "0", "1", "1", "0", "7", "1", "0", "-5" };
            for (int i = 0; i < saved.Length; i++)
                Plugin.SetSetting(i, saved[i]);
            // Neither a rate that is no number nor a buffer length of 100 is stored; the read-back
            // below still expects the saved values.
            Plugin.SetSetting(0, "fast");
            Plugin.SetSetting(1, "100");

            // keepSettings carries the stored settings into the newly opened device.
            Plugin.Init(keepSettings: true);
            Assert.Equal(saved, Enumerable.Range(0, 11).Select(Plugin.Setting).ToArray());
            var model = ExtIO_Proxy.ViewModel;
            Assert.Equal(1200000u, model.SR);
            Assert.Equal(16384u, model.BufferLength);
            Assert.Equal(145000000u, model.LO);
            Assert.True(model.IsTunerAGC && model.IsRTLAGC && model.IsDcRemove);
            Assert.Equal(7, model.GainIndex);
            Assert.Equal(-5, model.FreqCorrection);
        }

        [Fact]
        public void Notifications_ReachTheHostUnlessTheHostAskedForTheChange()
        {
            Plugin.Init();
            ExtIO.SetHWLO((IntPtr)120000000);
            ExtIO.ExtIoSetSrate((IntPtr)1);
            ExtIO.SetAttenuator((IntPtr)4);
            // Changes the host asked for raise no event.
            Assert.Empty(Plugin.Events);

            Plugin.SetSetting(2, "90000000");
            Plugin.SetSetting(0, "2880000");
            Plugin.SetSetting(7, "5");
            // Distinct is used because one change may report more than once. The codes keep the
            // order of the changes: LO, rate, gain.
            Assert.Equal(new[] { 101, 100, 125 }, Plugin.Events.Distinct());
        }

        [Fact]
        public void Attenuators_ListSetAndReadBack()
        {
            Plugin.Init();
            float gain = 0;
            // Index 28 is the last of device 0's 29 gain values.
            Assert.Equal(0, (int)ExtIO.GetAttenuators((IntPtr)28, &gain));
            Assert.Equal(49.6f, gain);
            Assert.Equal(-1, (int)ExtIO.GetAttenuators((IntPtr)29, &gain));

            Assert.Equal(0, (int)ExtIO.SetAttenuator((IntPtr)10));
            Assert.Equal(10, (int)ExtIO.GetActualAttIdx());
            Assert.Equal(-1, (int)ExtIO.SetAttenuator((IntPtr)29));
            Assert.Equal(10, (int)ExtIO.GetActualAttIdx());
        }

        [Fact]
        public void AGCs_ListSetAndReadBack()
        {
            Plugin.Init();
            byte* text = stackalloc byte[16];
            Assert.Equal(0, (int)ExtIO.ExtIoGetAGCs((IntPtr)3, text));
            Assert.Equal("RTL+Tuner AGC", Marshal.PtrToStringAnsi((IntPtr)text));
            Assert.Equal(-1, (int)ExtIO.ExtIoGetAGCs((IntPtr)4, text));

            Assert.Equal(0, (int)ExtIO.ExtIoSetAGC((IntPtr)2));
            Assert.Equal(2, (int)ExtIO.ExtIoGetActualAGCidx());
            Assert.Equal(-1, (int)ExtIO.ExtIoSetAGC((IntPtr)4));
            Assert.Equal(2, (int)ExtIO.ExtIoGetActualAGCidx());
        }
    }
}
