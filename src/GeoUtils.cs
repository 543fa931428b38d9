/*
 * Computes where a point lands after moving a set distance along a compass bearing on a sphere of
 * radius 6371 km. The distance depends on the tile's MaxHeight and on whether the move runs
 * east–west or north–south.
 */
using System;
using UnityEngine;

public class GeoUtils
{
    public static double EarthRadius = 6371.0;

    public static (double, double) MovePoint(double startLat, double startLon, double bearing, Tile tile)
    {
        double differenceY = 0.0;
        double differenceX = 0.0;
        // A higher MaxHeight gives larger corrections, and a MaxHeight of 2000 or less leaves both
        // at zero.
        if (tile.MaxHeight > 4000)
        {
            differenceY = -0.7;
            differenceX = 0.4;
        }
        else if (tile.MaxHeight > 3000)
        {
            differenceY = -0.5;
            differenceX = 0.2;
        }
        else if (tile.MaxHeight > 2500)
        {
            differenceY = -0.4;
            differenceX = 0.2;
        }
        else if (tile.MaxHeight > 2000)
        {
            differenceY = -0.4;
            differenceX = 0.2;
        }
        double distance = 0.0;
        // East and west moves use 2.2 km minus differenceY and all other bearings use 3.5 km minus
        // differenceX; dividing by EarthRadius gives the angle in radians. For example, MaxHeight
        // 3500 with bearing 90 gives 2.7 km, about 0.000424 rad.
        if (bearing == 270 || bearing == 90)
        {
            distance = (2.2 - differenceY) / EarthRadius;
        }
        else
        {
            distance = (3.5 - differenceX) / EarthRadius;

        }
        double bearingRad = DegreeToRadian(bearing);
        double startLatRad = DegreeToRadian(startLat);
        double startLonRad = DegreeToRadian(startLon);
        double newLatRad = Math.Asin(Math.Sin(startLatRad) * Math.Cos(distance) + Math.Cos(startLatRad) * Math.Sin(distance) * Math.Cos(bearingRad));
        // Longitude is not wrapped, so a result can fall outside -180 to 180.
        double newLonRad = startLonRad + Math.Atan2(Math.Sin(bearingRad) * Math.Sin(distance) * Math.Cos(startLatRad), Math.Cos(distance) - Math.Sin(startLatRad) * Math.Sin(newLatRad));
        double newLat = RadianToDegree(newLatRad);
        double newLon = RadianToDegree(newLonRad);
        return (newLat, newLon);
    }

    private static double DegreeToRadian(double angle)
    {
        return Math.PI * angle / 180.0;
    }

    private static double RadianToDegree(double angle)
    {
        return angle * (180.0 / Math.PI);
    }
}
