using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BackMenuButtonPanelTests
{
    [Fact]
    public void BackRemovesEveryTileAndTheNextGeneratePlacesTheCameraAgain()
    {
        MainScene scene = Jobs.NewScene();
        Jobs.Generate(scene);
        GameObject firstPlane = scene.Terrain.Tiles[0].Plane;
        int buildings = Jobs.Children(firstPlane, "BuildingN").Length;
        int roads = Jobs.Children(firstPlane, "Road").Length;
        Vector3 placed = scene.MainCamera.transform.position;

        // Over the east edge tile the camera has the next set built, and stays over that edge
        bool done = false;
        Action markDone = () => done = true;
        scene.Terrain.OnAllGenerated += markDone;
        Jobs.Hold(KeyCode.D, 0.7f);
        Assert.True(PlayerLoop.RunUntil(() => done, 300f), "the next set was not generated");
        scene.Terrain.OnAllGenerated -= markDone;
        GameObject[] planes = scene.Terrain.Tiles.Select(t => t.Plane).ToArray();

        scene.BackButton.onClick.Invoke();
        PlayerLoop.Run(0f);

        Assert.False(scene.Canvas.activeSelf);
        Assert.Empty(scene.Terrain.Tiles);
        Assert.Empty(SceneManager.GetActiveScene().GetRootGameObjects().Intersect(planes));

        // The camera's loop must not ask for a set of its own while Generate's set is built
        Jobs.Generate(scene);
        Assert.Equal(9, scene.Terrain.Tiles.Count);
        Assert.Equal(buildings, Jobs.Children(scene.Terrain.Tiles[0].Plane, "BuildingN").Length);
        Assert.Equal(roads, Jobs.Children(scene.Terrain.Tiles[0].Plane, "Road").Length);
        Assert.Equal(placed, scene.MainCamera.transform.position);
        Assert.True(scene.Canvas.activeSelf);
    }
}
