/*
 * Holds the help text for each command-line option as compile-time constants. The bracketed part
 * lists the accepted words or the numeric range, and a parenthesised unit follows where there is
 * one. Nothing here is checked against the option table, so the ranges must be kept in step with
 * the limits in DCC1448InstrumentCommandCollection by hand.
 */
using System.Collections.Generic;
using System.Linq;

namespace DccCommandLineUtility
{
    class HelpStrings
    {
        public const string ClockHelpString
            = "Clock state [out|in|high|low]";
        /// <summary>
        /// The range shown is the same as MIN_CLOCK_FREQ and MAX_CLOCK_FREQ.
        /// </summary>
        public const string ClockFreqHelpString
            = "Clock frequency [500000 - 4000000](Hz)";
        /// <summary>
        /// Matches the float limits 1.4f to 5.5f in the --clock-level table entry.
        /// </summary>
        public const string ClockLevelHelpString
            = "Clock level [1.4 - 5.5](V peak)";
        public const string DataHelpString
            = "Data connector state [on|off]";
        public const string HighPassFilterHelpString
            = "Data coupling type [ac|dc]";
        /// <summary>
        /// The five values line up with the InputCap members of DataInputCapacitanceEnum, which are
        /// numbered 1 to 5.
        /// </summary>
        public const string CapacitanceHelpString
            = "Data input capacitance [5|50|100|200|400](pF)";
        public const string VddHelpString
            = "Vdd state [on|off]";
        /// <summary>
        /// Matches the float limits 0 to 5.5f in the --vdd-level entry.
        /// </summary>
        public const string VddLevelHelpString
            = "Vdd level [0 - 5.5](V)";
        public const string PsrHelpString
            = "Psr generator state [on|off]";
        public const string PsrWaveformHelpString
            = "Psr generator waveform [sine|square]";
        /// <summary>
        /// Matches the int limits 20 to 20000 in the --psr-frequency entry.
        /// </summary>
        public const string PsrFreqHelpString
            = "Psr generator frequency [20 - 20000](Hz)";
        /// <summary>
        /// Matches the float limits 0 to 1f in the --psr-level entry.
        /// </summary>
        public const string PsrLevelHelpString
            = "Psr generator level [0 - 1](V pp)";
        public const string SaveFileHelpString
            = "Save settings into [filename]";
        public const string LoadFileHelpString
            = "Load settings from [filename]";
        public const string IdentifyHelpString
            = "Identifies connected instruments";
        public const string ListHelpString
            = "List current instrument settings";
        public const string RestoreHelpString
            = "Restore factory default settings";
        public const string SaveDefaultsHelpString
            = "Save current settings as power on defaults";
        public const string CapturePdmToTextHelpString
            = "save PDM data into [filename] as text file";
        public const string CapturePdmToWavHelpString
            = "save PDM data into [filename] as .wav file";
        public const string ScreenCaptureHelpString
            = "[filename] to save screen bitmap into";
        public const string ResetDspHelpString
            = "Reset dsp subsystem";
        public const string PdmDecimationRateHelpString
            = "Pdm decimation rate [32|64]";
    }
}
