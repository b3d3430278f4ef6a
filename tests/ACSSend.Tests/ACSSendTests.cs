/*
 * Runs the built ACSSend program as its own process, against an ACSDrive process whose port is
 * linked as COM<n> in a new temporary folder. The tests check what ACSSend prints, the log it
 * writes and its exit code. Folder.Send asserts an exit code of 0, so even the runs with no drive
 * must end normally.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ACSSend.Tests
{
    public class ACSSendTests
    {
        [Fact]
        public void WithoutArgumentsPrintsUsage()
        {
            using Folder folder = new Folder();
            Assert.Equal("usage: ACSSend [-port=[COM]#] [-baud=#] [-wait=<seconds>] [-reset] <command>\n", folder.Send(""));
        }

        [Fact]
        public void SendsEachCommandAndPrintsItsResponse()
        {
            using Folder folder = new Folder();
            folder.StartDrive(3);

            string config = Path.Combine(folder.Path, "config");
            // The port is given by number alone. Passing config as XDG_CONFIG_HOME puts the data
            // folder, and with it the log, under a path that does not exist yet.
            string output = folder.Send("-port=3 ?DRVMDL VEL=20 ?VEL BOGUS", config);

            // Each command is printed with its reply, and CR is shown as a backslash followed by
            // r. BOGUS matches no drive rule, so it gets ERR.
            Assert.Equal("?DRVMDL ==> \"ACS Stand-in Drive\"\\rOK\\r\n" +
                         "VEL=20 ==> OK\\r\n" +
                         "?VEL ==> 20;\\rOK\\r\n" +
                         "BOGUS ==> ERR\\r\n", output);

            // The communications log lands in the Logs folder of a data folder that did not exist yet
            string log = File.ReadAllText(Path.Combine(config, "Fenlenex", "IxbeVik", "Logs", "__ACSCommLink.log"));
            Assert.Contains(" ACSSend, Version=", log);
            Assert.Contains(",==>VEL=20\n", log);
            // In the log the carriage returns stay as raw CR characters.
            Assert.Contains(",<==20;\rOK\r\n", log);
        }

        [Fact]
        public void WithoutDriveSendsNothing()
        {
            using Folder folder = new Folder();

            // No drive is started, so there is no COM4 link. With no -baud given, the report names
            // 38400.
            string output = folder.Send("-port=COM4 VEL=20");

            Assert.Contains("Unable to connect to ACS drive on port COM4 at 38400 baud", output);
            Assert.DoesNotContain("==>", output);

            // Resetting a port that is not there reports the failed connection as well
            Assert.Contains("Unable to connect to ACS drive on port COM4 at 38400 baud", folder.Send("-reset -port=COM4 VEL=20"));
        }

        [Fact]
        public void ResetsDriveThenConnects()
        {
            using Folder folder = new Folder();
            folder.StartDrive(5);

            // Even with -reset and -baud=9600 given before the port, the command still gets its
            // normal reply.
            Assert.Equal("?DRVMDL ==> \"ACS Stand-in Drive\"\\rOK\\r\n", folder.Send("-reset -baud=9600 -port=5 ?DRVMDL"));
        }

        [Fact]
        public void WaitsOnTheConsoleBeforeExiting()
        {
            using Folder folder = new Folder();
            folder.StartDrive(6);

            // The pause reads the console, so ACSSend runs on a terminal that script makes for it
            using Process script = folder.Start("script", string.Format("-qec \"dotnet {0} -port=6 -wait=1 ?DRVMDL\" /dev/null", Folder.Dll("ACSSend")));
            // The output is read to the end before WaitForExit, so the child never blocks on a
            // full pipe.
            string output = script.StandardOutput.ReadToEnd();
            script.WaitForExit();

            Assert.Contains("?DRVMDL ==> ", output);
            Assert.Contains("Press any key to continue...", output);
            // script's -e flag passes on ACSSend's own exit status.
            Assert.Equal(0, script.ExitCode);
        }
    }
}
