/*
 * Converts between the model strings that instruments report and InstrumentType values, both ways.
 * Matching is exact and case-sensitive, so any other text, including null or "dcc-1448", becomes
 * Invalid, and Invalid or any unlisted value converts back to the text "Invalid".
 */
namespace PtdCommonDotNet
{
    public static class InstrumentModelEnum
    {
        public enum InstrumentType
        {
            Invalid = 0,
            DCC_1448,
            PQC_3048
        };

        public static InstrumentType ModelStringToInstrumentType(string modelString)
        {
            switch (modelString)
            {
                case "DCC-1448":
                    return InstrumentType.DCC_1448;
                case "PQC-3048":
                    return InstrumentType.PQC_3048;
                default:
                    return InstrumentType.Invalid;
            }
        }

        public static string InstrumentTypeToModelString(InstrumentType instrumentType)
        {
            switch (instrumentType)
            {
                case InstrumentType.DCC_1448:
                    return "DCC-1448";
                case InstrumentType.PQC_3048:
                    return "PQC-3048";
                default:
                    return "Invalid";
            }
        }
    }
}
