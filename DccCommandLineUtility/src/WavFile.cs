/*
 * Parses and writes RIFF/WAVE headers through WavFileParser and BinaryWriter. Parsing checks the
 * RIFF and WAVE ids and finds the fmt chunk. It then hands off to a PCM parser or an extensible
 * parser based on the format code. Each parser accepts 1 or 2 channels at 8, 16 or 24 bits, then
 * finds the data chunk and checks its length. The result is a WavHdrInfo, and the reader is left
 * at the first sample byte. WriteHeader writes the same layout and returns the stream offset of
 * the data chunk's size field.
 */
using System;
using System.IO;
using System.Text;

namespace DccCommandLineUtility
{
    /// <summary>
    /// Immutable result of header parsing. DurationInSamples counts frames, meaning samples per
    /// channel.
    /// </summary>
    class WavHdrInfo
    {
        public readonly int NumChs;
        public readonly int SampleRate;
        public readonly short BitsPerSample;
        public readonly int DurationInSamples;

        public WavHdrInfo(int numChs, int sampleRate, short bitsPerSample, int durationInSamples)
        {
            this.NumChs = numChs;
            this.DurationInSamples = durationInSamples;
            this.BitsPerSample = bitsPerSample;
            this.SampleRate = sampleRate;
        }
    }

    public static class WavFile
    {       
        /// <summary>
        /// Files with fewer frames than this are rejected as too short.
        /// </summary>
        internal const int minimumLengthInSamples = 256;
        /// <summary>
        /// A chunk header is a 4-byte ASCII id followed by a 4-byte size.
        /// </summary>
        internal const uint EmptyChunkHeaderLength = 8;
        internal const UInt16 FORMAT_CODE_PCM = 0x0001;
        internal const UInt16 FORMAT_CODE_EXTENSIBLE = 0xFFFE;

        #region Parsing

        /// <summary>
        /// Requires the reader to be positioned at the start of the RIFF stream. Every failure
        /// throws a plain Exception whose message names the problem.
        /// </summary>
        internal static WavHdrInfo ReadWavHeader(WavFileParser reader)
        {
            if (ReadId(reader) != "RIFF")
                throw new Exception("InvalidWaveformFile");

            // The RIFF size is read only to move past it and is not checked.
            reader.ReadInt32(); // total file size

            if (ReadId(reader) != "WAVE")
                throw new Exception("InvalidWaveformFile");

            // FindChunk leaves the reader just after the "fmt " id, so the next read is that
            // chunk's size.
            FindChunk(reader, "fmt ");

            int chunkDataSize = reader.ReadInt32();
            UInt16 formatCode = (UInt16)reader.ReadInt16();
            switch (formatCode)
            {
                case FORMAT_CODE_PCM:
                    return ParsePcmWaveHeader(reader, chunkDataSize);

                case FORMAT_CODE_EXTENSIBLE:
                    return ParseExtensibleWaveHeader(reader, chunkDataSize);

                default:
                    throw new Exception("InvalidWaveformFile");
            }
        }

        /// <summary>
        /// Reads the 16-byte PCM format body in its standard field order. The average byte rate and
        /// block alignment are skipped, and frame size is computed from channels and bit depth
        /// instead.
        /// </summary>
        static WavHdrInfo ParsePcmWaveHeader(WavFileParser reader, int chunkDataSize)
        {
            if (chunkDataSize < 16)
                throw new Exception("InvalidWaveformFile");

            short numChannels = reader.ReadInt16();
            if (numChannels < 1 || numChannels > 2)
                throw new Exception("Invalid number of channels");

            int sampleRate = reader.ReadInt32();
            reader.ReadInt32(); // dwAvgBytesPerSec
            reader.ReadInt16(); // wBlockAlign
            short bitDepth = reader.ReadInt16();

            switch (bitDepth)
            {
                case 8:
                case 16:
                case 24:
                    // Rounds bits up to whole bytes: 8 gives 1 and 24 gives (24+7)>>3 = 3.
                    int bytesPerSample = (bitDepth + 7) >> 3;
                    int bytesPerFrame = numChannels*bytesPerSample;

                    // Skips any extra bytes beyond the 16 already read. For example, a chunk size
                    // of 18 skips 2.
                    reader.SkipBytes((chunkDataSize - 16));

                    FindChunk(reader, "data");
                    int length = reader.ReadInt32();
                    // The data must hold whole frames. Stereo 16-bit has 4-byte frames, so 1024
                    // bytes gives 256 frames and meets the minimum exactly, while 1022 is
                    // rejected.
                    if (length < 0 || length % bytesPerFrame != 0)
                        throw new Exception( "Invalid waveform length.");

                    int totalFrames = length/bytesPerFrame;

                    if (totalFrames < minimumLengthInSamples)
                       throw new Exception( "File is too short");

                    // Converting bytes back to bits gives the same bit depth for each of 8, 16 and
                    // 24.
                    return new WavHdrInfo(numChannels, sampleRate, (short)(bytesPerSample << 3), totalFrames);

                default:
                    throw new Exception("Unsupported bitsPerSample value");
            }
        }

        /// <summary>
        /// 40 bytes is the 16-byte base plus cbSize (2), valid bits (2), channel mask (4) and a
        /// 16-byte SubFormat.
        /// </summary>
        static WavHdrInfo ParseExtensibleWaveHeader(WavFileParser reader, int chunkDataSize)
        {
            if (chunkDataSize < 40)
                throw new Exception("InvalidWaveformFile");

            short numChannels = reader.ReadInt16();
            if (numChannels < 1 || numChannels > 2)
                throw new Exception("Invalid number of channels");

            int sampleRate = reader.ReadInt32();
            reader.ReadInt32(); // dwAvgBytesPerSec
            reader.ReadInt16(); // wBlockAlign
            short bitDepth = reader.ReadInt16();

            switch (bitDepth)
            {
                case 8:
                case 16:
                case 24:
                    // Exact for the accepted depths: 8, 16 and 24 give 1, 2 and 3 bytes.
                    int bytesPerSample = bitDepth >> 3;
                    int bytesPerFrame = numChannels*bytesPerSample;

                    reader.SkipBytes(2 + 2 + 4); // cbSize, wValidBitsPerSample, dwChannelMask

                    // Only the first SubFormat byte is compared, and it must equal the first byte
                    // that WriteHeader writes for its subformat.
                    if (reader.ReadBytes(16)[0] != 1) // SubFormat
                        throw new Exception("Unsupported SubFormat value");

                    // Skips whatever follows the 40 bytes just read, so the next step starts at
                    // the following chunk.
                    reader.SkipBytes(chunkDataSize - 40);

                    FindChunk(reader, "data");
                    int length = reader.ReadInt32();
                    if (length < 0 || length % bytesPerFrame != 0)
                        throw new Exception("Invalid waveform length.");

                    int totalFrames = length/bytesPerFrame;

                    if (totalFrames < minimumLengthInSamples)
                        throw new Exception( "File is too short");

                    return new WavHdrInfo(numChannels,
                        sampleRate, bitDepth, totalFrames);

                default:
                    throw new Exception("Unsupported bitsPerSample value");
            }
        }

        /// <summary>
        /// Scans chunk ids from the current position. A non-matching chunk is skipped along with
        /// its pad byte, so a length of 5 skips 6 bytes. On a match, the reader is left right after
        /// the id. Throws if the end of the stream is reached first.
        /// </summary>
        static void FindChunk(WavFileParser reader, string chunkType)
        {
            while (!reader.IsAtEnd)
            {
                if (ReadId(reader) == chunkType)
                    return;

                // Read as uint so a size above int.MaxValue moves the position forward rather than
                // backward.
                uint length = (uint)reader.ReadInt32();
                reader.SkipBytes(length + (length & 1)); // a chunk of odd length is padded with a byte
            }

            throw new Exception("InvalidWaveformFile");
        }

        /// <summary>
        /// Decodes the next four bytes as ASCII. Near the end of the stream ReadBytes can return
        /// fewer bytes, and the shorter string then matches no chunk id.
        /// </summary>
        static string ReadId(WavFileParser reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
        #endregion

        #region Writing

        /// <summary>
        /// Depths up to 16 get a 16-byte PCM fmt body, and anything larger gets the 40-byte
        /// extensible body. numSamples is taken per channel. analogScalingFactors is not read.
        /// </summary>
        public static int WriteHeader(BinaryWriter bw,
            int bitDepth, int numSamples, int numChannels, int sampleRate,  double[] analogScalingFactors = null)
        {
            uint headerSize = EmptyChunkHeaderLength;

            UInt16 formatCode;
            if (bitDepth <= 16)
            {
                formatCode = FORMAT_CODE_PCM;
                headerSize += 16;
            }
            else
            {
                formatCode = FORMAT_CODE_EXTENSIBLE;
                headerSize += 40;
            }

            int bytesPerSample = bitDepth >> 3;
            // For example, 1000 samples, 2 channels and 24 bits give 6000 bytes with no padding.
            // dataSize is then 6008 and headerSize is 48, so totalSize is 4+48+6008 = 6060, which
            // is the file length minus the 8-byte RIFF header.
            uint waveformSize = (uint)(numSamples * numChannels * bytesPerSample);
            // For an odd byte count, one pad byte is added to the RIFF size, while the data
            // chunk's own size field gets the unpadded count.
            uint sizePadding = waveformSize % 2;
            uint dataSize = EmptyChunkHeaderLength + waveformSize + sizePadding;

            uint totalSize = 4 + headerSize + dataSize;

            bw.Write(Encoding.ASCII.GetBytes("RIFF"));
            bw.Write(totalSize);
            bw.Write(Encoding.ASCII.GetBytes("WAVE"));
            bw.Write(Encoding.ASCII.GetBytes("fmt "));
            // Writes the fmt body length, which is 16 or 40.
            bw.Write(headerSize - EmptyChunkHeaderLength);
            bw.Write(formatCode);
            bw.Write((UInt16)(numChannels));
            bw.Write((UInt32)(sampleRate));
            // Average byte rate; for example, 48000 Hz stereo 24-bit gives 48000*2*3 = 288000.
            bw.Write((UInt32)(sampleRate * numChannels * bytesPerSample));
            bw.Write((UInt16)(bytesPerSample * numChannels));
            bw.Write((UInt16)(bitDepth));

            if (formatCode == FORMAT_CODE_EXTENSIBLE)
            {
                // 22 is the size of the extension that follows: valid bits (2), channel mask (4)
                // and SubFormat (16).
                bw.Write((UInt16)22);  // cbSize
                bw.Write((UInt16)bitDepth);  // wValidBits
                // Mono gets a mask of 0, and any other channel count gets 0x3, which is front left
                // plus front right.
                bw.Write((UInt32)(numChannels == 1 ? 0 : 0x3));  // dwChannelMask
                byte[] KSDataFormatSubTypePCM = { 0x01, 0, 0, 0,
                                                  0, 0, 0x10, 0, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71 };
                bw.Write(KSDataFormatSubTypePCM);
            }

            bw.Write(Encoding.ASCII.GetBytes("data"));
            bw.Write(waveformSize);
            // The data size field has just been written, so the current position minus four is the
            // offset of that field.
            return (int)(bw.BaseStream.Position - sizeof(uint));
        }
        #endregion
    }
}
