/*
 * Starts a helper process that serves a serial port as a COM<n> link in a working directory, waits
 * for that link, and kills the process on Dispose. The public constructors run the board start
 * script with the port and board names, while Echo runs socat instead. The static constructor
 * points MONO_REGISTRY_PATH at a fresh temporary folder before any instance is made.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sydevia.Tests
{
    /// <summary>
    /// The board's stand-in started as the README starts it: stubs/board/start COM&lt;n&gt; boards...
    /// in a working directory. The registry of this process lives in a folder of its own.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        private readonly Process _process;
        private readonly string _link;

        static StandIn()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
        }

        public StandIn(int port, params string[] boards)
            : this(Environment.CurrentDirectory, port, boards)
        {
        }

        public StandIn(string directory, int port, params string[] boards)
            : this(directory, port, Path.Combine(Root, "stubs/board/start"), "COM" + port + " " + string.Join(" ", boards))
        {
        }

        private StandIn(string directory, int port, string program, string arguments)
        {
            _link = Path.Combine(directory, "COM" + port);
            // Any old link is removed first, so the wait below only sees the link the new process
            // makes.
            File.Delete(_link);
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.WorkingDirectory = directory;
            start.UseShellExecute = false;
            _process = Process.Start(start);
            // Polls at most 100 times, 50 ms apart, about 5 seconds; if the link never appears,
            // the constructor returns anyway.
            for (int i = 0; i < 100 && !File.Exists(_link); i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Not a board: a port whose other end sends every byte back through a shell filter.
        /// </summary>
        public static StandIn Echo(int port, string filter)
        {
            return new StandIn(Environment.CurrentDirectory, port, "socat", "pty,raw,echo=0,link=COM" + port + ",ignoreeof 'SYSTEM:" + filter + "'");
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sydevia-" + Guid.NewGuid())).FullName;
        }

        public static void Stop(int pid)
        {
            // Waits for the kill command to finish, not for the target process to exit.
            Process.Start("kill", pid.ToString()).WaitForExit();
        }

        public void Dispose()
        {
            Stop(_process.Id);
            _process.WaitForExit(5000);
        }

        private static string FindRoot(string folder)
        {
            // TrimEnd('/') matters here: for a path ending in a slash, it lets GetDirectoryName
            // step up one folder.
            return File.Exists(Path.Combine(folder, "Sydevia.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }
    }
}
