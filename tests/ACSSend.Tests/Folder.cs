using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ACSSend.Tests
{
    /// <summary>
    /// A new temporary folder where the stand-in drive links its port and the built ACSSend
    /// runs, each as its own process, as their users start them.
    /// </summary>
    public sealed class Folder : IDisposable
    {
        /// <summary>
        /// Each Folder gets its own new directory, so tests do not share links.
        /// </summary>
        public string Path { get; } = Directory.CreateTempSubdirectory("ACSSend").FullName;
        private Process drive;

        /// <summary>Starts the stand-in drive on COM<n> and returns the pathname of its link.</summary>
        public string StartDrive(int port)
        {
            drive = Start("dotnet", Dll("ACSDrive") + " COM" + port);
            drive.StandardOutput.ReadLine(); // the link is made once the drive prints it
            // The drive runs with Path as its working directory, so its link is found there.
            return System.IO.Path.Combine(Path, "COM" + port);
        }

        public static string Dll(string name)
        {
            return System.IO.Path.Combine(AppContext.BaseDirectory, name + ".dll");
        }

        public Process Start(string fileName, string arguments, string xdgConfigHome = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = Path,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            if (xdgConfigHome != null)
            {
                // Set only when given; otherwise ACSSend inherits the test process's
                // XDG_CONFIG_HOME.
                info.Environment["XDG_CONFIG_HOME"] = xdgConfigHome;
            }
            return Process.Start(info);
        }

        /// <summary>Runs ACSSend with the arguments and returns what it printed.</summary>
        public string Send(string arguments, string xdgConfigHome = null)
        {
            using Process send = Start("dotnet", Dll("ACSSend") + " " + arguments, xdgConfigHome);
            // Read all output before waiting, since waiting first could stall once ACSSend fills
            // the pipe and blocks on writing.
            string output = send.StandardOutput.ReadToEnd();
            send.WaitForExit();
            Assert.Equal(0, send.ExitCode);
            return output;
        }

        public void Dispose()
        {
            if (drive != null)
            {
                // Stop the drive before removing the folder it runs in and links its port into.
                drive.Kill();
                drive.WaitForExit();
            }
            Directory.Delete(Path, true);
        }
    }
}
