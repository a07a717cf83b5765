/*
 * Drives a DCC-1448 instrument over one serial port by writing short ASCII frames made of '#', a
 * message character, a payload length, the payload and ':'. Replies are read either as text up to
 * ':' or as binary frames through SerialPortParser. A constructor either checks a port it is given
 * or scans for a port whose model string matches, and every later call uses that one port. Setters
 * and single-shot commands write a frame and return. QueryInstrument, the screen-capture routines
 * and CapturePdmData also read replies, and the last two run multi-step exchanges in a fixed
 * order. The finalizer closes the port.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Drawing;
using System.Globalization;

using System.IO;

using PtdCommonDotNet;

namespace DCC1448ControlInterface
{
    public class DCC1448Control : IDCC1448ControlInterface
    {
        /// <summary>
        /// Width of the zero-padded clock frequency payload; it must agree with the hard-coded
        /// length character '7' in SetClockFrequency.
        /// </summary>
        private const int NUM_BYTES_FOR_FLOAT_VALUE = 7;
        private const string FLOAT_FORMAT_STRING = "%07.0f";

        private const int MICROCHIP_USB_VID = 1240;

        /// <summary>
        /// Every command and read goes through this one port, and the finalizer closes it, so this
        /// object owns it once constructed. It and _instrumentInfo stay null when the parameterless
        /// constructor finds no match.
        /// </summary>
        private SerialPort _instrumentSerialPort;
        private PtdInstrumentInfo _instrumentInfo;

        /// <summary>
        /// The get map feeds QueryInstrument; the set map also holds INSTRUMENT_MODE, which the get
        /// map lacks.
        /// </summary>
        private Dictionary<DCC1448Setting, MessageNumberEnum> _getSettingMap;
        private Dictionary<DCC1448Setting, MessageNumberEnum> _setSettingMap;

        #region Constructors

        /// <summary>
        /// Takes a port the caller has located, reads its identity, and throws SystemException
        /// unless the model string is exactly "DCC-1448". Only this path stores the connection
        /// number.
        /// </summary>
        public DCC1448Control(SerialPort instrumentSerialPort, int connectionNumber)
        {
            _getSettingMap = buildGetSettingMap();
            _setSettingMap = buildSetSettingMap();

            _instrumentSerialPort = instrumentSerialPort;
            _instrumentInfo = PtdInstrumentInfo.readInstrumentInfo(_instrumentSerialPort);
            _instrumentInfo.InstrumentConnectionNumber = connectionNumber;
            if (String.Compare(_instrumentInfo.ModelString, "DCC-1448") != 0)
            {
                throw new SystemException("Detected instrument is not a DCC-1448.");
            }
        }

        /// <summary>
        /// Keeps the first port from the detector whose model is DCC-1448; if none matches, the
        /// port and info stay null and later commands throw NullReferenceException.
        /// </summary>
        public DCC1448Control()
        {
            _getSettingMap = buildGetSettingMap();
            _setSettingMap = buildSetSettingMap();

            PtdInstrumentDetector detector = new PtdInstrumentDetector();
            List<SerialPort> dcc1448List = detector.scanForPtdDeviceSerialPorts();

            foreach (SerialPort serialPort in dcc1448List)
            {
                if (serialPort == null)
                {
                    continue;
                }

                String modelString = PtdInstrumentInfo.getModelString(serialPort);
                if (!String.IsNullOrEmpty(modelString))
                {
                    // Drops everything up to the first '=' and trims, so "Model = DCC-1448 "
                    // becomes "DCC-1448"; with no '=', IndexOf gives -1 and the whole string is
                    // kept.
                    modelString = modelString.Substring(modelString.IndexOf('=') + 1);
                    modelString = modelString.Trim();
                }

                if (String.Compare(modelString, "DCC-1448") == 0)
                {
                    _instrumentSerialPort = serialPort;
                    _instrumentInfo = PtdInstrumentInfo.readInstrumentInfo(_instrumentSerialPort);
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// QueryInstrument indexes this map directly, so a setting missing here (INSTRUMENT_MODE,
        /// INVALID_SETTING) makes the query throw KeyNotFoundException.
        /// </summary>
        private Dictionary<DCC1448Setting, MessageNumberEnum> buildGetSettingMap()
        {
            return 
            new Dictionary<DCC1448Setting, MessageNumberEnum>()
            {
                {DCC1448Setting.CLOCK_STATE, 			MessageNumberEnum.MSG_GET_CLOCK_STATE},
                {DCC1448Setting.CLOCK_FREQUENCY, 		MessageNumberEnum.MSG_GET_CLOCK_FREQUENCY},
                {DCC1448Setting.CLOCK_LEVEL,			MessageNumberEnum.MSG_GET_CLOCK_LEVEL},
                {DCC1448Setting.DATA_STATE,				MessageNumberEnum.MSG_GET_DATA_STATE},
                {DCC1448Setting.DATA_COUPLING_TYPE,		MessageNumberEnum.MSG_GET_COUPLING_MODE},
                {DCC1448Setting.DATA_CAPACITANCE,		MessageNumberEnum.MSG_GET_INPUT_CAPACITANCE},
                {DCC1448Setting.VDD_STATE,				MessageNumberEnum.MSG_GET_VDD_STATE},
                {DCC1448Setting.VDD_LEVEL,				MessageNumberEnum.MSG_GET_VDD_LEVEL},
                {DCC1448Setting.PSR_STATE,				MessageNumberEnum.MSG_GET_PSR_STATE},
                {DCC1448Setting.PSR_WAVEFORM,			MessageNumberEnum.MSG_GET_PSR_WAVEFORM},
                {DCC1448Setting.PSR_FREQUENCY,			MessageNumberEnum.MSG_GET_PSR_FREQUENCY},
                {DCC1448Setting.PSR_LEVEL,				MessageNumberEnum.MSG_GET_PSR_LEVEL},
                {DCC1448Setting.PDM_DECIMATION_RATE,	MessageNumberEnum.MSG_GET_PDM_DECIMATION_RATE},
            };
        }
    
        /// <summary>
        /// The setters below write their message characters as literals, and each equals '0' plus
        /// the value listed here, e.g. MSG_SET_CLOCK_STATE 9 gives '9'.
        /// </summary>
        private Dictionary<DCC1448Setting, MessageNumberEnum> buildSetSettingMap()
        {
            return
            new Dictionary<DCC1448Setting, MessageNumberEnum>()
            {
                {DCC1448Setting.CLOCK_STATE, 			MessageNumberEnum.MSG_SET_CLOCK_STATE},
                {DCC1448Setting.CLOCK_FREQUENCY, 		MessageNumberEnum.MSG_SET_CLOCK_FREQUENCY},
                {DCC1448Setting.CLOCK_LEVEL,			MessageNumberEnum.MSG_SET_CLOCK_LEVEL},
                {DCC1448Setting.DATA_STATE,				MessageNumberEnum.MSG_SET_DATA_STATE},
                {DCC1448Setting.DATA_COUPLING_TYPE,		MessageNumberEnum.MSG_SET_COUPLING_MODE},
                {DCC1448Setting.DATA_CAPACITANCE,		MessageNumberEnum.MSG_SET_INPUT_CAPACITANCE},
                {DCC1448Setting.VDD_STATE,				MessageNumberEnum.MSG_SET_VDD_STATE},
                {DCC1448Setting.VDD_LEVEL,				MessageNumberEnum.MSG_SET_VDD_LEVEL},
                {DCC1448Setting.PSR_STATE,				MessageNumberEnum.MSG_SET_PSR_STATE},
                {DCC1448Setting.PSR_WAVEFORM,			MessageNumberEnum.MSG_SET_PSR_WAVEFORM},
                {DCC1448Setting.PSR_FREQUENCY,			MessageNumberEnum.MSG_SET_PSR_FREQUENCY},
                {DCC1448Setting.PSR_LEVEL,				MessageNumberEnum.MSG_SET_PSR_LEVEL},
                {DCC1448Setting.INSTRUMENT_MODE,		MessageNumberEnum.MSG_SET_INSTRUMENT_MODE},
                {DCC1448Setting.PDM_DECIMATION_RATE,	MessageNumberEnum.MSG_SET_PDM_DECIMATION_RATE},
            };
        }

        /// <summary>
        /// Closes the held port during finalization, even a port handed in by the caller, and
        /// ignores close failures; callers sharing the port should not keep using it after this
        /// object is collected.
        /// </summary>
        ~DCC1448Control()
        {
            if (_instrumentSerialPort != null)
            {
                try
                {
                    _instrumentSerialPort.Close();
                }
                catch (SystemException)
                {
                }
            }
        }

        public PtdInstrumentInfo getInstrumentInfo()
        {
            return _instrumentInfo;
        }

        public SerialPort GetInstrumentSerialPort()
        {
            return _instrumentSerialPort;
        }

        /// <summary>
        /// Frame is '#', '9', length '1', then the state minus one as a decimal digit: Out (2)
        /// sends "#911:". The length assumes one digit, so Invalid (0) is not a usable input.
        /// </summary>
        public void SetClockState(ClockStateEnum newClockState)
        {
            Char MessageNumber = '9';

            //build the string that has the command to configure the clock state
            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((byte)(newClockState-1));
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// Zero-pads to seven digits so the payload matches length '7': 48000 becomes "0048000",
        /// giving "#;70048000:". Values must be 0 to 9,999,999 to stay at seven characters.
        /// </summary>
        public void SetClockFrequency(int newClockFrequency)
        {
            string formattedFloatString = newClockFrequency.ToString("D" + NUM_BYTES_FOR_FLOAT_VALUE);
            Char MessageNumber = ';';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('7');
            sb.Append(formattedFloatString);
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// One decimal place in the invariant culture keeps '.' as the separator whatever the
        /// machine locale; 1.8 becomes "1.8", three characters as length '3' declares, which holds
        /// for 0.0 to 9.9.
        /// </summary>
        public void SetClockLevel(float newClockLevel)
        {
            string formattedFloatString = newClockLevel.ToString("F1", CultureInfo.InvariantCulture);
            Char MessageNumber = '=';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('3');
            sb.Append(formattedFloatString);
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// Same one-digit encoding as SetClockState: On sends 0, Off sends 1.
        /// </summary>
        public void SetDataState(DataStateEnum newDataState)
        {
            Char MessageNumber = '?';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((byte)(newDataState-1));
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// AC sends 0, DC sends 1.
        /// </summary>
        public void SetCouplingMode(DataInputCouplingTypeEnum newCouplingType)
        {
            Char MessageNumber = 'A';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((byte)(newCouplingType-1));
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// InputCap5pF sends 0, up through InputCap400pF, which sends 4.
        /// </summary>
        public void SetInputCapacitance(DataInputCapacitanceEnum newCapSetting)
        {
            Char MessageNumber = 'C';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((byte)(newCapSetting-1));
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        public void SetVddState(VddStateEnum newVddState)
        {
            Char MessageNumber = 'E';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((byte)(newVddState-1));
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// Same three-character, one-decimal payload as SetClockLevel.
        /// </summary>
        public void SetVddLevel(float newVddLevel)
        {
            Char MessageNumber = 'G';

            string formattedFloatString = newVddLevel.ToString("F1", CultureInfo.InvariantCulture);

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('3');
            sb.Append(formattedFloatString);
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        public void SetPsrState(PsrStateEnum newPsrState)
        {
            Char MessageNumber = 'I';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((byte)(newPsrState-1));
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        public void SetPsrWaveform(PsrWaveformEnum newPsrWaveform)
        {
            Char MessageNumber = 'K';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((byte)(newPsrWaveform-1));
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// Five zero-padded digits to match length '5': 217 becomes "00217". Valid for 0 to 99,999.
        /// </summary>
        public void SetPsrFrequency(int newPsrFrequency)
        {
            string formattedFloatString = newPsrFrequency.ToString("D5");
            Char MessageNumber = 'M';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('5');
            sb.Append(formattedFloatString);
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// Same three-character, one-decimal payload as SetClockLevel.
        /// </summary>
        public void SetPsrLevel(float newPsrLevel)
        {
            string formattedFloatString = newPsrLevel.ToString("F1", CultureInfo.InvariantCulture);
            Char MessageNumber = 'O';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('3');
            sb.Append(formattedFloatString);
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        /// <summary>
        /// Sends the enum value itself, not the value minus one: rate 32 sends 1 and rate 64 sends
        /// 2. Any other value appends no payload digit.
        /// </summary>
        public void SetPdmDecimationRate(PdmDecimationRateEnum newDecimationRate)
        {
            Char MessageNumber = '[';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            switch (newDecimationRate)
            {
                case PdmDecimationRateEnum.PdmDecimationRate32:
                    sb.Append((byte)1);
                    break;
                case PdmDecimationRateEnum.PdmDecimationRate64:
                    sb.Append((byte)2);
                    break;
            }
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());

        }

        /// <summary>
        /// Commands without a payload are '#', the message character, length '0' and ':'.
        /// </summary>
        public void RestoreFactoryDefaults()
        {
            Char MessageNumber = 'Q';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('0');
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
        }

        public void SaveCurrentSettingsAsPowerOnDefaults()
        {
            Char MessageNumber = 'V';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('0');
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
            
        }

        /// <summary>
        /// Unlike the other commands, this one then blocks for up to five seconds, discarding
        /// replies until one containing TransactionDone arrives.
        /// </summary>
        public void ResetDsp()
        {
            Char MessageNumber = 'Z';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('0');
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());
            
            _waitForInstrumentToReportTransactionDone(5);
        }

        /// <summary>
        /// The message character is '0' plus the get message number, e.g. CLOCK_FREQUENCY maps to
        /// MSG_GET_CLOCK_FREQUENCY 12, giving '&lt;'. The query is sent with no payload, and the
        /// reply text up to but not including the next ':' is returned.
        /// </summary>
        public string QueryInstrument(DCC1448Setting queryEnum)
        {
            MessageNumberEnum messageNumEnum = getQueryMessageNumberEnumForSetting(queryEnum);
            Char messageNumber = (char)((byte)'0' + (byte)messageNumEnum);

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(messageNumber);
            sb.Append('0');
            sb.Append(':');

            _instrumentSerialPort.Write(sb.ToString());

            try
            {
                // Any failure, including an expired ReadTimeout, is returned as the sentinel
                // "NoResponseError" instead of an exception.
                return _instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                return "NoResponseError";
            }
        }

        /// <summary>
        /// Switches the instrument to capture mode, waits for the capture-done event, downloads the
        /// bytes in chunks, switches back to PdmToSpdif mode, and splits the bytes into one or two
        /// channels. Returns null if one chunk fails five times.
        /// </summary>
        public PdmDataCollection CapturePdmData(PdmCaptureType captureType)
        {
            Char MessageNumber = 'R';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            // Appended as a char, so the payload is the byte 2 itself rather than the digit '2'
            // that the text setters would append.
            sb.Append((char)InstrumentModeEnum.CapturePdmData);
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());

            //create a serial port parser
            //receive the message and figure out what it is
            SerialPortParser serialPortParser = new SerialPortParser(_instrumentSerialPort);
            Dcc1448Message receivedMessageObj = new Dcc1448Message();
            bool messageRead = false;
            // There is no overall limit: a timeout only prints and waits again, and any message
            // other than the capture-done event is discarded. Other exceptions leave the method.
            while (!messageRead)
            {
                try
                {
                    receivedMessageObj = serialPortParser.ReceiveMessage();
                    if (MessageNumberEnum.MSG_EVENT_CAPTURE_DONE == receivedMessageObj.MessageNumber)
                    {
                        messageRead = true;
                    }
                }
                catch (TimeoutException)
                {
                    Console.WriteLine("Waiting for capture to complete.");
                }

            }
            // The event payload carries two little-endian 32-bit values, bytes 0–3 the byte count
            // and bytes 4–7 the sample rate, so it must hold at least eight bytes. Bytes 00 10 00
            // 00 give 4096 bytes, reported as 32768 samples at eight per byte.
            UInt32 totalBytesTobeDownloaded = receivedMessageObj.PayloadBytes[0];
            totalBytesTobeDownloaded += (UInt32)(receivedMessageObj.PayloadBytes[1] << 8);
            totalBytesTobeDownloaded += (UInt32)(receivedMessageObj.PayloadBytes[2] << 16);
            totalBytesTobeDownloaded += (UInt32)(receivedMessageObj.PayloadBytes[3] << 24);

            UInt32 sampleRate = receivedMessageObj.PayloadBytes[4];
            sampleRate += (UInt32)(receivedMessageObj.PayloadBytes[5] << 8);
            sampleRate += (UInt32)(receivedMessageObj.PayloadBytes[6] << 16);
            sampleRate += (UInt32)(receivedMessageObj.PayloadBytes[7] << 24);

            Console.WriteLine("Samples captured = " + totalBytesTobeDownloaded * 8);
            Console.WriteLine("Sample rate      = " + sampleRate + " Hz");

            // A reported count of zero skips the download loop entirely.
            byte[] samples = new byte[totalBytesTobeDownloaded];

            UInt32 bytesDownloaded = 0;
            UInt32 bytesRemaining = totalBytesTobeDownloaded;

            byte numSamplesToRequest;
            // Each request asks for at most 60 bytes: 130 bytes are fetched as 60, 60 and 10.
            byte MAX_BYTES_PER_DOWNLOAD = 60;
            float percentComplete = 0;
            float last_percentComplete = 0;
            //get the samples a few bytes at a time
            while (bytesDownloaded < totalBytesTobeDownloaded)
            {
                if (bytesRemaining >= MAX_BYTES_PER_DOWNLOAD)
                {
                    numSamplesToRequest = MAX_BYTES_PER_DOWNLOAD;
                }
                else
                {
                    numSamplesToRequest = (byte)bytesRemaining;
                }

                // The count is a raw byte, not text, which is why this frame goes through the
                // byte[] overload.
                byte[] command = new byte[]{(byte)'#', (byte)'T', (byte)'1', numSamplesToRequest, (byte)':'};
                sendCommandToInstrument(command);
                Dcc1448Message rec = new Dcc1448Message();
                int MaxNumRetrys = 5;
                // The retry budget restarts for every chunk. Five failed reads on one chunk
                // abandon the download and return null without sending the mode change below.
                int numRetrys = MaxNumRetrys;
                bool retry = false;
                while (!retry)
                {
                    try
                    {
                        rec = serialPortParser.ReceiveMessage();
                        retry = true;
                    }
                    catch (Exception)
                    {
                        numRetrys--;
                        if (numRetrys == 0)
                        {
                            Console.WriteLine("MaxNumRetrys reached, exiting");
                            return null;
                        }
                        Console.WriteLine("Serial port time-out, retrying");
                        
                    }
                }
                // Copies the whole reply at the current offset. A reply longer than the space left
                // makes Array.Copy throw, and a shorter one is made up by the next request, which
                // is sized from bytesRemaining.
                Array.Copy(rec.PayloadBytes, 0, samples, bytesDownloaded, rec.PayloadBytes.Length);
                bytesDownloaded += (UInt32)rec.PayloadBytes.Length;
                bytesRemaining = totalBytesTobeDownloaded - bytesDownloaded;
                percentComplete = (float)bytesDownloaded / totalBytesTobeDownloaded;
                percentComplete *= 100;
                // Prints only after progress has moved at least one percentage point; the '\r'
                // returns to the start of the line so the figure overwrites itself.
                if (percentComplete - last_percentComplete >= 1)
                {
                    last_percentComplete = percentComplete;
                    Console.Write("Download - {0}%\r", percentComplete.ToString("F0"));
                }
            }
            Console.WriteLine("Download - {0}%", percentComplete.ToString("F0"));

            //tell the instrument that we're done downloading
            MessageNumber = 'R';
            sb.Clear();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            sb.Append((char)InstrumentModeEnum.PdmToSpdif);
            sb.Append(':');

            sendCommandToInstrument(sb.ToString());

            PdmDataCollection pdmDataCollection = null;
            // SingleBitstream keeps all bytes as channel 0. DualBitstream puts the first half in
            // channel 0 and the second half in channel 1, so 4096 bytes give 2048 per channel. Any
            // other capture type returns null.
            if (captureType == PdmCaptureType.SingleBitstream)
            {
                pdmDataCollection = new PdmDataCollection((int)totalBytesTobeDownloaded, 1, sampleRate);
                pdmDataCollection.PdmDataChannelArray[0].PdmDataArray = samples;
            }
            else if (captureType == PdmCaptureType.DualBitstream)
            {
                pdmDataCollection = new PdmDataCollection((int)(totalBytesTobeDownloaded / 2), 2, sampleRate);
                int numBytesPerChannel = (int)(totalBytesTobeDownloaded / 2);
                int pdmArrayIndex = 0;
                for (int i = 0; i < numBytesPerChannel; i++)
                {
                    pdmDataCollection.PdmDataChannelArray[0].PdmDataArray[pdmArrayIndex++] = samples[i];
                }
                pdmArrayIndex = 0;
                for (int i = numBytesPerChannel; i < totalBytesTobeDownloaded; i++)
                {
                    pdmDataCollection.PdmDataChannelArray[1].PdmDataArray[pdmArrayIndex++] = samples[i];
                }
            }

            return pdmDataCollection;

        }

        /// <summary>
        /// Text frames go through the port's encoding; the byte[] overload writes the bytes
        /// unchanged.
        /// </summary>
        private void sendCommandToInstrument(string command)
        {
            _instrumentSerialPort.Write(command);
        }

        private void sendCommandToInstrument(byte[] command)
        {
            _instrumentSerialPort.Write(command, 0, command.Length);
        }

        private MessageNumberEnum getQueryMessageNumberEnumForSetting(DCC1448Setting whichSetting)
        {
            return _getSettingMap[whichSetting];
        }

        /// <summary>
        /// Throws KeyNotFoundException for INVALID_SETTING, the only setting absent from the set
        /// map.
        /// </summary>
        private MessageNumberEnum getSetMessageNumberEnumForSetting(DCC1448Setting whichSetting)
        {
            return _setSettingMap[whichSetting];
        }


        #region Private Classes
        /// <summary>
        /// Pairs an instrument's identity with its port for GetInstrumentBySerialNumber.
        /// </summary>
        private class InstrumentConnection
        {
            public PtdInstrumentInfo InstrumentDetails { get; set; }
            public SerialPort PtdDeviceSerialPort { get; set; }
        }
        #endregion

        /// <summary>
        /// Returns the first entry whose serial number string parses as an int equal to the target.
        /// Entries with non-numeric serials are skipped, and null means no match.
        /// </summary>
        private InstrumentConnection GetInstrumentBySerialNumber(int searchSerialNumber, List<InstrumentConnection> theList)
        {
            InstrumentConnection item = null;

            foreach (InstrumentConnection conn in theList)
            {
                int sn;

                if (int.TryParse(conn.InstrumentDetails.SerialNumberString, out sn))
                {
                    if (sn == searchSerialNumber)
                    {
                        item = conn;
                        break;
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Reads the screen size and depth, turns capture on, fetches each pixel with its own
        /// request, turns capture off, and writes a bitmap; a 128 by 64 screen costs 8192 round
        /// trips.
        /// </summary>
        public void SaveScreenCaptureToFile(string filename)
        {
            string sFormat = QueryScreenImageFormatFromInstrument();
            if (sFormat.Equals("NoResponseError"))
            {
                Console.WriteLine("ERROR - unable to get the screen image format.");
                return;
            }
            // The format reply is parsed as text ending in "=width,height,bitsPerPixel", e.g.
            // "...=128,64,1". A reply without these three numbers throws here.
            int i = sFormat.IndexOf('=');
            string sData = sFormat.Substring(i + 1);
            string[] sArray = sData.Split(new Char[] { ',' });
            int imageWidth = int.Parse(sArray[0]);
            int imageHeight = int.Parse(sArray[1]);
            int imageBitsPerPixel = int.Parse(sArray[2]);

            Bitmap aBitmap = new Bitmap(imageWidth, imageHeight);

            Console.WriteLine("Capturing screen image.");
            SetScreenCaptureState(true);
            int cursorX = 0;
            int cursorY = 0;
            // The cursor position only serves the progress display. Console cursor calls can throw
            // when output is redirected, so their failures are ignored.
            try
            {
                cursorX = Console.CursorLeft;
                cursorY = Console.CursorTop;
            }
            catch (Exception)
            {}
            for (int y = 0; y < imageHeight; y++)
            {
                int percentage_complete = (int)((double)y / imageHeight * 100);
                try
                {
                    Console.SetCursorPosition(cursorX, cursorY);
                    Console.Write("{0} %", percentage_complete);
                }
                catch (Exception)
                {}
                for (int x = 0; x < imageWidth; x++)
                {
                    UInt16 pixel = GetPixelValueFromInstrument(x, y);
                    Color newColor = Color.Black;


                    // At one bit per pixel, any nonzero value is white and zero is black; other
                    // depths are decoded as 16-bit RGB565.
                    if (imageBitsPerPixel==1)
                    {
                        if (pixel > 0)
                        {
                            newColor = Color.White;
                        }
                    }
                    else
                    {
                        // 1 0 0 1 1 1 0 0 0 1 0 0 1 0 0 0
                        // R R R R R G G G G G G B B B B B

                        byte red   = (byte)((pixel & 0xf800) >> 8);
                        byte green = (byte)((pixel & 0x7e0) >> 3);
                        byte blue  = (byte)((pixel & 0x1f) << 3);
                        // Each channel was shifted so its top bit sits in bit 7, with the low bits
                        // left at zero. For the sample pattern above (0x9C48) this gives red 0x98
                        // = 152, green 0x88 = 136 and blue 0x40 = 64.
                        newColor = Color.FromArgb(red, green, blue);
                    }
                    


                    aBitmap.SetPixel(x, y, newColor);
                }
            }
            SetScreenCaptureState(false);
            try
            {
                Console.SetCursorPosition(cursorX, cursorY);
                Console.Write("100 %");
            }
            catch (Exception)
            {}
            Console.WriteLine("");
            // A name with no extension gets ".bmp". A failed save is printed rather than thrown.
            if (String.IsNullOrEmpty(System.IO.Path.GetExtension(filename)))
            {
                filename += ".bmp";
            }
            try
            {
                Console.WriteLine("Saving screen image to: {0}", filename);
                aBitmap.Save(filename);
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR - unable to create file: {0}", filename);
            }
            aBitmap.Dispose();
        }

        /// <summary>
        /// Sends "#W11:" to enable capture and "#W10:" to disable it. The input buffer is discarded
        /// first so a later ReadTo does not pick up stale reply text.
        /// </summary>
        private void SetScreenCaptureState(bool newState)
        {
            Char MessageNumber = 'W';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('1');
            if (newState)
            { 
                sb.Append('1');
            }
            else
            {
                sb.Append('0');
            }
            sb.Append(':');
            _instrumentSerialPort.DiscardInBuffer();
            _instrumentSerialPort.Write(sb.ToString());
        }

        /// <summary>
        /// Discards the input buffer, asks with "#X0:", and returns the text before ':' or
        /// "NoResponseError".
        /// </summary>
        private string QueryScreenImageFormatFromInstrument()
        {
            Char MessageNumber = 'X';

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append('0');
            sb.Append(':');

            _instrumentSerialPort.DiscardInBuffer();
            _instrumentSerialPort.Write(sb.ToString());

            try
            {
                return _instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                return "NoResponseError";
            }
        }

        /// <summary>
        /// Coordinates are zero-padded to three digits, so they must be 0 to 999. The length field
        /// is the decimal length of the data: x 12 and y 34 give "012,034," of length 8 and the
        /// frame "#Y8012,034,:".
        /// </summary>
        private UInt16 GetPixelValueFromInstrument(int x, int y)
        {
            Char MessageNumber = 'Y';

            string sx = x.ToString("D3");
            string sy = y.ToString("D3");
            string data = String.Format("{0},{1},", sx, sy);

            StringBuilder sb = new StringBuilder();
            sb.Append('#');
            sb.Append(MessageNumber);
            sb.Append(data.Length);
            sb.Append(data);
            sb.Append(':');

            _instrumentSerialPort.DiscardInBuffer();
            _instrumentSerialPort.Write(sb.ToString());

            string result = null;
            try
            {
                // A failed read reports the pixel and returns 0, which draws as black. A reply
                // without a number after '=' makes UInt16.Parse throw instead.
                result = _instrumentSerialPort.ReadTo(":");
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR - unable to get pixel {0}, {1}", x, y);
                return 0;
            }

            int i = result.IndexOf('=');
            result = result.Substring(i + 1);
            return UInt16.Parse(result);
        }

        /// <summary>
        /// Polls every 100 ms, reading ':'-terminated replies and skipping reads that time out,
        /// until one contains "TransactionDone" or the time is up. Time is checked through
        /// TimeSpan.Seconds, the 0–59 seconds component, so timeout_sec must be below 60. Each
        /// ReadTo can also block for the port's ReadTimeout, which stretches the wait.
        /// </summary>
        private void _waitForInstrumentToReportTransactionDone(int timeout_sec)
        {
            bool transaction_done = false;
            DateTime startTime = DateTime.Now;
            TimeSpan elapsedTime = new TimeSpan();
            while (!transaction_done && (elapsedTime.Seconds < timeout_sec))
            {
                System.Threading.Thread.Sleep(100);
                elapsedTime = DateTime.Now - startTime;
                try
                {
                    string rv = _instrumentSerialPort.ReadTo(":");
                    if (rv.Contains("TransactionDone"))
                    {
                        transaction_done = true;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
