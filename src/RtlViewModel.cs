/*
 * Owns one RTL-SDR device opened by index, exposes its tuning and gain settings as bindable
 * properties, and streams its samples. Start launches a worker thread that blocks in
 * rtlsdr_read_async. The native library calls _rtlCallback with each buffer and a GCHandle to this
 * instance, which routes the buffer to RTLSDR_OnReadAsync. That method converts unsigned 8-bit
 * interleaved I/Q bytes to floats through a 256-entry lookup table, optionally removes DC, and
 * raises ReadAsync. Stop or Dispose cancels the read and joins the thread; setters call the native
 * library directly, log failures and raise change notifications.
 */
using ExtIO_RTLSDR_u8.MVVM;
using ExtIO_RTLSDR_u8.RTLHW;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ExtIO_RTLSDR_u8
{
    public class RtlViewModel : ViewModelBase, IDisposable
    {
        #region DATA

        /// <summary>
        /// Points into _lutBuffer, which stays pinned until Dispose; it maps each raw byte value to
        /// its float sample.
        /// </summary>
        readonly unsafe float* _lutPtr;
        readonly UnsafeBuffer _lutBuffer;
        /// <summary>
        /// Interleaved float I/Q output, reallocated on the callback thread whenever the complex
        /// sample count of a buffer changes.
        /// </summary>
        unsafe float* _iqPtr;
        UnsafeBuffer _iqBuffer;

        readonly int _deviceIndex;
        /// <summary>
        /// A normal, unpinned handle to this instance, passed to the native read as its context so
        /// the callback can find the instance again.
        /// </summary>
        GCHandle _gcHandle;
        IntPtr _deviceHandle;
        Thread _worker;
        int[] _gains;
        float[] _gainValues;
        int[] _sampleRates;
        /// <summary>
        /// BufferLength captured at Start; it sets the native read size and the largest callback
        /// buffer that is accepted.
        /// </summary>
        uint _notifiedBufferLength;
        /// <summary>
        /// Null until the getter first tries the native call; set to false if that call throws, so
        /// the call is not tried again.
        /// </summary>
        bool? _isBiasTeeAvailable;
        bool? _isBiasTee;
        bool _isOffset = false;
        bool _isRTLAGC = false;
        bool _isTunerAGC = false;
        int _directSamplingMode = 0;
        bool _isDcRemove = false;
        uint _bufferLength;
        int _gain;

        #endregion

        #region INFO PROPS

        public string Name { get; private set; }
        public bool IsOffsetTuningSupported { get; private set; }

        public unsafe event RtlViewModelReadAsyncDelegate ReadAsync;
        public bool IsRunning { get { return _worker != null; } }

        /// <summary>
        /// Kept in a field so the delegate stays referenced while native code can call it.
        /// Exceptions are logged and not rethrown, so none leaves this callback.
        /// </summary>
        readonly unsafe RtlSdrReadAsyncDelegate _rtlCallback = (byte* pBuffer, uint length, IntPtr context) =>
        {
            try
            {
                var gch = GCHandle.FromIntPtr(context);

                if (!gch.IsAllocated)
                {
                    return;
                }

                var model = gch.Target as RtlViewModel;
                
                if (model == null)
                {
                    Logger.Warn("OnReadAsync: invalid context");
                    return;
                }

                model.RTLSDR_OnReadAsync(pBuffer, length);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        };
        #endregion

        #region Ctor/Dtor

        public unsafe RtlViewModel(int deviceIndex)
        {
            _deviceIndex = deviceIndex;

            // Freed by Dispose(true); it is the context value the native callback turns back into
            // this instance.
            _gcHandle = GCHandle.Alloc(this);

            _lutBuffer = UnsafeBuffer.Create(256, sizeof(float));
            _lutPtr = (float*)_lutBuffer;

            // Maps byte values 0..255 to floats centered on 127: byte 0 gives -127/128 = -0.992,
            // byte 127 gives 0, and byte 255 gives 128/128 = 1.0.
            for (int i = 0; i < 256; i++)
            {
                _lutPtr[i] = (i - 127) * (1.0f / 128.0f);
            }

            int err = NativeMethods.rtlsdr_open(out _deviceHandle, (uint)_deviceIndex);

            // The handle and buffer above are freed before throwing, since no caller gets this
            // instance to dispose.
            if (err != 0)
            {
                Dispose();
                throw new RtlException("rtlsdr_open", err);
            }

            if (err < 0)
            {
                throw new RtlException("rtlsdr_open", err);
            }

            if (_deviceHandle == IntPtr.Zero)
            {
                Dispose();
                throw new RtlException("rtlsdr_open returned NULL handle");
            }

            _sampleRates = new[] { 250000, 960000, 1028571, 1200000, 1440000, 1800000, 2400000, 2880000, 3200000 };

            // Passing null asks only for the number of supported gains.
            var gainCount = NativeMethods.rtlsdr_get_tuner_gains(_deviceHandle, null);

            if (gainCount < 0)
            {
                gainCount = 0;
            }

            _gains = new int[gainCount];
            _gainValues = new float[gainCount];

            if (gainCount >= 0)
            {
                // Gains come back in tenths of a dB; GainValues divides by 10, so 496 becomes
                // 49.6.
                err = NativeMethods.rtlsdr_get_tuner_gains(_deviceHandle, _gains);

                for (int i = 0; i < _gains.Length; i++)
                {
                    _gainValues[i] = _gains[i] / 10.0f;
                }
            }

            Name = NativeMethods.rtlsdr_get_device_name((uint)_deviceIndex);
            // Offset tuning counts as supported unless this call returns -2; the probe also leaves
            // offset tuning switched off.
            IsOffsetTuningSupported = NativeMethods.rtlsdr_set_offset_tuning(_deviceHandle, 0) != -2;

            // These go through the property setters, so the device is configured and notifications
            // are raised. LO and SR only call the device when its current value differs.
            BufferLength = 8192 * 1;
            LO = 100000000;
            SR = 2400000;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RtlViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Cancels streaming before closing the device. With disposing false, as from the
        /// finalizer, only the native cancel and close run; the thread, the handle and the managed
        /// buffers are left alone.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (_deviceHandle != IntPtr.Zero)
            {
                if (_worker != null)
                {
                    NativeMethods.rtlsdr_cancel_async(_deviceHandle);

                    if (disposing)
                    {
                        // Joins only when the thread reports the Running state; any other state
                        // skips the wait.
                        if (_worker.ThreadState == ThreadState.Running)
                        {
                            _worker.Join();
                        }

                        _worker = null;

                        if (_gcHandle.IsAllocated)
                        {
                            _gcHandle.Free();
                        }

                        OnPropertyChanged("IsRunning");
                    }
                }

                int err = NativeMethods.rtlsdr_close(_deviceHandle);

                if (err != 0)
                {
                    Logger.Error("rtlsdr_close: {0}", err);
                }

                _deviceHandle = IntPtr.Zero;
            }

            if (disposing)
            {
                if (_gcHandle.IsAllocated)
                {
                    _gcHandle.Free();
                }

                _lutBuffer.Dispose();

                if (_iqBuffer != null)
                {
                    _iqBuffer.Dispose();
                    _iqBuffer = null;
                }
            }
        }
        #endregion

        #region PROCESS CONTROL

        public void Start()
        {
            if (_worker != null)
            {
                Logger.Warn("Start: already running!");
                return;
            }

            // Clears stale samples in the device before streaming starts; a failure is logged and
            // the start continues.
            int err = NativeMethods.rtlsdr_reset_buffer(_deviceHandle);

            if (err != 0)
            {
                Logger.Error("rtlsdr_reset_buffer: failed {0}", err);
            }

            // Snapshot so a later change cannot alter a running read; the BufferLength setter also
            // refuses changes while running.
            _notifiedBufferLength = BufferLength;
            _worker = new Thread(StreamProc);
            _worker.Priority = ThreadPriority.Highest;
            _worker.Start();
            OnPropertyChanged("IsRunning");
        }

        public void Stop()
        {
            if (_worker == null)
            {
                Logger.Warn("Stop: already stopped!");
                return;
            }

            // Makes rtlsdr_read_async return, which ends StreamProc so that Join can complete.
            NativeMethods.rtlsdr_cancel_async(_deviceHandle);

            if (_worker.ThreadState == ThreadState.Running)
            {
                _worker.Join();
            }

            _worker = null;

            OnPropertyChanged("IsRunning");
        }

        void StreamProc(object obj)
        {
            // Blocks until cancelled. The read size is in bytes, two per complex sample, so a
            // BufferLength of 8192 asks for 16384-byte buffers. A buffer count of 0 lets the
            // library choose.
            NativeMethods.rtlsdr_read_async(_deviceHandle, _rtlCallback, (IntPtr)_gcHandle, 0, _notifiedBufferLength * 2);
        }
        #endregion

        #region BRIDGING/COMPLEX CONVERSION

        /// <summary>
        /// One remover per channel, with the Q remover started at _iqPtr + 1. As fields they
        /// persist across callbacks, so their state carries over from one buffer to the next.
        /// </summary>
        private DcRemover _dcRemoverI = new DcRemover(0.00001f);
        private DcRemover _dcRemoverQ = new DcRemover(0.00001f);

        unsafe void RTLSDR_OnReadAsync(byte* buf, uint len)
        {
            int cmpLen = (int)len / 2;

            // Drops any buffer larger than the size requested at Start and logs it as a flush.
            if (_notifiedBufferLength < cmpLen)
            {
                Logger.Trace("RTLSDR_OnReadAsync: flush");
                return;
            }

            // The float buffer is reused while the sample count stays the same and is rebuilt only
            // when the count changes.
            if (_iqBuffer != null && _iqBuffer.Length != cmpLen)
            {
                _iqBuffer.Dispose();
                _iqBuffer = null;
            }

            if (_iqBuffer == null)
            {
                _iqBuffer = UnsafeBuffer.Create(cmpLen, 2 * sizeof(float));
                _iqPtr = (float*)_iqBuffer;
            }

            float* pI = _iqPtr;

            for (int i = 0; i < cmpLen * 2; i++)
            {
                *pI++ = _lutPtr[*buf++];
            }

            if (IsDcRemove)
            {
                _dcRemoverI.ProcessInterleaved(_iqPtr, cmpLen);
                _dcRemoverQ.ProcessInterleaved(_iqPtr + 1, cmpLen);
            }

            if (cmpLen != _bufferLength)
            {
                Logger.Trace("OnReadAsync: {0} != {1}", len, _bufferLength * 2);
            }

            // Copying the event to a local keeps an unsubscribe between the null check and the
            // call from breaking it. The buffer is overwritten by the next callback, so
            // subscribers must copy anything they keep.
            var temp = ReadAsync;
            if(temp != null)
            {
                temp(_iqPtr, cmpLen);
            }
        }
        #endregion

        #region DEVICE CONTROL

        /// <summary>
        /// Queries the bias-tee state from the device on every get until a query throws; after
        /// that, the last cached value is returned without calling the device.
        /// </summary>
        public bool? IsBiasT
        {
            get
            {
                if (_isBiasTeeAvailable == null || _isBiasTeeAvailable.Value)
                {
                    try
                    {
                        _isBiasTee = NativeMethods.rtlsdr_get_bias_tee(_deviceHandle) != 0;
                        _isBiasTeeAvailable = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                        _isBiasTeeAvailable = false;
                    }
                }

                return _isBiasTee;
            }
            set
            {
                _isBiasTee = value;

                // Setting null only clears the cached value and sends nothing to the device.
                if (value != null)
                {
                    NativeMethods.rtlsdr_set_bias_tee(_deviceHandle, value.Value ? 1 : 0);
                }
            }
        }

        public bool IsOffset
        {
            get { return _isOffset; }
            set
            {
                // On hardware without offset tuning, the native call is skipped, but the stored
                // value still changes.
                if (IsOffsetTuningSupported)
                {
                    int err = NativeMethods.rtlsdr_set_offset_tuning(_deviceHandle, value ? 1 : 0);

                    if (err != 0)
                    {
                        Logger.Trace("rtlsdr_set_offset_tuning: failed {0}", err);
                    }
                }

                this.PropertyChangeVal("IsOffset", ref _isOffset, value);
            }
        }

        public bool IsRTLAGC
        {
            get { return _isRTLAGC; }
            set
            {
                int err = NativeMethods.rtlsdr_set_agc_mode(_deviceHandle, value ? 1 : 0);

                if (err != 0)
                {
                    Logger.Warn("rtlsdr_set_agc_mode: failed {0}", err);
                }

                this.PropertyChangeVal("IsRTLAGC", ref _isRTLAGC, value);
            }
        }

        public bool IsTunerAGC
        {
            get { return _isTunerAGC; }
            set
            {
                // The argument is inverted: 0 selects automatic tuner gain and 1 selects manual
                // gain.
                int err = NativeMethods.rtlsdr_set_tuner_gain_mode(_deviceHandle, value ? 0 : 1);

                if (err != 0)
                {
                    Logger.Warn("rtlsdr_set_tuner_gain_mode: failed {0}", err);
                }

                this.PropertyChangeVal("IsTunerAGC", ref _isTunerAGC, value);
                // Reassigning Gain reapplies the stored manual gain once AGC is off; while AGC is
                // on, the Gain setter skips the device.
                this.Gain = this.Gain;
            }
        }

        public int DirectSamplingMode
        {
            get { return _directSamplingMode; }
            set
            {
                // Modes outside 0..2 fall back to 0. In librtlsdr, 0 disables direct sampling, 1
                // selects the I ADC branch and 2 selects the Q branch.
                if (value < 0 || value > 2)
                {
                    value = 0;
                }

                NativeMethods.rtlsdr_set_direct_sampling(_deviceHandle, value);
                this.PropertyChangeVal("DirectSamplingMode", ref _directSamplingMode, value);

                // Returning to mode 0 reapplies offset, AGC and gain through their own setters,
                // because the Gain setter skips the device while direct sampling is on.
                if (value == 0)
                {
                    this.IsOffset = this.IsOffset;
                    this.IsTunerAGC = this.IsTunerAGC;
                    this.Gain = this.Gain;
                }
            }
        }

        [DependsOnProperty("DirectSamplingMode")]
        public bool IsOffsetEnabled { get { return IsOffsetTuningSupported && DirectSamplingMode == 0; } }

        [DependsOnProperty("DirectSamplingMode")]
        public bool IsRTLAGCEnabled { get { return DirectSamplingMode == 0; } }

        [DependsOnProperty("DirectSamplingMode")]
        public bool IsTunerAGCEnabled { get { return DirectSamplingMode == 0; } }

        public bool IsDcRemove
        {
            get { return _isDcRemove; }
            set { this.PropertyChangeVal("IsDcRemove", ref _isDcRemove, value); }
        }

        public uint BufferLength
        {
            get { return _bufferLength; }
            set
            {
                // While streaming, the new value is rejected, but a change notification still
                // fires so bindings read back the unchanged value.
                if (IsRunning)
                {
                    OnPropertyChanged("BufferLength");
                    return;
                }

                this.PropertyChangeVal("BufferLength", ref _bufferLength, value);
            }
        }

        public int Gain
        {
            get { return _gain; }
            set
            {
                // Only manual gain in normal sampling mode reaches the device; otherwise the value
                // is just stored and reported. The read-back logs when the tuner applied a
                // different value than the one requested.
                if (DirectSamplingMode == 0 && !IsTunerAGC)
                {
                    int err = NativeMethods.rtlsdr_set_tuner_gain(_deviceHandle, value);

                    if (err != 0)
                    {
                        Logger.Warn("rtlsdr_set_tuner_gain: failed {0}", err);
                    }

                    int g = NativeMethods.rtlsdr_get_tuner_gain(_deviceHandle);

                    if (g != value)
                    {
                        Logger.Warn("rtlsdr_get_tuner_gain: {0} != {1}", g, value);
                    }
                }

                _gain = value;
                OnPropertyChanged("Gain");
            }
        }

        public int FreqCorrection
        {
            get { return NativeMethods.rtlsdr_get_freq_correction(_deviceHandle); }
            set
            {
                // The getter queries the device each time, so this compares against the live value
                // and skips the native call when it already matches.
                if (FreqCorrection == value)
                {
                    return;
                }

                int err = NativeMethods.rtlsdr_set_freq_correction(_deviceHandle, value);

                if (err != 0)
                {
                    Logger.Warn("rtlsdr_set_freq_correction: failed {0}", err);
                }

                if (FreqCorrection != value)
                {
                    Logger.Warn("rtlsdr_get_freq_correction: {0} != {1}", FreqCorrection, value);
                }

                OnPropertyChanged("FreqCorrection");
            }
        }

        public uint SR
        {
            get { return NativeMethods.rtlsdr_get_sample_rate(_deviceHandle); }
            set
            {
                // Same pattern as FreqCorrection: compare with the live device value, set it, read
                // it back to verify, then notify.
                if (SR == value)
                {
                    return;
                }

                int err = NativeMethods.rtlsdr_set_sample_rate(_deviceHandle, value);

                if (err != 0)
                {
                    Logger.Warn("rtlsdr_set_sample_rate: failed {0}", err);
                }

                if (SR != value)
                {
                    Logger.Warn("rtlsdr_get_sample_rate: {0} != {1}", SR, value);
                }

                OnPropertyChanged("SR");
            }
        }

        public uint LO
        {
            get { return NativeMethods.rtlsdr_get_center_freq(_deviceHandle); }
            set
            {
                if (LO == value)
                {
                    return;
                }

                int err = NativeMethods.rtlsdr_set_center_freq(_deviceHandle, value);

                if (err != 0)
                {
                    Logger.Warn("rtlsdr_set_center_freq: failed {0}", err);
                }

                if (LO != value)
                {
                    Logger.Warn("rtlsdr_get_center_freq: {0} != {1}", LO, value);
                }

                OnPropertyChanged("LO");
            }
        }

        #endregion

        #region GAINS/SAMPLE RATES

        public float[] GainValues { get { return _gainValues; } }

        [DependsOnProperty("Gain")]
        public int GainIndex
        {
            get
            {
                // Compares against raw tenth-dB values; returns -1 when Gain matches no entry in
                // the list.
                int val = Gain;

                for (int i = 0; i < _gains.Length; i++)
                {
                    if (_gains[i] == val)
                    {
                        return i;
                    }

                }
                return -1;
            }
            set
            {
                // Out-of-range indexes, including -1, change nothing but still raise the
                // notification.
                if (value >= 0 && value < _gains.Length)
                {
                    Gain = _gains[value];
                }

                OnPropertyChanged("GainIndex");
            }
        }

        public int[] SampleRateValues { get { return _sampleRates; } }

        [DependsOnProperty("SR")]
        public int SampleRateIndex
        {
            get
            {
                // SR is read from the device, so a rate that is not in the table, such as 2048000,
                // yields -1.
                var val = SR;

                for (int i = 0; i < _sampleRates.Length; i++)
                {
                    if (_sampleRates[i] == val)
                    {
                        return i;
                    }

                }
                return -1;
            }
            set
            {
                if (value >= 0 && value < _sampleRates.Length)
                {
                    SR = (uint)_sampleRates[value];
                }

                OnPropertyChanged("SampleRateIndex");
            }
        }
        #endregion
    }
}
