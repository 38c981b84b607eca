/*
 * Latitude/longitude pair; Area.Contains compares it against inclusive bounds.
 */
namespace PrisaZa.GPS
{
    public class WGS84Coordinate
    {
        public double Latitude;
        public double Longitude;
    }
}
