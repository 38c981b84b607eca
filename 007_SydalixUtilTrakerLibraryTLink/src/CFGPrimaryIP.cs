/*
 * Carries the primary server address for CFG_PRIMARY_IP as raw address bytes, without the
 * msgStructure decoding the other messages use.
 */
using System.Net;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGPrimaryIP : TLinkMessage
    {
        private IPAddress ipAddress;

        #region IPAddress Properties
        /// <summary>
        /// See also IPAddress class in .NET
        /// </summary>
        public IPAddress IPAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        } 
        #endregion

        public CFGPrimaryIP()
            :base(generateTLinkMessage("CFG_PRIMARY_IP"))
        {
        }

        public CFGPrimaryIP(TLinkMessage tLink)
            :base(tLink)
        {
            // Only exactly four bytes become an address, so any other length leaves IPAddress
            // null.
            if (Message != null && Message.Length == 4) ipAddress = new IPAddress(Message);
        }

        public override byte[] generatePayload()
        {
            if (ipAddress == null) return generatePayloadWithoutMessage();//if ipAddress is not entered return payload without message;

            // Assigning Message runs the base setter, which flags the message when the address
            // byte count differs from the length declared in TLink.xml.
            Message = ipAddress.GetAddressBytes();

            return base.generatePayload();
        }
    }
}
