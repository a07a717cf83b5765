/*
 * Runs dccutil against a port path that cannot exist, so no instrument answers, and checks what it
 * prints and its exit code at plain startup, on the help option and on bad arguments. Each test
 * reads one run's exit code and combined output from Dccutil.Run.
 */
using Xunit;

namespace DccUtil.Tests
{
    public class StartAndHelpTests
    {
        private const string NoSuchPort = "/nonexistent/dcc1448";

        [Fact]
        public void StartWithoutInstrument_PrintsBannerAndNoneFound()
        {
            var (exitCode, output) = Dccutil.Run(NoSuchPort, null);

            Assert.Equal(0, exitCode);
            Assert.Contains("Example Instruments, Inc, Instrument Control Utility", output);
            // The version must end its line; \r?\n accepts either line ending.
            Assert.Matches(@"Version \d+\.\d+\.\d+\r?\n", output);
            Assert.Contains("No DCC-1448 Instruments Found", output);
            Assert.Contains("/? or --help for usage information", output);
        }

        [Fact]
        public void Help_ListsEveryOptionAndExits1()
        {
            var (exitCode, output) = Dccutil.Run(NoSuchPort, null, "/?");

            Assert.Equal(1, exitCode);
            foreach (string option in new[] { "--instrument", "--clock", "--clock-frequency", "--clock-level", "--data", "--high-pass-filter",
                "--capacitance", "--vdd", "--vdd-level", "--psr", "--psr-waveform", "--psr-frequency", "--psr-level", "--save", "--open",
                "--identify", "--list", "--restore", "--save-defaults", "--capture", "--capture-to-wav", "--screen-capture", "--reset-dsp", "--pdm-decimation" })
            {
                // The trailing space keeps an option from passing only as the prefix of a longer
                // one, such as --clock inside --clock-frequency.
                Assert.Contains(option + " ", output);
            }
            Assert.DoesNotContain("ERROR", output);
        }

        [Fact]
        public void ParseErrors_AreNamedWithTheUsageAndExit1()
        {
            // Four different faults go in one run, and every one must be named, so parsing has to
            // keep going past the first.
            var (exitCode, output) = Dccutil.Run(NoSuchPort, null, "--bogus", "-c", "sideways", "-cf", "fast", "-s");

            Assert.Equal(1, exitCode);
            Assert.Contains("Unknown option: --bogus", output);
            Assert.Contains("Invalid value 'sideways' for option: -c", output);
            Assert.Contains("Invalid value 'fast' for option: -cf", output);
            Assert.Contains("Missing value for option: -s", output);
            // The last option of the usage text shows the usage was printed with the errors.
            Assert.Contains("--pdm-decimation", output);
            // Bad arguments must stop the run before any instrument search.
            Assert.DoesNotContain("No DCC-1448 Instruments Found", output);
        }
    }
}
