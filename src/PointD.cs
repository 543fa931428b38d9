using System;

/// <summary>
/// A pair of doubles: X is latitude and Y longitude for a place, column and row for a tile index.
/// Compared by value, so it can key RealWorldToUnityMapping.
/// </summary>
public struct PointD : IEquatable<PointD>
{
    public double X { get; set; }
    public double Y { get; set; }

    public PointD(double x, double y)
    {
        X = x;
        Y = y;
    }

    public bool Equals(PointD other)
    {
        return X == other.X && Y == other.Y;
    }

    public override bool Equals(object obj)
    {
        return obj is PointD other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(X, Y);
    }

    public static bool operator ==(PointD a, PointD b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(PointD a, PointD b)
    {
        return !a.Equals(b);
    }
}
