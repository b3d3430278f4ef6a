/*
 * A command whose whole text is its Name; Send writes that text over the base class's link and
 * returns the paired reply.
 */
namespace ACSCommLink
{
    public class ACSCommand : ACSCommandBase
    {
        #region Construction
        public ACSCommand(string name, ACSCommLink commLink)
            : base(name, commLink)
        {
        }
        #endregion

        #region Public Methods
        public ACSCommandResponse Send()
        {
            return SendCommLinkString(string.Format("{0}", Name));
        }
        #endregion
    }
}
