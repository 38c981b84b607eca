/*
 * Holds the model number for CFG_MODEL, read from a decoded uint field and written as four bytes,
 * most significant first.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGModel : TLinkMessage
    {
        private uint model;

        public uint Model
        {
            get { return model; }
            set { model = value; }
        }

        public CFGModel()
            : base(generateTLinkMessage("CFG_MODEL"))
        {
        }

        public CFGModel(TLinkMessage tLink)
            : base(tLink)
        {
            if (Message != null && Message.Length > 4) return; // messages longer than 4 bytes are not parsed;

            Object[] data = getDataFromMessage();

            // Only a U4 code decodes to uint, so any other first field leaves model at 0.
            if (data != null && data.Length > 0 && data[0] is uint) model = (uint)data[0];
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] { model };
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
