using Sydalix.Util.TrakerLibrary.TLink;
using System;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
	/// <summary>
	/// Event payload for one TLink reply, or for a command whose reply did not arrive in time.
	/// </summary>
	public class ResponseArgs : EventArgs
    {
        /// <summary>
        /// Response.
        /// </summary>
		private TLinkMessage response;

        /// <summary>
        /// Time out status.
        /// </summary>
		private bool timeout;
    
        /// <summary>
        /// Constructor.
        /// </summary>
		public ResponseArgs(TLinkMessage resp)
        {
            response = resp;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ResponseArgs(byte classId, byte msgId, bool timeout)
        {
            // Only the class and message ids are known on timeout, so a message is built from them
            // to let handlers see which command expired.
            response = TLinkMessage.generateTLinkMessage(classId, msgId);
            this.timeout = timeout;
        }

        /// <summary>
        /// Get Response
        /// </summary>
        public TLinkMessage Response
        {
            get
            {
                return response;
            }
        }
        
        /// <summary>
        /// Get time out status.
        /// </summary>
        public bool Timeout
        {
            get
            {
                return timeout;
            }
        }
    }
}
