/*
 * Checks dccutil's settings, queries and instrument choice against Dcc1448Device programs. Most
 * tests set values in one run and query them in a later run, so a pass means the instrument stored
 * the values and reported them back. The last test drives the DCC1448Control library in this
 * process instead of through dccutil, using the same PTD_SERIAL_PORTS variable.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

using DCC1448ControlInterface;
using Xunit;

namespace DccUtil.Tests
{
    // Start, settings, queries, instrument choice and the library from code, against stand-in instruments
    public class InstrumentSettingsTests : InstrumentTests
    {
        [Fact]
        public void Start_PrintsBannerInstrumentInfoAndHelpLine()
        {
            string output = Run();

            Assert.Contains("Example Instruments, Inc, Instrument Control Utility", output);
            Assert.Matches(@"Instrument # 0\s+Model:\s+DCC-1448\s+Serial Number:\s+1448001", output);
            Assert.Contains("/? or --help for usage information", output);
            Assert.DoesNotContain("No DCC-1448 Instruments Found", output);
        }

        [Fact]
        public void SetClock_InstrumentTakesIt()
        {
            Run("-c", "in", "-cf", "1000000", "-cl", "3.3");
            // Options given without a value are queries. Each reply is printed as "--name value"
            // followed by a newline.
            string output = Run("-c", "-cf", "-cl");

            Assert.Contains("--clock in\n", output);
            Assert.Contains("--clock-frequency 1000000\n", output);
            Assert.Contains("--clock-level 3.3\n", output);
        }

        [Fact]
        public void OutOfRange_PrintsValidRangeAndChangesNothing()
        {
            string before = Run("-l");
            // Every value lies outside its range: 100 is below 500000, 9 is above 5.5, 6 is above
            // 5.5, 5 is below 20 and 2 is above 1. Comparing the -l output before and after proves
            // that none of them reached the instrument.
            string output = Run("-cf", "100", "-cl", "9", "-vl", "6", "-pf", "5", "-pl", "2");

            Assert.Contains("Value: 100 for option: --clock-frequency is out of range for DCC-1448\nValid range is: [500000 4000000]", output);
            Assert.Contains("Value: 9 for option: --clock-level is out of range for DCC-1448\nValid range is: [1.4 5.5]", output);
            Assert.Contains("Value: 6 for option: --vdd-level is out of range for DCC-1448\nValid range is: [0 5.5]", output);
            Assert.Contains("Value: 5 for option: --psr-frequency is out of range for DCC-1448\nValid range is: [20 20000]", output);
            Assert.Contains("Value: 2 for option: --psr-level is out of range for DCC-1448\nValid range is: [0 1]", output);
            Assert.Equal(before, Run("-l"));
        }

        [Fact]
        public void SetDataInput_InstrumentTakesItAndRefusesOtherCapacitance()
        {
            // The filter is given as "DC", but the instrument reports it as "dc".
            Run("-d", "off", "-hp", "DC", "-f", "200");
            // 7 is not among the capacitances 5, 50, 100, 200 and 400. The query below still reads
            // 200, so the refused run changed nothing.
            Assert.Contains("ERROR: Invalid capacitance value.", Run("-f", "7"));
            string output = Run("-d", "-hp", "-f");

            Assert.Contains("--data off\n", output);
            Assert.Contains("--high-pass-filter dc\n", output);
            Assert.Contains("--capacitance 200\n", output);
        }

        [Fact]
        public void SetVdd_InstrumentTakesIt()
        {
            Run("--vdd", "off", "--vdd-level", "2.5");
            string output = Run("-v", "-vl");

            Assert.Contains("--vdd off\n", output);
            Assert.Contains("--vdd-level 2.5\n", output);
        }

        [Fact]
        public void SetPsrGenerator_InstrumentTakesIt()
        {
            Run("-p", "on", "-pw", "square", "-pf", "2000", "-pl", "0.5");
            string output = Run("-p", "-pw", "-pf", "-pl");

            Assert.Contains("--psr on\n", output);
            Assert.Contains("--psr-waveform square\n", output);
            Assert.Contains("--psr-frequency 2000\n", output);
            Assert.Contains("--psr-level 0.5\n", output);
        }

        [Fact]
        public void SetPdmDecimation_InstrumentTakesIt()
        {
            Run("-pd", "32");

            Assert.Contains("--pdm-decimation 32\n", Run("-pd"));
        }

        [Fact]
        public void QuerySetting_PrintsInstrumentAndValue()
        {
            Assert.StartsWith("Instrument # 0 (DCC-1448)\n--clock out\n", Run("-c"));
        }

        [Fact]
        public void ListAndIdentify_PrintEverySettingAndTheInfo()
        {
            string list = Run("-l");
            string identify = Run("-i");

            Assert.StartsWith("Listing settings for Instrument # 0 (DCC-1448)\n", list);
            // There are 13 settings, one "--name value" line each.
            Assert.Equal(13, Regex.Matches(list, @"^--[a-z-]+ \S+$", RegexOptions.Multiline).Count);
            Assert.Matches(@"^Instrument # 0\s+Model:\s+DCC-1448\s+Serial Number:\s+1448001\s+Firmware Version:", identify);
        }

        [Fact]
        public void ChooseInstrument_OnlyThatOneActs()
        {
            using (StandInInstrument second = new StandInInstrument("1448002"))
            {
                string ports = Instrument.LinkPath + ":" + second.LinkPath;

                // An instrument can be chosen by its index (1) or by its serial number (1448001 is
                // # 0). The query that follows, without -#, reports both instruments.
                RunOn(ports, "-#", "1", "-c", "low");
                RunOn(ports, "-#", "1448001", "-c", "high");
                string output = RunOn(ports, "-c");

                Assert.Contains("Instrument # 0 (DCC-1448)\n--clock high\n", output);
                Assert.Contains("Instrument # 1 (DCC-1448)\n--clock low\n", output);
                // 7 is neither an index nor a connected serial number.
                Assert.Contains("ERROR: Specified instrument # 7 is not connected.", RunOn(ports, "-#", "7", "-c"));
                string list = RunOn(ports, "-#", "1", "-l");
                Assert.Contains("Listing settings for Instrument # 1", list);
                Assert.DoesNotContain("Instrument # 0", list);
            }
        }

        [Fact]
        public void LibraryFromCode_FindsInstrumentSetsAndQueries()
        {
            // The library takes its ports from the same environment variable that Dccutil.Run sets
            // for child processes. Here it is set in the test process itself.
            Environment.SetEnvironmentVariable("PTD_SERIAL_PORTS", Instrument.LinkPath);
            DCC1448Control control = new DCC1448Control();
            control.SetPsrWaveform(PsrWaveformEnum.Square);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The level is set while the current culture writes decimals with a comma, yet the
            // value read back below must still be 2.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma decimal separator
            control.SetClockLevel(2.5f);
            // The culture is restored straight away, so the asserts and anything later on this
            // thread run in the original culture.
            CultureInfo.CurrentCulture = culture;

            Assert.Equal("1448001", control.getInstrumentInfo().SerialNumberString);
            // The instrument replies "psr-waveform=square:", and QueryInstrument is expected to
            // return it without the closing ':'.
            Assert.Equal("psr-waveform=square", control.QueryInstrument(DCC1448Setting.PSR_WAVEFORM));
            Assert.Equal("clock-level=2.5", control.QueryInstrument(DCC1448Setting.CLOCK_LEVEL));
            // Closes the port that the control opened while finding the instrument.
            control.GetInstrumentSerialPort().Close();
        }
    }
}
