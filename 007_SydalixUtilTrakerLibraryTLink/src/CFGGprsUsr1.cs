/*
 * Holds the GPRS user name for CFG_GPRS_USR1, taken from the first decoded string field of a
 * received message and sent as a NUL-terminated ASCII string.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGGprsUsr1 : TLinkMessage
    {
        private string usr = "";

        #region Username Properties
        public string Username
        {
            get { return usr; }
            set
            {
                // setMessage appends a NUL, so 31 characters gives at most 32 bytes on the wire;
                // null throws because Length is read first.
                if (value.Length > 31) throw new ArgumentOutOfRangeException("Username", "Username is too long. Maximum lenght is 31");
                usr = value;
            }
        }
        #endregion

        public CFGGprsUsr1()
            : base(generateTLinkMessage("CFG_GPRS_USR1"))
        {
        }

        public CFGGprsUsr1(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            // If decoding fails or the first field is not a string, the user name stays empty.
            if (data != null && data.Length > 0 && data[0] is string) usr = (string)data[0];
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] { usr };
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
