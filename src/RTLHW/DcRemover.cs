namespace ExtIO_RTLSDR_u8.RTLHW
{
    /// <summary>
    /// Removes the DC offset of one channel of interleaved I/Q: each value less a running average
    /// that moves by the ratio toward every new value, kept from block to block.
    /// </summary>
    public class DcRemover
    {
        readonly float _ratio;
        float _average;

        public DcRemover(float ratio)
        {
            _ratio = ratio;
        }

        /// <summary>
        /// Processes length values, taken every second float from buffer.
        /// </summary>
        public unsafe void ProcessInterleaved(float* buffer, int length)
        {
            for (int i = 0; i < length; i++)
            {
                float* value = buffer + i * 2;
                _average += _ratio * (*value - _average);
                *value -= _average;
            }
        }
    }
}
