/*
 * Runs a built stub executable from the repository's stubs folder through mono and blocks until
 * the stub reports it is ready. Output is read asynchronously; either a line containing
 * "listening" or the process exiting releases the wait, and HasExited then tells the two cases
 * apart. RepositoryRoot finds the folder holding TelbeTia.sln by walking up from the test output
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TelbeTia.Tests
{
    /// <summary>
    /// Starts one of the stand-ins in stubs/ under Mono, as the README does, and waits until it
    /// prints that it is listening; Dispose stops it.
    /// </summary>
    public sealed class StandInProcess : IDisposable
    {
        private readonly Process _process;

        public StandInProcess(string name, string arguments)
        {
            // Expects a Debug net48 build of the stub.
            string exe = Path.Combine(RepositoryRoot(), "stubs", name, "bin", "Debug", "net48", name + ".exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            });
            var listening = new ManualResetEventSlim();
            // EnableRaisingEvents lets Exited fire, so a stub that dies at start ends the wait at
            // once instead of after the full 60 seconds.
            _process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            _process.EnableRaisingEvents = true;
            _process.Exited += (s, e) => listening.Set();
            _process.BeginOutputReadLine();
            // A timeout and an early exit both count as failure. Dispose kills a stub that is
            // still running before the exception is thrown.
            if (!listening.Wait(TimeSpan.FromSeconds(60)) || _process.HasExited)
            {
                Dispose();
                throw new InvalidOperationException(name + " did not start: " + exe);
            }
        }

        public static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // If no ancestor holds the solution file, dir eventually becomes null and the next
            // check throws NullReferenceException.
            while (!File.Exists(Path.Combine(dir.FullName, "TelbeTia.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Killing and waiting ensure the process is gone, and no longer holds its files, before
        /// the fixture deletes them.
        /// </summary>
        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
            _process.Dispose();
        }
    }
}
