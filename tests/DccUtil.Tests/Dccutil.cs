/*
 * Finds the build output of another project in the solution by reusing the test project's own
 * output path, for example bin/Debug/<framework>, under that project's folder. It then starts the
 * built program with dotnet and returns its exit code and standard output. Run adds the port list
 * and working folder that dccutil needs.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace DccUtil.Tests
{
    // Runs a program of this solution from its own output folder, as a user runs it
    internal static class Dccutil
    {
        /// <summary>
        /// The base directory is
        /// solution/tests/DccUtil.Tests/bin/&lt;configuration&gt;/&lt;framework&gt;/, so five steps
        /// up reach the solution folder.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));
        /// <summary>
        /// Other projects are looked up under this same relative path, so they must be built with
        /// the same configuration and framework as the tests.
        /// </summary>
        private static readonly string OutputFolder = Path.GetRelativePath(Path.Combine(Root, "tests", "DccUtil.Tests"), AppContext.BaseDirectory);

        public static string ProgramPath(string projectFolder, string assemblyName)
        {
            return Path.Combine(Root, projectFolder, OutputFolder, assemblyName + ".dll");
        }

        public static ProcessStartInfo StartInfo(string projectFolder, string assemblyName, params string[] args)
        {
            // Only standard output is captured; error output still goes to the test's own console.
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            startInfo.ArgumentList.Add(ProgramPath(projectFolder, assemblyName));
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            return startInfo;
        }

        // dccutil with PTD_SERIAL_PORTS set to the given ports, in the given working folder
        public static (int ExitCode, string Output) Run(string ports, string workingDirectory, params string[] args)
        {
            ProcessStartInfo startInfo = StartInfo("DccCommandLineUtility", "dccutil", args);
            startInfo.Environment["PTD_SERIAL_PORTS"] = ports;
            // Without a working folder, relative file names resolve in the temporary folder.
            startInfo.WorkingDirectory = workingDirectory ?? Path.GetTempPath();
            using (Process process = Process.Start(startInfo))
            {
                // The output is read to its end before waiting for the exit, so a full pipe buffer
                // cannot keep dccutil blocked on a write while the test waits on it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }
    }
}
