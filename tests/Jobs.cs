using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives MainScene as a person would, and asks the stand-in services (started by stubs/start)
/// what the scripts should have received.
/// </summary>
public static class Jobs
{
    public static MainScene NewScene()
    {
        MainScene scene = MainScene.Build();
        PlayerLoop.Run(0f);
        return scene;
    }

    // Clicks Generate and runs the loop until the set and its buildings and roads are done
    public static void Generate(MainScene scene, string latitude = "46.05", string longitude = "14.5")
    {
        bool done = false;
        Action markDone = () => done = true;
        scene.Terrain.OnAllGenerated += markDone;
        scene.Generate(latitude, longitude);
        Assert.True(PlayerLoop.RunUntil(() => done, 300f), "the set was not generated");
        scene.Terrain.OnAllGenerated -= markDone;
    }

    public static void Hold(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        PlayerLoop.Run(seconds);
        Input.SetKey(key, false);
    }

    public static float Elevation(PointD point)
    {
        string body = new JObject { ["locations"] = new JArray(new JObject { ["latitude"] = point.X, ["longitude"] = point.Y }) }.ToString();
        return (float)Post("OPEN_ELEVATION_URL", body, "application/json")["results"][0]["elevation"];
    }

    public static JToken[] Elements(string query, string type)
    {
        return Post("OVERPASS_URL", query, "text/plain")["elements"].Where(e => (string)e["type"] == type).ToArray();
    }

    private static JObject Post(string setting, string body, string mediaType)
    {
        using (HttpClient client = new HttpClient())
        {
            HttpResponseMessage response = client.PostAsync(Environment.GetEnvironmentVariable(setting), new StringContent(body, Encoding.UTF8, mediaType)).Result;
            response.EnsureSuccessStatusCode();
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }
    }

    // The terrain height under a point, as the scripts' rays find it
    public static float GroundAt(Vector3 point)
    {
        Assert.True(Physics.Raycast(new Vector3(point.x, 9000, point.z), Vector3.down, out RaycastHit hit, 10000, LayerMask.GetMask("Terrain")));
        return hit.point.y;
    }

    // The world points of a child's mesh that its triangles use
    public static Vector3[] DrawnPoints(GameObject gameObject)
    {
        Mesh mesh = gameObject.GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;
        return mesh.triangles.Distinct().Select(i => gameObject.transform.TransformPoint(vertices[i])).ToArray();
    }

    public static GameObject[] Children(GameObject parent, string namePrefix)
    {
        return Enumerable.Range(0, parent.transform.childCount).Select(i => parent.transform.GetChild(i).gameObject)
            .Where(child => child.name.StartsWith(namePrefix)).ToArray();
    }
}
