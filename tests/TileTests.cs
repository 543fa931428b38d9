/*
 * Checks Tile's two bounding-box strings and its highest height. It also checks that a footprint
 * point converted through the tile's real-world-to-Unity mapping, then turned -90 degrees about
 * the tile centre, lands on the world position of the vertex at its latitude and longitude.
 */
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class TileTests
{
    private static Tile PlacedTile()
    {
        // Heights grow with both indices, 300 + 7i + j, so no two vertices share a height.
        Tile tile = new Tile { Heights = new float[11, 11] };
        Vector3[] vertices = new Vector3[121];
        for (int i = 0; i < 11; i++)
        {
            for (int j = 0; j < 11; j++)
            {
                tile.Heights[i, j] = 300 + i * 7 + j;
                // Vertex i * 11 + j sits at local (i, h, j); with scale 100 and position (-3500,
                // 0, -4500) it lands at world x -3500 + 100i and z -4500 + 100j.
                vertices[i * 11 + j] = new Vector3(i, tile.Heights[i, j], j);
            }
        }

        tile.Plane = new GameObject("Plane");
        tile.Plane.AddComponent<MeshFilter>().mesh = new Mesh { vertices = vertices };
        tile.Plane.AddComponent<MeshRenderer>();
        tile.Plane.transform.localScale = new Vector3(100, 2, 100);
        tile.Plane.transform.position = new Vector3(-3500, 0, -4500);
        tile.GetTileBoundingBoxFromElevationArray(new ElevationArray(new PositionOnMap(46.05, 14.5)).positions);
        return tile;
    }

    [Fact]
    public void GivesBothBoxesAndTheHighestHeight()
    {
        Tile tile = new Tile { Heights = new float[,] { { 1, 7 }, { 3, 2 } } };
        PointD[,] positions = { { new PointD(46.5, 14.25), new PointD(46.75, 14.25) }, { new PointD(46.5, 14.5), new PointD(46.75, 14.5) } };

        // The box is min latitude, min longitude, max latitude, max longitude; the Mapbox box puts
        // longitude first.
        Assert.Equal("46.5,14.25,46.75,14.5", tile.GetTileBoundingBoxFromElevationArray(positions));
        Assert.Same(positions, tile.positionsInDouble);
        Assert.Equal("14.25,46.5,14.5,46.75", tile.GetTileBoundingBoxForMapbox());
        // MaxHeight is the largest of the four heights, 7.
        Assert.Equal(7, tile.MaxHeight);
    }

    [Fact]
    public async Task AFootprintPointLandsOnTheVertexOfItsLatitudeAndLongitude()
    {
        Tile tile = PlacedTile();
        tile.CreateRealWorldToUnityMapping();

        foreach ((int i, int j) in new[] { (0, 0), (2, 7), (9, 3), (10, 10) })
        {
            // Converted and turned as BuildingGenerationService.GenerateAndPlaceBuilding does
            Vector3[] converted = await Utilities.ConvertFootprintToUnityCoordinates(new[] { tile.positionsInDouble[i, j] }, tile.RealWorldToUnityMapping, tile);
            Vector3 placed = Utilities.RotateVerticesAroundPoint(converted, tile.GetTileCenter(), Vector3.up, -90)[0];

            Assert.Equal(-3500 + 100 * i, placed.x, 0.01);
            Assert.Equal(-4500 + 100 * j, placed.z, 0.01);
        }
        // Destroying the plane keeps it from lingering into later tests.
        Object.Destroy(tile.Plane);
    }
}
