/*
 * Declares every switch of the utility as one options object. It has an instrument selector, the
 * hardware settings flagged IsHwSetting, and the actions flagged IsHwSetting = false: saving or
 * opening a file, identifying instruments, listing settings, restoring or saving defaults,
 * capturing PDM data to text or WAV, capturing the screen and resetting the DSP. The parser fills
 * one instance from the command line, and GetUsage builds help from the same attributes.
 */
using CommandLine;
using CommandLine.Text;
using System.Text;

namespace DccCommandLineUtility {
    /// <summary>
    /// The hardware-setting switches repeat those of AllFileLoadOptions with the same short names,
    /// long names, types and help strings. A change to one set should be mirrored in the other so
    /// both parse and describe a setting alike.
    /// </summary>
    internal class AllOptions : CommandLineOptionsBase {
        /// <summary>
        /// Kept as a raw string so it can carry either an instrument number or a serial number, as
        /// its help text says; turning it into an instrument is left to the code that reads it. It
        /// is the only option here without an IsHwSetting argument.
        /// </summary>
        [Option("#", "instrument", Required = false, HelpText = "Specific instrument # or serial number")]
        public string SpecificInstrumentNumberString { get; set; }

        [Option("c", "clock", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.ClockHelpString)]
        public ClockStateEnum ClockState { get; set; }

        /// <summary>
        /// Nullable numeric options stay null when their switch is absent, so an explicit 0 can be
        /// told apart from no value; enum options such as ClockState fall back to the enum's zero
        /// value instead.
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

        /// <summary>
        /// File-name options are plain strings and are null when the switch is not given.
        /// </summary>
        [Option("s", "save", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.SaveFileHelpString)]
        public string SaveFilename { get; set; }

        [Option("o", "open", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.LoadFileHelpString)]
        public string OpenFilename { get; set; }

        /// <summary>
        /// Boolean switches take no value and are false unless the switch appears.
        /// </summary>
        [Option("i", "identify", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.IdentifyHelpString)]
        public bool IdentifyConnectedInstruments { get; set; }

        [Option("l", "list", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.ListHelpString)]
        public bool ListCurrentSettings { get; set; }

        [Option("r", "restore", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.RestoreHelpString)]
        public bool RestoreFactoryDefaults { get; set; }

        [Option("sd", "save-defaults", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.SaveDefaultsHelpString)]
        public bool SaveCurrentSettingsAsPowerOnDefaults { get; set; }

        /// <summary>
        /// The text and WAV capture options name separate target files; only the output format
        /// differs between them.
        /// </summary>
        [Option("ca", "capture", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.CapturePdmToTextHelpString)]
        public string CapturePdmToTextFile { get; set; }

        [Option("cw", "capture-to-wav", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.CapturePdmToWavHelpString)]
        public string CapturePdmToWavFile { get; set; }

        [Option("sc", "screen-capture", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.ScreenCaptureHelpString)]
        public string CaptureScreenToFile { get; set; }

        [Option("rd", "reset-dsp", IsHwSetting = false, Required = false,
        HelpText = HelpStrings.ResetDspHelpString)]
        public bool ResetDsp { get; set; }

        /// <summary>
        /// Declared after the action switches, but it is flagged as a hardware setting like the
        /// clock, data, Vdd and PSR options.
        /// </summary>
        [Option("pd", "pdm-decimation", IsHwSetting = true, Required = false,
        HelpText = HelpStrings.PdmDecimationRateHelpString)]
        public int? PdmDecimationRate { get; set; }


        /// <summary>
        /// Marked with HelpOption so the parser calls it for usage text.
        /// </summary>
        [HelpOption]
        public string GetUsage() {
            var usage = new StringBuilder();
            // The handler adds the errors recorded while parsing into this instance to the
            // auto-built help, so the output reports them together with the option list.
            usage.Append(HelpText.AutoBuild(this, (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current)));
            return usage.ToString();
        }
    }
}
