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
        GameObject[] planes = scene.Terrain.Tiles.Select(t => t.Plane).ToArray();
        Vector3 placed = scene.MainCamera.transform.position;
        Jobs.Hold(KeyCode.Space, 0.3f);

        scene.BackButton.onClick.Invoke();
        PlayerLoop.Run(0f);

        Assert.False(scene.Canvas.activeSelf);
        Assert.Empty(scene.Terrain.Tiles);
        Assert.Empty(SceneManager.GetActiveScene().GetRootGameObjects().Intersect(planes));

        Jobs.Generate(scene);
        Assert.Equal(9, scene.Terrain.Tiles.Count);
        Assert.Equal(placed, scene.MainCamera.transform.position);
        Assert.True(scene.Canvas.activeSelf);
    }
}
