/*
 * Drives the settings window through its own controls, as a user would, and checks the effect on
 * ExtIO_Proxy's view model, on Plugin's stored settings and on the events sent to the host. The
 * constructor reaches the private form by reflection. Control finds controls by name. Raise and
 * Type call the protected handlers a click, key or scroll would call. xUnit builds a fresh
 * instance for each test, so Dispose undoes each test's device override, streaming and visible
 * window.
 */
using ExtIO_RTLSDR_u8.RTLHW;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ExtIO_RTLSDR_u8.Tests
{
    /// <summary>
    /// Works the settings window's own controls as a user would and checks the result at the
    /// plug-in and at the host callback.
    /// </summary>
    public class SettingsWindowTests : IDisposable
    {
        readonly Form _form;

        public SettingsWindowTests()
        {
            Plugin.Init();
            // The form lives in a private static field, so it is read by reflection, and only
            // after Plugin.Init has run.
            _form = (Form)typeof(ExtIO_Proxy).GetField("_formSettings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        public void Dispose()
        {
            // Clears the device override that one test sets, so later tests see both stub devices
            // again.
            Environment.SetEnvironmentVariable("RTLSDR_STUB_DEVICES", null);
            if (ExtIO_Proxy.ViewModel != null && ExtIO_Proxy.ViewModel.IsRunning)
                ExtIO.StopHW();
            ExtIO.HideGUI();
        }

        T Control<T>(string name) where T : Control
        {
            // Searches nested containers too; Single throws if the name matches no control or more
            // than one, so a renamed control fails loudly.
            return (T)_form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Raises what a user's action raises, such as OnScroll or OnKeyPress.
        /// </summary>
        static void Raise(Control control, string method, EventArgs e)
        {
            // GetMethod returns null for an unknown name, so a misspelt handler name ends in a
            // NullReferenceException rather than a silent pass.
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Types text into a combo box's edit field. Under Mono a key typed there drops the
        /// list's selection, as typing does on Windows.
        /// </summary>
        static void Type(ComboBox box, string text)
        {
            // textbox_ctrl is Mono's private edit box inside the combo box, so this only works
            // under Mono.
            var edit = (TextBox)typeof(ComboBox).GetField("textbox_ctrl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // The key press comes before the text is set, so the list selection is already dropped
            // when the new text arrives; an empty text throws here at text[0].
            Raise(edit, "OnKeyPress", new KeyPressEventArgs(text[0]));
            edit.Text = text;
        }

        [Fact]
        public void ShowHideSwitch_AndAUserCloseOnlyHides()
        {
            ExtIO.ShowGUI();
            Assert.True(_form.Visible);
            ExtIO.HideGUI();
            Assert.False(_form.Visible);
            ExtIO.SwitchGUI();
            Assert.True(_form.Visible);

            // A user close must leave the form alive, since SwitchGUI shows the same instance
            // again below.
            _form.Close();
            Assert.False(_form.Visible);
            Assert.False(_form.IsDisposed);
            ExtIO.SwitchGUI();
            Assert.True(_form.Visible);
        }

        [Fact]
        public void DeviceList_OpensTheChosenDeviceWithTheCurrentSettings_AndLocksWhileStreaming()
        {
            var devices = Control<ComboBox>("cbxDevice");
            Assert.Equal(new[] { "1: Generic RTL2832U OEM", "2: Generic RTL2832U OEM" }, devices.Items.Cast<string>());
            // The offset box starts disabled and becomes enabled once device 2 is chosen.
            Assert.False(Control<CheckBox>("chkOffset").Enabled);
            ExtIO.ExtIoSetSrate((IntPtr)3);
            ExtIO.SetAttenuator((IntPtr)20);

            // The rate and attenuator set beforehand must carry over to the new device: rate index
            // 3 comes out as 1200000 and the gain table has 14 entries.
            devices.SelectedIndex = 1;
            Assert.Equal(1, ExtIO_Proxy.DeviceIndex);
            Assert.Equal(14, ExtIO_Proxy.ViewModel.GainValues.Length);
            Assert.Equal(1200000u, ExtIO_Proxy.ViewModel.SR);
            Assert.True(Control<CheckBox>("chkOffset").Enabled);

            ExtIO.StartHW((IntPtr)100000000);
            Assert.False(devices.Enabled);
            Assert.False(Control<ComboBox>("cbxBuffer").Enabled);
            ExtIO.StopHW();
            Assert.True(devices.Enabled && Control<ComboBox>("cbxBuffer").Enabled);

            // Device 2 is unplugged: choosing it fails, and choosing device 1 again reopens that.
            devices.SelectedIndex = 0;
            Environment.SetEnvironmentVariable("RTLSDR_STUB_DEVICES", "1");
            devices.SelectedIndex = 1;
            // With only one stub device left, opening device 2 fails and no view model remains.
            Assert.Null(ExtIO_Proxy.ViewModel);
            devices.SelectedIndex = 0;
            Assert.Equal(29, ExtIO_Proxy.ViewModel.GainValues.Length);
        }

        [Fact]
        public void DirectSampling_DisablesTunerAGCAndGain_UntilDisabledAgain()
        {
            var direct = Control<ComboBox>("cbxDirect");
            Assert.Equal(new[] { "Disabled", "I input", "Q input" }, direct.Items.Cast<string>());
            // The slider is left at 5 so that disabling direct sampling can be seen to restore its
            // "7.7 dB" label.
            Control<TrackBar>("trkGain").Value = 5;
            Raise(Control<TrackBar>("trkGain"), "OnScroll", EventArgs.Empty);

            direct.SelectedIndex = 2;
            Assert.Equal(2, ExtIO_Proxy.ViewModel.DirectSamplingMode);
            Assert.Equal("2", Plugin.Setting(3));
            Assert.False(Control<CheckBox>("chkTunerAGC").Enabled || Control<TrackBar>("trkGain").Enabled);
            Assert.Equal("0.0 dB", Control<Label>("lblGainValue").Text);

            direct.SelectedIndex = 0;
            Assert.True(Control<CheckBox>("chkTunerAGC").Enabled && Control<TrackBar>("trkGain").Enabled);
            Assert.Equal("7.7 dB", Control<Label>("lblGainValue").Text);
        }

        [Fact]
        public void SampleRate_FromTheListOrTyped()
        {
            var rate = Control<ComboBox>("cbxRate");
            rate.SelectedIndex = 1;
            Assert.Equal(960000u, ExtIO_Proxy.ViewModel.SR);

            Type(rate, "1200000");
            // A typed rate is committed by Enter.
            Raise(rate, "OnKeyPress", new KeyPressEventArgs('\r'));
            Assert.Equal(1200000u, ExtIO_Proxy.ViewModel.SR);

            Type(rate, "1M");
            Raise(rate, "OnKeyPress", new KeyPressEventArgs('\r'));
            // "1M" is read as 1024 × 1024 = 1048576, and the box is rewritten with that number.
            Assert.Equal(1048576u, ExtIO_Proxy.ViewModel.SR);
            Assert.Equal("1048576", rate.Text);

            Type(rate, "fast");
            // Leaving the box with unparsable text keeps the last good rate and puts its text
            // back.
            Raise(rate, "OnLeave", EventArgs.Empty);
            Assert.Equal(1048576u, ExtIO_Proxy.ViewModel.SR);
            Assert.Equal("1048576", rate.Text);
            // Three accepted rate changes (960000, 1200000, 1048576) give three events, and "fast"
            // adds none.
            Assert.Equal(new[] { 100, 100, 100 }, Plugin.Events);
        }

        [Fact]
        public void BufferSize_IsThePacketSizeOfTheNextStart()
        {
            var buffer = Control<ComboBox>("cbxBuffer");
            buffer.SelectedIndex = Array.IndexOf(FormSettings.buffer_sizes, 16384);
            // StartHW returns the packet size chosen in the buffer list.
            Assert.Equal(16384, (int)ExtIO.StartHW((IntPtr)100000000));
            // The first delivered block is twice the packet size, 16384 × 2 = 32768.
            Assert.Equal(16384 * 2, Plugin.WaitForBlocks(1)[0].Length);
        }

        [Fact]
        public void Checkboxes_AndCorrection_ReachThePlugInAndItsSettings()
        {
            Control<CheckBox>("chkTunerAGC").Checked = true;
            Control<CheckBox>("chkRTLAGC").Checked = true;
            Control<CheckBox>("chkDC").Checked = true;
            Control<NumericUpDown>("numCorrection").Value = -12;
            var model = ExtIO_Proxy.ViewModel;
            Assert.True(model.IsTunerAGC && model.IsRTLAGC && model.IsDcRemove);
            Assert.Equal(-12, model.FreqCorrection);
            // Settings 4, 5, 8 and 10 hold tuner AGC, RTL AGC, DC removal and correction, in that
            // order.
            Assert.Equal(new[] { "1", "1", "1", "-12" }, new[] { 4, 5, 8, 10 }.Select(Plugin.Setting));

            // Device 2's tuner has offset tuning.
            Control<ComboBox>("cbxDevice").SelectedIndex = 1;
            Control<CheckBox>("chkOffset").Checked = true;
            Assert.True(ExtIO_Proxy.ViewModel.IsOffset);
            Assert.Equal("1", Plugin.Setting(6));
        }

        [Fact]
        public void GainSlider_SetsTheGainIndexAndTellsTheHost()
        {
            ExtIO.SetAttenuator((IntPtr)3);
            // A gain change made by the host through SetAttenuator raises no event toward the
            // host.
            Assert.Empty(Plugin.Events);

            var gain = Control<TrackBar>("trkGain");
            gain.Value = 10;
            Raise(gain, "OnScroll", EventArgs.Empty);
            Assert.Equal(10, (int)ExtIO.GetActualAttIdx());
            // Only a slider move by the user raises 125.
            Assert.Contains(125, Plugin.Events);
            Assert.Equal("16.6 dB", Control<Label>("lblGainValue").Text);

            Control<CheckBox>("chkTunerAGC").Checked = true;
            Assert.Equal("AGC", Control<Label>("lblGainValue").Text);
            Assert.False(gain.Enabled);
        }

        [Fact]
        public void ShowLog_ShowsTheLoggedLines_AndHidesAgain()
        {
            var log = Control<CheckBox>("chkLog");
            log.Checked = true;
            // The log window is found by its title among the application's open forms.
            var window = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Log");
            Assert.True(window.Visible);
            Assert.Contains("InitHW", window.Controls[0].Text);
            Assert.Equal("1", Plugin.Setting(9));

            log.Checked = false;
            Assert.False(window.Visible);
            Assert.Equal("0", Plugin.Setting(9));
        }

        [Fact]
        public void BiasTee_TurnsOffWithoutAsking()
        {
            var biasTee = Control<CheckBox>("chkBiasT");
            // The model and the box both start on, so the uncheck below is a real change.
            ExtIO_Proxy.ViewModel.IsBiasT = true;
            biasTee.CheckState = CheckState.Checked;

            biasTee.CheckState = CheckState.Unchecked;
            // The view model reads it back from the dongle.
            Assert.False(ExtIO_Proxy.ViewModel.IsBiasT);
        }
    }
}
