/*
 * Defines the value sets for instrument options. Every enum assigns zero to Invalid, and several
 * also give NotSet the value zero, so the two names compare equal and cannot be told apart once a
 * value has been stored.
 */
namespace DccCommandLineUtility
{
    public enum ClockStateEnum
    {
        Invalid = 0,
        /// <summary>
        /// NotSet has the same value as Invalid. For duplicate values, .NET does not define which
        /// name Enum.ToString returns, so printed output may show either name.
        /// </summary>
        NotSet = 0,
        In = 1,
        Out = 2,
        High = 3,
        Low = 4
    }

    public enum DataInputCapacitanceEnum
    {
        /// <summary>
        /// The members are numbered 1 to 5 in ascending order of capacitance. Casting one to int
        /// gives that position, not the picofarad value.
        /// </summary>
        Invalid = 0,
        InputCap5pF = 1,
        InputCap50pF = 2,
        InputCap100pF = 3,
        InputCap200pF = 4,
        InputCap400pF = 5
    }

    public enum DataInputCouplingTypeEnum
    {
        Invalid = 0,
        NotSet = 0,
        AC = 1,
        DC = 2
    }

    public enum DataJustificationEnum
    {
        Invalid = 0,
        Left = 1,
        Right = 2
    }

    public enum DataSourceEnum
    {
        Invalid = 0,
        USB = 1,
        SPDIF = 2
    }

    public enum DataStateEnum
    {
        Invalid = 0,
        NotSet = 0,
        On = 1,
        Off = 2
    }

    public enum InOutDirectionEnum
    {
        Invalid = 0,
        In = 1,
        Out = 2
    }

    public enum InstrumentModeEnum
    {
        Invalid = 0,
        PdmToSpdif = 1,
        CapturePdmData = 2
    }

    public enum OnOffEnum
    {
        Invalid = 0,
        On = 1,
        Off = 2
    }

    public enum PsrStateEnum
    {
        Invalid = 0,
        NotSet = 0,
        On = 1,
        Off = 2
    }

    public enum PsrWaveformEnum
    {
        Invalid = 0,
        NotSet = 0,
        Sine = 1,
        Square = 2
    }

    public enum StereoMonoEnum
    {
        Invalid = 0,
        Stereo = 1,
        Mono = 2
    }

    public enum VddStateEnum
    {
        Invalid = 0,
        NotSet = 0,
        On = 1,
        Off = 2
    }
}
