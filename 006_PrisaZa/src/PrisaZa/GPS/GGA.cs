using System;
using System.Xml.Serialization;


namespace PrisaZa.GPS
{
    public class GGA : IComparable
    {
        /// <summary>
        /// The latitude part of the gps position
        /// </summary>
        private double _latitude;
        /// <summary>
        /// The logitude part of the gps position
        /// </summary>
        private double _logitude;
        /// <summary>
        /// The fix type (eg 3D)
        /// </summary>
        private GGA_Fix _fix;
        /// <summary>
        /// The time of the found gps position
        /// </summary>
        private TimeSpan _time;
        /// <summary>
        /// The satellite count is stored as the raw, unparsed field text.
        /// </summary>
        public String NOS;

        /// <summary>
        /// returns a double representation of the conversion from
        /// the gpsout as a degree minute second output to a degree output
        /// </summary>
        /// <param name="degreesMinutes">the degree reprentation as degree,minute.second</param>
        /// <returns>the degree representation in degree.minutedegree</returns>
        private double  toDegree(double degreesMinutes)
        {
            // Splits a ddmm.mmmm value into whole degrees and minutes: 5212.5 gives 52 degrees and
            // a remainder of 0.125.
            double hoofd = Math.Floor(degreesMinutes / 100);
            double delta = (degreesMinutes / 100) - hoofd;
            // Scales the remainder by 5/3 so it becomes a fraction of a degree, because 100/60 =
            // 5/3. For example, 0.125 * 5/3 + 52 = 52.2083.
            double kast = (delta * (5.0 / 3)) + hoofd;
            return kast;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="time">raw gps time</param>
        /// <param name="latitude">raw gps latitude</param>
        /// <param name="logitude">raw gps logitude</param>
        /// <param name="fix">raw gps fix</param>
        public GGA(string time,string latitude,string logitude,string fix,String numberOfSatelites)
        {
            try {
                NOS = numberOfSatelites;
                // Counts the characters after the first '.' in the time. Without a dot, IndexOf
                // returns -1 and the count is the whole length, so only the short branch can use
                // it safely.
                int fractionDigits = time.Length - (time.IndexOf(".")+1);
                // Only a time longer than hhmmss is treated as having a fractional part. Those
                // digits start at index 7 and are a fraction of a second, so "123519.50" gives 500
                // ms.
                if (time.Trim().Length > 7) {
                    _time = new TimeSpan(0, 
                        Int32.Parse(time.Substring(0,2)), 
                        Int32.Parse(time.Substring(2,2)), 
                        Int32.Parse(time.Substring(4,2)), 
                        (int)(Int32.Parse(time.Substring(7, fractionDigits)) * 1000 / Math.Pow(10, fractionDigits)));
                } else {
                    _time = new TimeSpan(0,
                        Int32.Parse(time.Substring(0, 2)),
                        Int32.Parse(time.Substring(2, 2)),
                        Int32.Parse(time.Substring(4, 2)));
                }
                // Double.Parse takes its separator from NumberDecimalSeparator, which this object
                // leaves at its invariant ".", so the currency settings have no effect on the
                // parse.
                System.Globalization.NumberFormatInfo numberformat = new System.Globalization.NumberFormatInfo();
                numberformat.CurrencyDecimalDigits = 4;
                numberformat.CurrencyDecimalSeparator = ".";
                numberformat.CurrencyGroupSeparator = "";
                _latitude = toDegree(Double.Parse(latitude, numberformat));
                _logitude = toDegree(Double.Parse(logitude, numberformat));
                // Int32.Parse rejects a non-numeric fix, and that falls into the catch below. A
                // number with no matching GGA_Fix member is mapped to None.
                if (Enum.IsDefined(typeof(GGA_Fix), Int32.Parse(fix))) {
                    _fix = (GGA_Fix)Enum.Parse(typeof(GGA_Fix), fix);
                } else {
                    _fix = GGA_Fix.None;
                }
            } catch (Exception) {
                _latitude = 0;
                _logitude = 0;
                _fix = GGA_Fix.None;
            }
        }
        /// <summary>
        /// Gets the gps time
        /// </summary>
        public TimeSpan Time
        {
            get { return _time; }
        }
        /// <summary>
        /// Gets the latitude
        /// </summary>
        public double Latitude
        {
            get { return _latitude; }
        }
        /// <summary>
        /// sets the latitude
        /// </summary>
        /// <param name="lat"></param>
        public void setLatitude(double lat) {
            _latitude = lat;
        }
        /// <summary>
        /// sets the logitde
        /// </summary>
        /// <param name="lon"></param>
        public void setLongitude(double lon)
        {
            _logitude = lon;
        }
        /// <summary>
        /// Gets the logitude
        /// </summary>
        public double Logitude
        {
            get { return _logitude; }
        }
        /// <summary>
        /// Gets the fix type
        /// </summary>
        public GGA_Fix Fix
        {
            get { return _fix; }
        }
        /// <summary>
        /// Compares two GGA's
        /// </summary>
        /// <param name="obj">the other GGA</param>
        /// <returns>
        /// -1 if the object is null
        /// 1 if some of the properties are diffrent
        /// 0 if all the properties are the same
        /// </returns>
        public int CompareTo(object obj)
        {
            // A GGA that differs from obj only in time or satellite count compares as 0. Any
            // difference in fix or position gives 1, not an ordering.
            if (obj != null) {
                if (obj is GGA) {
                    GGA gga = obj as GGA;
                    return (
                        _fix == gga.Fix &&
                        _latitude == gga.Latitude &&
                        _logitude == gga.Logitude
                    ) ? 0 : 1;
                } else {
                    // Comparing with a non-GGA object throws instead of returning a value.
                    throw new NotSupportedException("The method or operation is not implemented.");
                }
            }
            // A null previous value always compares as different, so the first parsed GGA counts
            // as a change.
            return -1;
        }
    }
}
