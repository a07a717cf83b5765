using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Xunit;

namespace DccUtil.Tests
{
    // The stand-in DCC-1448 run as a process, linked from a path of its own
    public sealed class StandInInstrument : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _log = new List<string>();

        public StandInInstrument(string serialNumber)
        {
            SerialNumber = serialNumber;
            // Each instrument gets a unique path, so test classes running in parallel do not share
            // a link.
            LinkPath = Path.Combine(Path.GetTempPath(), "dcc1448-" + Guid.NewGuid().ToString("N"));
            _process = Process.Start(Dccutil.StartInfo("stubs/Dcc1448Device", "Dcc1448Device", LinkPath, serialNumber));
            // The constructor blocks on this line, so the link exists before any test starts
            // dccutil.
            _process.StandardOutput.ReadLine(); // the pseudo-terminal: the link stands
            // Lines are collected in the background; the lock is needed because Logged reads the
            // list from the test thread.
            Task.Run(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                {
                    lock (_log)
                    {
                        _log.Add(line);
                    }
                }
            });
        }

        public string SerialNumber { get; }
        public string LinkPath { get; }

        // waits a few seconds for the instrument to log a line holding the text
        public bool Logged(string text)
        {
            // 50 tries at 100 ms give about 5 s.
            for (int i = 0; i < 50; i++)
            {
                lock (_log)
                {
                    if (_log.Exists(line => line.Contains(text)))
                    {
                        return true;
                    }
                }
                Thread.Sleep(100);
            }
            return false;
        }

        // stops the instrument's process: it answers nothing more, as a hung instrument
        public void Hang()
        {
            // SIGSTOP keeps the process alive but frozen; Kill in Dispose still ends it.
            Process.Start("kill", "-STOP " + _process.Id).WaitForExit();
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            // The link is removed only after the process has ended.
            File.Delete(LinkPath);
        }
    }

    // Tests against a stand-in instrument of their own, running dccutil in a folder of their own
    public abstract class InstrumentTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own instrument and
        /// folder, removed in Dispose.
        /// </summary>
        protected StandInInstrument Instrument { get; } = new StandInInstrument("1448001");
        protected string Folder { get; } = Directory.CreateTempSubdirectory("dccutil-").FullName;

        public void Dispose()
        {
            Instrument.Dispose();
            Directory.Delete(Folder, true);
        }

        protected string RunOn(string ports, params string[] args)
        {
            var (exitCode, output) = Dccutil.Run(ports, Folder, args);
            // A nonzero exit fails the test with the output as the message. That is why help and
            // parse-error tests call Dccutil.Run directly.
            Assert.True(exitCode == 0, output);
            return output;
        }

        protected string Run(params string[] args)
        {
            return RunOn(Instrument.LinkPath, args);
        }
    }
}
