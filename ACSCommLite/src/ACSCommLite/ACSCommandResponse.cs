/*
 * Pairs a sent command with the drive's raw reply and parses that reply, which is expected as a
 * value line and an OK line, each ending in CR. ResponseValue extracts the value line, and the
 * typed readers build on it: strings drop surrounding quotes, numbers need a trailing semicolon,
 * and booleans accept only 0 or 1. Parsing failures raise ApplicationException with the command
 * and the reply in the message.
 */
using System;
using System.Globalization;

namespace ACSCommLink
{
    public class ACSCommandResponse
    {
        #region Public Properties
        public string Command { get; set; }
        public string Response { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// True for a reply like 42;\rOK\r; a reply with a braced tail or a &lt;timeout&gt; marker
        /// returns false.
        /// </summary>
        public bool WasSuccessful()
        {
            return Response.EndsWith("OK\r");
        }

        /// <summary>
        /// CRs are removed so the text stays on one line; ToStringResponse keeps them.
        /// </summary>
        public string ToString(string annotation)
        {
            string str = string.Format("{0}: '{1}'=>'{2}'", annotation, Command, Response);
            str = str.Replace("\r", "");

            return str;
        }

        public string FailureString()
        {
            return ToString("Drive command failed");
        }

        public string ToStringResponse(string annotation)
        {
            string str = string.Format("{0}: '{1}'", annotation, Response);
            return str;
        }

        /// <summary>
        /// Splits on CR, so 42;\rOK\r gives ["42;", "OK", ""] and returns 42;, with the semicolon
        /// still attached. An empty reply returns an empty string, which the numeric readers then
        /// reject for its missing semicolon.
        /// </summary>
        public string ResponseValue()
        {
            string val = "";
            if (Response.Length > 0)
            {
                char[] charSeparator = new char[] { '\r' };
                string[] responses = Response.Split(charSeparator);
                if(responses[1].Equals("OK"))
                {
                    val = responses[0];
                }
                else
                {
                    string str = string.Format("Unexpected response value: command '{0}' => response '{1}'", Command.ToString(), Response.ToString());
                    throw new ApplicationException(str);
                }
            }

            return val;
        }

        private string TrimEndingSemicolonIfAny(string val)
        {
            char[] charsToTrim = new char[1] { ';' };
            return val.TrimEnd(charsToTrim);
        }

        public string ResponseValueString()
        {
            // response is expected to be in the following format with the dequotes some time case:  "QuotedStringValue"<CRLF>OK<CRLF>
            string str = ResponseValue();
            // TrimStart and TrimEnd remove every leading and trailing quote, so ""a"" also becomes
            // a.
            if(str.StartsWith("\"") && str.EndsWith("\""))
            {
                char[] charsToTrim = new char[1] { '"' };
                str = str.TrimEnd(charsToTrim).TrimStart(charsToTrim);
            }

            return str;
        }

        public decimal ResponseValueDecimal()
        {
            // response is expected to be in the following format: DecimalUnterminatedNumber;<CR><LF>OK<CR><LF>
            decimal num;
            string str = ResponseValue();

            if(str.EndsWith(";"))
            {
                str = TrimEndingSemicolonIfAny(str);
                // Invariant culture with NumberStyles.Number accepts a sign, a decimal point and
                // thousands separators, so 1,234.5; gives 1234.5 whatever the machine's locale.
                if(!decimal.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out num))
                {
                    throw new ApplicationException(ToString(string.Format("Unable to parse decimal value: {0}", ResponseValue())));
                }
            }
            else
            {
                throw new ApplicationException(ToString(string.Format("Missing semicolon for decimal value: {0}", ResponseValue())));
            }

            return num;
        }

        public long ResponseValueLong()
        {
            // response is expected to be in the following format: DecimalUnterminatedNumber;<CR><LF>OK<CR><LF>
            long num;
            string str = ResponseValue();
            if (str.EndsWith(";"))
            {
                str = TrimEndingSemicolonIfAny(str);
                // Unlike the decimal reader, this parse uses the current culture and the default
                // integer style.
                if (!long.TryParse(str, out num))
                {
                    throw new ApplicationException(ToString(string.Format("Unable to parse long value: {0}", ResponseValue())));
                }
            }
            else
            {
                throw new ApplicationException(ToString(string.Format("Missing semicolon for long value: {0}", ResponseValue())));
            }
            return num;
        }

        /// <summary>
        /// A reply value of 1; gives true and 0; gives false, while 2; throws.
        /// </summary>
        public bool ResponseValueBool()
        {
            long num = ResponseValueLong();
            if (num == 0L)
            {
                return false;
            }
            if (num == 1L)
            {
                return true;
            }
            throw new ApplicationException(ToString(string.Format("Unable to parse boolean value: {0}", ResponseValue())));
        }
        #endregion

    }
}
