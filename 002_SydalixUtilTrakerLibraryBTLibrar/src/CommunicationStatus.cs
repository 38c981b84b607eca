/*
 * Parses a communication-status reply into send progress, inbox and outbox message counts and an
 * error code, reading four one-byte fields. If parsing yields null, every field keeps its initial
 * value, so sendProgress stays -1 and sendError is Unknown.
 */
using Sydalix.Util.TrakerLibrary.TLink;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    public class CommunicationStatus
    {
        public enum CommunicationError
        {
            Unknown = 0,
            ErroneousInquiryKey = 1,
            TDSDidNotConfirm = 2,
            APPDidNotConfirm = 3
        };


        /// <summary>
        /// MessageInfo
        /// </summary>
        public ushort noOfMsgInbox;

        /// <summary>
        /// MessageInfo
        /// </summary>
        public ushort noOfMsgOutbox;

        /// <summary>
        /// MessageInfo
        /// </summary>
        private int sendStatus = -1;

        /// <summary>
        /// MessageInfo
        /// </summary>
        public int sendProgress = -1;

        /// <summary>
        /// MessageInfo
        /// </summary>
        public CommunicationError sendError;

		public CommunicationStatus(TLinkMessage resp)
        {
            object[] arrayResponseMessage = resp.getDataFromMessage("S1,U1,U1,U1".Split(','));
            if (arrayResponseMessage != null)
            {
	            // The signed byte is reread as unsigned, so -1 becomes 255 (0xFF). Both 0xFF and 0
	            // give progress 0, while any other value, such as 100, is taken directly as the
	            // progress.
	            sendStatus = (byte)(sbyte)arrayResponseMessage[0];
            if ((sendStatus != 0xFF) && (sendStatus != 0))
                sendProgress = sendStatus;
            else
                sendProgress = 0;

            noOfMsgInbox = (byte)arrayResponseMessage[1];
            noOfMsgOutbox = (byte)arrayResponseMessage[2];
            // Wire codes 1, 2 and 4 map to named errors, while 3 and every other value fall to
            // Unknown, so the enum numbers are not the wire values.
            switch ((byte)arrayResponseMessage[3])
            {
                case 1:
                    sendError = CommunicationError.ErroneousInquiryKey;
                    break;
                case 2:
                    sendError = CommunicationError.TDSDidNotConfirm;
                    break;
                case 4:
                    sendError = CommunicationError.APPDidNotConfirm;
                    break;
                default:
                    sendError = CommunicationError.Unknown;
                    break;
            }
            } 
        }
    }

   

}
