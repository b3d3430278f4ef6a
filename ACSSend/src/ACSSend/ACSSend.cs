using System;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ACSCommLink;

namespace ACSSend
{
    class ACSSend
    {
        static bool resetDrive = false;
        static int waitTimeInSeconds = 0;
        
        static void Main(string[] args)
        {            
            if (args.Length <= 0)
            {
                Console.WriteLine("usage: ACSSend [-port=[COM]#] [-baud=#] [-wait=<seconds>] [-reset] <command>");
                return;
            }

            ACSCommAPI drive = ACSCommAPI.Instance;
            
            // Switches must come first and are applied to the shared instance before connecting,
            // since Connect copies the settings into the port.
            int argOffset = ProcessSwitches(args, drive);

            if (ConnectToACSDrive() == false)
            {
                Console.WriteLine("Unable to connect to ACS drive on port {0} at {1} baud", drive.PortName, drive.BaudRate);
            }
            else
            {
                // Starting at argOffset, go through all remaining command-line parametes and try to 
                // send the command connected to each parameter...
                for (int i = argOffset; i < args.Length; i++)
                {
                    ACSCommand command = new ACSCommand(args[i], drive.CommLink);
                    ACSCommandResponse response = command.Send();
                    Console.WriteLine("{0} ==> {1}", response.Command, response.Response.Replace("\r", "\\r"));
                }
            }

            // Runs even after a failed connection; Disconnect only closes a port that is open.
            drive.Disconnect();                                    


            // Pause before exiting if our results are being displayed to a window set to close automatically
            if (waitTimeInSeconds > 0)
            {
                WaitForKeyOrTimeout("Press any key to continue...", waitTimeInSeconds);
            }            
        }

        /// <summary>
        /// Process the command-line args and set the appropriate local and ACSCommAPI fields
        /// that are tied off with the switches.  This function will process switches that must
        /// be defined at the beginning of the command line only.  Processing will stop when the first
        /// unknow switch (or invalid switch parameter) is found.
        /// 
        /// Returns the number of command-line parameters that were processed.  Any additional remaining
        /// parameters must be commands and will be potentially sent to the ACS drive.
        /// </summary>
        private static int ProcessSwitches(string[] args, ACSCommAPI drive)
        {
            int argOffset = 0;

            // For each possible command-line parameter, check if its a switch that 
            // we recognize and if so, process it...
            foreach (string arg in args)
            {
                // Is this switch for setting the baud rate?
                Match m = Regex.Match(arg, @"-baud=([0-9\-]+)$", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    // The value may contain minus signs: -baud=-5 gives -5, and -baud=1-2 matches
                    // but makes Int32.Parse throw.
                    drive.BaudRate = Int32.Parse(m.Groups[1].Value);
                    argOffset++;
                    continue;
                }

                // Is this switch for setting the port name (i.e -port=COM1 or -port=1)?
                m = Regex.Match(arg, @"-port=([0-9\-]+)$", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    drive.PortName = String.Format("COM{0}", m.Groups[1].Value);
                    argOffset++;
                    continue;
                }

                // Is this switch for setting the port name (i.e -port=COM1 or -port=1)?
                m = Regex.Match(arg, @"-port=COM([0-9\-]+)$", RegexOptions.IgnoreCase);
                // A bare number is tried first, so -port=3 gives COM3; -port=COM4 fails that
                // pattern and matches this one.
                if (m.Success)
                {
                    drive.PortName = "COM" + m.Groups[1].Value;
                    argOffset++;
                    continue;
                }

                // Is this switch for resetting the ACS drive?
                m = Regex.Match(arg, @"-reset", RegexOptions.IgnoreCase);
                // This pattern has no anchors, so any argument containing -reset, in any case,
                // counts as this switch.
                if (m.Success)
                {
                    resetDrive = true;
                    argOffset++;
                    continue;
                }
                                
                // Is this switch for setting the seconds to pause before exiting the app?
                m = Regex.Match(arg, @"-wait=([0-9\-]+)$", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    waitTimeInSeconds = Int32.Parse(m.Groups[1].Value);
                    argOffset++;
                    continue;
                }
                                
                // If this command line item did not match any of the recognized switches, we are done
                // looking for switches and we break
                break;            
            }

            return argOffset;
        }

        private static bool ConnectToACSDrive()
        {
            bool connected = false;

            ACSCommAPI drive = ACSCommAPI.Instance;

            // The reset opens and closes its own port, so it must run before the link opens the
            // same port.
            if (resetDrive)
            {
                ResetACSDrive();
            }

            drive.Handshake = Handshake.None;
            drive.Connect();

            // A port that failed to open gives an empty status, which is printed as a blank line.
            string status = drive.AutoBaud();
            if (!status.Contains("Connected") && !status.Contains("OK"))
            {
                Console.WriteLine(status.Replace("\r", "\\r"));
            }

            if (!drive.DriveConnected)
            {
                Console.WriteLine("Unable to connect to {0} at {1}", drive.PortName, drive.BaudRate);
            }
            else
            {
                // Try three times before giving up to get a connection response from the ACS drive
                for (int i=0; i<3; i++)
                {
                    ACSCommand drvMdlCommand = new ACSCommand("?DRVMDL", drive.CommLink);
                    ACSCommandResponse drvMdlResponse = drvMdlCommand.Send();
                    // Only a reply containing ACS counts. Three failures, or a port that never
                    // opened, return false.
                    if (drvMdlResponse.Response.Contains("ACS"))
                    {
                        connected = true;
                        break;
                    }
                }
            }

            return connected;
        }

        /// <summary>
        /// Create a new serial port object with RTS handshaking to reset the ACS drive, then
        /// destroy the port.
        /// </summary>
        private static void ResetACSDrive()
        {
            ACSCommAPI drive = ACSCommAPI.Instance;

            SerialPort resetPort = new System.IO.Ports.SerialPort();
            resetPort.Handshake = System.IO.Ports.Handshake.RequestToSend;
            resetPort.BaudRate = drive.BaudRate;
            resetPort.PortName = drive.PortName;
            try
            {
                resetPort.Open();
            }
            catch (Exception)
            {
                // The port is missing or in use: ConnectToACSDrive reports the failed connection
            }
            // Close on a port that never opened does not throw.
            resetPort.Close();
            resetPort = null;
        }

        private static void WaitForKeyOrTimeout(string message, int numSeconds)
        {
            Console.WriteLine(message);

            // Runs numSeconds*10+1 steps of 100 ms, so -wait=1 waits about 1.1 s. Once a key is
            // pending the remaining steps pass without sleeping, and the key is not read.
            for (int i=(numSeconds*10); i>=0; i--)
            {
                if (!Console.KeyAvailable)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
