/*
 * Holds a command name and the link it is sent over. SendCommLinkString sends any text on that
 * link and returns the text paired with the reply in an ACSCommandResponse.
 */
namespace ACSCommLink
{
    public class ACSCommandBase
    {
        #region Constants
        public const string assignmentOperator = "=";
        public const string queryOperator = "?";
        public const string separationOperator = ";";
        public const string indexOperator = "# ";
        #endregion

        #region Construction
        private readonly string name_;
        public string Name { get { return name_; } }

        private readonly ACSCommLink commLink_;
        #endregion

        #region Public Methods

        public ACSCommandBase(string name, ACSCommLink commLink)
        {
            name_ = name;
            commLink_ = commLink;
        }

        /// <summary>
        /// The reply is empty when the link's port is closed, and it carries a &lt;timeout&gt;
        /// marker when the drive does not answer within the read timeout.
        /// </summary>
        public ACSCommandResponse SendCommLinkString(string str)
        {
            ACSCommandResponse response = new ACSCommandResponse();
            response.Command = str;
            response.Response = commLink_.SendAndWaitForResponse(str);
            
            return response;
        }
        #endregion
    }
}
