/*
 * Owns one SerialPort and turns each command into a CR-terminated write followed by a blocking
 * read of reply lines. Both directions are logged to a per-run file under the application data
 * folder. Port settings are held in plain properties and copied into the SerialPort only inside
 * Connect, so they must be set first and take effect again only on the next Connect. Logging is
 * optional: if the log file cannot be created, every log call does nothing.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Reflection;

namespace ACSCommLink
{
    public class ACSCommLink
    {
        private readonly SerialPort serialPort_;
        private readonly StreamWriter commLog = null;

        public SerialPort SerialPort
        {
            get { return serialPort_; }
        }

        private int lineNumber = 1;
        private readonly DateTime startTime = DateTime.Now;

        /// <summary>
        /// The log is overwritten on each construction and flushed after every write; its first
        /// line holds the start time and the entry assembly name. Any failure here, including
        /// folder creation, leaves commLog null instead of stopping construction.
        /// </summary>
        public ACSCommLink()
        {
            serialPort_ = new SerialPort();
            try
            {
                IxbeVik.Environment.CreateDataFolders();
                commLog = new StreamWriter(IxbeVik.Environment.DataFolderLogPathname("__ACSCommLink.log"), false);
                commLog.AutoFlush = true;
                commLog.WriteLine(string.Format("{0} {1}", startTime.ToString(), Assembly.GetEntryAssembly().ToString()));
            }
            catch (Exception)
            {
                commLog = null;
            }
        }

        #region Communications Log
        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Writes a running line number, the seconds since construction and the text, separated by
        /// commas, for example 3,1.25,==&gt;cmd.
        /// </summary>
        private void LogLine(string str)
        {
            if(commLog != null)
            {
                TimeSpan runningTime = DateTime.Now - startTime;
                commLog.WriteLine(string.Format("{0},{1},{2}", lineNumber++, runningTime.TotalSeconds, str));
            }
        }
        #endregion

        /// <summary>
        /// Open failures are logged rather than thrown, so the caller learns the outcome only from
        /// the returned IsOpen value.
        /// </summary>
        public bool Connect()
        {
            SerialPort.DtrEnable = false;
            serialPort_.BaudRate = BaudRate;
            serialPort_.PortName = PortName;
            serialPort_.Handshake = Handshake;
            serialPort_.ReadTimeout = ReadTimeout;
            serialPort_.WriteTimeout = WriteTimeout;
            try
            {
                serialPort_.Open();
                LogLine(string.Format("Connected to {0} at {1} baud", PortName, BaudRate));
            }
            catch (Exception e)
            {
                LogLine(string.Format("Unable to connect to {0} at {1} baud: {2}", PortName, BaudRate, e.Message));
            }
            return serialPort_.IsOpen;
        }

        public bool Disconnect()
        {
            if(serialPort_.IsOpen)
            {
                serialPort_.Close();
            }
            LogLine(string.Format("Disconnected from {0}", portName_));

            return true;
        }

        /// <summary>
        /// Returns an empty string without writing anything when the port is closed.
        /// </summary>
        public string SendAndWaitForResponse(string str)
        {
            string response = "";
            if(SerialPort.IsOpen)
            {
                SerialPort.Write(str + (char) 0x0D); // terminate with CR
                LogLine("==>" + str);
                response = GetResponse();
                LogLine("<==" + response);
            }

            return response;
        }

        public string GetResponse()
        {
            string resp = "";
            string totalResp = "";

            try
            {
                while (!resp.StartsWith("OK") && !resp.StartsWith("\rOK") && !resp.StartsWith("Connected") && !resp.StartsWith("ERR") && !resp.StartsWith("\rERR"))
                {
                    resp = SerialPort.ReadLine();
                    totalResp += resp;
                }
                // Lines still waiting after the terminating line are appended inside braces, so
                // the result then no longer ends with OK\r.
                if (SerialPort.BytesToRead > 0)
                {
                    totalResp += "{";
                    while (SerialPort.BytesToRead > 0)
                    {
                        resp = SerialPort.ReadLine();
                        totalResp += resp;
                    }
                    totalResp += "}";
                }
            }
            catch (TimeoutException e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("ACSCommLink.GetResponse: exception'{0}'", e.Message.ToString()));
                // A read longer than ReadTimeout ends the loop; the partial text is kept and
                // marked with <timeout>, and no exception reaches the caller.
                totalResp += "<timeout>";
            }
            
            return totalResp;
        }

        private int baudRate_ = 38400;
        public int BaudRate
        {
            get { return baudRate_; }
            set { baudRate_ = value; }
        }

        public Handshake Handshake { get; set; }

        private string portName_ = "COM1";
        public string PortName
        {
            get { return portName_; }
            set { portName_ = value; }
        }

        public bool IsConnected { get { return serialPort_.IsOpen; } }

        /// <summary>
        /// Milliseconds; copied into the port by Connect, where it bounds each ReadLine in
        /// GetResponse.
        /// </summary>
        private int readTimeout_ = 500;
        public int ReadTimeout
        {
            get { return readTimeout_; }
            set { readTimeout_ = value; }
        }

        private int writeTimeout_ = 500;
        public int WriteTimeout
        {
            get { return writeTimeout_; }
            set { writeTimeout_ = value; }
        }
    }
}
