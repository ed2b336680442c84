namespace ExtIO_RTLSDR_u8
{
    /// <summary>
    /// Callback for a block of float samples from the view model; sampleCount is passed on to the
    /// host as-is.
    /// </summary>
    public unsafe delegate void RtlViewModelReadAsyncDelegate(float* pBuffer, int sampleCount);

    /// <summary>
    /// Sample formats the host understands. Numbers are fixed by the host interface and do not run
    /// in order (16B is 3, SCDATA is 4), so each value has to stay as it is. This plug-in reports
    /// FLOAT.
    /// </summary>
    public enum WinradHwType
    {
        EXTIO_HWTYPE_NONE = 0,
        EXTIO_HWTYPE_SDR14 = 1,
        EXTIO_HWTYPE_SDRX = 2,
        EXTIO_HWTYPE_SCDATA = 4,

        EXTIO_HWTYPE_16B = 3,
        EXTIO_HWTYPE_24B = 5,
        EXTIO_HWTYPE_24_32B = 6,
        EXTIO_HWTYPE_FLOAT = 7,
        EXTIO_HWTYPE_HPSDR = 8,
        EXTIO_HWTYPE_U8 = 9,
        EXTIO_HWTYPE_S8 = 10,
        EXTIO_HWTYPE_PCM32 = 11
    }

    /// <summary>
    /// Status and notification codes of the host interface. Only the numbers matter to the host,
    /// and some, such as 100, 101 and 125, are also used by WinradEvent.
    /// </summary>
    public enum WinradHwStatus
    {
        extHw_Disconnected = 0,       // device is not connected
        extHw_READY = 1,              // device is connected and ready, not running
        extHw_RUNNING = 2,            // device is running, like streaming, etc
        extHw_ERROR = 3,              // device has error
        extHw_OVERLOAD = 4,           // device is overloaded

        /// <summary>
        /// Codes from 100 upward are notifications passed as the status argument of the callback,
        /// not device states.
        /// </summary>
        extHw_Changed_SampleRate = 100,   // sample rate changed
        extHw_Changed_LO = 101,           // need to inform Winrad that LO changed (to update bandscope, etc)
        extHw_Lock_LO = 102,
        extHw_Unlock_LO = 103,

        extHw_Changed_LO_Not_TUNE = 104,  // need to inform Winrad that LO changed (to update bandscope, etc)
        // but tuning by the mouse not allowed
        // bandscope center frequency locked
        extHw_Changed_TUNE = 105,       // need to inform Winrad that Rx frequency changed (to move green arrow)

        extHw_Changed_MODE = 106,       // need to inform Winrad that Rx mode changed
        extHw_Start = 107,              // like pushing Play button
        extHw_Stop = 108,               // like pushing Stop button

        extHw_Changed_FILTER = 109,     // need to inform Winrad that Rx filter changed (to move filter belt)

        // control over the Mercury+Alex module, works only with Mercury
        extHw_Mercury_DAC_ON = 110,   // enable 500mV DAC 
        extHw_Mercury_DAC_OFF = 111,  // disable 500mV DAC

        // control over PC audio, works only with HPSDR/3
        extHw_PC_Audio_ON = 112,      // enable PC audio
        extHw_PC_Audio_OFF = 113,     // disable PC audio

        // control over Mute, works only with HPSDR/3
        extHw_Audio_MUTE_ON = 114,     // Mute audio
        extHw_Audio_MUTE_OFF = 115,    // Un-Mute audio


        // control over RX IQ swap, works only with HPSDR/3
        extHw_RX_SwapIQ_ON = 116,      // enable RX IQ swap
        extHw_RX_SwapIQ_OFF = 117,     // disable RX IQ swap

        // control over TX IQ swap, works only with HPSDR/3
        extHw_TX_SwapIQ_ON = 118,      // enable TX IQ swap
        extHw_TX_SwapIQ_OFF = 119,     // disable TX IQ swap

        // control over TX/RX PureSignal mode, works only with HPSDR/3
        extHw_TX_Request = 120,        // Turn to TX and report Tx frequency (to move red arrow)
        extHw_RX_Request = 121,        // Turn to RX
        extHw_CW_Pressed = 122,        // CW key pressed
        extHw_CW_Released = 123,       // CW key released
        extHw_PTT_as_CWkey = 124,      // PTT line has been asserted on the HPSDR as a CW key
        extHw_Changed_ATT = 125,        // need to inform Winrad that Att changed


        // optional notification about current sample format, only if you think Winrad 
        // not properly detecting it:
        extHw_SampleFormat_PCMU8 = 126,
        extHw_SampleFormat_PCM16 = 127,
        extHw_SampleFormat_PCM24 = 128,
        extHw_SampleFormat_PCM2432 = 129,
        extHw_SampleFormat_FLT32 = 130, // Format not official accepted-> Internal only
        /// <summary>
        /// Codes 146 and 147 come after the 131-145 range, so the numbering is not in declaration
        /// order.
        /// </summary>
        extHw_SampleFormat_PCMS8 = 146,
        extHw_SampleFormat_PCM32 = 147,


        // optional notification about current left/right channel mode, only if you think Winrad 
        // not properly detecting it:
        extHw_RX_ChanMode_LEFT = 131,
        extHw_RX_ChanMode_RIGHT = 132,
        extHw_RX_ChanMode_SUM_LR = 133,
        extHw_RX_ChanMode_I_Q = 134,
        extHw_RX_ChanMode_Q_I = 135,


        extHw_Changed_RF_IF = 136,        // need to inform Winrad that IF changed (to move green arrow, LO in RF mode doesn't change)

        extHw_Changed_SRATES = 137,         // need to inform Winrad that Sample Rates changed; may be sent any time to update the list
        extHw_Changed_PRESEL = 138,         // preselector got changed, need to send new index
        extHw_Changed_PRESELS = 139,        // need to inform Winrad that preselector list changed; may be sent any time to update the list
        extHw_Changed_AGC = 140,            // AGC changed, need to send new index
        extHw_Changed_AGCS = 141,          // need to inform Winrad that AGCs list changed; may be sent any time to update the list
        extHw_Changed_SETTINGS = 142,      // need to inform Winrad that Settings list changed; may be sent any time to update the list
        extHw_Changed_FREQRANGES = 143,    // need to inform Winrad that Frequency Ranges changed; may be sent any time to update the list
        extHw_Changed_VFO = 144,           // VFO values and/or names changed; may be sent any time to update the list
        extHw_Changed_MGC = 145,           // MGC (0..100) value changed, need to send new value

        // messages from the dongle, such as overload, device removed, screen not active, etc
	    extHw_MSG_ERRDLG        = 148,	  // Show Error Dialog
	    extHw_MSG_ERROR         = 149,	  // MessageBox::aError() - Show some non-modal user-visible error
	    extHw_MSG_WARNING       = 150,	  // MessageBox::aWarning()- Show some non-modal user-visible warning
	    extHw_MSG_LOG           = 151,	  // MessageBox::aInfo()	- Show some non-modal user-visible info
	    extHw_MSG_DEBUG         = 152,	  // debug log for the developer

    }
}
