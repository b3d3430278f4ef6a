/*
 * Exposes one shared entry point to a serial-connected drive. Configuration properties pass
 * straight through to a single static ACSCommLink, Connect and Disconnect open and close its port,
 * and SendString wraps a command and the link's reply in an ACSCommandResponse. Because the link
 * is static, every ACSCommAPI object, whether it comes from Instance or from the public
 * constructor, configures and uses the same port. Set PortName, BaudRate and Handshake before
 * Connect, since the link copies them into the port only when it opens.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ACSCommLink
{
    public class ACSCommAPI
    {
        /// <summary>
        /// Members are indexes, not rates; BaudRateToInt turns them into the numeric rate the link
        /// expects.
        /// </summary>
        public enum BaudRateEnum
        {
            b9600 = 0,
            b14400 = 1,
            b19200 = 2,
            b38400 = 3,
            b57600 = 4,
            b115200 = 5,
        };

        #region Constants
        private const string assignmentOperator = "=";
        private const string queryOperator = "?";
        private const string separationOperator = ";";
        private const string indexOperator = "# ";
        #endregion

        #region Construction

        /// <summary>
        /// Created on the first read of Instance, which also starts MotionComplete as true; later
        /// reads return the same object.
        /// </summary>
        private static ACSCommAPI instance_;
        public static ACSCommAPI Instance
        {
            get
            {
                if (instance_ == null)
                {
                    instance_ = new ACSCommAPI();
                    instance_.MotionComplete = true;
                }

                return instance_;
            }
        }
        #endregion

        /// <summary>
        /// Shared by all ACSCommAPI objects, so configuration made through one of them is seen by
        /// all.
        /// </summary>
        private static ACSCommLink commLink_ = new ACSCommLink();
        public ACSCommLink CommLink { get { return commLink_; } }

        #region Connection
        public bool MotionComplete { get; set; }
        /// <summary>
        /// Computed on each read from the current open state of the shared port.
        /// </summary>
        public bool DriveConnected { get { return IsConnected(); } }

        public ACSCommAPI()
        {
        }

        public bool ForceUpdate_OnACSStatusChanged { get; set; }

        #region CommunicationsLink Configuration
        public int BaudRate
        {
            get { return commLink_.BaudRate; }
            set { commLink_.BaudRate = value; }
        }

        public Handshake Handshake
        {
            get { return commLink_.Handshake; }
            set { commLink_.Handshake = value; }
        }

        public string PortName
        {
            get { return commLink_.PortName; }
            set { commLink_.PortName = value; }
        }

        /// <summary>
        /// Falls back to 38400 for any value outside the enum, so (BaudRateEnum)9 yields 38400,
        /// while b57600 (value 4) yields 57600.
        /// </summary>
        public int BaudRateToInt(BaudRateEnum br)
        {
            int iBaud = 38400;

            switch (br)
            {
                case BaudRateEnum.b9600:
                    iBaud = 9600;
                    break;
                case BaudRateEnum.b14400:
                    iBaud = 14400;
                    break;
                case BaudRateEnum.b19200:
                    iBaud = 19200;
                    break;
                case BaudRateEnum.b38400:
                    iBaud = 38400;
                    break;
                case BaudRateEnum.b57600:
                    iBaud = 57600;
                    break;
                case BaudRateEnum.b115200:
                    iBaud = 115200;
                    break;
            }

            return iBaud; 
        }

        public string BaudRateToString(BaudRateEnum br)
        {
            return BaudRateToInt(br).ToString();
        }

        public static string[] GetPortNames()
        {
            return ACSCommLink.GetPortNames();
        }
        #endregion

        /// <summary>
        /// The bool returned by the link is discarded and the port's open state is read again,
        /// which gives the same answer.
        /// </summary>
        public bool Connect()
        {
           commLink_.Connect();

           return IsConnected();
        }

        public static bool IsConnected() 
        { 
            return commLink_.IsConnected; 
        }
        
        /// <summary>
        /// Closes only when the port is open, and returns true whenever the port ends up closed,
        /// including when it was never open.
        /// </summary>
        public bool Disconnect()
        {
            if(DriveConnected)
                commLink_.Disconnect();

            return !IsConnected();
        }

        /// <summary>
        /// Sends an empty line twice, half a second apart, and returns both replies concatenated;
        /// each send waits for its own reply or timeout.
        /// </summary>
        public string AutoBaud()
        {
            string str = SendAutobaudString("");

            Thread.Sleep(500);

            // doing this twice makes every attempt to resolve autobauding issues
            str += SendAutobaudString(""); 
            
            return str;
        }

        public string SendAutobaudString(string str)
        {
            return commLink_.SendAndWaitForResponse(str);
        }

        /// <summary>
        /// Response is an empty string when the port is not open, so check it before relying on it.
        /// </summary>
        public ACSCommandResponse SendString(string str)
        {
            ACSCommandResponse response = new ACSCommandResponse();
            response.Command = str;
            response.Response = commLink_.SendAndWaitForResponse(str);
            
            return response;
        }

        /// <summary>
        /// For a reply such as 42;\rOK\r, splitting on semicolon, quote and CR gives ["42", "",
        /// "OK", ""], so the number is field 0 and OK is looked for in field 2. A short reply or a
        /// parse failure is traced and yields 0.
        /// </summary>
        private uint GetParameterValue(string str)
        {
            char[] resplDelimiter = new char[] { ';', '\"', (char) 0xD }; // case parameter returned may be quoted, and terminated with CR
            string[] respl = str.Split(resplDelimiter);

            uint val = 0;
            try
            {
                if (respl[2].Contains("OK"))
                {
                    val = uint.Parse(respl[0]);
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("ACSCommAPI.GetParameterValue({0}): exception'{1}'", str, exc.Message.ToString()));
                val = 0;
            }

            return val;
        }
        
        #endregion
    }
}
