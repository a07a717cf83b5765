using CommandLine;
using CommandLine.Text;
using System.Text;

namespace DccCommandLineUtility {
    internal class AllFileLoadOptions : CommandLineOptionsBase {
        [Option("c", "clock", IsHwSetting = true, Required = false,
        HelpText = "Clock state [out|in|high|low]")]
        public ClockStateEnum ClockState { get; set; }

        [Option("cf", "clock-frequency", IsHwSetting = true, Required = false,
        HelpText = "Clock frequency [500000 - 4000000](Hz)")]
        public int? ClockFrequency { get; set; }

        [Option("cl", "clock-level", IsHwSetting = true, Required = false,
        HelpText = "Clock level [1.4 - 5.5](V peak)")]
        public float? ClockLevel { get; set; }

        [Option("d", "data", IsHwSetting = true, Required = false,
        HelpText = "Data connector state [on|off]")]
        public DataStateEnum DataState { get; set; }

        [Option("hp", "high-pass-filter", IsHwSetting = true, Required = false,
        HelpText = "Data coupling type [ac|dc]")]
        public DataInputCouplingTypeEnum CouplingType { get; set; }

        [Option("f", "capacitance", IsHwSetting = true, Required = false,
        HelpText = "Data input capacitance [5|50|100|200|400](pF)")]
        public int? InputCapacitance { get; set; }

        [Option("v", "vdd", IsHwSetting = true, Required = false,
        HelpText = "Vdd state [on|off]")]
        public VddStateEnum VddState { get; set; }

        [Option("vl", "vdd-level", IsHwSetting = true, Required = false,
        HelpText = "Vdd level [0 - 5.5](V)")]
        public float? VddLevel { get; set; }

        [Option("p", "psr", IsHwSetting = true, Required = false,
        HelpText = "Psr generator state [on|off]")]
        public PsrStateEnum PsrState { get; set; }

        [Option("pw", "psr-waveform", IsHwSetting = true, Required = false,
        HelpText = "Psr generator waveform [sine|square]")]
        public PsrWaveformEnum PsrWaveform { get; set; }

        [Option("pf", "psr-frequency", IsHwSetting = true, Required = false,
        HelpText = "Psr generator frequency [20 - 20000](Hz)")]
        public int? PsrFrequency { get; set; }

        [Option("pl", "psr-level", IsHwSetting = true, Required = false,
        HelpText = "Psr generator level [0 - 1](V pp)")]
        public float? PsrLevel { get; set; }

        [Option("pd", "pdm-decimation", IsHwSetting = true, Required = false,
        HelpText = "Pdm decimation rate [32|64]")]
        public int? PdmDecimationRate { get; set; }

        [HelpOption]
        public string GetUsage() {
            var usage = new StringBuilder();
            usage.Append(HelpText.AutoBuild(this, (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current)));
            return usage.ToString();
        }
    }
}
