/*
 * Extends the status decoding with three trailing items. InfStatus1's constructor first decodes
 * objects 0–10, then this constructor reads objects 11–13 as two IMEI strings and a serial number.
 */
namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class InfStatus2 : InfStatus1
    {
        public string ImeiGsm
        {
            get 
            {
                return imeiGsm;
            }
        }

        public string ImeiIridium
        {
            get 
            {
                return imeiIridium;
            }
        }

        public uint BlueTrakerSerial
        {
            get 
            {
                return blueTrakerSerial;
            }
        }
        private string imeiGsm;
        private string imeiIridium;
        private uint blueTrakerSerial;

        /// <summary>
        /// Reuses InfStatus1's name-taking constructor so the outgoing message carries INF_STATUS2.
        /// </summary>
        public InfStatus2():base("INF_STATUS2")
        {
        }
        public InfStatus2(TLinkMessage tLink):base(tLink)
        {
            object[] messageObjects = getDataFromMessage();
            // Needs at least fourteen objects. With only 11–13 objects the base fields are still
            // set, but the strings stay null and the serial stays 0.
            if (messageObjects != null && messageObjects.Length > 13 &&
                (messageObjects[11] is string) &&
                (messageObjects[12] is string) &&
                (messageObjects[13] is uint))
            {
                imeiGsm =(string)messageObjects[11];
                imeiIridium =(string)messageObjects[12];
                blueTrakerSerial = (uint)messageObjects[13];
            }
        }
    }
}
