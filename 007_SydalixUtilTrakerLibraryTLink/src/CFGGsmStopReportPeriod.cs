/*
 * Holds the stop report period, in seconds, for CFG_GSM_STOP_REPORT_PERIOD and converts it to and
 * from a two-byte field of the message.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGGsmStopReportPeriod : TLinkMessage
    {
        private UInt16 reportPeriodStop;

        #region ReportPeriodStop Properties
        /// <summary>
        /// Report Period in seconds
        /// </summary>
        public UInt16 ReportPeriodStop
        {
            get { return reportPeriodStop; }
            set { reportPeriodStop = value; }
        }
        /// <summary>
        /// Unit of Report Period (always in seconds)
        /// </summary>
        public String ReportPeriodStopUnit
        {
            get { return "s" ;}
        }
        #endregion

        public CFGGsmStopReportPeriod()
            : base(generateTLinkMessage("CFG_GSM_STOP_REPORT_PERIOD"))
        {
        }

        public CFGGsmStopReportPeriod(TLinkMessage tLink)
            : base(tLink)
        {
            Object[] data = getDataFromMessage();

            // Only the U2 code decodes to UInt16, so with any other first field, too few bytes or
            // no structure the period stays 0.
            if (data != null && data.Length > 0 && data[0] is UInt16) reportPeriodStop = (UInt16)data[0];
        }

        public override byte[] generatePayload()
        {
            // A UInt16 makes setMessage write two bytes, most significant first; for example 300
            // becomes 0x01 0x2C.
            Object[] ob = new Object[] { reportPeriodStop };
            setMessage(ob);
            return base.generatePayload();
        }
    }
}
