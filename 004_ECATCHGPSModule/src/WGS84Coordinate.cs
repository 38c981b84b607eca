/// <summary>
/// Holds one latitude and longitude pair as public fields set by the constructor.
/// </summary>
public class WGS84Coordinate
{
    public double Latitude;
    public double Longitude;
    public WGS84Coordinate(double Lat, double Long)
    {
        Latitude = Lat;
        Longitude = Long;
    }
}
