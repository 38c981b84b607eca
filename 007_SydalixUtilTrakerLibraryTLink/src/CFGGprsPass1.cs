/*
 * Holds the GPRS password for CFG_GPRS_PASS1, filled from the first decoded string field of a
 * received message and sent as a NUL-terminated ASCII string.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGGprsPass1 : TLinkMessage
    {
        private string pass = "";

        #region Password Properties
        public string Password
        {
            get { return pass; }
            set
            {
                // With the NUL that setMessage appends, 31 characters becomes at most 32 bytes;
                // assigning null throws because Length is read first.
                if (value.Length > 31) throw new ArgumentOutOfRangeException("Password", "Password is too long. Maximum lenght is 31");
                pass = value;
            }
        }
        #endregion

        public CFGGprsPass1()
            : base(generateTLinkMessage("CFG_GPRS_PASS1"))
        {
        }

        public CFGGprsPass1(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            // A first field that is missing or not a string leaves the password as the empty
            // string.
            if ( data != null && data.Length > 0 && data[0] is string) pass = (string)data[0];
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] { pass };
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
