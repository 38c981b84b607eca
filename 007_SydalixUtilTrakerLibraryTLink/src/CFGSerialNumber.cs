/*
 * Holds the serial key for CFG_SERIAL_NUMBER, decoded from a U8 field and written as eight bytes,
 * most significant first.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGSerialNumber : TLinkMessage
    {
        private ulong serialKey;

        public ulong SerialKey
        {
            get { return serialKey; }
            set { serialKey = value; }
        }

        public CFGSerialNumber()
            : base(generateTLinkMessage("CFG_SERIAL_NUMBER"))
        {
        }

        public CFGSerialNumber(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            // A failed decode, or a first field that is not a ulong, leaves the key at 0.
            if (data != null && data.Length > 0 && data[0] is ulong) serialKey = (ulong)data[0];
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] { serialKey };
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
