/*
 * Checks one generated set against fresh answers from the elevation and Overpass services for the
 * same points and boxes. It covers tile layout and camera placement, building footprints and
 * heights, and the primary road's colour, width and height. It also checks road counts per tile
 * and each tile's map texture and UV layout. The scene is shared by every test in the class, so no
 * test may change it.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// One set generated at 46.05, 14.5 with the stand-in services, looked at by the tests below
public class GeneratedSet
{
    public MainScene Scene = Jobs.NewScene();

    public GeneratedSet()
    {
        Jobs.Generate(Scene);
    }
}

public class GeneratedSetTests : IClassFixture<GeneratedSet>
{
    private readonly MainScene scene;
    private readonly Tile middle;

    public GeneratedSetTests(GeneratedSet set)
    {
        scene = set.Scene;
        // Index 4 is tile (1, 1), the middle of the nine in the x-outer order asserted below.
        middle = scene.Terrain.Tiles[4];
    }

    // Where a latitude and longitude fall on the middle tile's plane
    private Vector3 OnMiddleTile(double latitude, double longitude)
    {
        // Linear scale from the tile's first grid point at the plane's origin: each 0.001 degree
        // is 100 units, longitude along x and latitude along z, so 0.0025 degrees north of the
        // corner is 250 units up z.
        PointD corner = middle.positionsInDouble[0, 0];
        Vector3 origin = middle.Plane.transform.position;
        return new Vector3(origin.x + (float)((longitude - corner.Y) / 0.001 * 100), 0, origin.z + (float)((latitude - corner.X) / 0.001 * 100));
    }

    [Fact]
    public void GenerateLaysNineTilesFromTheElevationsAndPutsTheCameraOverTheMiddle()
    {
        var tiles = scene.Terrain.Tiles;
        // Tiles are listed x-outer: (0,0), (0,1), (0,2), (1,0) and so on to (2,2).
        Assert.Equal(from x in Enumerable.Range(0, 3) from y in Enumerable.Range(0, 3) select new PointD(x, y), tiles.Select(t => t.indexOfTile));
        Assert.All(tiles, tile =>
        {
            // 121 vertices is one per point of the 11 by 11 grid.
            Assert.Equal(121, tile.Plane.GetComponent<MeshFilter>().mesh.vertexCount);
            // Each plane is 1000 units per index step from the first along x and z, ten grid steps
            // of 100.
            Assert.Equal(tiles[0].Plane.transform.position + new Vector3(1000 * (float)tile.indexOfTile.X, 0, 1000 * (float)tile.indexOfTile.Y), tile.Plane.transform.position);
        });
        // The first grid height must equal the service's elevation for that same point.
        Assert.Equal(Jobs.Elevation(middle.positionsInDouble[0, 0]), middle.Heights[0, 0]);

        Transform camera = scene.MainCamera.transform;
        Assert.Equal(middle.GetTileCenter().x, camera.position.x, 0.01);
        Assert.Equal(middle.GetTileCenter().z, camera.position.z, 0.01);
        // The camera hovers 1000 above the terrain a downward ray finds under it, pitched down 75
        // degrees.
        Assert.Equal(Jobs.GroundAt(camera.position) + 1000, camera.position.y, 0.01);
        Assert.Equal(75, camera.rotation.eulerAngles.x, 0.01);
        Assert.True(scene.Canvas.activeSelf);
    }

    [Fact]
    public void EachBuildingStandsOnItsFootprintWithItsTaggedHeight()
    {
        // This is the query text the middle tile's box produces, so the ways and nodes returned
        // match what that tile received.
        string query = $"[out:json];(way['building']({middle.BoundingBox}););out body;>;out skel qt;";
        JToken[] ways = Jobs.Elements(query, "way");
        var nodes = Jobs.Elements(query, "node").ToDictionary(n => (string)n["id"], n => OnMiddleTile((double)n["lat"], (double)n["lon"]));
        GameObject[] buildings = Jobs.Children(middle.Plane, "BuildingN.");
        Assert.Equal(3, ways.Length);
        Assert.Equal(3, buildings.Length);

        foreach (JToken way in ways)
        {
            Vector3[] footprint = way["nodes"].Select(id => nodes[(string)id]).ToArray();
            float expectedX = (footprint.Min(p => p.x) + footprint.Max(p => p.x)) / 2;
            float expectedZ = (footprint.Min(p => p.z) + footprint.Max(p => p.z)) / 2;
            // Each way is matched to the one building whose drawn bounding-box centre lies within
            // one unit of the footprint's; Single fails on none or several.
            GameObject building = buildings.Single(b =>
            {
                Vector3[] points = Jobs.DrawnPoints(b);
                return Mathf.Abs((points.Min(p => p.x) + points.Max(p => p.x)) / 2 - expectedX) < 1 &&
                       Mathf.Abs((points.Min(p => p.z) + points.Max(p => p.z)) / 2 - expectedZ) < 1;
            });

            // The expected top is the highest ground under the footprint points, never below 0,
            // plus 12.5 for a height tag, 12 when only levels are tagged, or else 5.
            float highestGround = Mathf.Max(0, footprint.Max(p => Jobs.GroundAt(p)));
            float expectedHeight = way["tags"]["height"] != null ? 12.5f : way["tags"]["building:levels"] != null ? 12f : 5f;
            Assert.Equal(highestGround + expectedHeight, Jobs.DrawnPoints(building).Max(p => p.y), 0.05);
        }
    }

    [Fact]
    public void ThePrimaryRoadIsYellowTenWideAndLiesOnTheTerrain()
    {
        // The primary road is the only Road child whose start width is 10.
        LineRenderer primary = Jobs.Children(middle.Plane, "Road").Select(r => r.GetComponent<LineRenderer>()).Single(r => r.startWidth == 10f);

        Assert.Equal(10f, primary.endWidth);
        Assert.Equal(Color.yellow, primary.startColor);
        Assert.Equal(Color.yellow, primary.endColor);
        Assert.True(primary.positionCount >= 2);
        for (int i = 0; i < primary.positionCount; i++)
        {
            Vector3 point = primary.GetPosition(i);
            // Each point must lie 5 above the terrain a downward ray finds there.
            Assert.Equal(Jobs.GroundAt(point) + 5, point.y, 0.01);
        }
    }

    [Fact]
    public void EachTileDrawsOnlyTheRoadsOfItsOwnBox()
    {
        Assert.All(scene.Terrain.Tiles, tile =>
            Assert.Equal(Jobs.Elements($"[out:json];\nway[highway]({tile.BoundingBox});\nout geom;", "way").Length, Jobs.Children(tile.Plane, "Road").Length));
    }

    [Fact]
    public void EachTileWearsItsOwnMapImageStretchedOverIt()
    {
        Material[] materials = scene.Terrain.Tiles.Select(t => t.Plane.GetComponent<MeshRenderer>().material).ToArray();
        // Nine distinct materials, none of them the shared terrainMaterial, so each tile carries
        // its own texture.
        Assert.Equal(9, materials.Distinct().Count());
        Assert.DoesNotContain(scene.Terrain.terrainMaterial, materials);

        Assert.All(scene.Terrain.Tiles, tile =>
        {
            Texture texture = tile.Plane.GetComponent<MeshRenderer>().material.mainTexture;
            // Width depends on whether the tile's highest point is above 1000; height is 1000
            // either way.
            Assert.Equal(tile.MaxHeight > 1000 ? 625 : 655, texture.width);
            Assert.Equal(1000, texture.height);

            Vector2[] uv = tile.Plane.GetComponent<MeshFilter>().mesh.uv;
            // Vertex i * 11 + j has u from i and v from j, each 0 to 1: vertex 10 (0, 10) is (0,
            // 1), vertex 110 (10, 0) is (1, 0), and the middle vertex 60 has u 0.5.
            Assert.Equal(new Vector2(0, 0), uv[0]);
            Assert.Equal(new Vector2(0, 1), uv[10]);
            Assert.Equal(new Vector2(1, 0), uv[110]);
            Assert.Equal(new Vector2(1, 1), uv[120]);
            Assert.Equal(0.5f, uv[5 * 11 + 5].x, 0.001);
        });
    }
}
