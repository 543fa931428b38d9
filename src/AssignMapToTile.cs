/*
 * Downloads a static map image for each newly generated terrain tile and lays it on the tile's
 * plane as a texture. Start subscribes AcquireMap to the generator's OnTerrainGenerated event.
 * Each call builds a request from the tile's bounding box and a pixel size, and ApplyTextureToTile
 * then decodes the bytes and remaps the plane's UVs so the image spans its x–z extent once.
 */
using System.Threading.Tasks;
using UnityEngine;
using System.Net.Http;
using UnityEngine.Networking;
using System.Drawing;

public class AssignMapToTile : MonoBehaviour
{
    private GenerateTerrain generateTerrainScript;
    // Start is called before the first frame update
    void Start()
    {
        generateTerrainScript = GetComponent<GenerateTerrain>();
        generateTerrainScript.OnTerrainGenerated += AcquireMap;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public async Task AcquireMap(Tile tile)
    {
        // A client is created and disposed for every tile, and only HttpRequestException is caught
        // here, so any other exception faults the returned task.
        using (HttpClient client = new HttpClient())
        {
            try
            {
                string accessToken = "YOUR_MAPBOX_ACCESS_TOKEN";
                Size size = GetSize(tile);
                // The base address comes from the MAPBOX_URL environment variable when it is set,
                // and the bounding box goes inside square brackets, followed by width x height in
                // pixels.
                string url = string.Format((System.Environment.GetEnvironmentVariable("MAPBOX_URL") ?? "https://api.mapbox.com") + "/styles/v1/mapbox/outdoors-v12/static/[{0}]/{1}x{2}?access_token={3}", tile.GetTileBoundingBoxForMapbox(), size.Width, size.Height, accessToken);
                byte[] imageData = await client.GetByteArrayAsync(url);
                ApplyTextureToTile(tile, imageData, size);
            }
            catch (HttpRequestException e)
            {
                Debug.Log("Request Error: " + e.Message);
            }
        }
    }

    Texture2D CreateTileTexture(byte[] imageData, Size size)
    {
        Texture2D tileTexture = new Texture2D(size.Width, size.Height);
        // LoadImage resizes the texture to the decoded image, so the size passed in only sets its
        // starting dimensions.
        tileTexture.LoadImage(imageData);
        return tileTexture;
    }
    private Size GetSize(Tile tile){
        // A MaxHeight above 1000 asks for a 625-pixel-wide image and any other value asks for 655,
        // both 1000 pixels high.
        if(tile.MaxHeight > 1000){
            return new Size(625, 1000);
        }
        else{
            return new Size(655, 1000);
        }
    }
    void ApplyTextureToTile(Tile tile, byte[] imageData, Size size)
    {
        var meshRenderer = tile.Plane.GetComponent<MeshRenderer>();
        Material mat = meshRenderer.material;
        mat = new Material(mat);

        Texture2D tileTexture = CreateTileTexture(imageData, size);
        mat.mainTexture = tileTexture;

        var meshFilter = tile.Plane.GetComponent<MeshFilter>();
        var mesh = meshFilter.mesh;

        Vector3[] vertices = mesh.vertices;
        Bounds meshBounds = mesh.bounds;
        Vector2[] uv = new Vector2[vertices.Length];

        // Each vertex's x and z are normalised across the mesh bounds, so a vertex at min.x gets u
        // = 0 and one halfway across gets u = 0.5.
        for (int i = 0; i < vertices.Length; i++)
        {
            // Calculate the adjusted UV coordinates
            uv[i] = new Vector2(
                Mathf.InverseLerp(meshBounds.min.x, meshBounds.max.x, vertices[i].x),
                Mathf.InverseLerp(meshBounds.min.z, meshBounds.max.z, vertices[i].z)
            );
        }

        mesh.uv = uv;

        meshRenderer.material = mat;
    }
}
