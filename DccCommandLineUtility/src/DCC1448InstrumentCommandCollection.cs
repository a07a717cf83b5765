/*
 * Keeps a fixed table of command-line options for the DCC1448 settings and answers lookups against
 * it. Each entry pairs an option name with a DCC1448Setting and with inclusive int and float
 * limits. The constructor builds the table once, and every later method reads that same list.
 * Lookups scan it in order and take the first entry whose setting matches. Two switch-based
 * converters translate between AllSettingsEnum and DCC1448Setting for the thirteen settings the
 * table holds, and fall back to INVALID_SETTING for anything else. isLegalValue uses the boxed
 * type of a value to choose between the int limits and the float limits.
 */
using System.Collections.Generic;
using System.Linq;
using DCC1448ControlInterface;
using PtdCommonDotNet;

namespace DccCommandLineUtility
{
    /// <summary>
    /// INVALID_SETTING is zero and the rest count up from one. Only CLOCK_STATE through
    /// PDM_DECIMATION_RATE have cases in the converters below, so every SETTING_* member converts
    /// to INVALID_SETTING and finds no table entry.
    /// </summary>
    internal enum AllSettingsEnum
    {
        INVALID_SETTING = 0,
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
        PDM_DECIMATION_RATE,
        SETTING_MASTER_DIRECTION,
        SETTING_MASTER_STATE,
        SETTING_MASTER_FS_MULT,
        SETTING_MASTER_FREQUENCY,
        SETTING_FRAMEBIT_CONNECTOR_DIRECTION,
        SETTING_FRAMEBIT_FS_FREQ,
        SETTING_FRAMEBIT_FRAME_LENGTH,
        SETTING_FRAMEBIT_WORD_LENGTH,
        SETTING_DATA_DIRECTION,
        SETTING_DATA_OFFSET,
        SETTING_DATA_REAR_PANEL_DATA_SOURCE,
        SETTING_DATA_DIRECT_MODE,
        SETTING_BLUETOOTH_TERMINAL_MODE,
        SETTING_BLUETOOTH_FILE,
        SETTING_BLUETOOTH_NAME,
        SETTING_BLUETOOTH_ADDRESS,
        SETTING_IO_LEVEL,
    };


    /// <summary>
    /// Holds the option table and converts between the shared setting enum and the instrument's own
    /// setting enum.
    /// </summary>
    class DCC1448InstrumentCommandCollection
    {
        /// <summary>
        /// The table is built here and nowhere else, so every lookup on this instance sees the same
        /// entries.
        /// </summary>
        public DCC1448InstrumentCommandCollection()
        {
            _Dcc1448InstrumentCommandList = BuildDcc1448InstrumentCommandList();
        }
        /// <summary>
        /// Creates one entry per option in the order listed. Because lookups stop at the first
        /// match, a second entry for the same setting would never be found.
        /// </summary>
        private List<DCC1448InstrumentCommandInfo> BuildDcc1448InstrumentCommandList()
        {
            // Each entry is given as name, setting, minInt, maxInt, minFloat, maxFloat. A pair
            // that is not used is left at 0,0, so it admits only zero: an int 1 for --clock fails
            // while an int 0 passes.
            List<DCC1448InstrumentCommandInfo> infoList
                = new System.Collections.Generic.List<DCC1448InstrumentCommandInfo>()
            {
                        new  DCC1448InstrumentCommandInfo("--clock", DCC1448Setting.CLOCK_STATE, 0, 0, 0,0),
                        new  DCC1448InstrumentCommandInfo("--clock-frequency",DCC1448Setting.CLOCK_FREQUENCY, MIN_CLOCK_FREQ,MAX_CLOCK_FREQ,0,0),
                        new  DCC1448InstrumentCommandInfo("--clock-level",DCC1448Setting.CLOCK_LEVEL,0,0,1.4f,5.5f),
                        new  DCC1448InstrumentCommandInfo("--data", DCC1448Setting.DATA_STATE,0,0,0,0),
                        new  DCC1448InstrumentCommandInfo("--high-pass-filter",DCC1448Setting.DATA_COUPLING_TYPE,0,0,0,0),
                        new  DCC1448InstrumentCommandInfo("--capacitance", DCC1448Setting.DATA_CAPACITANCE,0,0,0,0),
                        new  DCC1448InstrumentCommandInfo("--vdd",DCC1448Setting.VDD_STATE,0,0,0,0),
                        new  DCC1448InstrumentCommandInfo("--vdd-level",DCC1448Setting.VDD_LEVEL,0,0,0,5.5f),
                        new  DCC1448InstrumentCommandInfo("--psr", DCC1448Setting.PSR_STATE,0,0,0,0),
                        new  DCC1448InstrumentCommandInfo("--psr-waveform",DCC1448Setting.PSR_WAVEFORM,0,0,0,0),
                        new  DCC1448InstrumentCommandInfo("--psr-frequency",DCC1448Setting.PSR_FREQUENCY,20,20000,0,0),
                        new  DCC1448InstrumentCommandInfo("--psr-level",DCC1448Setting.PSR_LEVEL,0,0,0,1f),
                        new  DCC1448InstrumentCommandInfo("--pdm-decimation",DCC1448Setting.PDM_DECIMATION_RATE,0,0,0,0),
              };
            return infoList;
        }
        /// <summary>
        /// Returns the list object itself rather than a copy, so a caller that adds or removes
        /// entries changes what every later lookup on this instance sees.
        /// </summary>
        public List<DCC1448InstrumentCommandInfo> GetDcc1448InstrumentCommandList()
        {
            return _Dcc1448InstrumentCommandList;
        }
        /// <summary>
        /// Converts the shared setting to the instrument setting and then returns the first table
        /// entry that matches it. The result is null for INVALID_SETTING and for every SETTING_*
        /// member, because those convert to INVALID_SETTING and no entry in the table uses that
        /// value.
        /// </summary>
        public DCC1448InstrumentCommandInfo FindInstrumentCommandInfo_DCC_1448(AllSettingsEnum whichSetting)
        {
            // All settings could be from either instrument, but the requesting coller would know the instrument type,
            // so the requesting instrument DLL would use the needed terms, like Dcc
            // convert the setting type into a setting which is known by the instrument,
            // and then search its command list below
            DCC1448InstrumentCommandInfo desiredCommand = null;
            DCC1448Setting desiredInstrumentSetting = DCC1448Setting.INVALID_SETTING;
            // This mapping repeats ConvertAllSettingToDCC1448Setting case for case. A new setting
            // has to be added to both switches and to the table, or this lookup will return null
            // for it.
            switch(whichSetting)
            {
                case AllSettingsEnum.CLOCK_STATE:
                    desiredInstrumentSetting = DCC1448Setting.CLOCK_STATE;
                    break;
                case AllSettingsEnum.CLOCK_FREQUENCY:                                         
                    desiredInstrumentSetting = DCC1448Setting.CLOCK_FREQUENCY;
                    break;
                case AllSettingsEnum.CLOCK_LEVEL:                                         
                    desiredInstrumentSetting = DCC1448Setting.CLOCK_LEVEL;
                    break;
                case AllSettingsEnum.DATA_STATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.DATA_STATE;
                    break;
                case AllSettingsEnum.DATA_COUPLING_TYPE:                                         
                    desiredInstrumentSetting = DCC1448Setting.DATA_COUPLING_TYPE;
                    break;
                case AllSettingsEnum.DATA_CAPACITANCE:                                         
                    desiredInstrumentSetting = DCC1448Setting.DATA_CAPACITANCE;
                    break;
                case AllSettingsEnum.VDD_STATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.VDD_STATE;
                    break;
                case AllSettingsEnum.VDD_LEVEL:                                         
                    desiredInstrumentSetting = DCC1448Setting.VDD_LEVEL;
                    break;
                case AllSettingsEnum.PSR_STATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_STATE;
                    break;
                case AllSettingsEnum.PSR_WAVEFORM:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_WAVEFORM;
                    break;
                case AllSettingsEnum.PSR_FREQUENCY:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_FREQUENCY;
                    break;
                case AllSettingsEnum.PSR_LEVEL:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_LEVEL;
                    break;
                case AllSettingsEnum.PDM_DECIMATION_RATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.PDM_DECIMATION_RATE;
                    break;
            }
            // now that we have the needed instrument setting, search the list for the command with the matching
            // instrument command
            foreach (DCC1448InstrumentCommandInfo commandInfo in _Dcc1448InstrumentCommandList)
            {
                if (commandInfo.MessageEnumGet == desiredInstrumentSetting)
                {
                    desiredCommand = commandInfo;
                    break;
                }
            }
            return desiredCommand;
        }
        /// <summary>
        /// Maps an instrument setting back to the shared enum. Any value without a case here,
        /// including INVALID_SETTING, comes back as AllSettingsEnum.INVALID_SETTING.
        /// </summary>
        public AllSettingsEnum convertDcc1448SettingToAllSetting(DCC1448Setting instrumentSetting)
        {
            AllSettingsEnum whichSettingToReturn = AllSettingsEnum.INVALID_SETTING;
            switch (instrumentSetting)
            {
                case DCC1448Setting.CLOCK_STATE:
                    whichSettingToReturn = AllSettingsEnum.CLOCK_STATE;
                    break;
                case DCC1448Setting.CLOCK_FREQUENCY:                                         
                    whichSettingToReturn = AllSettingsEnum.CLOCK_FREQUENCY;
                    break;
                case DCC1448Setting.CLOCK_LEVEL:                                         
                    whichSettingToReturn = AllSettingsEnum.CLOCK_LEVEL;
                    break;
                case DCC1448Setting.DATA_STATE:                                         
                    whichSettingToReturn = AllSettingsEnum.DATA_STATE;
                    break;
                case DCC1448Setting.DATA_COUPLING_TYPE:                                         
                    whichSettingToReturn = AllSettingsEnum.DATA_COUPLING_TYPE;
                    break;
                case DCC1448Setting.DATA_CAPACITANCE:                                         
                    whichSettingToReturn = AllSettingsEnum.DATA_CAPACITANCE;
                    break;
                case DCC1448Setting.VDD_STATE:                                         
                    whichSettingToReturn = AllSettingsEnum.VDD_STATE;
                    break;
                case DCC1448Setting.VDD_LEVEL:                                         
                    whichSettingToReturn = AllSettingsEnum.VDD_LEVEL;
                    break;
                case DCC1448Setting.PSR_STATE:                                         
                    whichSettingToReturn = AllSettingsEnum.PSR_STATE;
                    break;
                case DCC1448Setting.PSR_WAVEFORM:                                         
                    whichSettingToReturn = AllSettingsEnum.PSR_WAVEFORM;
                    break;
                case DCC1448Setting.PSR_FREQUENCY:                                         
                    whichSettingToReturn = AllSettingsEnum.PSR_FREQUENCY;
                    break;
                case DCC1448Setting.PSR_LEVEL:                                         
                    whichSettingToReturn = AllSettingsEnum.PSR_LEVEL;
                    break;
                case DCC1448Setting.PDM_DECIMATION_RATE:                                         
                    whichSettingToReturn = AllSettingsEnum.PDM_DECIMATION_RATE;
                    break;
            }
            return whichSettingToReturn;
        }
        /// <summary>
        /// Mapping in the opposite direction from convertDcc1448SettingToAllSetting. Unmapped
        /// inputs, which include all SETTING_* members, give DCC1448Setting.INVALID_SETTING.
        /// </summary>
        public DCC1448Setting ConvertAllSettingToDCC1448Setting(AllSettingsEnum whichSetting)
        {
            DCC1448Setting desiredInstrumentSetting = DCC1448Setting.INVALID_SETTING;
            switch(whichSetting)
            {
                case AllSettingsEnum.CLOCK_STATE:
                    desiredInstrumentSetting = DCC1448Setting.CLOCK_STATE;
                    break;
                case AllSettingsEnum.CLOCK_FREQUENCY:                                         
                    desiredInstrumentSetting = DCC1448Setting.CLOCK_FREQUENCY;
                    break;
                case AllSettingsEnum.CLOCK_LEVEL:                                         
                    desiredInstrumentSetting = DCC1448Setting.CLOCK_LEVEL;
                    break;
                case AllSettingsEnum.DATA_STATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.DATA_STATE;
                    break;
                case AllSettingsEnum.DATA_COUPLING_TYPE:                                         
                    desiredInstrumentSetting = DCC1448Setting.DATA_COUPLING_TYPE;
                    break;
                case AllSettingsEnum.DATA_CAPACITANCE:                                         
                    desiredInstrumentSetting = DCC1448Setting.DATA_CAPACITANCE;
                    break;
                case AllSettingsEnum.VDD_STATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.VDD_STATE;
                    break;
                case AllSettingsEnum.VDD_LEVEL:                                         
                    desiredInstrumentSetting = DCC1448Setting.VDD_LEVEL;
                    break;
                case AllSettingsEnum.PSR_STATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_STATE;
                    break;
                case AllSettingsEnum.PSR_WAVEFORM:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_WAVEFORM;
                    break;
                case AllSettingsEnum.PSR_FREQUENCY:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_FREQUENCY;
                    break;
                case AllSettingsEnum.PSR_LEVEL:                                         
                    desiredInstrumentSetting = DCC1448Setting.PSR_LEVEL;
                    break;
                case AllSettingsEnum.PDM_DECIMATION_RATE:                                         
                    desiredInstrumentSetting = DCC1448Setting.PDM_DECIMATION_RATE;
                    break;
            }
            return desiredInstrumentSetting;
        }

        /// <summary>
        /// Tells whether a boxed value lies within the inclusive limits of the table entry for
        /// whichSetting. Only a boxed float or a boxed int is tested. A double, long, string or
        /// null falls through both branches and returns false. The entry found is used without a
        /// null check, so when testValue is an int or float, whichSetting must have a table entry
        /// (see isSettingValid).
        /// </summary>
        public bool isLegalValue(DCC1448Setting whichSetting, object testValue)
        {
            bool isLegal = false;

            DCC1448InstrumentCommandInfo desiredCommand = null;
            // now that we have the needed instrument setting, search the list for the command with the matching
            // instrument command
            foreach (DCC1448InstrumentCommandInfo commandInfo in _Dcc1448InstrumentCommandList)
            {
                if (commandInfo.MessageEnumGet == whichSetting)
                {
                    desiredCommand = commandInfo;
                    break;
                }
            }
            // The boxed type decides which limits apply. For --clock-level, 5.5f passes and 5.6f
            // fails. A float passed for --clock-frequency is checked against that entry's float
            // pair 0,0, so only 0f passes.
            if (testValue is float)
            {
                float testVal = (float)(testValue);
                if (testVal >= desiredCommand.MinFloat && testVal <= desiredCommand.MaxFloat)
                {
                    isLegal = true;
                }
            }
            else if (testValue is int)
            {
                int testVal = (int)(testValue);
                if (testVal >= desiredCommand.MinInt && testVal <= desiredCommand.MaxInt)
                {
                    isLegal = true;
                }
            }

            return isLegal;
        }
        /// <summary>
        /// Returns true when any table entry uses instrumentSetting. With the current table that
        /// holds for the thirteen mapped settings and is false for INVALID_SETTING.
        /// </summary>
        public bool isSettingValid(DCC1448Setting instrumentSetting)
        {
            bool isSettingLegal = false;
            foreach (DCC1448InstrumentCommandInfo commandInfo in _Dcc1448InstrumentCommandList)
            {
                if (commandInfo.MessageEnumGet == instrumentSetting)
                {
                    isSettingLegal = true;
                    break;
                }
            }
            return isSettingLegal;
        }

        /// <summary>
        /// Returns the first table entry whose setting equals whichSetting, or null when there is
        /// none.
        /// </summary>
        public DCC1448InstrumentCommandInfo GetInstrumentCommandInfoForSetting(DCC1448Setting whichSetting,
            PtdInstrumentInfo instInfo)
        {
            DCC1448InstrumentCommandInfo desiredInstCommand = null;
            // Parses the model string of the supplied instrument info into an instrument type.
            InstrumentModelEnum.InstrumentType instModel = InstrumentModelEnum.ModelStringToInstrumentType(instInfo.ModelString);
            // find the appropriate DCC1448 setting, defined in the shared DLL 
            // by searching the instrument command list for a specific command
            foreach (DCC1448InstrumentCommandInfo candidateCommand in _Dcc1448InstrumentCommandList)
            {
                if (candidateCommand.MessageEnumGet == whichSetting)
                {
                    desiredInstCommand = candidateCommand;
                    break;
                }
            }            
            return desiredInstCommand;
        }

        /// <summary>
        /// Assigned once by the constructor; it is handed out by reference through
        /// GetDcc1448InstrumentCommandList.
        /// </summary>
        private List<DCC1448InstrumentCommandInfo> _Dcc1448InstrumentCommandList;
        /// <summary>
        /// These bounds match the range that HelpStrings.ClockFreqHelpString shows, so changing one
        /// without the other makes the help text disagree with validation.
        /// </summary>
        private const int MIN_CLOCK_FREQ = 500000;
        private const int MAX_CLOCK_FREQ = 4000000;
    }
}
