/*
 * Allocates PDM capture buffers: one PdmDataChannel per channel, each with its own zero-filled
 * byte array of bytesPerChannel bytes and the same sample rate.
 */
namespace PtdCommonDotNet
{
    public enum PdmCaptureType
    {
        SingleBitstream,
        DualBitstream,
        /// <summary>
        /// This is an alias that shares SingleBitstream's value, so the two names compare equal.
        /// </summary>
        PdmCaptureType_mono = SingleBitstream
    };

    public class PdmDataChannel
    {
        public byte[] PdmDataArray { get; set; }
        public uint SampleRate_Hz { get; set; }
    }

    public class PdmDataCollection
    {
        /// <summary>
        /// A negative channel count or byte count throws when the array is created.
        /// </summary>
        public PdmDataCollection(int bytesPerChannel, int channels, uint sampleRate)
        {
            PdmDataChannelArray = new PdmDataChannel[channels];
            for (int i = 0; i < channels; i++)
            {
                PdmDataChannelArray[i] = new PdmDataChannel { PdmDataArray = new byte[bytesPerChannel], SampleRate_Hz = sampleRate };
            }
        }

        public PdmDataChannel[] PdmDataChannelArray { get; private set; }
    }
}
