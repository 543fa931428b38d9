/*
 * Checks that GeoUtils.MovePoint moves a point along a bearing in degrees by a distance that
 * depends on the bearing and on the tile's heights. The distance is measured back with a haversine
 * formula on GeoUtils.EarthRadius.
 */
using System;
using Xunit;

public class GeoUtilsTests
{
    private static Tile TileOfHeight(float height)
    {
        // Only [5,5] is set; the other 120 heights stay 0.
        Tile tile = new Tile { Heights = new float[11, 11] };
        tile.Heights[5, 5] = height;
        return tile;
    }

    // Great-circle distance in km
    private static double Distance(double lat1, double lon1, double lat2, double lon2)
    {
        double toRadians = Math.PI / 180;
        double a = Math.Pow(Math.Sin((lat2 - lat1) * toRadians / 2), 2) +
                   Math.Cos(lat1 * toRadians) * Math.Cos(lat2 * toRadians) * Math.Pow(Math.Sin((lon2 - lon1) * toRadians / 2), 2);
        // Haversine: 2R asin(sqrt(a)) gives the arc length in the units of EarthRadius.
        return 2 * GeoUtils.EarthRadius * Math.Asin(Math.Sqrt(a));
    }

    [Fact]
    public void MovesNorthAndEastByTheTileHeightsDistance()
    {
        (double northLat, double northLon) = GeoUtils.MovePoint(46.05, 14.5, 0, TileOfHeight(500));
        Assert.Equal(14.5, northLon, 9);
        // At height 500, bearing 0 keeps longitude and moves 3.5 km north, while bearing 90 moves
        // 2.2 km east.
        Assert.Equal(3.5, Distance(46.05, 14.5, northLat, northLon), 6);

        (double eastLat, double eastLon) = GeoUtils.MovePoint(46.05, 14.5, 90, TileOfHeight(500));
        Assert.True(eastLon > 14.5);
        Assert.Equal(2.2, Distance(46.05, 14.5, eastLat, eastLon), 6);

        (double highLat, double highLon) = GeoUtils.MovePoint(46.05, 14.5, 270, TileOfHeight(3500));
        Assert.True(highLon < 14.5);
        // At height 3500 the distances change: 2.7 km west at 270 and 3.3 km south at 180.
        Assert.Equal(2.7, Distance(46.05, 14.5, highLat, highLon), 6);

        (double highNorthLat, double highNorthLon) = GeoUtils.MovePoint(46.05, 14.5, 180, TileOfHeight(3500));
        Assert.True(highNorthLat < 46.05);
        Assert.Equal(3.3, Distance(46.05, 14.5, highNorthLat, highNorthLon), 6);
    }
}
