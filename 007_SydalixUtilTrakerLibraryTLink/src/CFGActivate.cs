/*
 * Builds the CFG_ACTIVATE command, whose only message byte is 0xAA, placed by setMessage before
 * PayloadBuilder adds the ids and checksum.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGActivate : TLinkMessage
    {
        public CFGActivate()
            :base(generateTLinkMessage("CFG_ACTIVATE"))
        {
        }

        public CFGActivate(TLinkMessage tLink)
            :base(tLink)
        {
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] {(byte)0xAA};
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
