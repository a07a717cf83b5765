/*
 * Declares the optional hardware-setting switches for clock, data input, Vdd, PSR and PDM
 * decimation, each flagged IsHwSetting. The parser fills one instance from the matching short or
 * long switches. GetUsage reads the same attributes to build help, so each switch's name and help
 * string are defined in one place.
 */
using CommandLine;
using CommandLine.Text;
using System.Text;

namespace DccCommandLineUtility {
    /// <summary>
    /// Required is false on every option, so a command line with none of these switches still
    /// parses and leaves each property at its default.
    /// </summary>
    internal class AllFileLoadOptions : CommandLineOptionsBase {
        /// <summary>
        /// Enum-typed options are not nullable, so when the switch is absent the property holds the
        /// enum's zero value rather than null.
        /// </summary>
        [Option("c", "clock", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.ClockHelpString)]
        public ClockStateEnum ClockState { get; set; }

        /// <summary>
        /// Nullable, so an absent switch stays null and remains distinct from an explicit 0; the
        /// same holds for every int? and float? option below.
        /// </summary>
        [Option("cf", "clock-frequency", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.ClockFreqHelpString)]
        public int? ClockFrequency { get; set; }

        [Option("cl", "clock-level", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.ClockLevelHelpString)]
        public float? ClockLevel { get; set; }

        [Option("d", "data", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.DataHelpString)]
        public DataStateEnum DataState { get; set; }

        [Option("hp", "high-pass-filter", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.HighPassFilterHelpString)]
        public DataInputCouplingTypeEnum CouplingType { get; set; }

        [Option("f", "capacitance", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.CapacitanceHelpString)]
        public int? InputCapacitance { get; set; }

        [Option("v", "vdd", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.VddHelpString)]
        public VddStateEnum VddState { get; set; }

        [Option("vl", "vdd-level", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.VddLevelHelpString)]
        public float? VddLevel { get; set; }

        [Option("p", "psr", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.PsrHelpString)]
        public PsrStateEnum PsrState { get; set; }

        [Option("pw", "psr-waveform", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.PsrWaveformHelpString)]
        public PsrWaveformEnum PsrWaveform { get; set; }

        [Option("pf", "psr-frequency", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.PsrFreqHelpString)]
        public int? PsrFrequency { get; set; }

        [Option("pl", "psr-level", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.PsrLevelHelpString)]
        public float? PsrLevel { get; set; }

        [Option("pd", "pdm-decimation", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.PdmDecimationRateHelpString)]
        public int? PdmDecimationRate { get; set; }

        /// <summary>
        /// The HelpOption attribute marks this as the method the parser calls to produce usage
        /// text.
        /// </summary>
        [HelpOption]
        public string GetUsage() {
            var usage = new StringBuilder();
            // AutoBuild lists the Option attributes of this instance, and the handler adds the
            // parse errors recorded on this instance into the help text being built.
            usage.Append(HelpText.AutoBuild(this, (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current)));
            return usage.ToString();
        }
    }
}
