/*
 * Wraps a BinaryReader for header parsing and caches the stream length when it is constructed.
 * Reads go straight through to the reader. SkipBytes and BackUpBytes move by adjusting the stream
 * position, and RandomAccessRead puts the position back when it finishes. IsAtEnd compares against
 * the cached length, so the stream must be seekable and must not grow or shrink while it is
 * parsed.
 */
using System.IO;

namespace DccCommandLineUtility
{
    public class WavFileParser
    {
        readonly BinaryReader reader;
        readonly long streamLength;

        public WavFileParser(BinaryReader reader)
        {
            this.reader = reader;
            // Reading Length requires a seekable stream; the value is taken once and never
            // refreshed.
            this.streamLength = reader.BaseStream.Length;
        }

        public byte[] ReadBytes(int count)
        {
            return reader.ReadBytes(count);
        }

        public bool IsAtEnd
        {
            get { return reader.BaseStream.Position >= this.streamLength; }
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public double ReadDouble()
        {
            return reader.ReadDouble();
        }

        public char ReadChar()
        {
            return reader.ReadChar();
        }

        public char[] ReadChars(int length)
        {
            return reader.ReadChars(length);
        }

        /// <summary>
        /// Moves the position without any bounds check; once it passes the cached length, IsAtEnd
        /// reports true.
        /// </summary>
        public void SkipBytes(long count)
        {
            reader.BaseStream.Position += count;
        }

        public short ReadInt16()
        {
            return reader.ReadInt16();
        }

        public long Position
        {
            get { return reader.BaseStream.Position; }
        }

        public long StreamLength
        {
            get { return this.streamLength; }
        }

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public void BackUpBytes(int count)
        {
            reader.BaseStream.Position -= count;
        }

        /// <summary>
        /// The finally block puts the original position back even when the read throws.
        /// </summary>
        public byte[] RandomAccessRead(long position, int count)
        {
            long oldPosition = reader.BaseStream.Position;
            try
            {
                reader.BaseStream.Position = position;
                return reader.ReadBytes(count);
            }
            finally
            {
                reader.BaseStream.Position = oldPosition;
            }
        }

        /// <summary>
        /// Swaps the byte order of a little-endian read. For example, the bytes 00 00 01 00 read as
        /// 0x00010000, and swapping gives 0x00000100, which is 256.
        /// </summary>
        public int ReadBigEndianInt32()
        {
            var value = (uint)ReadInt32();
            return (int)(value << 24 | (value & 0x0000FF00) << 8 |
                (value & 0x00FF0000) >> 8 | value >> 24);
        }
    }
}
