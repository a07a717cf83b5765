/*
 * Finds instruments on serial ports. scanForPtdDeviceSerialPorts opens each candidate port and
 * keeps the ones that answer the model query. ScanForPtdInstruments then reads the full identity
 * from each kept port and filters by model. Ports that fail to open are skipped, and ports that
 * give no answer or hold another model are closed. Matching ports stay open inside the returned
 * PtdInstrumentInfo, so the caller must close them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace PtdCommonDotNet
{
    public class PtdInstrumentDetector
    {
        // the ports to scan: the setting PTD_SERIAL_PORTS when set, else every serial port of this machine
        private const string SERIAL_PORTS_SETTING = "PTD_SERIAL_PORTS";
        private const int PORT_TIMEOUT_MS = 1000;

        // returns the open ports on which an instrument answered the model query
        public List<SerialPort> scanForPtdDeviceSerialPorts()
        {
            List<SerialPort> ptdDevicePorts = new List<SerialPort>();
            string portsSetting = Environment.GetEnvironmentVariable(SERIAL_PORTS_SETTING);
            // The setting is split on the platform path separator, ';' on Windows and ':'
            // elsewhere, so "COM3;COM7" scans only those two ports; empty pieces from doubled
            // separators are dropped.
            string[] portNames = String.IsNullOrEmpty(portsSetting)
                ? SerialPort.GetPortNames()
                : portsSetting.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);

            foreach (string portName in portNames)
            {
                SerialPort serialPort = new SerialPort(portName);
                // These timeouts make a silent port fail within about a second inside
                // queryInstrument, so one port cannot stall the whole scan.
                serialPort.ReadTimeout = PORT_TIMEOUT_MS;
                serialPort.WriteTimeout = PORT_TIMEOUT_MS;
                try
                {
                    // A busy, missing or otherwise unopenable port throws here, and the port is
                    // skipped without being added.
                    serialPort.Open();
                }
                catch (Exception)
                {
                    continue;
                }

                // A null reply from a failed query and an empty reply both count as no instrument.
                if (String.IsNullOrEmpty(PtdInstrumentInfo.getModelString(serialPort)))
                {
                    serialPort.Close();
                }
                else
                {
                    ptdDevicePorts.Add(serialPort);
                }
            }
            return ptdDevicePorts;
        }

        // returns the info of each instrument of the given type, numbered 0, 1, ... with its port left open
        public List<PtdInstrumentInfo> ScanForPtdInstruments(InstrumentModelEnum.InstrumentType instrumentType)
        {
            List<PtdInstrumentInfo> instrumentList = new List<PtdInstrumentInfo>();
            foreach (SerialPort serialPort in scanForPtdDeviceSerialPorts())
            {
                // This queries the already open port a second time for model, serial number and
                // firmware version.
                PtdInstrumentInfo info = PtdInstrumentInfo.readInstrumentInfo(serialPort);
                if (info.ModelTypeEnum == instrumentType)
                {
                    // Only matches are counted, so the numbers run 0, 1, 2 with no gaps for
                    // skipped or closed ports.
                    info.InstrumentConnectionNumber = instrumentList.Count;
                    instrumentList.Add(info);
                }
                else
                {
                    serialPort.Close();
                }
            }
            return instrumentList;
        }
    }
}
