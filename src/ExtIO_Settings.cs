namespace ExtIO_RTLSDR_u8
{
    /// <summary>
    /// The values the host saves and restores. The defaults are those a newly opened view model
    /// starts with, since ExtIO_Proxy pushes them into every device it opens.
    /// </summary>
    public class ExtIO_Settings
    {
        public uint LO = 100000000;
        public uint SR = 2400000;
        public uint BufferLength = 8192;
        public int DirectSamplingMode;
        public int GainIndex;
        public int FreqCorrection;
        public bool IsRTLAGC;
        public bool IsTunerAGC;
        public bool IsOffset;
        public bool IsDcRemove;
    }
}
