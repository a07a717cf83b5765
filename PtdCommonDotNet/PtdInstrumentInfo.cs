/*
 * Identifies an instrument over an open serial port by sending short query messages for its model,
 * serial number and firmware version and keeping the value part of each reply. readInstrumentInfo
 * runs the three queries in turn and ties the result to the port. Its ModelString feeds
 * ModelTypeEnum, which the detector uses to filter. A failed query yields a null reply, which is
 * stored as an empty string.
 */
using System;
using System.IO.Ports;

namespace PtdCommonDotNet
{
    public class PtdInstrumentInfo
    {
        // message characters of the identification queries ('0' + message number)
        private const char MSG_GET_SYSTEM_FW_VERSION = '2';
        private const char MSG_GET_CHASSIS_MODEL_NUMBER = '4';
        private const char MSG_GET_CHASSIS_ESN = '6';

        /// <summary>
        /// The firmware version has no property; it is only printed by DisplayInfoOnConsole.
        /// </summary>
        private string _firmwareVersionString;

        public PtdInstrumentInfo(string modelString, string serialNumberString, string firmwareVersionString)
        {
            ModelString = modelString;
            SerialNumberString = serialNumberString;
            _firmwareVersionString = firmwareVersionString;
        }

        public string ModelString { get; }
        public string SerialNumberString { get; }
        public int InstrumentConnectionNumber { get; set; }
        public SerialPort InstrumentSerialPort { get; set; }

        /// <summary>
        /// This is recomputed from ModelString on each read, so an unknown model reads as Invalid.
        /// </summary>
        public InstrumentModelEnum.InstrumentType ModelTypeEnum
        {
            get { return InstrumentModelEnum.ModelStringToInstrumentType(ModelString); }
        }

        // returns the raw reply, e.g. "Model=DCC-1448", or null when nothing answers
        public static string getModelString(SerialPort serialPort)
        {
            return queryInstrument(serialPort, MSG_GET_CHASSIS_MODEL_NUMBER);
        }

        /// <summary>
        /// The three queries run one after another on the same port. A query that fails leaves its
        /// field as "" rather than null.
        /// </summary>
        public static PtdInstrumentInfo readInstrumentInfo(SerialPort serialPort)
        {
            PtdInstrumentInfo info = new PtdInstrumentInfo(
                replyValue(getModelString(serialPort)),
                replyValue(queryInstrument(serialPort, MSG_GET_CHASSIS_ESN)),
                replyValue(queryInstrument(serialPort, MSG_GET_SYSTEM_FW_VERSION)));
            info.InstrumentSerialPort = serialPort;
            return info;
        }

        public void DisplayInfoOnConsole()
        {
            Console.WriteLine("Instrument # " + InstrumentConnectionNumber);
            Console.WriteLine("  Model:            " + ModelString);
            Console.WriteLine("  Serial Number:    " + SerialNumberString);
            Console.WriteLine("  Firmware Version: " + _firmwareVersionString);
            // This prints an empty port name when no port has been set.
            Console.WriteLine("  Port:             " + InstrumentSerialPort?.PortName);
        }

        // '#', the message character, '0' (no payload), ':'; the reply is "name=value" up to ':'
        private static string queryInstrument(SerialPort serialPort, char messageCharacter)
        {
            try
            {
                // Discarding unread input keeps a late reply to an earlier query from being read
                // as this query's answer.
                serialPort.DiscardInBuffer();
                // For the model query this sends "#40:".
                serialPort.Write("#" + messageCharacter + "0:");
                // ReadTo returns the text before ':' and consumes the ':' itself. A timeout or a
                // closed port throws, and the catch turns that into null.
                return serialPort.ReadTo(":");
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string replyValue(string reply)
        {
            if (String.IsNullOrEmpty(reply))
            {
                return "";
            }
            // "Model=DCC-1448" becomes "DCC-1448". With no '=', IndexOf returns -1, so the whole
            // reply is kept after trimming.
            return reply.Substring(reply.IndexOf('=') + 1).Trim();
        }
    }
}
