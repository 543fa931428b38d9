/*
 * Drives a generated scene's camera by holding keys and mouse axes through the player loop and
 * checks how it moves and turns. It also flies the camera onto the east edge, first while
 * elevation requests fail, and checks that a second set of nine tiles is built east of the first.
 * That set's heights must match along the shared seam.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class CameraMovementTests
{
    [Fact]
    public void TheCameraFliesAlongItsForwardRisesWithSpaceAndTurnsWithTheMiddleButton()
    {
        MainScene scene = Jobs.NewScene();
        Jobs.Generate(scene);
        Transform camera = scene.MainCamera.transform;

        Vector3 start = camera.position;
        Vector3 forward = camera.forward;
        Jobs.Hold(KeyCode.W, 0.3f);
        Vector3 moved = camera.position - start;
        // After 0.3 s of W the camera must be over 100 units away, along the forward vector it had
        // before; a dot of 1 to three places means no sideways drift.
        Assert.True(moved.magnitude > 100);
        Assert.Equal(1, Vector3.Dot(moved.normalized, forward), 3);

        start = camera.position;
        // Space changes only y; x and z must stay exactly as they were.
        Jobs.Hold(KeyCode.Space, 0.3f);
        Assert.True(camera.position.y - start.y > 100);
        Assert.Equal(start.x, camera.position.x);
        Assert.Equal(start.z, camera.position.z);

        Input.SetAxis("Mouse X", 1f);
        // Button 2 is the middle button; with Mouse X at 1 for 0.2 s the yaw must end between 2
        // and 90 degrees while the 75-degree pitch stays.
        Input.SetMouseButton(2, true);
        PlayerLoop.Run(0.2f);
        Input.SetMouseButton(2, false);
        Input.SetAxis("Mouse X", 0f);
        Assert.InRange(camera.rotation.eulerAngles.y, 2, 90);
        Assert.Equal(75, camera.rotation.eulerAngles.x, 0.01);
    }

    [Fact]
    public void FlyingOntoTheEastTileBuildsTheNextSetWithTheSameEdgeHeights()
    {
        MainScene scene = Jobs.NewScene();
        Jobs.Generate(scene);
        bool done = false;
        Action markDone = () => done = true;
        scene.Terrain.OnAllGenerated += markDone;

        // A failed elevation request leaves the camera free to ask again once the service answers
        string elevationUrl = Environment.GetEnvironmentVariable("OPEN_ELEVATION_URL");
        // Appending a path to the service address makes the first second of requests fail;
        // restoring the variable lets a later request succeed.
        Environment.SetEnvironmentVariable("OPEN_ELEVATION_URL", elevationUrl + "/missing");
        Jobs.Hold(KeyCode.D, 0.7f);
        PlayerLoop.Run(1f);
        Environment.SetEnvironmentVariable("OPEN_ELEVATION_URL", elevationUrl);
        // The label must show within 2 s, reading "Generating" with one to three dots.
        Assert.True(PlayerLoop.RunUntil(() => scene.GeneratingTile.enabled, 2f));
        Assert.Matches("^Generating\\.{1,3}$", scene.GeneratingTile.text);
        Assert.True(PlayerLoop.RunUntil(() => done, 300f), "the next set was not generated");

        var tiles = scene.Terrain.Tiles;
        // The new tiles follow the first nine: columns 3 to 5 by rows 0 to 2, x in the outer loop.
        Assert.Equal(from x in Enumerable.Range(3, 3) from y in Enumerable.Range(0, 3) select new PointD(x, y), tiles.Skip(9).Select(t => t.indexOfTile));
        for (int y = 0; y < 3; y++)
        {
            Tile west = tiles.Single(t => t.indexOfTile == new PointD(2, y));
            Tile east = tiles.Single(t => t.indexOfTile == new PointD(3, y));
            for (int n = 0; n < 11; n++)
            {
                // Column 10 of each west tile and column 0 of its east neighbour cover the same
                // eleven points, so their heights must be equal.
                Assert.Equal(west.Heights[10, n], east.Heights[0, n]);
            }
        }
        PlayerLoop.Run(0.5f);
        // Half a second after the set is done, the label is hidden again.
        Assert.False(scene.GeneratingTile.enabled);
    }
}
