/*
 * Holds the GPRS APN for CFG_GPRS_APN1: it is read from the first decoded field of a received
 * message and sent back as a NUL-terminated ASCII string.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGGprsApn1 : TLinkMessage
    {
        private string apn = "";

        #region Apn Properties
        public string Apn
        {
            get { return apn; }
            set 
            {
                // The 31-character limit leaves room for the NUL that setMessage appends, so the
                // field is at most 32 bytes; a null value throws when Length is read.
                if (value.Length > 31) throw new ArgumentOutOfRangeException("Apn", "Apn is too long. Maximum lenght is 31");
                apn = value;
            }
        }
        #endregion

        public CFGGprsApn1()
            : base(generateTLinkMessage("CFG_GPRS_APN1"))
        {
        }

        public CFGGprsApn1(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            if ( data != null && data.Length > 0 && data[0] is string) apn = (string)data[0];
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] { apn };
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
