/*
 * Decodes a navigation fix. The parsing constructor checks seven typed data objects, then fills
 * position, time, speed, heading, satellite count and fix quality, which the properties expose
 * alongside fixed unit strings. Position and time use the same scaling and conversion as
 * InfStatus1. A message that fails the checks leaves every field at its default: GPSFix stays
 * Unknown and Time stays DateTime.MinValue.
 */
using System;

namespace Sydalix.Util.TrakerLibrary.TLink
{
    public class NavGPS : TLinkMessage
    {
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

        public DateTime Time
        {
            get 
            {
                return time;
            }
        }

        /// <summary>
        /// A raw value with no scaling; SpeedUnit gives centimetres per second, so 250 means 2.5
        /// m/s.
        /// </summary>
        public UInt16 Speed
        {
            get 
            {
                return speed;
            }
        }
        public string SpeedUnit
        {
            get { return "cm/s"; }
        }

        public UInt16 Heading
        {
            get 
            {
                return heading;
            }
        }
        public string HeadingUnit
        {
            get { return "°"; }
        }

        /// <summary>
        /// Raw satellite-count byte, copied without range checks.
        /// </summary>
        public byte Sat
        {
            get 
            {
                return sat;
            }
        }
        /// <summary>
        /// After Unknown = -1 the members run 0–2, so they do not equal the raw fix codes, which
        /// run 0–3.
        /// </summary>
        public enum GpsFix
        {
            Unknown = -1,
            InvalidGPS,
            GPSfix2D,
            GPSfix3D,
        }

        public GpsFix GPSFix
        {
            get 
            {
                return gpsFix;
            }
        }
        private double lon;
        private double lat;
        private DateTime time = new DateTime();
        private UInt16 speed;
        private UInt16 heading;
        private byte sat;
        private GpsFix gpsFix = GpsFix.Unknown;

        public NavGPS():base(generateTLinkMessage("NAV_GPS"))
        {
            
        }
        public NavGPS(TLinkMessage tLink):base(tLink)
        {
            object [] messageObjects = getDataFromMessage();
            // All seven objects must exist with these exact boxed types: Int32 for the
            // coordinates, uint for the seconds, UInt16 for speed and heading, and byte for the
            // rest.
            if (messageObjects != null && messageObjects.Length > 6 &&
                (messageObjects[0] is Int32) &&
                (messageObjects[1] is Int32) &&
                (messageObjects[2] is uint) &&
                (messageObjects[3] is UInt16) &&
                (messageObjects[4] is UInt16) &&
                (messageObjects[5] is byte) &&
                (messageObjects[6] is byte))
            {
                // Example: a raw -987654321 becomes -98.7654321 degrees.
                lon = ((int)messageObjects[0]) * 1.0E-7;
                lat = ((int)messageObjects[1]) * 1.0E-7;
                // Same conversion as InfStatus1: a fixed offset plus the raw seconds, added to the
                // Unix epoch.
                uint gpsWeekSec = ((uint)messageObjects[2]) + 315964800;
                time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                time = time.AddSeconds(gpsWeekSec);
                speed = ((UInt16)messageObjects[3]);
                heading = ((UInt16)messageObjects[4]);
                sat = ((byte)messageObjects[5]);
                // Raw codes 0 and 1 both mean an invalid fix, 2 and 3 give 2D and 3D, and any
                // other byte gives Unknown.
                switch ((byte)messageObjects[6])
                {
                    case 0:
                    case 1:
                        gpsFix = GpsFix.InvalidGPS;
                        break;
                    case 2:
                        gpsFix = GpsFix.GPSfix2D;
                        break;
                    case 3:
                        gpsFix = GpsFix.GPSfix3D;
                        break;
                    default:
                        gpsFix = GpsFix.Unknown;
                        break;

                }
            }
        }
}
}
