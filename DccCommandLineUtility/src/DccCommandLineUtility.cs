/*
 * Scans the serial ports for DCC-1448 instruments and builds one DCC1448Control per instrument. It
 * then parses the command line and, for each option given, either sets a value on the instruments
 * or queries it and prints the result. With no instrument chosen, a change goes to every connected
 * DCC; with --instrument-style selection by connection number or serial number, it goes only to
 * that one, and the choice is resolved before any setting is touched. Saving writes each current
 * value as an option line, and loading feeds those lines back through a second parser. PDM
 * captures are written as text or WAV, and every serial port is closed after processing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

using CommandLine;

using DCC1448ControlInterface;
using PtdCommonDotNet;
using InstrumentType = PtdCommonDotNet.InstrumentModelEnum.InstrumentType;

// dccutil -h
namespace DccCommandLineUtility
{
  /// <summary>
  /// All work runs inside the constructor, which Main calls once; the fields hold the state of that
  /// single run and are shared by every helper below.
  /// </summary>
  public class DccCommandLineUtility
  {
    // contains a name for the various settings used in the CLI
    private Dictionary<AllSettingsEnum, string> _settingToLongNameMap;
    /// <summary>
    /// Keys are InstrumentConnectionNumber values from the scan, and values are the DCC1448Control
    /// objects stored as Object, so every user casts back to DCC1448Control before calling it.
    /// </summary>
    private Dictionary<int, Object> _instrumentNumberToControlInterfaceMap;

    /// <summary>
    /// Lookup tables used to convert between AllSettingsEnum and DCC1448Setting, to check whether a
    /// setting is valid, and to find the legal values and Min/Max ranges printed in error messages.
    /// </summary>
    private DCC1448InstrumentCommandCollection _Dcc1448InstrumentCmdCollection;
    /// <summary>
    /// Taken once from the collection, its order sets the order of lines in a saved settings file
    /// and in the --list output.
    /// </summary>
    private List<DCC1448InstrumentCommandInfo> _DCC1448InstrumentCommandList;
    /// <summary>
    /// Holds at most one instrument number, added only after ProcessCommandLineOptions confirms it
    /// is connected; an empty list means every operation applies to all connected DCC instruments.
    /// </summary>
    private List<int> _userSpecifiedInstrumentNumberList;
    /// <summary>
    /// Holds the controllers in scan order; it is walked when no instrument is specified and when
    /// ports are closed at exit.
    /// </summary>
    private List<IDCC1448ControlInterface> _Dcc1448InstrumentList = new List<IDCC1448ControlInterface>();
    /// <summary>
    /// Scan result; several helpers index this list by position using an instrument number, so they
    /// rely on connection numbers matching list positions.
    /// </summary>
    private List<PtdInstrumentInfo> _connectedInstrumentList;
    /// <summary>
    /// Set on the first call to PrintCLIVersionInfo so the banner appears once even if several
    /// paths ask for it.
    /// </summary>
    private Boolean _cliVersionInfoDisplayed;
    /// <summary>
    /// Stays null when the assembly has no informational version attribute, in which case the
    /// banner prints "Version " with nothing after it.
    /// </summary>
    private string CLIVersionString;

    /// <summary>
    /// Installs an assembly resolver for embedded dependencies, forces invariant number formatting,
    /// and runs the utility; any exception that escapes ends the process with exit code -1.
    /// </summary>
    static void Main(string[] args)
    {
      // http://stackoverflow.com/questions/1373100/how-to-add-folder-to-assembly-search-path-at-runtime-in-net
      ResolveEventHandler currentDomain_AssemblyResolve = (sender, eventArgs) =>
      {
        // Built from the simple name only, so a request such as "Foo, Version=..., Culture=..."
        // looks for the manifest resource "DccCommandLineUtility.Resources.Foo.dll".
        String resourceName = "DccCommandLineUtility.Resources." + new AssemblyName(eventArgs.Name).Name + ".dll";
        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
        {
          // Returning null tells the runtime this handler cannot supply the assembly, and normal
          // load failure continues.
          if (null == stream)
          {
            return null;
          }
          // The whole resource is copied into memory and loaded from bytes, so the assembly comes
          // from the executable itself rather than from a file beside it.
          Byte[] assemblyData = new Byte[stream.Length];
          stream.Read(assemblyData, 0, assemblyData.Length);
          return Assembly.Load(assemblyData);
        }
      };

      // Registered before the constructor runs, so the assemblies its code needs can be resolved
      // when they are first loaded.
      AppDomain.CurrentDomain.AssemblyResolve += currentDomain_AssemblyResolve;

      // DccCommandLineUtility needs it's own number formatting for parsing user input.
      System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

      // Catches anything thrown by scanning, parsing or processing that was not already handled
      // inside the constructor.
      try
      {
        // do the real work of this specific application
        new DccCommandLineUtility(args);
      }
      catch (Exception e)
      {
        // The exception details are not printed; the user sees only this line and exit code -1,
        // which differs from the exit code 1 used for argument parse failures.
        Console.WriteLine("ERROR: dccutil exited unexpectedly.");
        Environment.Exit(-1);
      }
    }

    /// <summary>
    /// Maps each setting to the option text used in "not supported" and "out of range" messages;
    /// only these thirteen settings have an entry, and the message helpers read the map with the
    /// indexer, so any setting they report must be listed here.
    /// </summary>
    private Dictionary<AllSettingsEnum, string> buildSettingToLongNameMap(AllOptions options)
    {
      Dictionary<AllSettingsEnum, string> settingToLongNameMap =
        new Dictionary<AllSettingsEnum, string>
      {
        { AllSettingsEnum.CLOCK_STATE, "--clock" },
        { AllSettingsEnum.CLOCK_FREQUENCY, "--clock-frequency" },
        { AllSettingsEnum.CLOCK_LEVEL, "--clock-level" },
        { AllSettingsEnum.DATA_STATE, "--data" },
        { AllSettingsEnum.DATA_COUPLING_TYPE, "--high-pass-filter" },
        { AllSettingsEnum.DATA_CAPACITANCE, "--capacitance" },
        { AllSettingsEnum.VDD_STATE, "--vdd" },
        { AllSettingsEnum.VDD_LEVEL, "--vdd-level" },
        { AllSettingsEnum.PSR_STATE, "--psr" },
        { AllSettingsEnum.PSR_WAVEFORM, "--psr-waveform" },
        { AllSettingsEnum.PSR_FREQUENCY, "--psr-frequency" },
        { AllSettingsEnum.PSR_LEVEL, "--psr-level" },
        { AllSettingsEnum.PDM_DECIMATION_RATE, "--pdm-decimation" }
      };

      // A new dictionary is built on every call; the constructor calls this once and keeps the
      // result in _settingToLongNameMap.
      return settingToLongNameMap;
    }

    /// <summary>
    /// Runs in a fixed order: read the version, load the command table, scan and build controllers,
    /// parse the arguments, then dispatch and close ports. Scanning comes before parsing, so a
    /// mistyped argument still costs a full port scan.
    /// </summary>
    public DccCommandLineUtility(string[] args)
    {
      // GetCustomAttributes returns an array; FirstOrDefault gives null when the attribute is
      // absent, and the null check leaves CLIVersionString unset in that case.
      AssemblyInformationalVersionAttribute attribute = (AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false).FirstOrDefault();
      if (null != attribute)
      {
        CLIVersionString = attribute.InformationalVersion;
      }

      // The collection must exist before the scan loop and before any option is processed, because
      // every validation and query helper goes through it.
      _Dcc1448InstrumentCmdCollection = new DCC1448InstrumentCommandCollection();
      _DCC1448InstrumentCommandList = _Dcc1448InstrumentCmdCollection.GetDcc1448InstrumentCommandList();
      _userSpecifiedInstrumentNumberList = new List<int>();


      // "catch" instrument/port scanning exceptions here before trying to create an instrument controller
      // Parse the command line by passing it to our instance of the Options class
      AllOptions options = new AllOptions();

      // Inside your main program, create an instance of the CommandLineParser class with appropriate settings:
      var Parser = new CommandLineParser(new CommandLineParserSettings(Console.Out));

      // Build the Setting to long name map after the options object is created.
      _settingToLongNameMap = buildSettingToLongNameMap(options);

      // Any failure while scanning or creating controllers ends the run with exit code -1 before
      // argument parsing starts.
      try
      {
        PtdInstrumentDetector instrumentDetector = new PtdInstrumentDetector();
        // The scan asks only for DCC_1448 instruments, yet the switch below still handles other
        // model types by closing their ports.
        _connectedInstrumentList = instrumentDetector.ScanForPtdInstruments(InstrumentType.DCC_1448);
        _instrumentNumberToControlInterfaceMap = new Dictionary<int, Object>();
        foreach (PtdInstrumentInfo instrument in _connectedInstrumentList)
        {
          // A DCC_1448 gets a controller and is recorded in both the list and the map; any other
          // model has its serial port closed so it is not left held by this process.
          switch (instrument.ModelTypeEnum)
          {
            case InstrumentType.DCC_1448:
              {
                // The controller is built on the serial port and connection number taken from the
                // scan result.
                DCC1448Control dcc1448Control = new DCC1448Control(instrument.InstrumentSerialPort, instrument.InstrumentConnectionNumber);
                _Dcc1448InstrumentList.Add(dcc1448Control);
                // Dictionary.Add throws on a repeated key, so two instruments reporting the same
                // connection number would reach the catch below and end the run.
                _instrumentNumberToControlInterfaceMap.Add(instrument.InstrumentConnectionNumber, dcc1448Control);
                break;
              }
            default:
              {
                instrument.InstrumentSerialPort.Close();
                break;
              }
          } // end switch
        } // end foreach 
      }
      catch (Exception e)
      {
        // Any exception from the detector or from a controller constructor lands here; the process
        // exits with -1 and the remaining steps never run.
        Console.WriteLine("ERROR: Unable to communicate with instrument.");
        Console.WriteLine("       Instrument may need to be rebooted.");
        Environment.Exit(-1);
      }

      // Parse the command line by passing it to our instance of the Options class
      if (!Parser.ParseArguments(args, options))
      {
        // Exit code 1 marks a parse failure and differs from the -1 used for communication
        // failures.
        Environment.Exit(1); // gives us error code of 1 if the parsing fails for any reason.
        return; // of course, not reached ...
      }

      // Three outcomes: no instrument found prints the banner and help hint; no arguments prints
      // the banner and each instrument's details; otherwise the options are executed.
      if (_Dcc1448InstrumentList.Count <= 0)
      {
        PrintCLIVersionInfo();
        Console.WriteLine("No DCC-1448 Instruments Found");
        PrintHelpUsageLine();
      }
      else if (0 == args.Length)
      {
        PrintCLIVersionInfo();
        foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
        {
          // getInstrumentInfo returns the scan record for that controller, so this shows the same
          // details as the --identify-style listing.
          instrument.getInstrumentInfo().DisplayInfoOnConsole();
        }

        PrintHelpUsageLine();

        // Exit cleanly                
        foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
        {
          // Ports are closed even on this informational path so the instruments are released when
          // the process ends.
          instrument.GetInstrumentSerialPort().Close();
        }
      }
      else
      {
        // No need to re-check - because connected instruments couldn't have changed since knowledge of there existence.
        if (_Dcc1448InstrumentList.Count >= 1)
        {
          ProcessCommandLineOptions(options);
        }

        // Exit cleanly                
        foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
        {
          // Reached only if ProcessCommandLineOptions returns normally; an exception thrown inside
          // it goes to Main's catch, which exits without this loop.
          instrument.GetInstrumentSerialPort().Close();
        }
      }
    }


    /// <summary>
    /// Resolves the optional instrument selection first, then handles each setting as a
    /// set-or-query pair in a fixed order, and then runs save, load, identify, list, factory reset,
    /// power-on save, captures, DSP reset and decimation. Because save comes after the sets, a
    /// saved file shows the values just applied; because load comes after save, the file records
    /// the state before loading.
    /// </summary>
    private void ProcessCommandLineOptions(AllOptions options)
    {
      // Actually execute things

      List<string> shortNameQueryList = options.GetShortNameQueryList();// Will return an empty list if there are no queries.

      // The specific instrument (if any?) used below must be known first so the settings can be validated - before attempting to change them.
      // collect the list of instruments that we want to use before validating and executing the command that follows.
      if (false == String.IsNullOrEmpty(options.SpecificInstrumentNumberString))
      {
        // Returns -1 when neither a connection number nor a serial number matches, and the check
        // below then reports the instrument as not connected.
        int desiredInstrumentNumber = GetInstrumentNumberFromString(options.SpecificInstrumentNumberString);
        bool isFoundInstrument = false;
        // Confirms that a controller exists for the resolved number before it is stored, so later
        // helpers can index the map with it.
        foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
        {
          PtdInstrumentInfo info = instrument.getInstrumentInfo();
          if (desiredInstrumentNumber == info.InstrumentConnectionNumber)
          {
            isFoundInstrument = true;
            break;
          }
        }
        if (isFoundInstrument)
        {
          // This is the only place the list is filled, so it holds one entry at most for the rest
          // of the run.
          _userSpecifiedInstrumentNumberList.Add(desiredInstrumentNumber);
        }
        else
        {
          Console.WriteLine("ERROR: Specified instrument # " + options.SpecificInstrumentNumberString + " is not connected.");
          // Returning here skips every other option, so a bad instrument selection changes nothing
          // on any instrument.
          return;
        }
      }

      // Get/Set the individual/common settings 

      if (ClockStateEnum.NotSet != options.ClockState)
      {
        // NotSet means the option was absent. A set value wins over a query of the same setting:
        // with both given, only the set runs, and the "c" query is checked only when no new state
        // was supplied.
        processNewClockState(options.ClockState);
      }
      else if (shortNameQueryList.Contains("c"))
      {
        // Queries print for every connected instrument, even when a single instrument was
        // selected.
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.CLOCK_STATE);
      }

      if (options.ClockFrequency != null)
      {
        // The nullable option is cast only after the null check, so the cast cannot fail here.
        processNewClockFrequency((int)options.ClockFrequency);
      }
      else if (shortNameQueryList.Contains("cf"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.CLOCK_FREQUENCY);
      }

      if (options.ClockLevel != null)
      {
        processNewClockLevel((float)options.ClockLevel);
      }
      else if (shortNameQueryList.Contains("cl"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.CLOCK_LEVEL);
      }

      if (DataStateEnum.NotSet != options.DataState)
      {
        processNewDataState(options.DataState);
      }
      else if (shortNameQueryList.Contains("d"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.DATA_STATE);
      }

      if (DataInputCouplingTypeEnum.NotSet != options.CouplingType)
      {
        processNewCouplingType(options.CouplingType);
      }
      else if (shortNameQueryList.Contains("hp"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.DATA_COUPLING_TYPE);
      }

      if (options.InputCapacitance != null)
      {
        // map int to InputCapacitanceEnum
        int inputCapacitance = (int)options.InputCapacitance;
        // The placeholder is replaced by every accepted branch. Only 5, 50, 100, 200 and 400 are
        // accepted; for example, 47 leaves isValueOk false, prints an error and touches no
        // instrument.
        DataInputCapacitanceEnum capEnum = DataInputCapacitanceEnum.InputCap5pF;
        bool isValueOk = true;
        if (5 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap5pF;
        }
        else if (50 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap50pF;
        }
        else if (100 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap100pF;
        }
        else if (200 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap200pF;
        }
        else if (400 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap400pF;
        }
        else
        {
          isValueOk = false;
        }

        if (isValueOk)
        {
          processNewInputCapacitance(capEnum);
        }
        else
        {
          // Only the interactive path reports a rejected capacitance; the file-load path skips it
          // silently.
          Console.WriteLine("ERROR: Invalid capacitance value.");
        }
      }
      else if (shortNameQueryList.Contains("f")) // Filter Capacitance
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.DATA_CAPACITANCE);
      }

      if (VddStateEnum.NotSet != options.VddState)
      {
        processNewVddState(options.VddState);
      }
      else if (shortNameQueryList.Contains("v"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.VDD_STATE);
      }

      if (options.VddLevel != null)
      {
        processNewVddLevel((float)options.VddLevel);
      }
      else if (shortNameQueryList.Contains("vl"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.VDD_LEVEL);
      }

      if (PsrStateEnum.NotSet != options.PsrState)
      {
        processNewPsrState(options.PsrState);
      }
      else if (shortNameQueryList.Contains("p"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.PSR_STATE);
      }

      if (PsrWaveformEnum.NotSet != options.PsrWaveform)
      {
        processNewPsrWaveform(options.PsrWaveform);
      }
      else if (shortNameQueryList.Contains("pw"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.PSR_WAVEFORM);
      }

      if (options.PsrFrequency != null) // units - HZ
      {
        processNewPsrFrequency((int)options.PsrFrequency);
      }
      else if (shortNameQueryList.Contains("pf"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.PSR_FREQUENCY);
      }

      if (options.PsrLevel != null) // units are mV.
      {
        processNewPsrLevel((float)options.PsrLevel);
      }
      else if (shortNameQueryList.Contains("pl"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.PSR_LEVEL);
      }

      // Save, Load and Management
      if (!String.IsNullOrEmpty(options.SaveFilename))
      {
        // An empty or null filename skips saving, so an option given with an empty string has no
        // effect.
        SaveCurrentSettingsToFile(options.SaveFilename);
      }

      // Runs after every command-line set, so a value given both on the command line and in the
      // file ends up as the file's value.
      if (!String.IsNullOrEmpty(options.OpenFilename))
      {
        // file based version of ProcessCommandLine
        LoadSettingsFromFile(options.OpenFilename);
      } // end filename load

      // Prints every scanned instrument, ignoring any single-instrument selection.
      if (options.IdentifyConnectedInstruments)
      {
        foreach (PtdInstrumentInfo instrument in _connectedInstrumentList)
        {
          instrument.DisplayInfoOnConsole();
        }
      }

      if (options.ListCurrentSettings)
      {
        // list all settings for all specified (or all) instruments
        if (_userSpecifiedInstrumentNumberList.Count > 0)
        {
          foreach (int instrumentNumber in _userSpecifiedInstrumentNumberList)
          {
            // Uses the instrument number as a list position, so this lists the entry at that index
            // of the scan result.
            var instInfo = _connectedInstrumentList[instrumentNumber];
            ListSettingsForInstrument(instInfo);
          }
        }
        else
        {
          foreach (var instInfo in _connectedInstrumentList)
          {
            ListSettingsForInstrument(instInfo);
          }
        }
      }

      if (options.RestoreFactoryDefaults)
      {
        // Only the first and only selected instrument is reset; with no selection, every DCC_1448
        // is reset in turn.
        if (_userSpecifiedInstrumentNumberList.Count >= 1)
        {
          int instNumber = _userSpecifiedInstrumentNumberList[0];
          // The model is read by list position while the controller is fetched from the map by
          // connection number.
          InstrumentType insType = _connectedInstrumentList[instNumber].ModelTypeEnum;
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instNumber]).RestoreFactoryDefaults();
                break;
              }
            default:
              break;
          }
        }
        else
        {
          // find all supported DCC_1448 instruments
          foreach (PtdInstrumentInfo instrumentInfo in _connectedInstrumentList)
          {
            // Don't hold onto a dictionary index past create, store, create store issues.
            int instNumber = instrumentInfo.InstrumentConnectionNumber;
            // The connection number from each scan record is the key into the controller map.
            InstrumentType insType = instrumentInfo.ModelTypeEnum;
            switch (insType)
            {
              case InstrumentType.DCC_1448:
                {
                  ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instNumber]).RestoreFactoryDefaults();
                  break;
                }
              default:
                break;
            }
          }
        }
      } // end Restore Factory Defaults

      // Follows the same one-or-all pattern as the factory reset above, and runs after it, so
      // combining both options saves the restored defaults as power-on values.
      if (options.SaveCurrentSettingsAsPowerOnDefaults)
      {
        if (_userSpecifiedInstrumentNumberList.Count >= 1)
        {
          int instNumber = _userSpecifiedInstrumentNumberList[0];
          InstrumentType insType = _connectedInstrumentList[instNumber].ModelTypeEnum;
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instNumber]).SaveCurrentSettingsAsPowerOnDefaults();
                break;
              }
            default:
              break;
          }
        }
        else
        {
          // find all supported DCC_1448 instruments
          foreach (PtdInstrumentInfo instrumentInfo in _connectedInstrumentList)
          {
            // Don't hold onto a dictionary index past create, store, create store issues.
            int instNumber = instrumentInfo.InstrumentConnectionNumber;
            InstrumentType insType = instrumentInfo.ModelTypeEnum;
            switch (insType)
            {
              case InstrumentType.DCC_1448:
                {
                  ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instNumber]).SaveCurrentSettingsAsPowerOnDefaults();
                  break;
                }
              default:
                break;
            }
          }
        }
      }

      if (false == String.IsNullOrEmpty(options.CapturePdmToTextFile))
      {
        // FirstOrDefault gives 0 when no instrument was selected, so the capture targets
        // connection number 0.
        CapturePdmDataToFile(options.CapturePdmToTextFile, _userSpecifiedInstrumentNumberList.FirstOrDefault(), false); // the chosen instrument, else # 0
      }
      if (false == String.IsNullOrEmpty(options.CapturePdmToWavFile))
      {
        // Same target as the text capture; if both options are given, the instrument is captured
        // twice, once per file.
        CapturePdmDataToFile(options.CapturePdmToWavFile, _userSpecifiedInstrumentNumberList.FirstOrDefault(), true);
      }
      if (false == String.IsNullOrEmpty(options.CaptureScreenToFile))
      {
        // Always asks for instrument 0; the method refuses unless exactly one instrument is
        // connected.
        CaptureScreenToFile(options.CaptureScreenToFile, 0);
      }

      // Follows the same pattern as the factory reset: the one selected instrument, or every
      // connected DCC_1448.
      if (options.ResetDsp)
      {
        if (_userSpecifiedInstrumentNumberList.Count >= 1)
        {
          int instNumber = _userSpecifiedInstrumentNumberList[0];
          InstrumentType insType = _connectedInstrumentList[instNumber].ModelTypeEnum;
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instNumber]).ResetDsp();
                break;
              }
            default:
              break;
          }
        }
        else
        {
          // find all supported DCC_1448 instruments
          foreach (PtdInstrumentInfo instrumentInfo in _connectedInstrumentList)
          {
            // Don't hold onto a dictionary index past create, store, create store issues.
            int instNumber = instrumentInfo.InstrumentConnectionNumber;
            InstrumentType insType = instrumentInfo.ModelTypeEnum;
            switch (insType)
            {
              case InstrumentType.DCC_1448:
                {
                  ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instNumber]).ResetDsp();
                  break;
                }
              default:
                break;
            }
          }
        }
      }

      // Handled last, after captures, so a capture in the same run uses the decimation rate in
      // effect before this change.
      if (options.PdmDecimationRate != null)
      {
        processNewPdmDecimationRate((int)options.PdmDecimationRate);
      }
      else if (shortNameQueryList.Contains("pd"))
      {
        QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum.PDM_DECIMATION_RATE);
      }
      // else do nothing
    } // end ProcessCommandLine

    /// <summary>
    /// Applies settings parsed from a file. Unlike the command-line path, it has no query branches
    /// and no instrument selection of its own; any selection made on the command line still
    /// applies, because the setters read _userSpecifiedInstrumentNumberList.
    /// </summary>
    private void ProcessParsedFileLoadOptions(AllFileLoadOptions options)
    {
      // Actually execute things
      if (ClockStateEnum.NotSet != options.ClockState)
      {
        // Each block runs only for options present in the file; absent options keep the
        // instrument's current values.
        processNewClockState(options.ClockState);
      }

      if (options.ClockFrequency != null)
      {
        processNewClockFrequency((int)options.ClockFrequency);
      }

      if (options.ClockLevel != null)
      {
        processNewClockLevel((float)options.ClockLevel);
      }

      if (DataStateEnum.NotSet != options.DataState)
      {
        processNewDataState(options.DataState);
      }

      if (DataInputCouplingTypeEnum.NotSet != options.CouplingType)
      {
        processNewCouplingType(options.CouplingType);
      }

      // Uses the same five accepted values as the command-line path.
      if (options.InputCapacitance != null)
      {
        // map int to InputCapacitanceEnum
        int inputCapacitance = (int)options.InputCapacitance;
        DataInputCapacitanceEnum capEnum = DataInputCapacitanceEnum.InputCap5pF;
        bool isValueOk = true;
        if (5 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap5pF;
        }
        else if (50 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap50pF;
        }
        else if (100 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap100pF;
        }
        else if (200 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap200pF;
        }
        else if (400 == inputCapacitance)
        {
          capEnum = DataInputCapacitanceEnum.InputCap400pF;
        }
        else
        {
          isValueOk = false;
        }

        // No else branch: an unsupported capacitance in a file is dropped without a message while
        // the rest of the file still applies.
        if (isValueOk)
        {
          processNewInputCapacitance(capEnum);
        }
      }

      if (VddStateEnum.NotSet != options.VddState)
      {
        processNewVddState(options.VddState);
      }

      if (options.VddLevel != null)
      {
        processNewVddLevel((float)options.VddLevel);
      }

      if (PsrStateEnum.NotSet != options.PsrState)
      {
        processNewPsrState(options.PsrState);
      }

      if (PsrWaveformEnum.NotSet != options.PsrWaveform)
      {
        processNewPsrWaveform(options.PsrWaveform);
      }

      if (options.PsrFrequency != null) // units - HZ
      {
        processNewPsrFrequency((int)options.PsrFrequency);
      }

      if (options.PsrLevel != null) // units are mV.
      {
        processNewPsrLevel((float)options.PsrLevel);
      }

      if (options.PdmDecimationRate != null)
      {
        processNewPdmDecimationRate((int)options.PdmDecimationRate);
      }
    }

    /// <summary>
    /// Every numeric setter follows this pattern: confirm the setting is supported, range-check the
    /// value, then apply it either to every DCC or to the single selected one. For example, with
    /// two instruments and no selection, both receive the new level.
    /// </summary>
    private void processNewPsrLevel(float newValue)
    {

      AllSettingsEnum optionEnum = AllSettingsEnum.PSR_LEVEL;
      // && short-circuits, so the range check and its message run only when the setting is
      // supported.
      if ((isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
        && (rangeCheckValue(optionEnum, _userSpecifiedInstrumentNumberList, newValue)))
      {
        // An empty selection means the value goes to every controller in scan order.
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
          {
            instrument.SetPsrLevel(newValue);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          // The list holds at most one entry, so index 0 is the whole selection.
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber]).SetPsrLevel(newValue);
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Same validate-then-apply flow as processNewPsrLevel; the int value is boxed as object for
    /// the range helpers.
    /// </summary>
    private void processNewPsrFrequency(int newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.PSR_FREQUENCY;
      if ((isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
        && (rangeCheckValue(optionEnum, _userSpecifiedInstrumentNumberList, newValue)))
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
          {
            instrument.SetPsrFrequency(newValue);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber]).SetPsrFrequency(newValue);
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Enumerated settings skip the range check; the CLI enum value is cast to the interface's enum
    /// of the same name, so the two enums must keep matching numeric values.
    /// </summary>
    private void processNewPsrWaveform(PsrWaveformEnum newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.PSR_WAVEFORM;
      if (isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
      {
        // The foreach variable's type casts each list element to DCC1448Control; the constructor
        // only adds DCC1448Control objects, so the casts succeed.
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (DCC1448Control instrument in _Dcc1448InstrumentList)
          {
            DCC1448ControlInterface.PsrWaveformEnum waveform = (DCC1448ControlInterface.PsrWaveformEnum)newValue;
            instrument.SetPsrWaveform(waveform);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                DCC1448Control control = (DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                DCC1448ControlInterface.PsrWaveformEnum waveform = (DCC1448ControlInterface.PsrWaveformEnum)newValue;
                control.SetPsrWaveform(waveform);
                break;
              }
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Same flow as processNewPsrWaveform: a support check, then a cast to the interface enum,
    /// applied to all DCC controllers or to the selected one.
    /// </summary>
    private void processNewPsrState(PsrStateEnum newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.PSR_STATE;
      if (isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (DCC1448Control instrument in _Dcc1448InstrumentList)
          {
            DCC1448ControlInterface.PsrStateEnum state = (DCC1448ControlInterface.PsrStateEnum)newValue;
            instrument.SetPsrState(state);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                DCC1448Control control = (DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                DCC1448ControlInterface.PsrStateEnum state = (DCC1448ControlInterface.PsrStateEnum)newValue;
                control.SetPsrState(state);
                break;
              }
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Same flow as processNewPsrLevel, with the float value range-checked before any instrument is
    /// changed.
    /// </summary>
    private void processNewVddLevel(float newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.VDD_LEVEL;
      if ((isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
        && (rangeCheckValue(optionEnum, _userSpecifiedInstrumentNumberList, newValue))
        )
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
          {
            instrument.SetVddLevel(newValue);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber]).SetVddLevel(newValue);
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Support check only, then the VDD state is cast and applied to all or to the selected
    /// instrument.
    /// </summary>
    private void processNewVddState(VddStateEnum newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.VDD_STATE;
      if ((isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList)))
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (DCC1448Control instrument in _Dcc1448InstrumentList)
          {
            DCC1448ControlInterface.VddStateEnum state = (DCC1448ControlInterface.VddStateEnum)newValue;
            instrument.SetVddState(state);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                DCC1448Control control = (DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                DCC1448ControlInterface.VddStateEnum state = (DCC1448ControlInterface.VddStateEnum)newValue;
                control.SetVddState(state);
                break;
              }
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Receives an enum already mapped from the accepted picofarad values, so no range check is
    /// needed here.
    /// </summary>
    private void processNewInputCapacitance(DataInputCapacitanceEnum newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.DATA_CAPACITANCE;
      if (isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (DCC1448Control instrument in _Dcc1448InstrumentList)
          {
            DCC1448ControlInterface.DataInputCapacitanceEnum capacitance = (DCC1448ControlInterface.DataInputCapacitanceEnum)newValue;
            instrument.SetInputCapacitance(capacitance);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                DCC1448Control control = (DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                DCC1448ControlInterface.DataInputCapacitanceEnum capacitance = (DCC1448ControlInterface.DataInputCapacitanceEnum)newValue;
                control.SetInputCapacitance(capacitance);
                break;
              }
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Applies the coupling setting through SetCouplingMode; the setting is looked up as
    /// DATA_COUPLING_TYPE for the support check.
    /// </summary>
    private void processNewCouplingType(DataInputCouplingTypeEnum newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.DATA_COUPLING_TYPE;
      if (isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (DCC1448Control instrument in _Dcc1448InstrumentList)
          {
            DCC1448ControlInterface.DataInputCouplingTypeEnum couplingType = (DCC1448ControlInterface.DataInputCouplingTypeEnum)newValue;
            instrument.SetCouplingMode(couplingType);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                DCC1448Control control = (DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                DCC1448ControlInterface.DataInputCouplingTypeEnum couplingType = (DCC1448ControlInterface.DataInputCouplingTypeEnum)newValue;
                control.SetCouplingMode(couplingType);
                break;
              }
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Support check, then the data state is cast to the interface enum and applied to all DCC
    /// controllers or to the selected one.
    /// </summary>
    private void processNewDataState(DataStateEnum newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.DATA_STATE;
      if (isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (DCC1448Control instrument in _Dcc1448InstrumentList)
          {
            DCC1448ControlInterface.DataStateEnum dataState = (DCC1448ControlInterface.DataStateEnum)newValue;
            instrument.SetDataState(dataState);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                DCC1448Control control = (DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];
                DCC1448ControlInterface.DataStateEnum dataState = (DCC1448ControlInterface.DataStateEnum)newValue;
                control.SetDataState(dataState);
                break;
              }
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Same validate-then-apply flow as the other float setters.
    /// </summary>
    private void processNewClockLevel(float newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.CLOCK_LEVEL;

      // fail faster by contrasting the new setting against all instruments before filtering which satisfy the request.
      if ((isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
          && (rangeCheckValue(optionEnum, _userSpecifiedInstrumentNumberList, newValue))
        )
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
          {
            instrument.SetClockLevel(newValue);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber]).SetClockLevel(newValue);
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Support check, then the clock state is cast to the interface enum and applied to every DCC
    /// or to the selected instrument.
    /// </summary>
    private void processNewClockState(ClockStateEnum newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.CLOCK_STATE;
      if (isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (DCC1448Control instrument in _Dcc1448InstrumentList)
          {
            DCC1448ControlInterface.ClockStateEnum clockState = (DCC1448ControlInterface.ClockStateEnum)newValue;
            instrument.SetClockState(clockState);
          }
        }
        else
        {
          // get the user requested instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                DCC1448Control control = (DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber];

                DCC1448ControlInterface.ClockStateEnum clockState = (DCC1448ControlInterface.ClockStateEnum)newValue;
                control.SetClockState(clockState);
                break;
              }
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Same flow as processNewPsrFrequency; the int frequency is range-checked against the command
    /// table before it is applied.
    /// </summary>
    private void processNewClockFrequency(int newValue)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.CLOCK_FREQUENCY;
      if ((isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
        && (rangeCheckValue(optionEnum, _userSpecifiedInstrumentNumberList, newValue))
        )
      {
        if (_userSpecifiedInstrumentNumberList.Count == 0)
        {
          // iterate through all connected DCC instruments
          foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
          {
            instrument.SetClockFrequency(newValue);
          }
        }
        else
        {
          // get the user request instrument number
          InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
          int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber]).SetClockFrequency(newValue);
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Validates with a fixed pair of rates instead of rangeCheckValue, then maps the int to the
    /// interface enum before applying it.
    /// </summary>
    private void processNewPdmDecimationRate(int newDecimationRateInt)
    {
      AllSettingsEnum optionEnum = AllSettingsEnum.PDM_DECIMATION_RATE;
      if (isSettingSupported(optionEnum, _userSpecifiedInstrumentNumberList))
      {
        // Only 32 and 64 pass; for example, 48 skips the block and prints the decimation error,
        // and no instrument changes.
        if ((32 == newDecimationRateInt) || (64 == newDecimationRateInt))
        {
          // Invalid is always replaced, because the guard above admits only the two values the
          // switch handles.
          DCC1448ControlInterface.PdmDecimationRateEnum newDecimationValueEnum = DCC1448ControlInterface.PdmDecimationRateEnum.Invalid;
          switch (newDecimationRateInt)
          {
            case 32:
              newDecimationValueEnum = DCC1448ControlInterface.PdmDecimationRateEnum.PdmDecimationRate32;
              break;
            case 64:
              newDecimationValueEnum = DCC1448ControlInterface.PdmDecimationRateEnum.PdmDecimationRate64;
              break;
          }

          if (_userSpecifiedInstrumentNumberList.Count == 0)
          {
            // iterate through all connected DCC instruments
            foreach (IDCC1448ControlInterface instrument in _Dcc1448InstrumentList)
            {
              instrument.SetPdmDecimationRate(newDecimationValueEnum);
            }
          }
          else
          {
            // get the user requested instrument number
            InstrumentType insType = GetInstrumentTypeForSpecificInstrument(_userSpecifiedInstrumentNumberList[0]);
            int instrumentNumber = _userSpecifiedInstrumentNumberList[0];
            switch (insType)
            {
              case InstrumentType.DCC_1448:
                ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber]).SetPdmDecimationRate(newDecimationValueEnum);
                break;
              default:
                break;
            }
          }
        }
        else
        {
          Console.WriteLine("ERROR: Invalid decimation rate value.");
        }
      }
    }

    private void processNewMasterClockDirection(InOutDirectionEnum newDirection)
    {
      isSettingSupported(AllSettingsEnum.SETTING_MASTER_DIRECTION, _userSpecifiedInstrumentNumberList);
    }

    private void processNewFsMultiplier(int newFsMult)
    {
      isSettingSupported(AllSettingsEnum.SETTING_MASTER_FS_MULT, _userSpecifiedInstrumentNumberList);
    }

    private void processNewMasterClockFrequency(int newMasterClockFrequency)
    {
      isSettingSupported(AllSettingsEnum.SETTING_MASTER_FREQUENCY, _userSpecifiedInstrumentNumberList);
    }

    private void processNewFrameBitDirection(InOutDirectionEnum newDirection)
    {
      isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_CONNECTOR_DIRECTION, _userSpecifiedInstrumentNumberList);
    }

    private void processNewFsFrequency(int newFsFrequency)
    {
      isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_FS_FREQ, _userSpecifiedInstrumentNumberList);
    }

    private void processNewFrameLength(int newFrameLength)
    {
      isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_FRAME_LENGTH, _userSpecifiedInstrumentNumberList);
    }

    private void processNewWordLength(int newWordLength)
    {
      isSettingSupported(AllSettingsEnum.SETTING_FRAMEBIT_WORD_LENGTH, _userSpecifiedInstrumentNumberList);
    }

    private void processNewDataDirection(InOutDirectionEnum newDirection)
    {
      isSettingSupported(AllSettingsEnum.SETTING_DATA_DIRECTION, _userSpecifiedInstrumentNumberList);
    }

    private void processNewDataOffset(int newDataOffset)
    {
      isSettingSupported(AllSettingsEnum.SETTING_DATA_OFFSET, _userSpecifiedInstrumentNumberList);
    }

    private void processNewDataSource(DataSourceEnum newSource)
    {
      isSettingSupported(AllSettingsEnum.SETTING_DATA_REAR_PANEL_DATA_SOURCE, _userSpecifiedInstrumentNumberList);
    }

    private void processNewDirectMode(OnOffEnum newDirectMode)
    {
      isSettingSupported(AllSettingsEnum.SETTING_DATA_DIRECT_MODE, _userSpecifiedInstrumentNumberList);
    }

    private void processNewBluetoothTerminalMode(BluetoothTerminalMode terminalMode)
    {
      isSettingSupported(AllSettingsEnum.SETTING_BLUETOOTH_TERMINAL_MODE, _userSpecifiedInstrumentNumberList);
    }

    private void processNewBluetoothFile(string filename)
    {
      isSettingSupported(AllSettingsEnum.SETTING_BLUETOOTH_FILE, _userSpecifiedInstrumentNumberList);
    }

    /// <summary>
    /// Prints a label line, the value or a "not supported" line, and a blank separator for each
    /// connected instrument.
    /// </summary>
    private void QueryConnectedInstrumentsAndPrintValue(AllSettingsEnum whichSetting)
    {
      // for every connected DCC 1448
      foreach (PtdInstrumentInfo instInfo in _connectedInstrumentList)
      {
        // print out label
        Console.WriteLine(InstrumentNumberAndTypeText(instInfo));
        // print out the values
        InstrumentType insType = instInfo.ModelTypeEnum;
        switch (insType)
        {
          case InstrumentType.DCC_1448:
            {
              // May return null for a setting with no DCC command; the helper then returns false
              // and the "not supported" line is printed.
              DCC1448InstrumentCommandInfo queryCommand = _Dcc1448InstrumentCmdCollection.FindInstrumentCommandInfo_DCC_1448(whichSetting);
              // False covers both a missing command and a setting the instrument's model does not
              // accept.
              if (false == QueryInstrumentAndPrintValue_DCC_1448(queryCommand, instInfo.InstrumentConnectionNumber))
              {
                Console.WriteLine(_settingToLongNameMap[whichSetting] + " (option not supported)");
              }
              break;
            }
          default:
            break;
        }
        Console.WriteLine(" "); // put a line break in between each instrument output
      }
    }

    /// <summary>
    /// Returns true only after printing a value; it prints nothing when the command is null or the
    /// setting is not valid for that instrument.
    /// </summary>
    private bool QueryInstrumentAndPrintValue_DCC_1448(DCC1448InstrumentCommandInfo queryCommand, int instrumentNumber)
    {
      bool isSuccess = false;

      AllSettingsEnum convertedSetting = AllSettingsEnum.INVALID_SETTING;
      if (null != queryCommand)
      {
        // Converts the command's get code back to the master enum so the validity check works on
        // the same key type as the other validators.
        convertedSetting = _Dcc1448InstrumentCmdCollection.convertDcc1448SettingToAllSetting(queryCommand.MessageEnumGet);
        if (optionValidForSpecificInstruments(convertedSetting, instrumentNumber))
        {
          Console.WriteLine(QueryInstrument_DCC_1448(queryCommand, instrumentNumber));
          isSuccess = true;
        }
      }

      return isSuccess;
    }

    /// <summary>
    /// Builds the "LongName value" line used both for console output and for saved files, which is
    /// why load can feed these lines back to the parser.
    /// </summary>
    private string QueryInstrument_DCC_1448(DCC1448InstrumentCommandInfo queryCommand, int instrumentNumber)
    {
      // The reply is expected to contain '='. For example, a reply of "CLOCK=out" has '=' at index
      // 5, and Substring(6) keeps "out". With no '=', IndexOf gives -1, so Substring(0) keeps the
      // whole reply.
      string getValue = ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instrumentNumber]).QueryInstrument(queryCommand.MessageEnumGet);

      // parse out value from =|value|<CR>
      getValue = getValue.Substring(getValue.IndexOf('=') + 1);

      // The result has the form "--clock out": the option's long name, one space, then the parsed
      // value.
      StringBuilder sb = new StringBuilder();
      sb.Append(queryCommand.LongName);
      sb.Append(" ");
      sb.Append(getValue);
      return sb.ToString();
    }

    /// <summary>
    /// With one instrument, the file name is used as given. With several, each instrument gets its
    /// own file: for example, "dir/cfg.txt" with serial 123 becomes "dir/cfg_123.txt".
    /// </summary>
    private void SaveCurrentSettingsToFile(string filename)
    {
      // Counts every scanned instrument; exactly one selects the plain-filename branch.
      int connectedDCCInstrumentCount = _connectedInstrumentList.Count;
      if (1 == connectedDCCInstrumentCount)
      {
        TextWriter saveFile = null;
        StringBuilder sb = new StringBuilder();
        try
        {
          // StreamWriter creates or overwrites the file; a failure prints a message and nothing is
          // queried.
          saveFile = new StreamWriter(filename);
        }
        catch (Exception e)
        {
          sb.Clear();
          sb.Append("ERROR: unable to create file:");
          sb.Append(filename);
          Console.WriteLine(sb.ToString());
          return;
        }

        sb.Clear();
        sb.Append("Saving current settings to: ");
        sb.Append(filename);
        Console.WriteLine(sb.ToString());
        queryInstrumentValuesAndSaveToFile(saveFile, 0); // Use instrument number 0 - since only one is connected.
        saveFile.Flush();
        saveFile.Close();
        Console.WriteLine("Save completed.");
      }
      else
      {
        // add the serial number and the same extension and save to a file
        foreach (PtdInstrumentInfo instrument in _connectedInstrumentList)
        {
          // Passing null to ChangeExtension strips the extension and keeps the folder, so the
          // serial number goes between the name and the original extension.
          string justFileNamePartOnly = Path.ChangeExtension(filename, null); // keeps the folder given
          string extensionPartOnly = Path.GetExtension(filename);
          string newArtificialFilename = justFileNamePartOnly + "_" + instrument.SerialNumberString + extensionPartOnly;
          TextWriter saveFile = null;
          StringBuilder sb = new StringBuilder();
          try
          {
            saveFile = new StreamWriter(newArtificialFilename);
          }
          catch (Exception e)
          {
            sb.Clear();
            sb.Append("ERROR: unable to create file:");
            sb.Append(newArtificialFilename);
            Console.WriteLine(sb.ToString());
            // Returning here also skips every later instrument, so files already written stay and
            // the remaining ones are not created.
            return;
          }

          sb.Clear();
          sb.Append("Saving current settings to: ");
          sb.Append(newArtificialFilename);
          Console.WriteLine(sb.ToString());
          queryInstrumentValuesAndSaveToFile(saveFile, instrument.InstrumentConnectionNumber);
          saveFile.Flush();
          saveFile.Close();
          Console.WriteLine("Save completed.");
        }
      }
    }

    /// <summary>
    /// The first line is a // comment, which LoadSettingsFromFile skips. Each later line is an
    /// option and its value, so the file loads back as arguments.
    /// </summary>
    private void queryInstrumentValuesAndSaveToFile(TextWriter saveFile, int instrumentNumber)
    {
      saveFile.WriteLine("// Comment lines must have // at the start of the line.");

      // The model at list position 0 decides the clock filter for every instrument written,
      // whichever instrument number is passed.
      InstrumentType firstInstrumentType = GetInstrumentTypeForSpecificInstrument(0);

      // Get the values of the settings and store to the file for each connected instrument.
      foreach (DCC1448InstrumentCommandInfo instrumentCommandInfo in _DCC1448InstrumentCommandList)
      {
        // Skip the clock frequency when the CLOCK is not set to OUT. This prevents setting the clock state to IN and back to OUT.
        bool isValidGet = true;
        // Only the clock frequency needs special handling; every other command is queried and
        // written directly.
        DCC1448Setting settingCode = instrumentCommandInfo.MessageEnumGet;

        switch (settingCode)
        {
          case DCC1448Setting.CLOCK_FREQUENCY:
            // Query the Clock State before querying the clock frequency.

            // Use this filter for DCC (and not for PQC)
            switch (firstInstrumentType)
            {
              case InstrumentType.DCC_1448:
                // A throwaway command record used only to query the clock state; its long name
                // also labels the skip message.
                DCC1448InstrumentCommandInfo freqCheck = new DCC1448InstrumentCommandInfo("--clock", DCC1448Setting.CLOCK_STATE, 0, 0, 0.0f, 0.0f);
                String clockState = QueryInstrument_DCC_1448(freqCheck, instrumentNumber);

                // parse clockState - looking for |In| or |Out|
                int indexOfSpace = clockState.IndexOf(" ");
                // For "--clock out", IndexOf(" ") is 7 and Remove(0, 8) leaves "out". The
                // comparison is exact and case-sensitive, so any other reply skips the frequency
                // line.
                if (!clockState.Remove(0, indexOfSpace + 1).Equals("out"))
                {
                  isValidGet = false;
                  // Written with a // prefix so that loading the file ignores this note.
                  String notWrittenMessage = "//" + freqCheck.LongName + " not written because clock is not set to OUT";
                  Console.WriteLine(notWrittenMessage);
                  saveFile.WriteLine(notWrittenMessage);
                }
                break;
              // Other models skip the clock-state check and always write the frequency.
              case InstrumentType.PQC_3048:
              default:
                // allow all other instruments, or unexpected instruments through.
                isValidGet = true;
                break;
            }
            // END CLOCK STATE CHECK
            break; //switch do nothing
          default:
            break;
        }

        if (isValidGet)
        {
          // Queries the instrument again for each line; the output is echoed to the console and
          // written to the file in the same form.
          String output = QueryInstrument_DCC_1448(instrumentCommandInfo, instrumentNumber);

          Console.WriteLine(output);
          saveFile.WriteLine(output);
        }
      }
    }

    /// <summary>
    /// Reads the file, drops blank and // lines, splits the rest on single spaces into one argument
    /// array, parses it, and only then applies anything. A file with any invalid option therefore
    /// changes no setting.
    /// </summary>
    private void LoadSettingsFromFile(string filename)
    {
      TextReader settingsFile = null;
      try
      {
        // An open failure prints a message and returns, so no setting from the file is applied.
        settingsFile = new StreamReader(filename);
      }
      catch (Exception e)
      {
        Console.WriteLine("ERROR: unable to open file - " + filename);
        return;
      }

      // combine all non-commented file text into a single list of strings
      List<string> fileArgsList = new List<string>();
      String fileContentLine = settingsFile.ReadLine();
      while (null != fileContentLine)
      {
        // Only lines that begin with // are skipped; a // after leading spaces is kept and split
        // like an option line.
        if (String.IsNullOrWhiteSpace(fileContentLine) || fileContentLine.StartsWith("//"))
        {
          fileContentLine = settingsFile.ReadLine();
          continue;
        }
        // Splitting on one space turns "--clock-level 1.8" into two tokens; two spaces in a row
        // produce an empty token, which is passed to the parser.
        string[] arrayOfLineParts = fileContentLine.Split(' ');
        fileArgsList.AddRange(arrayOfLineParts);
        fileContentLine = settingsFile.ReadLine();
      }
      settingsFile.Close();

      string[] fileArgsArray = fileArgsList.ToArray();
      // Inside your main program, create an instance of the ...byFile class with appropriate settings:
      var fileLoadParser = new CommandLineParser(new CommandLineParserSettings(Console.Out));
      AllFileLoadOptions fileOptions = new AllFileLoadOptions();
      // Uses AllFileLoadOptions, which is separate from the command-line options, so only the
      // options that class defines are accepted in a file.
      if (!fileLoadParser.ParseArguments(fileArgsArray, fileOptions))
      {
        Console.WriteLine("\n ERROR: File load failed because invalid option(s) were found in file: " + filename);
        return;
      }

      // Runs only after the whole file parsed, so settings are applied from the parsed object, not
      // line by line.
      ProcessParsedFileLoadOptions(fileOptions);
    }

    private void PrintCLIVersionInfo()
    {
      // The flag makes later calls no-ops, so the banner appears once per run.
      if (false == _cliVersionInfoDisplayed)
      {
        _cliVersionInfoDisplayed = true;
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(@"Example Instruments, Inc, Instrument Control Utility");
        sb.AppendLine(@"Version " + CLIVersionString);
        Console.WriteLine(sb.ToString());
      }
    }

    /// <summary>
    /// Printed after the banner and instrument details whenever no work was done.
    /// </summary>
    private void PrintHelpUsageLine()
    {
      Console.WriteLine("\n/? or --help for usage information");
    }

    /// <summary>
    /// Each instrument is checked first against its connection number as text and then against its
    /// serial number, and the first instrument in scan order that matches wins. For example, "2"
    /// selects connection number 2; no match returns -1.
    /// </summary>
    private int GetInstrumentNumberFromString(string searchString)
    {
      int instNumber = -1;
      foreach (PtdInstrumentInfo instrumentInfo in _connectedInstrumentList)
      {
        // ToString of the int is compared with the exact string, so "02" does not match instrument
        // 2.
        if (String.Equals(instrumentInfo.InstrumentConnectionNumber.ToString(), searchString))
        {
          instNumber = instrumentInfo.InstrumentConnectionNumber; // but just use the port search string provided for now.
          break;
        }
        else if (instrumentInfo.SerialNumberString.Equals(searchString))
        {
          // A serial-number match also returns the connection number, so both ways of choosing
          // lead to the same key.
          instNumber = instrumentInfo.InstrumentConnectionNumber;
          break;
        }
      }
      // -1 signals no match, and the caller treats it as not connected.
      return instNumber;
    }

    /// <summary>
    /// Indexes the scan list by position, so the argument is used as a list index.
    /// </summary>
    private InstrumentType GetInstrumentTypeForSpecificInstrument(int instrumentNumber)
    {
      return _connectedInstrumentList[instrumentNumber].ModelTypeEnum;
    }

    /// <summary>
    /// True when every connected DCC_1448 accepts the setting; with no instruments the loop does
    /// not run and the result stays true.
    /// </summary>
    private bool optionValidForAllConnectedInstruments(AllSettingsEnum allSetting)
    {
      bool isValid = true;
      try
      {
        // iterate through all instruments and check that the proposed setting is supported on all instruments
        foreach (PtdInstrumentInfo instrumentInfo in _connectedInstrumentList)
        {
          InstrumentType insType = instrumentInfo.ModelTypeEnum;
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                // Converts the master setting to the DCC code; the validity test depends only on
                // that code, so every DCC gives the same answer.
                DCC1448Setting command = _Dcc1448InstrumentCmdCollection.ConvertAllSettingToDCC1448Setting(allSetting);
                if (false == _Dcc1448InstrumentCmdCollection.isSettingValid(command))
                {
                  isValid = false;
                }
                break;
              }
            default:
              break;
          }
        }
      }
      catch (SystemException e)
      {
        // A SystemException from the conversion or check is treated as "not supported" instead of
        // ending the run.
        isValid = false;
      }

      return isValid;
    }

    // reduces the filterCriteria, but will not know final validation criteria
    private bool valueIsValidForAllConnectedInstruments(AllSettingsEnum whichSetting, object testValue)
    {
      // Starts true and turns false as soon as any DCC_1448 rejects the value; models other than
      // DCC_1448 do not affect the result.
      bool isValid = true;

      // iterate through all instruments and check that the proposed setting/value is valid on all instruments
      foreach (PtdInstrumentInfo instrumentInfo in _connectedInstrumentList)
      {
        InstrumentType insType = instrumentInfo.ModelTypeEnum;
        switch (insType)
        {
          case InstrumentType.DCC_1448:
            {
              // The legality test is done on the command's get code, using the command record
              // found for this setting.
              DCC1448Setting command = _Dcc1448InstrumentCmdCollection.FindInstrumentCommandInfo_DCC_1448(whichSetting).MessageEnumGet;
              if (false == _Dcc1448InstrumentCmdCollection.isLegalValue(command, testValue))
              {
                isValid = false;
              }
              break;
            }
          default:
            break;
        }
      }

      return isValid;
    }

    /// <summary>
    /// Finds the scan record by connection number, not by list position, then checks the setting
    /// against that record's model.
    /// </summary>
    private bool optionValidForSpecificInstruments(AllSettingsEnum allSetting, int instrumentNumber)
    {
      bool isValid = false;

      PtdInstrumentInfo instrumentInfo = null;

      // get the instrument info for particular instrument.
      foreach (PtdInstrumentInfo info in _connectedInstrumentList)
      {
        if (info.InstrumentConnectionNumber == instrumentNumber)
        {
          instrumentInfo = info;
          break;
        }
      }

      // The result depends only on the model type; any model other than DCC_1448 returns false.
      InstrumentType insType = instrumentInfo.ModelTypeEnum;
      switch (insType)
      {
        case InstrumentType.DCC_1448:
          {
            // Same conversion and check as optionValidForAllConnectedInstruments, so for a DCC the
            // two agree.
            DCC1448Setting command = _Dcc1448InstrumentCmdCollection.ConvertAllSettingToDCC1448Setting(allSetting);
            if (_Dcc1448InstrumentCmdCollection.isSettingValid(command))
            {
              isValid = true;
            }
            break;
          }
        default:
          break;
      }

      return isValid;
    }

    /// <summary>
    /// Starts true, so any model other than DCC_1448 accepts every value.
    /// </summary>
    private bool isValueLegalForSpecificInstrument(AllSettingsEnum whichSetting, int instrumentNumber, object testValue)
    {
      bool isValid = true;

      // Looks up the model by list position using the instrument number.
      InstrumentType insType = _connectedInstrumentList[instrumentNumber].ModelTypeEnum;
      switch (insType)
      {
        case InstrumentType.DCC_1448:
          {
            DCC1448Setting command = _Dcc1448InstrumentCmdCollection.FindInstrumentCommandInfo_DCC_1448(whichSetting).MessageEnumGet;
            if (false == _Dcc1448InstrumentCmdCollection.isLegalValue(command, testValue))
            {
              isValid = false;
            }
            break;
          }
        default:
          break;
      }

      return isValid;
    } 

    /// <summary>
    /// Produces a label such as "Instrument # 0 (model string)" for query and listing output.
    /// </summary>
    private string InstrumentNumberAndTypeText(PtdInstrumentInfo instInfo)
    {
      // The model is looked up again by list position using the record's connection number.
      string instTypeText = InstrumentModelEnum.InstrumentTypeToModelString(GetInstrumentTypeForSpecificInstrument(instInfo.InstrumentConnectionNumber));
      StringBuilder sb = new StringBuilder();
      sb.Append("Instrument # ");
      sb.Append(instInfo.InstrumentConnectionNumber);
      sb.Append(" (" + instTypeText + ")");

      return sb.ToString();
    }

    /// <summary>
    /// Queries every command in table order. Settings the instrument does not support are skipped
    /// silently here, because the true or false result is not used.
    /// </summary>
    private void ListSettingsForInstrument(PtdInstrumentInfo instInfo)
    {
      Console.WriteLine("Listing settings for " + InstrumentNumberAndTypeText(instInfo));

      InstrumentType insType = instInfo.ModelTypeEnum;
      switch (insType)
      {
        case InstrumentType.DCC_1448:
          {
            foreach (DCC1448InstrumentCommandInfo commandInfo in _DCC1448InstrumentCommandList)
            {
              // Each supported setting prints one "--option value" line.
              QueryInstrumentAndPrintValue_DCC_1448(commandInfo, instInfo.InstrumentConnectionNumber);
            }

            break; // case
          }
        default:
          break;
      }

      // Writing "\r" through WriteLine leaves a visually blank line between instruments.
      Console.WriteLine("\r"); // Put a blank line between each intrument's printout.
    }

    /// <summary>
    /// Reports for the first instrument in the list, which is the only one the selection list can
    /// hold.
    /// </summary>
    private void PrintNonSupportedOptionString(AllSettingsEnum setting, List<int> instNumber)
    {
      String textMessage = _settingToLongNameMap[setting];
      // Indexes the scan list by position with the selected instrument number.
      PtdInstrumentInfo instInfo = _connectedInstrumentList[instNumber[0]];

      StringBuilder sb = new StringBuilder();
      sb.Append(instInfo.ModelString);
      sb.Append(" does not support option: ");
      sb.Append(textMessage);
      Console.WriteLine(sb.ToString());
    }

    /// <summary>
    /// Builds a two-line message with the value, option, model and the Min/Max of that command. For
    /// example, an int 9000 checked against MinInt 0 and MaxInt 8000 prints "Valid range is: [0
    /// 8000]".
    /// </summary>
    private void PrintNonSupportedValueString(AllSettingsEnum whichSetting, object testValue, int instNumber)
    {
      String textMessage = _settingToLongNameMap[whichSetting];
      PtdInstrumentInfo instInfo = _connectedInstrumentList[instNumber];
      string validValue = null;
      string minValue = null;
      string maxValue = null;

      InstrumentType insType = instInfo.ModelTypeEnum;
      switch (insType)
      {
        case InstrumentType.DCC_1448:
          {
            DCC1448InstrumentCommandInfo commandInfo = _Dcc1448InstrumentCmdCollection.FindInstrumentCommandInfo_DCC_1448(whichSetting);
            // Only float and int values are formatted; any other type leaves the three strings
            // null, and StringBuilder.Append(null) adds nothing.
            if (testValue is float)
            {
              validValue = (((float)testValue).ToString());
              minValue = commandInfo.MinFloat.ToString();
              maxValue = commandInfo.MaxFloat.ToString();
            }
            else if (testValue is int)
            {
              validValue = (((int)testValue).ToString());
              minValue = commandInfo.MinInt.ToString();
              maxValue = commandInfo.MaxInt.ToString();
            }
            break;
          }
        default:
          break;
      }

      // The first line ends with the model string and AppendLine; the range follows on the second
      // line.
      StringBuilder sb = new StringBuilder();
      sb.Append("Value: ");
      sb.Append(validValue); // filename can be null here, and it's okay
      sb.Append(" for option: ");
      sb.Append(textMessage);
      sb.Append(" is out of range for ");
      sb.AppendLine(instInfo.ModelString);
      sb.Append("Valid range is: [");
      sb.Append(minValue + " ");
      sb.Append(maxValue + "]");
      Console.WriteLine(sb.ToString());
    }

    /// <summary>
    /// Used when several instruments are in play and at least one does not support the setting.
    /// </summary>
    private void PrintAllInstNoSupport(AllSettingsEnum setting)
    {
      string textMessage = _settingToLongNameMap[setting];
      Console.WriteLine("Option: " + textMessage + " is not supported by all connected instruments.");
    }

    /// <summary>
    /// Like PrintNonSupportedValueString but without a range, since the instruments in play may
    /// have different limits.
    /// </summary>
    private void PrintAllInstDoNotSupportValue(AllSettingsEnum whichSetting, object testValue)
    {
      string textMessage = _settingToLongNameMap[whichSetting];
      // Stays null for types other than float and int, so the message then shows no value.
      string theValue = null;
      if (testValue is float)
      {
        theValue = (((float)testValue).ToString());
      }
      else if (testValue is int)
      {
        theValue = (((int)testValue).ToString());
      }

      StringBuilder sb = new StringBuilder();
      sb.Append("Value: ");
      sb.Append(theValue); // filename can be null here, and it's okay
      sb.Append(" for option: ");
      sb.Append(textMessage);
      sb.Append(" is out of range for all connected instruments.");
      Console.WriteLine(sb.ToString());
    }

    // method that determines if a setting is supported on the applicable number of connected instruments.
    // isSettingSupported - 
    // whichSetting - the desired setting with respect to the master AllSetting enum
    // whichInstruments - the list of instrument numbers being queried
    // returns true is the desired setting is valid, otherwise false with error message printed to console.
    private bool isSettingSupported(AllSettingsEnum whichSetting, List<int> whichInstruments)
    {
      // Starts false; it becomes true only in the two success branches below.
      bool isValid = false;
      // The cheapest check comes first: if every connected DCC supports the setting, no
      // selection-specific check is needed.
      if (optionValidForAllConnectedInstruments(whichSetting))
      {
        isValid = true;
      }
      else if (1 == _userSpecifiedInstrumentNumberList.Count)
      {
        // With exactly one selected instrument, support on that instrument alone is enough, even
        // if other connected instruments lack the setting.
        if (optionValidForSpecificInstruments(whichSetting, _userSpecifiedInstrumentNumberList[0]))
        {
          // No need to filter, since there is only one instrument number provided by the user.
          isValid = true;
        }
        else
        {
          PrintNonSupportedOptionString(whichSetting, _userSpecifiedInstrumentNumberList);
        }
      }
      else // more than one instrument, but not all support the setting
      {
        // Reached with no selection, so the setting would go to all instruments and at least one
        // of them cannot take it.
        PrintAllInstNoSupport(whichSetting); // invalid value, report it - 
      }

      return isValid;
    }

    // method that checks if the value (int, float, etc.) is within a valid range for the applicable number 
    // of connected instruments
    // rangeCheckValue - 
    // whichSetting - the desired setting with respect to the master AllSetting enum
    // whichInstruments - the list of instrument numbers being queried
    // testValue - the value to test with regards to the DCC1448s who have not told us the final filter criteria
    // returns true is the provided value is within a valid range, otherwise false with error message printed to console.
    private bool rangeCheckValue(AllSettingsEnum whichSetting, List<int> whichInstruments, object testValue)
    {
      // Like isSettingSupported, it falls back to a single instrument only when the value fails
      // for the whole set.
      bool isValid = false;
      // If every connected DCC accepts the value, it passes without looking at the selection.
      if (valueIsValidForAllConnectedInstruments(whichSetting, testValue))
      {
        isValid = true;
      }
      else if ((1 == _userSpecifiedInstrumentNumberList.Count)
        || (1 == _Dcc1448InstrumentList.Count))
      {
        // When nothing is selected but only one DCC is connected, this default of 0 makes the
        // check use list position 0.
        int filterInstrumentNumber = 0;
        if (1 == _userSpecifiedInstrumentNumberList.Count)
        {
          // A selected instrument overrides the default, so its number is used as the list index
          // for the check and for the message.
          filterInstrumentNumber = whichInstruments[0];
        }

        // Passing here lets a value through that some connected instruments reject, as long as the
        // one instrument that will receive it accepts it.
        if (isValueLegalForSpecificInstrument(whichSetting, filterInstrumentNumber, testValue))
        {
          // this case only relevant for the one time when setting PDM decimation rate on a set of instruments
          // which contains both DCC_1448s and PQC_3048s since the intersection of what (and how) they set 
          // this value (to legal) values is not one to one.
          isValid = true;
        }
        else
        {
          // Prints the range of the instrument that was checked.
          PrintNonSupportedValueString(whichSetting, testValue, filterInstrumentNumber);
        }
      }
      else // more than one instrument, but not all support the setting
      {
        // Reached with several DCCs and no selection; the value must be legal on all of them, so
        // the run reports it and stops this setting.
        PrintAllInstDoNotSupportValue(whichSetting, testValue); // invalid value, report it - 
      }
      return isValid;
    }

    // Captures PDM data and writes it to a TEXT or WAV file
    // TEXT files will contain time,state 
    // Single channel data is written to filename_SR_<rate>
    // Two channel data is written to filename_SR_<rate>_ch0 and filename_SR_<rate>_ch1
    private void CapturePdmDataToFile(string filename, int instrumentNumber, bool saveAsWavFile)
    {
      // Shared by every error message in this method and cleared before each use.
      StringBuilder sb = new StringBuilder();
      // A placeholder replaced by the matching scan record; only its serial number is used later,
      // when building file names.
      PtdInstrumentInfo numberAndSerial = new PtdInstrumentInfo("invalid", "invalid", "invalid");
      bool bFound = false;
      PdmDataCollection pdmDataCollection = null;

      // Searches by connection number; bFound makes the first match the only one captured, even if
      // another record has the same number.
      foreach (PtdInstrumentInfo instInfo in _connectedInstrumentList)
      {
        if ((false == bFound) && (instrumentNumber == instInfo.InstrumentConnectionNumber))
        {
          InstrumentType insType = instInfo.ModelTypeEnum;
          switch (insType)
          {
            case InstrumentType.DCC_1448:
              {
                int instNumber = instInfo.InstrumentConnectionNumber;
                // Always asks for a mono capture; the code below still handles a reply with one or
                // two channels.
                pdmDataCollection = ((DCC1448Control)_instrumentNumberToControlInterfaceMap[instNumber]).CapturePdmData(PdmCaptureType.PdmCaptureType_mono);
                numberAndSerial = instInfo;
                bFound = true;
                break;
              }
            default:
              break;
          }
        }
      }

      // Covers a number with no matching record and a match whose model is not DCC_1448.
      if (false == bFound)
      {
        Console.WriteLine("WARNING - unable to capture PDM data.");
        return;
      }

      // A found instrument can still return no data, which is reported separately from the
      // not-found case.
      if (null == pdmDataCollection)
      {
        sb.Clear();
        sb.Append("ERROR: unable to capture data.");
        Console.WriteLine(sb.ToString());
        return;
      }
      else
      {
        string justFileNamePartOnly = Path.ChangeExtension(filename, null); // keeps the folder given
        string extensionPartOnly = Path.GetExtension(filename);
        // The flag decides the extension, and any extension the user typed is dropped; for
        // example, "cap.dat" becomes "cap" with ".wav" or ".txt" added.
        if (saveAsWavFile) {
          extensionPartOnly = ".wav";
        } else {
          extensionPartOnly = ".txt";
        }
        string outputFilename;
        string outputFilenameR;

        // Get sample rate of captured PDM data
        uint sampleRate = pdmDataCollection.PdmDataChannelArray[0].SampleRate_Hz;

        // Save captured PDM data  to file
        TextWriter outputFile = null; // CSV output file, when "textonly" option is passed
        TextWriter outputFileR = null;
        BinaryWriter outputFileBin = null; // WAV output file, when "wavonly" option is passed
        BinaryWriter outputFileBinR = null;

        // With one channel and a single connected instrument at 3072000 Hz, "cap" becomes
        // "cap_SR_3072000.txt"; the sample rate of channel 0 is used for every file.
        if (1 == pdmDataCollection.PdmDataChannelArray.Length)
        {
          // Once two or more instruments are connected, "_SN_" and the serial are added so
          // captures from different instruments get different names.
          if (2 > _connectedInstrumentList.Count) {
            outputFilename = justFileNamePartOnly + "_SR_" + sampleRate + extensionPartOnly;
          } else {
            outputFilename = justFileNamePartOnly + "_SR_" + sampleRate + "_SN_" + numberAndSerial.SerialNumberString + extensionPartOnly;
          }
          // FileMode.Create overwrites an existing file with the same name.
          try
          {
            if (saveAsWavFile) {
              outputFileBin = new BinaryWriter(File.Open(outputFilename, FileMode.Create));
            } else {
              outputFile = new StreamWriter(File.Open(outputFilename, FileMode.Create));
            }
          }
          catch (Exception e)
          {
            sb.Clear();
            sb.Append("ERROR: unable to create file:");
            sb.Append(outputFilename);
            Console.WriteLine(sb.ToString());
            return;
          }

          Console.WriteLine("Writing ChA data to: {0}", outputFilename);
          if (saveAsWavFile) {
            writeArrayToWavFile(pdmDataCollection.PdmDataChannelArray[0].PdmDataArray, outputFileBin, sampleRate);
            outputFileBin.Flush();
            outputFileBin.Close();
          } else {
            writeArrayToTxtFile(pdmDataCollection.PdmDataChannelArray[0].PdmDataArray, outputFile, sampleRate);
            outputFile.Flush();
            outputFile.Close();
          }
        }
        else if (2 == pdmDataCollection.PdmDataChannelArray.Length)
        {
          // Two channels get "_ch0" and "_ch1" suffixes after the same rate and serial parts.
          if (2 > _connectedInstrumentList.Count) {
            outputFilename = justFileNamePartOnly + "_SR_" + sampleRate + "_ch0" + extensionPartOnly;
            outputFilenameR = justFileNamePartOnly + "_SR_" + sampleRate + "_ch1" + extensionPartOnly;
          } else {
            outputFilename =  justFileNamePartOnly + "_SR_" + sampleRate + "_SN_" + numberAndSerial.SerialNumberString + "_ch0" + extensionPartOnly;
            outputFilenameR =  justFileNamePartOnly + "_SR_" + sampleRate + "_SN_" + numberAndSerial.SerialNumberString + "_ch1" + extensionPartOnly;
          }
          try
          {
            if (saveAsWavFile) {
              outputFileBin = new BinaryWriter(File.Open(outputFilename, FileMode.Create));
            } else {
              outputFile = new StreamWriter(File.Open(outputFilename, FileMode.Create));
            }
          }
          catch (Exception e)
          {
            sb.Clear();
            sb.Append("ERROR: unable to create file:");
            sb.Append(outputFilename);
            Console.WriteLine(sb.ToString());
            return;
          }

          // The second file is opened only after the first succeeds, so a failure here leaves an
          // empty first file on disk.
          try
          {
            if (saveAsWavFile) {
              outputFileBinR = new BinaryWriter(File.Open(outputFilenameR, FileMode.Create));
            } else {
              outputFileR = new StreamWriter(File.Open(outputFilenameR, FileMode.Create));
            }
          }
          catch (Exception e)
          {
            sb.Clear();
            sb.Append("ERROR: unable to create file:");
            sb.Append(outputFilenameR);
            Console.WriteLine(sb.ToString());
            // Only one of the two writers was set, depending on the format; the null-conditional
            // calls close whichever exists.
            outputFileBin?.Close(); // the first channel's file, already created
            outputFile?.Close();
            return;
          }

          // Channel 0 is fully written and closed before channel 1 starts.
          Console.WriteLine("Writing ChA data to: {0}", outputFilename);
          if (saveAsWavFile) {
            writeArrayToWavFile(pdmDataCollection.PdmDataChannelArray[0].PdmDataArray, outputFileBin, sampleRate);
            outputFileBin.Flush();
            outputFileBin.Close();
          } else {
            writeArrayToTxtFile(pdmDataCollection.PdmDataChannelArray[0].PdmDataArray, outputFile, sampleRate);
            outputFile.Flush();
            outputFile.Close();
          }

          // Channel 1 uses the same sample rate, taken from channel 0.
          Console.WriteLine("Writing ChB data to: {0}", outputFilenameR);
          if (saveAsWavFile) {
            writeArrayToWavFile(pdmDataCollection.PdmDataChannelArray[1].PdmDataArray, outputFileBinR, sampleRate);
            outputFileBinR.Flush();
            outputFileBinR.Close();
          } else {
            writeArrayToTxtFile(pdmDataCollection.PdmDataChannelArray[1].PdmDataArray, outputFileR, sampleRate);
            outputFileR.Flush();
            outputFileR.Close();
          }
        }

        // Also printed when the collection has neither one nor two channels, in which case no file
        // was written.
        Console.WriteLine("Capture complete.");
      } // end no data to save.
    }

    // Captures the current LCD screen image to a BMP file
    private void CaptureScreenToFile(string filename, int instrumentNumber)
    {
      // Requires exactly one scanned instrument; the instrumentNumber argument is not used to
      // choose among several.
      if (1 != _connectedInstrumentList.Count)
      {
        Console.WriteLine("ERROR - this command only works if there is 1 instrument connected.");
        return;
      }

      // Reads list position 0 and map key 0, so the only instrument must have connection number 0.
      InstrumentType insType = _connectedInstrumentList[0].ModelTypeEnum;
      switch (insType)
      {
        case InstrumentType.DCC_1448:
          ((DCC1448Control)_instrumentNumberToControlInterfaceMap[0]).SaveScreenCaptureToFile(filename);
          break;
        default:
          Console.WriteLine("The connected instrument does not support screen capture.");
          break;
      }
    }

    /// <summary>
    /// Writes one CSV line per PDM bit, "time,state", with state as -1 or 1 and time as the bit's
    /// index divided by the sample rate.
    /// </summary>
    private void writeArrayToTxtFile(byte[] dataArray, TextWriter outputFile, uint sampleRate)
    {

      uint sampleNumber = 0;
      double time;
      // Computed once; with sampleRate 1000000, the period is 0.000001 s.
      double period = 1.0 / sampleRate;

      // Every byte yields eight lines, so N bytes produce 8 × N lines.
      foreach (byte currentByte in dataArray)
      {
        // Bits are read most significant first, so bit 7 of the first byte is sample 0.
        for (int shift = 7; shift >= 0; shift--)
        {
          // Convert bit ( 0 & 1 ) to ( -1 & 1 )
          int state = (currentByte & (1 << shift));
          // A masked bit is either 0 or a positive power of two, so > 0 means the bit was set.
          if (state > 0) state = 1; else state = -1;

          // sampleNumber is incremented after use. For example, at 1000000 Hz, sample 9 gets time
          // 9 × 0.000001 = 0.000009.
          time = period * sampleNumber++;
          // The invariant culture set in Main makes the "N012" format use '.' as its decimal
          // point, for example "0.000009000000".
          outputFile.WriteLine("{0},{1}", time.ToString("N012"), state);
        } // end for shift
      } // end foreach bytes stored in data array.

    } // end writeArrayToTxtFile

    /// <summary>
    /// Turns each PDM bit into one 24-bit mono PCM sample, builds all samples in memory, writes
    /// them after the header, and then patches the two size fields.
    /// </summary>
    private void writeArrayToWavFile(byte[] pdmDataArray, BinaryWriter outputFile, uint sampleRate) {

      // Three bytes per sample; the division below gives 24 / 8 = 3 bytes in the buffer for each
      // sample.
      const int bitsPerSample = 24;
      double bitsPerSampleRange = Math.Pow(2, bitsPerSample);
      // Max and min values in 24-bit range: aaaaah what a waste of space!
      // But 16-bit doesn't quite work the way audacity imports it
      const int maxValue = 2 * 1024 * 1024 * 4 - 2; // to fit into a 3-byte sample
      // maxValue is 2 × 1024 × 1024 × 4 − 2 = 16777214 and minValue is 16777216; after masking to
      // three bytes, a set bit writes FE FF FF and a clear bit writes 00 00 00 in file order.
      const int minValue = 2 * 1024 * 1024 * 4;
      int value;
      // One sample per bit: for example, 1000 input bytes give 8000 samples and a 24000-byte PCM
      // buffer.
      int samples = pdmDataArray.Length * 8, channels = 1;

      // Write header
      int dataPosition = WavFile.WriteHeader(outputFile, bitsPerSample, samples, channels, (int)sampleRate);

      // Write the data
      // First put it in a byte array
      byte[] pcmBytes = new byte[samples * (bitsPerSample / 8)];
      // Advances by 3 per sample and ends equal to the buffer length, which is also the count
      // written to the file.
      int position = 0;
      foreach (byte currentByte in pdmDataArray) {    // For each byte in the buffer
        for (int shift = 7; shift >= 0; shift--) {    // Lay out those 8 bits

          // Same most-significant-first bit order as the text writer, so sample n means the same
          // bit in both formats.
          if ((currentByte & (1 << shift)) > 0) {       // If the bit is true
            value = maxValue;                             // Use the high value
          } else {                                      // Else
            value = minValue;                             // Use the low value
          }                                             // End if

          // Only the low 24 bits of value are kept, stored least significant byte first.
          pcmBytes[position++] = (byte)(value & 0xFF);          // Little endian, starting with the LSB
          pcmBytes[position++] = (byte)((value >> 8) & 0xFF);   // Middle byte
          pcmBytes[position++] = (byte)((value >> 16) & 0xFF);  // MSB
        }                                             // End for shift
      }                                             // End for currentByte

      // Write bytes to file
      outputFile.Write(pcmBytes, 0, position);

      // Write WAV file postamble
      long length = outputFile.BaseStream.Length;
      // The file size is known only after the data is written, so the size field at byte offset 4
      // is written last: the total length minus WavFile.EmptyChunkHeaderLength.
      outputFile.BaseStream.Position = 4;
      outputFile.Write((UInt32)(length - WavFile.EmptyChunkHeaderLength));
      // dataPosition, returned by WriteHeader, is the offset of the data-size field; the data size
      // is everything after that 4-byte field.
      outputFile.BaseStream.Position = dataPosition;
      // For example, if dataPosition were 40 and 24000 PCM bytes followed a 44-byte header, the
      // length would be 24044 and this writes 24044 − 44 = 24000.
      outputFile.Write((UInt32)(length - (dataPosition + 4)));
    } // end writeArrayToWavFile
  } // end of class
} // end of namespace
