/*
 * Runs dccutil's capture options against the Dcc1448Device program through the Run and RunOn
 * helpers this class inherits, then reads back what dccutil wrote in Folder. PDM captures are
 * checked as text (one time and state line per bit) and as WAV (one 24-bit sample per bit). The
 * other tests cover capturing from the second of two instruments into a subfolder and an
 * instrument that stops answering partway through the download. The last two save the screen as a
 * bitmap and check that this is refused when two instruments are connected.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xunit;

namespace DccUtil.Tests
{
    // PDM capture to text and WAV, screen capture
    public class CaptureTests : InstrumentTests
    {
        private const int SampleRate = 3072000; // the stand-in's factory clock frequency

        /// <summary>
        /// Reads the count that dccutil prints after a capture; if the output has no such line,
        /// int.Parse throws and the test fails there.
        /// </summary>
        private int SamplesCaptured(string output)
        {
            return int.Parse(Regex.Match(output, @"Samples captured = (\d+)").Groups[1].Value);
        }

        [Fact]
        public void CaptureToText_WritesTimeAndStateOfEveryBit()
        {
            int samples = SamplesCaptured(Run("-ca", "cap"));
            // The file name is the name given to -ca plus "_SR_" and the sample rate, so with the
            // factory clock it is cap_SR_3072000.txt.
            string[] lines = File.ReadAllLines(Path.Combine(Folder, "cap_SR_" + SampleRate + ".txt"));

            Assert.True(samples > 0);
            Assert.Equal(samples, lines.Length);
            Assert.All(lines, line => Assert.Matches(@"^\d\.\d{12},(1|-1)$", line));
            Assert.StartsWith("0.000000000000,", lines[0]);
            // The second bit falls one sample period later: 1 / 3072000 is 0.000000325520833…,
            // which N012 rounds to 0.000000325521.
            Assert.StartsWith((1.0 / SampleRate).ToString("N012") + ",", lines[1]);
            Assert.StartsWith(((samples - 1) / (double)SampleRate).ToString("N012") + ",", lines[samples - 1]);
            // With the PSR off, as it is by factory default, the device program modulates silence:
            // its integrator goes 0, -1, 0, -1…, so the output alternates 1 and -1 and both states
            // must appear.
            Assert.Contains(lines, line => line.EndsWith(",1"));
            Assert.Contains(lines, line => line.EndsWith(",-1"));
        }

        [Fact]
        public void CaptureToWav_Writes24BitMonoWaveOneSampleABit()
        {
            int samples = SamplesCaptured(Run("-cw", "cap"));
            byte[] wav = File.ReadAllBytes(Path.Combine(Folder, "cap_SR_" + SampleRate + ".wav"));
            // This assumes the data chunk is the last one in the file: an 8-byte header ("data"
            // and its size) followed by 3 bytes per sample. For example, 100 samples put it 308
            // bytes before the end.
            int dataChunk = wav.Length - samples * 3 - 8;

            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
            Assert.Equal("WAVE", Encoding.ASCII.GetString(wav, 8, 4));
            // These offsets assume a 16-byte fmt chunk directly after "WAVE": 22 holds the channel
            // count, 24 the sample rate and 34 the bits per sample.
            Assert.Equal(1, BitConverter.ToInt16(wav, 22));
            Assert.Equal(SampleRate, BitConverter.ToInt32(wav, 24));
            Assert.Equal(24, BitConverter.ToInt16(wav, 34));
            Assert.Equal("data", Encoding.ASCII.GetString(wav, dataChunk, 4));
            Assert.Equal(samples * 3, BitConverter.ToInt32(wav, dataChunk + 4));
            // The third byte of each little-endian 24-bit sample is its most significant one.
            // Finding only 0x7F and 0x80 means every sample sits at either positive or negative
            // full scale, so each bit became one sample.
            byte[] values = Enumerable.Range(0, samples).Select(i => wav[dataChunk + 8 + 3 * i + 2]).Distinct().OrderBy(b => b).ToArray();
            Assert.Equal(new byte[] { 0x7F, 0x80 }, values);
        }

        [Fact]
        public void CaptureFromChosenInstrument_WritesItsFileInTheFolderGiven()
        {
            using (StandInInstrument second = new StandInInstrument("1448002"))
            {
                Directory.CreateDirectory(Path.Combine(Folder, "sub"));
                // The ports are joined with ':' into PTD_SERIAL_PORTS, and "-#" "1" picks the
                // second one. The file then carries that instrument's serial number and is written
                // under the relative folder named in the option.
                RunOn(Instrument.LinkPath + ":" + second.LinkPath, "-#", "1", "-ca", "sub/cap");

                // Only the second device program is asked about its log, because the capture
                // should have reached that instrument and no other.
                Assert.True(second.Logged("capture done"));
                Assert.True(File.Exists(Path.Combine(Folder, "sub", "cap_SR_" + SampleRate + "_SN_1448002.txt")));
            }
        }

        [Fact]
        public void InstrumentHangsDuringDownload_CaptureFailsAndDccutilGoesOn()
        {
            // The run is started on another task so that the test can hang the instrument after
            // the first data block. capture.Result then blocks until dccutil has given up and
            // exited.
            Task<string> capture = Task.Run(() => Run("-ca", "cap"));
            Assert.True(Instrument.Logged("capture data"));
            Instrument.Hang();

            Assert.Contains("ERROR: unable to capture data.", capture.Result);
        }

        [Fact]
        public void ScreenCapture_SavesTheScreenAsAnImage()
        {
            Run("-sc", "screen");

            using (Bitmap screen = new Bitmap(Path.Combine(Folder, "screen.bmp")))
            {
                // The device program reports a 24×16 screen. Column x gets colour x·3/24: x 0
                // gives red, 12 gives green and 23 gives blue. Their RGB565 values expand to 8
                // bits as 31 << 3 = 248 for red and blue, and 63 << 2 = 252 for green.
                Assert.Equal(new Size(24, 16), screen.Size);
                Assert.Equal(Color.FromArgb(248, 0, 0).ToArgb(), screen.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.FromArgb(0, 252, 0).ToArgb(), screen.GetPixel(12, 8).ToArgb());
                Assert.Equal(Color.FromArgb(0, 0, 248).ToArgb(), screen.GetPixel(23, 15).ToArgb());
            }
        }

        [Fact]
        public void ScreenCaptureWithTwoInstruments_RefusesAndWritesNothing()
        {
            using (StandInInstrument second = new StandInInstrument("1448002"))
            {
                string output = RunOn(Instrument.LinkPath + ":" + second.LinkPath, "-sc", "screen");

                Assert.Contains("ERROR - this command only works if there is 1 instrument connected.", output);
                // Directory.GetFiles lists only the top folder, and the refusal must leave it
                // without any file.
                Assert.Empty(Directory.GetFiles(Folder));
            }
        }
    }
}
