/*
 * Tests the ACSCommLink library inside the test process. One test drives an ACSDrive process over
 * its linked port through the shared ACSCommAPI instance, one feeds fixed reply strings to
 * ACSCommandResponse, and one builds a manual pathname. In these replies each line ends with CR,
 * and a value line ends with a semicolon before OK.
 */
using System;
using System.Globalization;
using System.IO;
using ACSCommLink;
using Xunit;

namespace ACSSend.Tests
{
    public class ACSCommLiteTests
    {
        [Fact]
        public void CommAPISendsCommandsToTheDrive()
        {
            using Folder folder = new Folder();
            ACSCommAPI drive = ACSCommAPI.Instance;
            // StartDrive returns the full pathname of the COM7 link, and that pathname is used as
            // the port name; the link already exists when the call returns.
            drive.PortName = folder.StartDrive(7);

            Assert.True(drive.Connect());
            Assert.Contains("OK", drive.AutoBaud());
            Assert.True(new ACSCommand("VEL=20", drive.CommLink).Send().WasSuccessful());
            // The drive stores VEL=20 as "20;", so ?VEL is answered with "20;" and then OK, which
            // reads back as 20.
            Assert.Equal(20, drive.SendString("?VEL").ResponseValueLong());
            // The drive sends the model name inside quotes, but the expected value has none.
            Assert.Equal("ACS Stand-in Drive", new ACSCommand("?DRVMDL", drive.CommLink).Send().ResponseValueString());
            Assert.True(drive.Disconnect());
            Assert.False(drive.DriveConnected);
            Assert.Equal("115200", drive.BaudRateToString(ACSCommAPI.BaudRateEnum.b115200));
        }

        [Fact]
        public void CommandResponseReadsReplies()
        {
            ACSCommandResponse Reply(string response) => new ACSCommandResponse { Command = "?X", Response = response };

            Assert.True(Reply("2;\rOK\r").WasSuccessful());
            Assert.False(Reply("ERR\r").WasSuccessful());
            Assert.Equal("Drive command failed: '?X'=>'ERR'", Reply("ERR\r").FailureString());
            Assert.Throws<ApplicationException>(() => Reply("ERR\r").ResponseValue());
            Assert.Equal("ACS", Reply("\"ACS\"\rOK\r").ResponseValueString());
            Assert.Equal(2m, Reply("2;\rOK\r").ResponseValueDecimal());
            // "2" without the trailing semicolon is rejected here, and for long values at the
            // later check as well.
            Assert.Throws<ApplicationException>(() => Reply("2\rOK\r").ResponseValueDecimal());
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // the drive's decimal point is a dot in any locale
            Assert.Equal(2.5m, Reply("2.5;\rOK\r").ResponseValueDecimal());
            // Puts back the culture saved above so that later code runs under the original locale.
            CultureInfo.CurrentCulture = culture;
            Assert.Throws<ApplicationException>(() => Reply("2\rOK\r").ResponseValueLong());
            Assert.True(Reply("1;\rOK\r").ResponseValueBool());
            // A value of 2 is not accepted as a boolean, while 1 is read as true.
            Assert.Throws<ApplicationException>(() => Reply("2;\rOK\r").ResponseValueBool());
        }

        [Fact]
        public void EnvironmentPathnamesUseThePlatformSeparator()
        {
            // ApplicationFolder is static state, and the manual pathname is built beneath it in a
            // Manuals folder.
            IxbeVik.Environment.ApplicationFolder = "ACS";
            Assert.Equal(Path.Combine("ACS", "Manuals", "Drive.pdf"), IxbeVik.Environment.ApplicationFolderManualPathname("Drive.pdf"));
        }
    }
}
