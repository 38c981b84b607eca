/*
 * Pulls the newest complete GGA sentence out of buffered receiver text into _gga and returns the
 * unparsed tail, so that tail can be prepended to the next received chunk before Parse runs again.
 */
using System;

namespace PrisaZa.GPS
{
    public class GPSParser
    {

        public GPSParser()
        {
        }
        public GGA _gga;

        public GGA CurrentGGA
        {
            get
            {
                return _gga;
            }
        }

        public string Parse(string data)
        {
            string restText = data;

            // Acts only when the last GGA, is followed by CRLF, leaving a half-received sentence
            // for the next call.
            if (data.Contains("GGA,") && data.Substring(data.LastIndexOf("GGA,")).Contains("\r\n"))
            {
                // last new line
                int lastEndIndex = data.LastIndexOf("\r\n");
                if (lastEndIndex == -1 || lastEndIndex == 0)
                    return restText;

                int startIndex = data.LastIndexOf("GGA,");
                if (startIndex == -1 || startIndex == 0)
                    return restText;
                else
                    startIndex += 4; // length of "GGA,"

                if (lastEndIndex < startIndex)
                    return restText;

                string ggaData = data.Substring(startIndex, lastEndIndex - startIndex);
                string[] ggaParts = ggaData.Split(',');

                if (ggaParts.Length > 6)
                {

                    // For 123519,4807.038,N,01131.000,E,1,08 this passes fields 0, 1, 3, 5 and 6;
                    // the N and E letters then set signs, and any other letter negates.
                    _gga = new GGA(ggaParts[0], ggaParts[1], ggaParts[3], ggaParts[5], ggaParts[6]);
                    if (!ggaParts[4].ToLower().Equals("e"))
                        _gga.setLongitude(_gga.Logitude * -1);
                    if (!ggaParts[2].ToLower().Equals("n"))
                        _gga.setLatitude(_gga.Latitude * -1);

                }

                restText = data.Substring(lastEndIndex + 2);
            }

            return restText;
        }
    }
}
