/*
 * Decodes a status report into typed, read-only properties. The parsing constructor checks eleven
 * data objects from the base message and splits the first byte into flag bits and a GPS state. It
 * scales two integers into degrees, turns a seconds count into a DateTime, and maps each remaining
 * byte onto an enum through a switch or range test. Every enum reserves Unknown = -1 for codes it
 * does not match. Every field starts at Unknown, false, 0 or the default DateTime, so a message
 * that fails the type checks keeps only those defaults.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class InfStatus1 : TLinkMessage
    {

        public bool BatChrg
        {
            get 
            {
                return batChrg;
            }
        }
        /// <summary>
        /// Shared by AckType and HRDR; each is chosen by one bit of the status byte, and a set bit
        /// means RequestReply.
        /// </summary>
        public enum MessageType
        {
            Unknown = -1,
            RequestReply,
            StandardSystemMessage,
        }
        public MessageType AckType
        {
            get 
            {
                return ackType;
            }
        }

        public bool Pwr
        {
            get 
            {
                return pwr;
            }
        }

        /// <summary>
        /// Uses the MessageType enum, but is driven by bit 0x04 of the status byte rather than bit
        /// 0x20.
        /// </summary>
        public MessageType HRDR
        {
            get 
            {
                return hrdr;
            }
        }
        /// <summary>
        /// After Unknown = -1, the values 0–3 match the two low bits of the status byte in order.
        /// </summary>
        public enum GPSStatus
        {
            Unknown = -1,
            GPSNotValid,
            DeadReckoning,
            Location2D,
            Location3D,
        }
        public GPSStatus GPS
        {
            get 
            {
                return gps;
            }
        }

        /// <summary>
        /// Decimal degrees derived from a raw integer in units of 1e-7 degrees; 0 until a valid
        /// message is parsed.
        /// </summary>
        public double Longitude
        {
            get 
            {
                return lon;
            }
        }
        public string LongitudeUnit
        {
            get { return "°"; }
        }
        public double Latitude
        {
            get 
            {
                return lat;
            }
        }
        public string LatitudeUnit
        {
            get { return "°"; }
        }

        /// <summary>
        /// Holds default(DateTime) until a valid message is parsed.
        /// </summary>
        public DateTime Time
        {
            get 
            {
                return time;
            }
        }
        /// <summary>
        /// Code 4 has no member; GSMNetworkRoaming is pinned to 5 so the next member lands on 6,
        /// matching the codes the constructor switches on.
        /// </summary>
        public enum GSMNetworkStatus
        {
            Unknown = -1,
            GSMNetworkNotAvailable,
            LocalNetworkLoginSuccesful,
            Searching,
            LoginDenied,
            GSMNetworkRoaming = 5,
            GSMisNotResponding,
        }

        public GSMNetworkStatus GSMNet
        {
            get 
            {
                return gsmNet;
            }
        }

        /// <summary>
        /// Mirrors GSMNetworkStatus code for code, including the gap at 4, and is filled from the
        /// sixth data object.
        /// </summary>
        public enum GSMGPRSNetworkStatus
        {
            Unknown = -1,
            GPRSNetworkNotAvailable,
            LocalNetworkLoginSuccesful,
            Searching,
            LoginDenied,
            GPRSNetworkRoaming = 5,
            GSMisNotResponding,
        }

        public GSMGPRSNetworkStatus GPRSNet
        {
            get 
            {
                return gprsNet;
            }
        }
        public enum GPRSNetworkConnectionInformation
        {
            Unknown = -1,
            TransmissionFailed,
            DataSentSuccessfully,
        }

        public GPRSNetworkConnectionInformation GPRS
        {
            get 
            {
                return gprs;
            }
        }
        /// <summary>
        /// Buckets of the raw GSM signal value: 0–9, 10–16 and 17–31. Anything above 31 becomes
        /// Unknown.
        /// </summary>
        public enum GSMSignalIntesity
        {
            Unknown = -1,
            SignalLow,
            SignalSatisfactory,
            SignalHigh,
        }

        public GSMSignalIntesity GSMSig
        {
            get 
            {
                return gsmSig;
            }
        }
        /// <summary>
        /// Values 0–2 match the raw modem byte in order.
        /// </summary>
        public enum SatelliteModemStatus
        {
            Unknown = -1,
            ModemNotResponding,
            GlobalStarSTX,
            IRIDIUM,
        }

        public SatelliteModemStatus Sat
        {
            get 
            {
                return sat;
            }
        }

        /// <summary>
        /// Several raw codes fold into one member here; the constructor's switch and its default
        /// ranges decide which.
        /// </summary>
        public enum IridiumStatus
        {
            Unknown = -1,
            DataTransmissionSuccessful,
            DataTransmissionFailed,
            AccessDenied,
            ModemLocked,
            EntryPointNotResponding,
            ConnectionSuspended,
            SatelliteNetworkNotAvaible,
            AntennaError,
            ModemOccupied,
        }
        public IridiumStatus SatStat
        {
            get 
            {
                return satStat;
            }
        }

        /// <summary>
        /// Raw values 0–2 give LowSignal and 3–5 give HighSignal; higher values give Unknown.
        /// </summary>
        public enum IridiumSignalLevel 
        {
            Unknown = -1,
            LowSignal,
            HighSignal,
        }
        public IridiumSignalLevel SatSig
        {
            get 
            {
                return satSig;
            }
        }
        private bool batChrg;
        /// <summary>
        /// Unknown or zero/false defaults mean an unparsed message reports no state rather than a
        /// wrong one.
        /// </summary>
        private MessageType ackType = MessageType.Unknown;
        private bool pwr;
        private MessageType hrdr = MessageType.Unknown;
        private GPSStatus gps = GPSStatus.Unknown;
        private double lat;
        private double lon;
        private DateTime time;
        private GSMNetworkStatus gsmNet = GSMNetworkStatus.Unknown;
        private GSMGPRSNetworkStatus gprsNet = GSMGPRSNetworkStatus.Unknown;
        private GPRSNetworkConnectionInformation gprs = GPRSNetworkConnectionInformation.Unknown;
        private GSMSignalIntesity gsmSig = GSMSignalIntesity.Unknown;
        private SatelliteModemStatus sat = SatelliteModemStatus.Unknown;
        private IridiumStatus satStat = IridiumStatus.Unknown;
        private IridiumSignalLevel satSig = IridiumSignalLevel.Unknown;

        /// <summary>
        /// Builds an outgoing message under the INF_STATUS1 name, with no decoded fields.
        /// </summary>
        public InfStatus1():base(generateTLinkMessage("INF_STATUS1"))
        {
        }
        /// <summary>
        /// Lets a subclass such as InfStatus2 reuse this class under its own message name.
        /// </summary>
        public InfStatus1(string name):base(generateTLinkMessage(name))
        {
        }
        /// <summary>
        /// Decodes a received message after the base constructor has taken tLink.
        /// </summary>
        public InfStatus1(TLinkMessage tLink):base(tLink)
        {
            object [] messageObjects = getDataFromMessage();
            // All eleven objects must be present with exactly these boxed types. An is check fails
            // on, for example, a boxed ushort where int is expected, and then no field is touched.
            if (messageObjects != null && messageObjects.Length > 10 &&
                (messageObjects[0] is byte) &&
                (messageObjects[1] is int) &&
                (messageObjects[2] is int) &&
                (messageObjects[3] is uint) &&
                (messageObjects[4] is byte) &&
                (messageObjects[5] is byte) &&
                (messageObjects[6] is byte) &&
                (messageObjects[7] is byte) &&
                (messageObjects[8] is byte) &&
                (messageObjects[9] is byte) &&
                (messageObjects[10] is byte))
            {
                // Example: status byte 0xB3 (1011 0011) sets BatChrg and gives AckType
                // RequestReply through 0x20. It sets Pwr through 0x10, leaves 0x04 clear so HRDR
                // is StandardSystemMessage, and its low bits 0x03 give Location3D.
                batChrg = ((byte)messageObjects[0] & 0x80) != 0;
                if (((byte)messageObjects[0] & 0x20) != 0)
                    ackType = MessageType.RequestReply;
                else
                    ackType = MessageType.StandardSystemMessage;
                pwr = (((byte)messageObjects[0] & 0x10) != 0);
                if (((byte)messageObjects[0] & 0x04) != 0)
                    hrdr = MessageType.RequestReply;
                else
                    hrdr = MessageType.StandardSystemMessage;
                // Masking with 0x03 leaves only 0–3, so the four cases cover every value and gps
                // is always set here.
                switch ((byte)messageObjects[0] & 0x03)
                {
                    case 0x00:
                        gps = GPSStatus.GPSNotValid;
                        break;
                    case 0x01:
                        gps = GPSStatus.DeadReckoning;
                        break;
                    case 0x02:
                        gps = GPSStatus.Location2D;
                        break;
                    case 0x03:
                        gps = GPSStatus.Location3D;
                        break;
                }

                // Raw values are in units of 1e-7 degrees, so 123456789 becomes 12.3456789. Signed
                // ints allow negative coordinates.
                lon = ((int)messageObjects[1]) * 1.0E-7;
                lat = ((int)messageObjects[2]) * 1.0E-7;
                // The raw seconds count is shifted by a fixed offset and then added to the Unix
                // epoch. The resulting DateTime has DateTimeKind.Unspecified.
                uint gpsWeekSec = ((uint)messageObjects[3]) + 315964800;
                time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                time = time.AddSeconds(gpsWeekSec);
                byte gprsVar;
                // One byte variable is reused for the GSM and GPRS codes. Both switches send 4,
                // and anything above 6, to Unknown.
                gprsVar = (byte)messageObjects[4];
                switch (gprsVar)
                {
                    case 0:
                        gsmNet = GSMNetworkStatus.GSMNetworkNotAvailable;
                        break;
                    case 1:
                        gsmNet = GSMNetworkStatus.LocalNetworkLoginSuccesful;
                        break;
                    case 2:
                        gsmNet = GSMNetworkStatus.Searching;
                        break;
                    case 3:
                        gsmNet = GSMNetworkStatus.LoginDenied;
                        break;
                    case 5:
                        gsmNet = GSMNetworkStatus.GSMNetworkRoaming;
                        break;
                    case 6:
                        gsmNet = GSMNetworkStatus.GSMisNotResponding;
                        break;
                    default:
                        gsmNet = GSMNetworkStatus.Unknown;
                        break;
                }
                // The sixth object is decoded with the same table as the fifth, but into the GPRS
                // enum.
                gprsVar = (byte)messageObjects[5];
                switch (gprsVar)
                {
                    case 0:
                        gprsNet = GSMGPRSNetworkStatus.GPRSNetworkNotAvailable;
                        break;
                    case 1:
                        gprsNet = GSMGPRSNetworkStatus.LocalNetworkLoginSuccesful;
                        break;
                    case 2:
                        gprsNet = GSMGPRSNetworkStatus.Searching;
                        break;
                    case 3:
                        gprsNet = GSMGPRSNetworkStatus.LoginDenied;
                        break;
                    case 5:
                        gprsNet = GSMGPRSNetworkStatus.GPRSNetworkRoaming;
                        break;
                    case 6:
                        gprsNet = GSMGPRSNetworkStatus.GSMisNotResponding;
                        break;
                    default:
                        gprsNet = GSMGPRSNetworkStatus.Unknown;
                        break;
                }
                // Only 0 and 1 are recognised; every other byte gives Unknown.
                switch ((byte)messageObjects[6])
                {
                    case 0:
                        gprs = GPRSNetworkConnectionInformation.TransmissionFailed;
                        break;
                    case 1:
                        gprs = GPRSNetworkConnectionInformation.DataSentSuccessfully;
                        break;
                    default:
                        gprs = GPRSNetworkConnectionInformation.Unknown;
                        break;
                }
                // The >= 0 tests always hold for a byte. For example, 12 falls in 10–16 and gives
                // SignalSatisfactory, while 40 gives Unknown.
                if ((byte)messageObjects[7] >= 0 && (byte)messageObjects[7] <= 9)
                {
                    gsmSig = GSMSignalIntesity.SignalLow;
                }
                else
                    if ((byte)messageObjects[7] >= 10 && (byte)messageObjects[7] <= 16)
                    {
                        gsmSig = GSMSignalIntesity.SignalSatisfactory;
                    }
                    else
                        if ((byte)messageObjects[7] >= 17 && (byte)messageObjects[7] <= 31)
                            gsmSig = GSMSignalIntesity.SignalHigh;
                        else
                            gsmSig = GSMSignalIntesity.Unknown;
                // 0, 1 and 2 select the modem type; other values give Unknown.
                switch ((byte)messageObjects[8])
                {
                    case 0:
                        sat = SatelliteModemStatus.ModemNotResponding;
                        break;
                    case 1:
                        sat = SatelliteModemStatus.GlobalStarSTX;
                        break;
                    case 2:
                        sat = SatelliteModemStatus.IRIDIUM;
                        break;
                    default:
                        sat = SatelliteModemStatus.Unknown;
                        break;
                }
                // Exact codes 15–18 and 32–35 are tried first, and the default branch buckets the
                // rest: 0–4 success, 5–14 and 19–31 failure, 36 and above Unknown. For example, 7
                // gives DataTransmissionFailed and 33 gives AntennaError.
                switch ((byte)messageObjects[9])
                {
                    case 15:
                        satStat = IridiumStatus.AccessDenied;
                        break;
                    case 16:
                        satStat = IridiumStatus.ModemLocked;
                        break;
                    case 17:
                        satStat = IridiumStatus.EntryPointNotResponding;
                        break;
                    case 18:
                        satStat = IridiumStatus.ConnectionSuspended;
                        break;
                    case 32:
                        satStat = IridiumStatus.SatelliteNetworkNotAvaible;
                        break;
                    case 33:
                        satStat = IridiumStatus.AntennaError;
                        break;
                    case 34:
                        satStat = IridiumStatus.ModemLocked;
                        break;
                    case 35:
                        satStat = IridiumStatus.ModemOccupied;
                        break;
                    default:
                        if ((byte)messageObjects[9] >= 0 && (byte)messageObjects[9] <= 4)
                        {
                            satStat = IridiumStatus.DataTransmissionSuccessful;
                        }
                        else
                            if ((byte)messageObjects[9] >= 5 && (byte)messageObjects[9] <= 14)
                            {
                                satStat = IridiumStatus.DataTransmissionFailed;
                            }
                            else
                                if ((byte)messageObjects[9] >= 19 && (byte)messageObjects[9] <= 31)
                                {
                                    satStat = IridiumStatus.DataTransmissionFailed;
                                }
                                else
                                    satStat = IridiumStatus.Unknown;
                        break;
                }
                // Example: 4 falls in 3–5 and gives HighSignal, while 6 or more gives Unknown.
                if ((byte)messageObjects[10] >= 0 && (byte)messageObjects[10] <= 2)
                {
                    satSig = IridiumSignalLevel.LowSignal;
                }
                else
                    if ((byte)messageObjects[10] >= 3 && (byte)messageObjects[10] <= 5)
                    {
                        satSig = IridiumSignalLevel.HighSignal;
                    }
                    else
                        satSig = IridiumSignalLevel.Unknown;
            }
        }
}
}
