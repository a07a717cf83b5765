/*
 * Represents one row of the option table: the option name, the instrument setting it drives, and
 * inclusive int and float limits. isLegalValue chooses between the int and float limits according
 * to the boxed type of the value being tested.
 */
using DCC1448ControlInterface;

namespace DccCommandLineUtility
{
    class DCC1448InstrumentCommandInfo
    {
        public  DCC1448InstrumentCommandInfo(string longName, DCC1448Setting whichSetting,
            int minInt, int maxInt,
            float minFloat, float maxFloat)
        {
            this.LongName = longName;
            this.MessageEnumGet = whichSetting;
            this.MinInt = minInt;
            this.MaxInt = maxInt;
            this.MinFloat = minFloat;
            this.MaxFloat = maxFloat;
        }
        public string LongName { get; set; }
        /// <summary>
        /// Lookups in the collection compare against this setting, and the first matching row wins.
        /// </summary>
        public DCC1448Setting MessageEnumGet { get; set; }
        /// <summary>
        /// The int and float limits are inclusive bounds; a pair left at 0,0 admits only zero.
        /// </summary>
        public int MinInt { get; set; }
        public int MaxInt { get; set; }
        public float MinFloat { get; set; }
        public float MaxFloat { get; set; }
    }
}
