/*
 * Checks dccutil's settings files (save with -s, load with -o) and its factory defaults (-r),
 * power-on defaults (-sd) and DSP reset (-rd) against Dcc1448Device programs. Files are read back
 * from Folder, where relative names given to dccutil end up. Later runs or the device program's
 * log show what each command did.
 */
using System;
using System.Diagnostics;
using System.IO;

using Xunit;

namespace DccUtil.Tests
{
    // Settings files, factory and power-on defaults, DSP reset
    public class SettingsFileTests : InstrumentTests
    {
        [Fact]
        public void Save_WritesEverySettingAndClockFrequencyOnlyWhenClockIsOut()
        {
            Run("-s", "out.txt");
            Run("-c", "in", "-s", "in.txt");
            string[] outLines = File.ReadAllLines(Path.Combine(Folder, "out.txt"));
            string inText = File.ReadAllText(Path.Combine(Folder, "in.txt"));

            Assert.Equal("// Comment lines must have // at the start of the line.", outLines[0]);
            // Fourteen lines are the comment line at the top plus all 13 settings, because with
            // the clock out the clock frequency is included.
            Assert.Equal(14, outLines.Length);
            Assert.Contains("--clock-frequency 3072000", outLines);
            Assert.Contains("--pdm-decimation 64", outLines);
            Assert.Contains("--clock in\n//--clock not written because clock is not set to OUT\n--clock-level 1.8\n", inText);
            Assert.DoesNotContain("--clock-frequency", inText);
        }

        [Fact]
        public void SaveWithTwoInstruments_WritesOneFileNamedWithEachSerialNumberInTheFolderGiven()
        {
            using (StandInInstrument second = new StandInInstrument("1448002"))
            {
                Directory.CreateDirectory(Path.Combine(Folder, "sub"));
                RunOn(Instrument.LinkPath + ":" + second.LinkPath, "-#", "1", "-c", "low");
                // With two instruments and no -#, one file per instrument is written. Each file
                // name gets "_" and the serial number, so instrument 1's "low" clock must show up
                // only in bench_1448002.txt.
                string output = RunOn(Instrument.LinkPath + ":" + second.LinkPath, "-s", "sub/bench.txt");

                Assert.DoesNotContain("ERROR", output);
                Assert.Contains("--clock out", File.ReadAllText(Path.Combine(Folder, "sub", "bench_1448001.txt")));
                Assert.Contains("--clock low", File.ReadAllText(Path.Combine(Folder, "sub", "bench_1448002.txt")));
            }
        }

        [Fact]
        public void LoadSavedFile_AppliesEverySetting()
        {
            Run("-pd", "32");
            // The save comes after the changes and the -r restore comes before the load. So the -l
            // output can only show these values if loading the file applied them again, including
            // the decimation set in an earlier run.
            Run("-c", "in", "-vl", "2.5", "-s", "saved.txt");
            Run("-r");
            Run("-o", "saved.txt");
            string output = Run("-l");

            Assert.Contains("--clock in\n", output);
            Assert.Contains("--vdd-level 2.5\n", output);
            Assert.Contains("--pdm-decimation 32\n", output);
        }

        [Fact]
        public void LoadFileWithBlankLines_AppliesTheSettingsAfterThem()
        {
            // A blank line sits between the two settings, and the setting after it must still be
            // applied.
            File.WriteAllText(Path.Combine(Folder, "hand.txt"), "--clock low\n\n--vdd-level 2.5\n");
            Run("-o", "hand.txt");

            Assert.Contains("--vdd-level 2.5\n", Run("-vl"));
        }

        [Fact]
        public void LoadBadOrMissingFile_PrintsTheError()
        {
            // One valid line and one unknown option: the whole file is refused, so the check below
            // still finds the clock at its factory "out".
            File.WriteAllText(Path.Combine(Folder, "bad.txt"), "// by hand\n--clock low\n--bogus 1\n");

            Assert.Contains("ERROR: File load failed because invalid option(s) were found in file: bad.txt", Run("-o", "bad.txt"));
            Assert.Contains("ERROR: unable to open file - missing.txt", Run("-o", "missing.txt"));
            Assert.Contains("--clock out\n", Run("-c"));
        }

        [Fact]
        public void RestoreFactoryDefaults_BringsFactoryValuesBack()
        {
            Run("-c", "low", "-pl", "0.9");
            Run("-r");
            string output = Run("-c", "-pl");

            Assert.Contains("--clock out\n", output);
            Assert.Contains("--psr-level 0.1\n", output);
        }

        [Fact]
        public void SaveDefaults_InstrumentKeepsCurrentSettings()
        {
            Run("-c", "high", "-sd");

            // On a save, the device program logs "saved power-on defaults: " and then every
            // setting in table order, starting with the clock.
            Assert.True(Instrument.Logged("saved power-on defaults: clock high"));
        }

        [Fact]
        public void ResetDsp_EndsWhenInstrumentReportsTransactionDone()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            Run("-rd");

            Assert.True(Instrument.Logged("reset DSP"));
            // Finishing well within the 5 s time-out shows that dccutil stopped as soon as the
            // device program answered TransactionDone.
            Assert.True(stopwatch.Elapsed < TimeSpan.FromSeconds(4), "dccutil waited out the 5 s time-out");
        }
    }
}
