/*
 * Carries one unsigned 16-bit report period, in seconds according to ReportPeriodUnit, between a
 * TLink message's data objects and this class's field. Parsing reads the first data object into
 * the field, and generatePayload writes the field back before the base class builds the bytes.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class CFGReportPeriod : TLinkMessage
    {
        public UInt16 ReportPeriod
        {
            get 
            {
                return reportPeriod;
            }
            set
            {
                reportPeriod = value;
            }
        }

        public string ReportPeriodUnit
        {
            get { return "s"; }
        }

        private UInt16 reportPeriod;

        public CFGReportPeriod():base(generateTLinkMessage("CFG_REPORT_PERIOD"))
        {
        }
        public CFGReportPeriod(TLinkMessage tLink):base(tLink)
        {
            object[] messageObjects = getDataFromMessage();
            // If the first object is missing or is not a boxed UInt16, the period stays 0 and
            // nothing is thrown.
            if (messageObjects != null && messageObjects.Length > 0 &&
              (messageObjects[0] is UInt16))
            {
                reportPeriod = (UInt16)messageObjects[0];
            }
        }

        public override byte[] generatePayload()
        {
            object[] messageObjects = new object[1];
            messageObjects[0] = reportPeriod;
            setMessage(messageObjects);
            return base.generatePayload();
        }

    }
}
