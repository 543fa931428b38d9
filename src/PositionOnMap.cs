/// <summary>
/// A place on the map in degrees.
/// </summary>
public class PositionOnMap
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }

    public PositionOnMap(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }
}
