/*
 * Holds the sampling period in seconds for CFG_SAMPLING_PERIOD. A received message fills it from
 * its first decoded field, and generatePayload sends it back as a two-byte value.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGSamplingPeriod : TLinkMessage
    {
        private ushort samplingPeriod;

        #region SamplingPeriod Properties
        /// <summary>
        /// Sampling Period in seconds
        /// </summary>
        public UInt16 SamplingPeriod
        {
            get { return samplingPeriod; }
            set { samplingPeriod = value; }
        }
        /// <summary>
        /// Unit of Sampling Period (always in seconds)
        /// </summary>
        public String SamplingPeriodUnit
        {
            // The unit is fixed text and is not carried in the message bytes.
            get { return "s"; }
        }
        #endregion

        public CFGSamplingPeriod()
            : base(generateTLinkMessage("CFG_SAMPLING_PERIOD"))
        {
        }

        public CFGSamplingPeriod(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            // Only a U2 field decodes to UInt16. If the first field has any other type, the bytes
            // run short or no structure is known, the period stays 0.
            if (data != null && data.Length > 0 && data[0] is UInt16) samplingPeriod = (UInt16)data[0];
        }

        public override byte[] generatePayload()
        {
            Object[] ob = new Object[] { samplingPeriod };
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
