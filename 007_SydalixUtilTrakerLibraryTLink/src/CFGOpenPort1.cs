/*
 * Holds the port number for CFG_OPEN_PORT1, decoded from a U2 field and sent as two bytes, most
 * significant first.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGOpenPort1 : TLinkMessage
    {
        private ushort port;

        #region Port Properties
        public ushort Port
        {
            get { return port; }
            set { port = value; }
        } 
        #endregion

        public CFGOpenPort1()
            :base(generateTLinkMessage("CFG_OPEN_PORT1"))
        {
        }

        public CFGOpenPort1(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            // If decoding fails or the first field is not a ushort, port keeps its default of 0.
            if (data != null && data.Length > 0 && data[0] is ushort) port = (ushort)data[0];
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] {port};
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
