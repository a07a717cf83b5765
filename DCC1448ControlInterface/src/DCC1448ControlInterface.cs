/*
 * Defines the protocol values and the public contract that DCC1448Control implements. Most setting
 * enums reserve 0 for Invalid so their valid members start at 1, and the setters send a member's
 * value minus one as a digit. MessageNumberEnum numbers each protocol message, and adding its
 * value to '0' gives the character sent after '#'. DCC1448Setting keys the setting-to-message
 * maps, and IDCC1448ControlInterface lists the operations callers use.
 */
using System.IO.Ports;

using PtdCommonDotNet;

namespace DCC1448ControlInterface
{
    /// <summary>
    /// Sent as the value minus one: In 0, Out 1, High 2, Low 3.
    /// </summary>
    public enum ClockStateEnum
    {
        Invalid=0,
        In,
        Out,
        High,
        Low,
    };

    /// <summary>
    /// On sends 0 and Off sends 1; VddStateEnum and PsrStateEnum follow the same pattern.
    /// </summary>
    public enum DataStateEnum
    {
        Invalid=0,
        On,
        Off
    };

    public enum DataInputCouplingTypeEnum
    {
        Invalid=0,
        AC,
        DC
    };

    /// <summary>
    /// InputCap5pF sends 0, up through InputCap400pF, which sends 4.
    /// </summary>
    public enum DataInputCapacitanceEnum
    {
        Invalid=0,
        InputCap5pF,
        InputCap50pF,
        InputCap100pF,
        InputCap200pF,
        InputCap400pF
    };

    public enum VddStateEnum
    {
        Invalid=0,
        On,
        Off
    };

    public enum PsrStateEnum
    {
        Invalid=0,
        On,
        Off
    };

    /// <summary>
    /// Sine sends 0, Square sends 1.
    /// </summary>
    public enum PsrWaveformEnum
    {
        Invalid=0,
        Sine,
        Square
    };

    /// <summary>
    /// CapturePdmData sends these as raw character codes, not digits: PdmToSpdif as byte 1 and
    /// CapturePdmData as byte 2.
    /// </summary>
    public enum InstrumentModeEnum
    {
        Invalid=0,
        PdmToSpdif,
        CapturePdmData
    };

    /// <summary>
    /// Outgoing frames use '0' plus the value, as the trailing comments show. SerialPortParser
    /// casts an incoming type byte to this enum without that offset, so CapturePdmData matches
    /// MSG_EVENT_CAPTURE_DONE against the raw byte 35.
    /// </summary>
    public enum MessageNumberEnum
    {
        MSG_INVALID = 0,
        MSG_CONFIGURE_FOR_FW_UPDATE = 1,        /* '1' */
        MSG_GET_SYSTEM_FW_VERSION = 2,          /* '2' */
        MSG_SET_CHASSIS_MODEL_NUMBER = 3,       /* '3' */
        MSG_GET_CHASSIS_MODEL_NUMBER = 4,       /* '4' */
        MSG_SET_CHASSIS_ESN = 5,                /* '5' */
        MSG_GET_CHASSIS_ESN = 6,                /* '6' */
        MSG_SET_MFG_DATE = 7,                   /* '7' */
        MSG_GET_MFG_DATE = 8,                   /* '8' */
        MSG_SET_CLOCK_STATE = 9,                /* '9' */
        MSG_GET_CLOCK_STATE = 10,               /* ':' */
        MSG_SET_CLOCK_FREQUENCY = 11,           /* ';' */
        MSG_GET_CLOCK_FREQUENCY = 12,           /* '<' */
        MSG_SET_CLOCK_LEVEL = 13,               /* '=' */
        MSG_GET_CLOCK_LEVEL = 14,               /* '>' */
        MSG_SET_DATA_STATE = 15,                /* '?' */
        MSG_GET_DATA_STATE = 16,                /* '@' */
        MSG_SET_COUPLING_MODE = 17,             /* 'A' */
        MSG_GET_COUPLING_MODE = 18,             /* 'B' */
        MSG_SET_INPUT_CAPACITANCE = 19,         /* 'C' */
        MSG_GET_INPUT_CAPACITANCE = 20,         /* 'D' */
        MSG_SET_VDD_STATE = 21,                 /* 'E' */
        MSG_GET_VDD_STATE = 22,                 /* 'F' */
        MSG_SET_VDD_LEVEL = 23,                 /* 'G' */
        MSG_GET_VDD_LEVEL = 24,                 /* 'H' */
        MSG_SET_PSR_STATE = 25,                 /* 'I' */
        MSG_GET_PSR_STATE = 26,                 /* 'J' */
        MSG_SET_PSR_WAVEFORM = 27,              /* 'K' */
        MSG_GET_PSR_WAVEFORM = 28,              /* 'L' */
        MSG_SET_PSR_FREQUENCY = 29,             /* 'M' */
        MSG_GET_PSR_FREQUENCY = 30,             /* 'N' */
        MSG_SET_PSR_LEVEL = 31,                 /* 'O' */
        MSG_GET_PSR_LEVEL = 32,                 /* 'P' */
        MSG_RESTORE_FACTORY_DEFAULTS = 33,      /* 'Q' */
        MSG_SET_INSTRUMENT_MODE = 34,           /* 'R' */
        MSG_EVENT_CAPTURE_DONE = 35,            /* 'S' */
        MSG_GET_CAPTURE_DATA = 36,              /* 'T' */
        MSG_CAPTURE_DATA = 37,                  /* 'U' */
        MSG_SAVE_DEFAULTS = 38,                 /* 'V' */
        MSG_SET_SCREEN_CAPTURE_STATE = 39,      /* 'W' */
        MSG_GET_SCREEN_IMAGE_FORMAT = 40,       /* 'X' */
        MSG_GET_SCREEN_PIXEL = 41,              /* 'Y' */
        MSG_RESET_DSP = 42,                     /* 'Z' */
        MSG_SET_PDM_DECIMATION_RATE = 43,       /* '[' */
        MSG_GET_PDM_DECIMATION_RATE = 44,       /* '\' */
    };

    /// <summary>
    /// Keys for the get and set maps in DCC1448Control. INSTRUMENT_MODE has only a set entry and
    /// INVALID_SETTING has neither, so querying either one throws.
    /// </summary>
    public enum DCC1448Setting
    {
        INVALID_SETTING=0,
        CLOCK_STATE,
        CLOCK_FREQUENCY,
        CLOCK_LEVEL,
        DATA_STATE,
        DATA_COUPLING_TYPE,
        DATA_CAPACITANCE,
        VDD_STATE,
        VDD_LEVEL,
        PSR_STATE,
        PSR_WAVEFORM,
        PSR_FREQUENCY,
        PSR_LEVEL,
        INSTRUMENT_MODE,
        PDM_DECIMATION_RATE,
    };

    /// <summary>
    /// Unlike the other enums, SetPdmDecimationRate sends the value itself: rate 32 as 1 and rate
    /// 64 as 2.
    /// </summary>
    public enum PdmDecimationRateEnum
    {
        Invalid=0,
        PdmDecimationRate32,
        PdmDecimationRate64,
    };

    /// <summary>
    /// getInstrumentInfo and GetInstrumentSerialPort return null when DCC1448Control's
    /// parameterless constructor found no instrument.
    /// </summary>
    public interface IDCC1448ControlInterface
    {
        PtdInstrumentInfo getInstrumentInfo();
        SerialPort GetInstrumentSerialPort();
        void SetClockState(ClockStateEnum newClockState);
        void SetClockFrequency(int newClockFrequency);
        void SetClockLevel(float newClockLevel);
        void SetDataState(DataStateEnum newDataState);
        void SetCouplingMode(DataInputCouplingTypeEnum newCouplingType);
        void SetInputCapacitance(DataInputCapacitanceEnum newCapSetting);
        void SetVddState(VddStateEnum newVddState);
        void SetVddLevel(float newVddLevel);
        void SetPsrState(PsrStateEnum newPsrState);
        void SetPsrWaveform(PsrWaveformEnum newPsrWaveform);
        void SetPsrFrequency(int newPsrFrequency);
        void SetPsrLevel(float newPsrLevel);
        void SetPdmDecimationRate(PdmDecimationRateEnum newDecimationRate);

        void ResetDsp();
        void SaveScreenCaptureToFile(string filename);
        void RestoreFactoryDefaults();
        void SaveCurrentSettingsAsPowerOnDefaults();
        string QueryInstrument(DCC1448Setting whichSetting);
        PdmDataCollection CapturePdmData(PdmCaptureType captureType);
    }
}
