// Stand-in for a serial GPS receiver (a device): writes an NMEA GGA sentence once a second to
// stdout, for the latitude, longitude (degrees, signed), fix quality and satellite count given as
// arguments, with the current UTC time and a correct checksum. Put it behind a pty with socat:
//   socat pty,raw,echo=0,link=/tmp/gps0 EXEC:'dotnet GpsReceiver.dll 52.1 4.3 1 8'
// A pty has no modem lines: run the program that opens it with LD_PRELOAD=.../libmodemlines.so.
using System;
using System.Globalization;
using System.Threading;

class GpsReceiver
{
    static string Degrees(double value, int width)
    {
        double degrees = Math.Floor(Math.Abs(value));
        double minutes = (Math.Abs(value) - degrees) * 60;
        return degrees.ToString(new string('0', width), CultureInfo.InvariantCulture) + minutes.ToString("00.0000", CultureInfo.InvariantCulture);
    }

    static void Main(string[] args)
    {
        double latitude = double.Parse(args[0], CultureInfo.InvariantCulture);
        double longitude = double.Parse(args[1], CultureInfo.InvariantCulture);
        var output = Console.OpenStandardOutput();
        while (true)
        {
            string body = "GPGGA," + DateTime.UtcNow.ToString("HHmmss.ff", CultureInfo.InvariantCulture)
                + "," + Degrees(latitude, 2) + "," + (latitude < 0 ? "S" : "N")
                + "," + Degrees(longitude, 3) + "," + (longitude < 0 ? "W" : "E")
                + "," + args[2] + "," + args[3].PadLeft(2, '0') + ",0.9,10.0,M,46.9,M,,";
            byte checksum = 0;
            foreach (char c in body) checksum ^= (byte)c;
            byte[] sentence = System.Text.Encoding.ASCII.GetBytes("$" + body + "*" + checksum.ToString("X2") + "\r\n");
            output.Write(sentence, 0, sentence.Length);
            output.Flush();
            Thread.Sleep(1000);
        }
    }
}
