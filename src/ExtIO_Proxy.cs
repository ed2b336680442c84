/*
 * Adapts the host's calls to a single RtlViewModel and keeps an ExtIO_Settings object in step with
 * it. InitHW must run first: it creates the settings form and opens device 0 through the
 * DeviceIndex setter, and most other methods use ViewModel without checking it for null. State
 * flows both ways: host calls set view-model properties, and each handled property change is
 * copied back into _settings and, for most properties, reported to the host through
 * ExtIO.NotifyWinrad. While the host itself sets LO, sample rate or gain, that property's name
 * sits in _disableNotify so the change is not echoed back.
 */
using ExtIO_RTLSDR_u8.RTLHW;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ExtIO_RTLSDR_u8
{
    public class ExtIO_Proxy
    {
        [DllImport("user32")]
        static extern int MessageBox(IntPtr hWnd, string text, string caption, int options);

        /// <summary>
        /// Win32 MessageBox flags, combined in the DeviceIndex setter to show a topmost,
        /// system-modal OK box with an exclamation icon.
        /// </summary>
        const int MB_ICONEXCLAMATION = 48;
        const int MB_OK = 0;
        const int MB_TOPMOST = 0x00040000;
        const int MB_SYSTEMMODAL = 0x00001000;

        /// <summary>
        /// Created in InitHW. The DeviceIndex setter calls Init on it, so it must exist before a
        /// device is opened.
        /// </summary>
        static FormSettings _formSettings;
        static RtlViewModel _viewModel;
        /// <summary>
        /// Stays -1 while no device is open.
        /// </summary>
        static int _deviceIndex = -1;
        /// <summary>
        /// Holds names of view-model properties whose changes are not reported to the host. A name
        /// is present only while the host's own set call is running.
        /// </summary>
        static HashSet<string> _disableNotify = new HashSet<string>();

        /// <summary>
        /// AGC mode names offered to the host. The selected index is only recorded in _agcIndex;
        /// nothing here sends it to the device.
        /// </summary>
        static readonly string[] _agcs = new[] { "None", "Tuner AGC", "RTL AGC", "RTL+Tuner AGC" };
        static int _agcIndex = 0;

        /// <summary>
        /// Outlives device changes. It is copied into each newly opened view model and backs the
        /// host's numbered settings.
        /// </summary>
        static readonly ExtIO_Settings _settings = new ExtIO_Settings();

        /// <summary>
        /// Runs before any member is first used, and so before InitHW creates FormSettings.
        /// SetCompatibleTextRenderingDefault must be called before the first window is created.
        /// </summary>
        static ExtIO_Proxy()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        public static RtlViewModel ViewModel
        {
            get => _viewModel;
        }

        /// <summary>
        /// Setting a new index closes the current device first, so if opening the new one fails,
        /// ViewModel stays null and the index is -1.
        /// </summary>
        public static unsafe int DeviceIndex
        {
            get => _deviceIndex;
            set
            {
                if (_deviceIndex == value)
                    return;

                if (_viewModel != null)
                {
                    // Handlers are detached before Dispose so a disposed model can no longer reach
                    // the host or overwrite _settings.
                    _viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
                    _viewModel.ReadAsync -= ViewModel_OnReadAsync;
                    _viewModel.Dispose();
                    _viewModel = null;
                    // Reset here so that a failed open below leaves the index at -1 rather than at
                    // the old device's index.
                    _deviceIndex = -1;
                }
                try
                {
                    _viewModel = new RtlViewModel(value);
                    _deviceIndex = value;

                    // Restored before the handlers are attached, so this replay neither writes
                    // back into _settings nor sends notifications to the host.
                    _viewModel.LO = _settings.LO;
                    _viewModel.SR = _settings.SR;
                    _viewModel.BufferLength = _settings.BufferLength;
                    _viewModel.DirectSamplingMode = _settings.DirectSamplingMode;
                    _viewModel.IsRTLAGC = _settings.IsRTLAGC;
                    _viewModel.IsTunerAGC = _settings.IsTunerAGC;
                    _viewModel.IsOffset = _settings.IsOffset;
                    _viewModel.IsDcRemove = _settings.IsDcRemove;
                    _viewModel.GainIndex = _settings.GainIndex;
                    _viewModel.FreqCorrection = _settings.FreqCorrection;

                    _viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
                    _viewModel.ReadAsync += ViewModel_OnReadAsync;
                    // Lets the form pick up the new view model. This requires _formSettings, which
                    // InitHW creates.
                    _formSettings.Init();
                }
                catch (RtlException e)
                {
                    Logger.Error(e);
                    MessageBox(IntPtr.Zero, "Cannot open RTLSDR device", "ERROR", MB_SYSTEMMODAL | MB_OK | MB_TOPMOST | MB_ICONEXCLAMATION);
                }
            }
        }

        /// <summary>
        /// Passes each float buffer from the view model straight to the host callback, with
        /// sampleCount as the callback's count.
        /// </summary>
        unsafe static void ViewModel_OnReadAsync(float* pBuffer, int sampleCount)
        {
            ExtIO.NotifyWinrad(pBuffer, sampleCount);
        }

        /// <summary>
        /// Copies the changed property into _settings so ExtIoGetSetting reports current values,
        /// then raises the matching host event. The _disableNotify checks work only because
        /// PropertyChanged fires inside the property setter, while the name is still in the set.
        /// </summary>
        static void ViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.LO))
            {
                _settings.LO = ViewModel.LO;
                if (!_disableNotify.Contains(nameof(ViewModel.LO)))
                    ExtIO.NotifyWinrad(WinradEvent.LOCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.SR))
            {
                _settings.SR = ViewModel.SR;
                if (!_disableNotify.Contains(nameof(ViewModel.SR)))
                    ExtIO.NotifyWinrad(WinradEvent.SRCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.BufferLength))
            {
                // Buffer length and DC removal are stored but not reported to the host.
                _settings.BufferLength = ViewModel.BufferLength;
            }
            else if (e.PropertyName == nameof(ViewModel.DirectSamplingMode))
            {
                // Direct sampling and offset tuning are reported as LOCHANGE, and _disableNotify
                // never suppresses them.
                _settings.DirectSamplingMode = ViewModel.DirectSamplingMode;
                ExtIO.NotifyWinrad(WinradEvent.LOCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.IsRTLAGC))
            {
                _settings.IsRTLAGC = ViewModel.IsRTLAGC;
                ExtIO.NotifyWinrad(WinradEvent.ATTCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.IsTunerAGC))
            {
                _settings.IsTunerAGC = ViewModel.IsTunerAGC;
                ExtIO.NotifyWinrad(WinradEvent.ATTCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.IsOffset))
            {
                _settings.IsOffset = ViewModel.IsOffset;
                ExtIO.NotifyWinrad(WinradEvent.LOCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.IsDcRemove))
            {
                _settings.IsDcRemove = ViewModel.IsDcRemove;
            }
            else if (e.PropertyName == nameof(ViewModel.GainIndex))
            {
                _settings.GainIndex = ViewModel.GainIndex;
                if (!_disableNotify.Contains(nameof(ViewModel.GainIndex)))
                    ExtIO.NotifyWinrad(WinradEvent.ATTCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.FreqCorrection))
            {
                _settings.FreqCorrection = ViewModel.FreqCorrection;
                if (!_disableNotify.Contains(nameof(ViewModel.GainIndex)))
                    ExtIO.NotifyWinrad(WinradEvent.ATTCHANGE);
            }
            else if (e.PropertyName == nameof(ViewModel.IsRunning))
            {
                // Running state only updates the form and is not stored in _settings.
                _formSettings.NotifyIsRunning(ViewModel.IsRunning);
            }
        }

        /// <summary>
        /// The name and model are written into 16-byte host buffers. FLOAT tells the host to expect
        /// float samples, the format ReadAsync delivers. The form is created before DeviceIndex is
        /// set because the setter calls its Init. Returns false when device 0 cannot be opened.
        /// </summary>
        public static bool InitHW(out string name, out string model, out WinradHwType type)
        {
            name = "ExtIO_RTLSDR_u8#";
            model = "MODEL";
            type = WinradHwType.EXTIO_HWTYPE_FLOAT;
            _formSettings = new FormSettings();

            DeviceIndex = 0;
            return ViewModel != null;
        }

        /// <summary>
        /// The device is already open after InitHW, so this only reports success. CloseHW likewise
        /// leaves the device open.
        /// </summary>
        public static bool OpenHW()
        {
            return true;
        }

        public static void CloseHW()
        {
        }

        /// <summary>
        /// Tunes to the host's frequency before streaming starts. LO is not in _disableNotify here,
        /// so a real change still raises LOCHANGE. The returned buffer length is what ExtIO.StartHW
        /// hands back as the block size.
        /// </summary>
        public static int StartHW(uint freq)
        {
            ViewModel.LO = freq;
            ViewModel.Start();

            return (int)ViewModel.BufferLength;
        }

        public static void StopHW()
        {
            ViewModel.Stop();
        }

        public static void ShowGUI()
        {
            _formSettings.Show();
            _formSettings.BringToFront();
        }

        public static void HideGUI()
        {
            _formSettings.Hide();
        }

        public static void SwitchGUI()
        {
            if (_formSettings.Visible)
                HideGUI();
            else
                ShowGUI();
        }

        public static WinradHwStatus GetStatus()
        {
            return WinradHwStatus.extHw_Disconnected;
        }

        /// <summary>
        /// Adds LO to _disableNotify so the change is not echoed to the host, and the finally
        /// removes it even if the setter throws. Returns true only if the model holds exactly freq
        /// afterwards; otherwise ExtIO.SetHWLO answers -1.
        /// </summary>
        public static bool SetHWLO(uint freq)
        {
            _disableNotify.Add(nameof(ViewModel.LO));
            try
            {
                ViewModel.LO = freq;
            }
            finally
            {
                _disableNotify.Remove(nameof(ViewModel.LO));
            }
            return ViewModel.LO == freq;
        }

        public static uint GetHWLO()
        {
            return ViewModel.LO;
        }

        public static uint GetHWSR()
        {
            return ViewModel.SR;
        }

        public static int[] ExtIoGetSrates()
        {
            return ViewModel.SampleRateValues;
        }

        /// <summary>
        /// Follows the SetHWLO pattern. The suppressed name is SR, not SampleRateIndex, because
        /// only SR changes are reported in ViewModel_OnPropertyChanged.
        /// </summary>
        public static bool ExtIoSetSrate(int index)
        {
            _disableNotify.Add(nameof(ViewModel.SR));
            try
            {
                ViewModel.SampleRateIndex = index;
            }
            finally
            {
                _disableNotify.Remove(nameof(ViewModel.SR));
            }
            return ViewModel.SampleRateIndex == index;
        }

        public static int ExtIoGetActualSrateIdx()
        {
            return ViewModel.SampleRateIndex;
        }

        public static float[] GetAttenuators()
        {
            return ViewModel.GainValues;
        }

        /// <summary>
        /// Follows the same pattern, so a successful host-driven gain change is not echoed back as
        /// ATTCHANGE.
        /// </summary>
        public static bool SetAttenuator(int index)
        {
            _disableNotify.Add(nameof(ViewModel.GainIndex));
            try
            {
                ViewModel.GainIndex = index;
            }
            finally
            {
                _disableNotify.Remove(nameof(ViewModel.GainIndex));
            }
            return ViewModel.GainIndex == index;
        }

        public static int GetActualAttIdx()
        {
            return ViewModel.GainIndex;
        }

        public static string[] ExtIoGetAGCs()
        {
            return _agcs;
        }

        /// <summary>
        /// Accepts 0 to 3, the positions in _agcs. Any other index returns false, which ExtIO turns
        /// into -1.
        /// </summary>
        public static bool ExtIoSetAGC(int index)
        {
            if (index < 0 || index >= _agcs.Length)
                return false;
            _agcIndex = index;
            return true;
        }

        public static int ExtIoGetActualAGCidx()
        {
            return _agcIndex;
        }

        /// <summary>
        /// The slot numbers must match the cases in ExtIoSetSetting. Values come from _settings,
        /// not the device; numbers use the invariant culture and flags are 1 or 0, which is exactly
        /// what ExtIoSetSetting parses. Index 11 and above return false, which ends the host's
        /// enumeration.
        /// </summary>
        public static bool ExtIoGetSetting(int index, out string descr, out string value)
        {
            switch (index)
            {
                case 0:
                    descr = "SampleRate";
                    value = _settings.SR.ToString(CultureInfo.InvariantCulture);
                    return true;
                case 1:
                    descr = "BufferLength";
                    value = _settings.BufferLength.ToString(CultureInfo.InvariantCulture);
                    return true;
                case 2:
                    descr = "HWLO";
                    value = _settings.LO.ToString(CultureInfo.InvariantCulture);
                    return true;
                case 3:
                    descr = "DirectSampling";
                    value = _settings.DirectSamplingMode.ToString(CultureInfo.InvariantCulture);
                    return true;
                case 4:
                    descr = "TunerAGC";
                    value = _settings.IsTunerAGC ? "1" : "0";
                    return true;
                case 5:
                    descr = "RTLAGC";
                    value = _settings.IsRTLAGC ? "1" : "0";
                    return true;
                case 6:
                    descr = "OffsetTunung";
                    value = _settings.IsOffset ? "1" : "0";
                    return true;
                case 7:
                    descr = "GainIndex";
                    value = _settings.GainIndex.ToString(CultureInfo.InvariantCulture);
                    return true;
                case 8:
                    descr = "DcRemove";
                    value = _settings.IsDcRemove ? "1" : "0";
                    return true;
                case 9:
                    descr = "ShowLog";
                    value = Logger.IsVisible ? "1" : "0";
                    return true;
                case 10:
                    descr = "FreqCorrection";
                    value = _settings.FreqCorrection.ToString(CultureInfo.InvariantCulture);
                    return true;
                default:
                    descr = null;
                    value = null;
                    return false;
            }
        }

        /// <summary>
        /// Restores one slot from text. NumberStyles.None rejects signs, spaces and separators, so
        /// +1024 or a padded 1024 leaves the setting unchanged, and out-of-range values are dropped
        /// silently. Flags are true only for exactly 1, so null or any other text turns them off.
        /// Without an open device only _settings changes; the DeviceIndex setter later copies it
        /// into the next view model.
        /// </summary>
        public static void ExtIoSetSetting(int index, string txtValue)
        {
            switch (index)
            {
                case 0:
                    uint sr;
                    // Accepts a sample rate from 500 to 16000000: 2048000 is kept, 20000000 is
                    // ignored. With a device open, setting ViewModel.SR fires PropertyChanged,
                    // which writes _settings again and sends SRCHANGE to the host.
                    if (uint.TryParse(txtValue, NumberStyles.None, CultureInfo.InvariantCulture, out sr) && sr <= 16000000 && sr >= 500)
                    {
                        _settings.SR = sr;
                        if (ViewModel != null)
                            ViewModel.SR = _settings.SR;
                    }
                    break;
                case 1:
                    uint bl;
                    // Accepts a buffer length from 512 to 1048576.
                    if (uint.TryParse(txtValue, NumberStyles.None, CultureInfo.InvariantCulture, out bl) && bl <= 1024 * 1024 && bl >= 512)
                    {
                        _settings.BufferLength = bl;
                        if (ViewModel != null)
                            ViewModel.BufferLength = _settings.BufferLength;
                    }
                    break;
                case 2:
                    uint lo;
                    // Accepts an LO up to 4000000000, which still fits in uint.
                    if (uint.TryParse(txtValue, NumberStyles.None, CultureInfo.InvariantCulture, out lo) && lo >= 0 && lo <= 4000000000)
                    {
                        _settings.LO = lo;
                        if (ViewModel != null)
                            ViewModel.LO = _settings.LO;
                    }
                    break;
                case 3:
                    int dsm;
                    // Accepts a direct sampling mode of 0, 1 or 2.
                    if (int.TryParse(txtValue, NumberStyles.None, CultureInfo.InvariantCulture, out dsm) && dsm >= 0 && dsm <= 2)
                    {
                        _settings.DirectSamplingMode = dsm;
                        if (ViewModel != null)
                            ViewModel.DirectSamplingMode = _settings.DirectSamplingMode;
                    }
                    break;
                case 4:
                    _settings.IsTunerAGC = txtValue == "1";
                    if (ViewModel != null)
                        ViewModel.IsTunerAGC = _settings.IsTunerAGC;
                    break;
                case 5:
                    _settings.IsRTLAGC = txtValue == "1";
                    if (ViewModel != null)
                        ViewModel.IsRTLAGC = _settings.IsRTLAGC;
                    break;
                case 6:
                    _settings.IsOffset = txtValue == "1";
                    if (ViewModel != null)
                        ViewModel.IsOffset = _settings.IsOffset;
                    break;
                case 7:
                    int gi;
                    // Only the lower bound is checked here; any upper limit on the gain index is
                    // left to the view model.
                    if (int.TryParse(txtValue, NumberStyles.None, CultureInfo.InvariantCulture, out gi) && gi >= 0)
                    {
                        _settings.GainIndex = gi;
                        if (ViewModel != null)
                            ViewModel.GainIndex = _settings.GainIndex;
                    }
                    break;
                case 8:
                    _settings.IsDcRemove = txtValue == "1";
                    if (ViewModel != null)
                        ViewModel.IsDcRemove = _settings.IsDcRemove;
                    break;
                case 9:
                    // Log visibility lives in Logger, not in _settings, and does not depend on an
                    // open device.
                    Logger.IsVisible = txtValue == "1";
                    break;
                case 10:
                    int fc;
                    // A leading sign is allowed, so negative corrections are restored too.
                    if (int.TryParse(txtValue, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out fc) && fc >= -100000 && fc <= 100000)
                    {
                        _settings.FreqCorrection = fc;
                        if (ViewModel != null)
                            ViewModel.FreqCorrection = _settings.FreqCorrection;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Lists attached devices through librtlsdr, one entry for each index from 0 to count-1,
        /// with the device name and its USB product, vendor and serial strings. With no devices it
        /// returns an empty array.
        /// </summary>
        public static IEnumerable<RtlDeviceInfo> EnumDevices()
        {
            uint deviceCount = NativeMethods.rtlsdr_get_device_count();
            var result = new RtlDeviceInfo[deviceCount];

            for (int i = 0; i < deviceCount; i++)
            {
                string name = NativeMethods.rtlsdr_get_device_name((uint)i);
                NativeMethods.rtlsdr_get_device_usb_strings((uint)i, out var product, out var vendor, out var serial);
                result[i] = new RtlDeviceInfo
                {
                    Index = i,
                    Name = name,
                    product = product,
                    vendor = vendor,
                    serial = serial
                };
            }
            return result;
        }
    }
}
