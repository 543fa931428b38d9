using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// One terrain tile: its plane, heights and points, where it sits in its set, and which of the
/// road, building and map steps it has been through.
/// </summary>
public class Tile
{
    public GameObject Plane;
    public float[,] Heights;
    public PointD[,] positionsInDouble;
    public PointD indexOfTile;
    public PointD middleIndexOfTileSet;
    public PointD[,] bigBlockArray;
    public bool AcquiredPlane;
    public bool AcquiredBuildings;
    public bool AcquiredRoads;
    public string BoundingBox;
    public Dictionary<PointD, Vector3> RealWorldToUnityMapping = new Dictionary<PointD, Vector3>();

    // The highest of Heights, in metres
    public float MaxHeight
    {
        get { return Heights.Cast<float>().Max(); }
    }

    // Keeps the tile's points and returns "minLat,minLon,maxLat,maxLon", the box Overpass takes
    public string GetTileBoundingBoxFromElevationArray(PointD[,] positions)
    {
        positionsInDouble = positions;
        BoundingBox box = Utilities.CalculateBoundingBox(positions);
        return string.Join(",", new[] { box.MinX, box.MinY, box.MaxX, box.MaxY }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
    }

    // "minLon,minLat,maxLon,maxLat", the box Mapbox takes
    public string GetTileBoundingBoxForMapbox()
    {
        BoundingBox box = Utilities.CalculateBoundingBox(positionsInDouble);
        return string.Join(",", new[] { box.MinY, box.MinX, box.MaxY, box.MaxX }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
    }

    public Vector3 GetTileCenter()
    {
        return Plane.GetComponent<Renderer>().bounds.center;
    }

    /// <summary>
    /// Maps each point to its mesh vertex in the world, turned +90° about Y around the tile's
    /// centre. Both users lerp latitude along the corners' x and then turn the result −90°, which
    /// undoes this turn: a road or building lands on the vertex of its own latitude and longitude.
    /// </summary>
    public void CreateRealWorldToUnityMapping()
    {
        Vector3 center = GetTileCenter();
        Quaternion rotation = Quaternion.Euler(0f, 90f, 0f);
        RealWorldToUnityMapping.Clear();

        for (int i = 0; i < positionsInDouble.GetLength(0); i++)
        {
            for (int j = 0; j < positionsInDouble.GetLength(1); j++)
            {
                Vector3 vertex = Plane.transform.TransformPoint(new Vector3(i, Heights[i, j], j));
                RealWorldToUnityMapping[positionsInDouble[i, j]] = rotation * (vertex - center) + center;
            }
        }
    }

    // Destroys each plane, with its buildings and roads, and empties the list in place
    public static void RemoveAllTiles(List<Tile> tiles)
    {
        foreach (Tile tile in tiles)
        {
            Object.Destroy(tile.Plane);
        }
        tiles.Clear();
    }
}
