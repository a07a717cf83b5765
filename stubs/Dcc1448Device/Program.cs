// Stand-in for a DCC-1448 instrument (a device, not rebuilt here): it answers the instrument's serial
// protocol, as DCC1448Control sends and reads it, on a pseudo-terminal, so that dccutil runs without the hardware.
// Usage: Dcc1448Device [link-path] [serial-number]
// Prints the pseudo-terminal it serves, links link-path to it, then one log line a command, until it is ended.
// Its settings last while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32.SafeHandles;

namespace Dcc1448Device
{
    internal static class Program
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const int TCSANOW = 0;

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);
        [DllImport("libc")]
        private static extern int grantpt(int fd);
        [DllImport("libc")]
        private static extern int unlockpt(int fd);
        [DllImport("libc")]
        private static extern IntPtr ptsname(int fd);
        [DllImport("libc")]
        private static extern int open(string path, int flags);
        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

        private class Setting
        {
            public Setting(string name, string factoryValue, params string[] choices)
            {
                Name = name;
                FactoryValue = factoryValue;
                Value = factoryValue;
                Choices = choices;
            }

            public string Name { get; }
            public string FactoryValue { get; }
            public string Value { get; set; }
            // the value of each one-digit payload of a set; none: the payload is the value
            public string[] Choices { get; }
        }

        // keyed by the message character of the setting's get; its set's is the character before
        private static readonly Dictionary<char, Setting> _settings = new Dictionary<char, Setting>
        {
            { ':', new Setting("clock", "out", "in", "out", "high", "low") },
            { '<', new Setting("clock-frequency", "3072000") },
            { '>', new Setting("clock-level", "1.8") },
            { '@', new Setting("data", "on", "on", "off") },
            { 'B', new Setting("high-pass-filter", "ac", "ac", "dc") },
            { 'D', new Setting("capacitance", "5", "5", "50", "100", "200", "400") },
            { 'F', new Setting("vdd", "on", "on", "off") },
            { 'H', new Setting("vdd-level", "1.8") },
            { 'J', new Setting("psr", "off", "on", "off") },
            { 'L', new Setting("psr-waveform", "sine", "sine", "square") },
            { 'N', new Setting("psr-frequency", "1000") },
            { 'P', new Setting("psr-level", "0.1") },
            { '\\', new Setting("pdm-decimation", "64", "", "32", "64") },
        };

        private const byte MSG_EVENT_CAPTURE_DONE = 35;
        private const byte MSG_CAPTURE_DATA = 37;
        private const int CAPTURE_BYTES = 2000;
        private const int SCREEN_WIDTH = 24;
        private const int SCREEN_HEIGHT = 16;

        private static string _serialNumber;
        private static byte[] _capture = new byte[0];
        private static int _captureOffset;
        private static Stream _master;

        private static void Main(string[] args)
        {
            _serialNumber = args.Length > 1 ? args[1] : Environment.ProcessId.ToString();

            int masterFd = posix_openpt(O_RDWR | O_NOCTTY);
            if (masterFd < 0 || grantpt(masterFd) != 0 || unlockpt(masterFd) != 0)
            {
                Console.Error.WriteLine("ERROR: unable to open a pseudo-terminal.");
                Environment.Exit(1);
            }
            string slavePath = Marshal.PtrToStringAnsi(ptsname(masterFd));

            // keep the slave open (raw, no echo), so that the master does not fail when dccutil closes the port
            int slaveFd = open(slavePath, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slaveFd, termios);
            cfmakeraw(termios);
            tcsetattr(slaveFd, TCSANOW, termios);

            if (args.Length > 0)
            {
                File.Delete(args[0]);
                File.CreateSymbolicLink(args[0], slavePath);
            }
            Console.WriteLine(slavePath);

            _master = new FileStream(new SafeFileHandle((IntPtr)masterFd, true), FileAccess.ReadWrite, 0);
            while (true)
            {
                if (readByte() != '#')
                {
                    continue;
                }
                // '#', the message character, the payload length as one ASCII digit, the payload, ':'
                char message = (char)readByte();
                byte[] payload = new byte[readByte() - '0'];
                for (int i = 0; i < payload.Length; i++)
                {
                    payload[i] = readByte();
                }
                readByte();
                Console.WriteLine(handleCommand(message, payload));
            }
        }

        private static byte readByte()
        {
            int value = _master.ReadByte();
            if (value < 0)
            {
                Environment.Exit(0);
            }
            return (byte)value;
        }

        private static void reply(string text)
        {
            reply(Encoding.ASCII.GetBytes(text));
        }

        private static void reply(byte[] bytes)
        {
            _master.Write(bytes, 0, bytes.Length);
            _master.Flush();
        }

        // a first-order sigma-delta bitstream, most significant bit first, at the clock frequency as sample rate:
        // of the PSR generator's sine at its frequency and level when the PSR is on, of silence when it is off
        private static string startCapture()
        {
            int sampleRate = int.Parse(_settings['<'].Value);
            double level = _settings['J'].Value == "on" ? double.Parse(_settings['P'].Value, CultureInfo.InvariantCulture) : 0;
            double frequency = double.Parse(_settings['N'].Value, CultureInfo.InvariantCulture);
            double integrator = 0;
            double output = 1;
            _capture = new byte[CAPTURE_BYTES];
            _captureOffset = 0;
            for (int n = 0; n < CAPTURE_BYTES * 8; n++)
            {
                integrator += level * Math.Sin(2 * Math.PI * frequency * n / sampleRate) - output;
                output = integrator >= 0 ? 1 : -1;
                if (output > 0)
                {
                    _capture[n / 8] |= (byte)(0x80 >> (n % 8));
                }
            }

            byte[] message = new byte[] { (byte)'#', MSG_EVENT_CAPTURE_DONE, 8, 0, 0, 0, 0, 0, 0, 0, 0, (byte)':' };
            BitConverter.GetBytes(CAPTURE_BYTES).CopyTo(message, 3);
            BitConverter.GetBytes(sampleRate).CopyTo(message, 7);
            reply(message);
            return "capture done: " + CAPTURE_BYTES + " bytes at " + sampleRate + " Hz";
        }

        // RGB565 colour bars: red, green and blue thirds of the screen
        private static int screenPixel(int x)
        {
            int[] colours = { 0xF800, 0x07E0, 0x001F };
            return colours[x * colours.Length / SCREEN_WIDTH];
        }

        // answers one command and returns its log line
        private static string handleCommand(char message, byte[] payload)
        {
            string text = Encoding.ASCII.GetString(payload);
            Setting setting;
            switch (message)
            {
                case '2':
                    reply("FirmwareVersion=1.0.0:");
                    return "identify: firmware version";
                case '4':
                    reply("Model=DCC-1448:");
                    return "identify: model";
                case '6':
                    reply("SerialNumber=" + _serialNumber + ":");
                    return "identify: serial number";
                case 'Q':
                    foreach (Setting factorySetting in _settings.Values)
                    {
                        factorySetting.Value = factorySetting.FactoryValue;
                    }
                    return "restored factory defaults";
                case 'V':
                    // This only logs the current values: nothing is stored for later, whereas the
                    // instrument would start with saved power-on defaults.
                    return "saved power-on defaults: " + String.Join(", ", _settings.Values.Select(saved => saved.Name + " " + saved.Value));
                case 'Z':
                    reply("TransactionDone:");
                    return "reset DSP: transaction done";
                case 'R':
                    if (payload[0] == 2)
                    {
                        return startCapture();
                    }
                    return "capture ended";
                case 'T':
                    byte[] dataMessage = new byte[payload[0] + 4];
                    dataMessage[0] = (byte)'#';
                    dataMessage[1] = MSG_CAPTURE_DATA;
                    dataMessage[2] = payload[0];
                    Array.Copy(_capture, _captureOffset, dataMessage, 3, payload[0]);
                    dataMessage[dataMessage.Length - 1] = (byte)':';
                    _captureOffset += payload[0];
                    reply(dataMessage);
                    return "capture data: " + _captureOffset + " of " + _capture.Length + " bytes";
                case 'W':
                    return text == "1" ? "screen frozen" : "screen freed";
                case 'X':
                    reply("format=" + SCREEN_WIDTH + "," + SCREEN_HEIGHT + ",16:");
                    return "screen format";
                case 'Y':
                    int x = int.Parse(text.Substring(0, 3));
                    reply("pixel=" + screenPixel(x) + ":");
                    return "screen pixel " + text;
            }

            if (_settings.TryGetValue(message, out setting))
            {
                reply(setting.Name + "=" + setting.Value + ":");
                return "get " + setting.Name + ": " + setting.Value;
            }
            if (_settings.TryGetValue((char)(message + 1), out setting))
            {
                if (setting.Choices.Length > 0)
                {
                    setting.Value = setting.Choices[text[0] - '0'];
                }
                else
                {
                    setting.Value = text.Contains('.') ? text : int.Parse(text).ToString();
                }
                return "set " + setting.Name + ": " + setting.Value;
            }
            return "unknown command: " + message;
        }
    }
}
