using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Builds a 3×3 block of terrain tiles from elevation data, then hands each new tile in turn to the
/// road and building step.
/// </summary>
public class GenerateTerrain : MonoBehaviour
{
    public List<Tile> Tiles = new List<Tile>();

    //defines the variable so that we can set a different material for the terrain if neeeded.
    public Material terrainMaterial;

    //the generate button needs to be referenced so that we can create the feature
    public GameObject button;
    private GenerateButton buttonScript;
    private BackMenuButtonPanel backMenuScript;
    public GameObject MainMenu;
    private MainMenuDialog mainMenuScript;

    //tilePositionsArrays
    private List<PointD[,]> tilePositionsArrays = new List<PointD[,]>();
    /// <summary>
    /// The Task returned by Invoke is not awaited. Completion is tracked through tile.AcquiredRoads
    /// in WaitForCompletion instead.
    /// </summary>
    public event Func<Tile, System.Threading.Tasks.Task> OnTerrainGenerated;
    public event Action OnAllGenerated;
    public PointD[,] newbigBlockArray;

    // bool that only enabled one generation process at a time
    public bool canGenerate = true;

    // Start is called before the first frame update
    void Start()
    {
        backMenuScript = GetComponent<BackMenuButtonPanel>();
        mainMenuScript = MainMenu.GetComponent<MainMenuDialog>();

        //rererences the button so that we can generate the feature
        buttonScript = button.GetComponent<GenerateButton>();

        //subscribe to event to delete all tiles
        backMenuScript.OnReset += DeleteAllTiles;

        //subscribe to event to generate terrain
        buttonScript.OnGeneratePressed += GenerateTerrainWithAPI;

        //subscribe to message that we have generated all
        OnAllGenerated += AllGeneratedMessage;
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void OnApplicationQuit()
    {
    }

    private void DeleteAllTiles()
    {
        // tilePositionsArrays must be emptied along with the tiles, because each run indexes it
        // from 0.
        Tile.RemoveAllTiles(Tiles);
        tilePositionsArrays.Clear();

        Resources.UnloadUnusedAssets();
    }

    public void AllGeneratedMessage()
    {
        Debug.Log("Completed tile generation along with the buildings");
        // Cleared after every run so the next GetOEAPIResponse starts filling it from index 0.
        tilePositionsArrays.Clear();
    }

    public void GenerateTerrainWithAPI()
    {
        // Invariant parsing makes "51.5" read the same under any locale. Bad text throws
        // FormatException here, outside any try block.
        float firstLat = float.Parse(mainMenuScript.lat, NumberFormatInfo.InvariantInfo);
        float firstLon = float.Parse(mainMenuScript.lon, NumberFormatInfo.InvariantInfo);

        // Cleared before the call so the camera's 0.5 s loop cannot request a set meanwhile.
        canGenerate = false;
        // Not awaited; the async overload catches and logs its own exceptions.
        GenerateTerrainWithAPI(firstLat, firstLon, new PointD(0, 0), null);
    }

    // Functions that generate
    public async Task GenerateTerrainWithAPI(
        float latitude, float longitude, PointD coordinates,
        List<PointD[,]> bigBlockArray = null, List<string> direction = null
    )
    {
        try
        {
            // Get the API Service
            GetElevationApiResponseService apiService = new GetElevationApiResponseService();

            // Calculate the positions
            PositionOnMap firstPosition = new PositionOnMap(latitude, longitude);
            PointD[,] positions = ElevationArray.CalculatePositions(firstPosition, 0.01, 3, 3);

            //Call the API to get its reponse
            string response =
                await GetOEAPIResponse(positions, apiService, bigBlockArray, direction);

            // Create the heightMap from the respose
            HeightMap heightMap = new HeightMap();
            heightMap.CreateDoublePositions(new JsonElevationParserService(response));

            //Splits the heightmap into its elements
            List<float[,]> tileHeightsArrays = ElevationArray.SplitArray(heightMap.positions);

            //smoothens the positions
            for (int i = 0; i < tileHeightsArrays.Count; i++)
            {
                SmoothHeights(tileHeightsArrays[i], 2);
            }

            //Generates the Meshes
            for (int i = 0; i < tileHeightsArrays.Count; i++)
            {
                //Creates a Tile Object that is added to tiles
                Tile tile = new Tile();

                // Initializes tile BoundingBox
                tile.BoundingBox = tile.GetTileBoundingBoxFromElevationArray(tilePositionsArrays[i]);

                //terrainPlane is the terrain mesh
                GameObject terrainPlane = GenerateMesh(tileHeightsArrays[i], tile);
                terrainPlane.name = $"Plane{i}";
                // The layer must exist and match the mask used by the road height raycast.
                terrainPlane.layer = LayerMask.NameToLayer("Terrain");

                //material is the material of the mesh
                MeshRenderer meshRenderer = terrainPlane.GetComponent<MeshRenderer>();
                meshRenderer.material = terrainMaterial;

                tile.Plane = terrainPlane;
                tile.AcquiredPlane = true;
                Tiles.Add(tile);
            }

            int tileIndex = 0;
            int arrayPositionsIndex = 0;

            if (Tiles.Count > 9)
            {
                // Tiles accumulates across runs and each run adds 9 tiles, so this run's tiles
                // start at Count − 9. Example: on the second run Count is 18 and indexing starts
                // at 9.
                tileIndex = Tiles.Count - 9;
            }

            // x outer and y inner must match the order in which tilePositionsArrays was filled.
            // With coordinates (0,0), indices run (0,0), (0,1), (0,2), (1,0)… and the middle tile
            // is (1,1).
            for (double x = coordinates.X; x < coordinates.X + 3; x++)
            {
                for (double y = coordinates.Y; y < coordinates.Y + 3; y++)
                {
                    Tiles[tileIndex].indexOfTile = new PointD(x, y);

                    Tiles[tileIndex].middleIndexOfTileSet = new PointD(coordinates.X + 1, coordinates.Y + 1);
                    Tiles[tileIndex].bigBlockArray = newbigBlockArray;

                    PlacePlane(Tiles[tileIndex].Plane, tilePositionsArrays[arrayPositionsIndex], (float)x,
                        (float)y);

                    Tiles[tileIndex].CreateRealWorldToUnityMapping();

                    tileIndex++;
                    arrayPositionsIndex++;
                }
            }

            // Tiles are handled one at a time, each waiting for its roads. Tiles from earlier runs
            // already have AcquiredRoads set and are skipped.
            foreach (var tile in Tiles)
            {
                if (tile.AcquiredRoads == false)
                {
                    //Trigger event for roads and buildings
                    OnTerrainGenerated?.Invoke(tile);

                    // We wait for building to be created
                    await WaitForCompletion(tile);
                }
            }

            canGenerate = true;

            // all tiles were generated
            OnAllGenerated?.Invoke();
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            // A failed run leaves no positions for the next one to index, and lets it be asked for.
            tilePositionsArrays.Clear();
            canGenerate = true;
        }
    }

    /// <summary>
    /// A 3×3 box average. Example: eight neighbours at 10 and a centre at 19 give (80 + 19) / 9 =
    /// 11. Border rows and columns are never changed, and a grid narrower than 3 in either
    /// dimension is left untouched.
    /// </summary>
    private void SmoothHeights(float[,] heights, int numPasses = 3)
    {
        int width = heights.GetLength(0);
        int height = heights.GetLength(1);

        for (int pass = 0; pass < numPasses; pass++)
        {
            // A separate buffer keeps each pass reading only the previous pass's values.
            float[,] smoothedHeights = new float[width, height];

            for (int x = 1; x < width - 1; x++)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    float totalHeight = 0;

                    // Sum the heights of the current vertex and its neighbors
                    totalHeight += heights[x - 1, y - 1]; // Top-left
                    totalHeight += heights[x - 1, y]; // Top
                    totalHeight += heights[x - 1, y + 1]; // Top-right
                    totalHeight += heights[x, y - 1]; // Left
                    totalHeight += heights[x, y]; // Current
                    totalHeight += heights[x, y + 1]; // Right
                    totalHeight += heights[x + 1, y - 1]; // Bottom-left
                    totalHeight += heights[x + 1, y]; // Bottom
                    totalHeight += heights[x + 1, y + 1]; // Bottom-right

                    // Compute the average height
                    float averageHeight = totalHeight / 9f;

                    // Set the smoothed height
                    smoothedHeights[x, y] = averageHeight;
                }
            }

            // Update the original heights array
            for (int x = 1; x < width - 1; x++)
            {
                for (int y = 1; y < height - 1; y++)
                {
                    heights[x, y] = smoothedHeights[x, y];
                }
            }
        }
    }

    private GameObject GenerateMesh(float[,] heights, Tile tile)
    {
        // Create Terrain Mesh
        GameObject terrainPlane = new GameObject("TerrainPlane");
        MeshFilter meshFilter = terrainPlane.AddComponent<MeshFilter>();
        terrainPlane.AddComponent<MeshRenderer>();

        // Generate the mesh using the Heights array
        Mesh terrainMesh = new Mesh();
        terrainMesh.name = "CustomMesh";

        // Assuming HEIGHTSARRAY is a 2D array of heights
        int gridWidth = heights.GetLength(0);
        int gridHeight = heights.GetLength(1);

        Vector3[] vertices = new Vector3[gridWidth * gridHeight];

        // Generate vertices for the mesh
        for (int x = 0; x < gridWidth; x++)
        {
            for (int z = 0; z < gridHeight; z++)
            {
                // The index x * gridWidth + z is only correct for a square grid. Example: in a 5×5
                // grid vertex (2,3) is at 13.
                vertices[x * gridWidth + z] = new Vector3(x, heights[x, z], z);
            }
        }

        // Moves each non-corner border vertex halfway toward its next neighbour along that edge.
        // Example: heights 4 and 6 at (0,2) and (0,3) give (0, 5, 2.5).
        for (int x = 1; x < gridWidth - 1; x++)
        {
            vertices[x] = Vector3.Lerp(vertices[x], vertices[x + 1], 0.5f);
            vertices[x * gridWidth] = Vector3.Lerp(vertices[x * gridWidth], vertices[(x + 1) * gridWidth], 0.5f);
            vertices[x * gridWidth + gridHeight - 1] =
                Vector3.Lerp(vertices[x * gridWidth + gridHeight - 1], vertices[(x + 1) * gridWidth + gridHeight - 1],
                    0.5f);
            vertices[(gridWidth - 1) * gridWidth + x] =
                Vector3.Lerp(vertices[(gridWidth - 1) * gridWidth + x], vertices[(gridWidth - 1) * gridWidth + x + 1],
                    0.5f);
        }

        // Generate indices for triangles
        List<int> triangles = new List<int>();
        // Triangles run clockwise seen from above, which Unity treats as front-facing, so the
        // surface faces +Y. Example: a 5×5 grid gives 32 triangles. The default 16-bit index
        // format limits a mesh to 65535 vertices.
        for (int x = 0; x < gridWidth - 1; x++)
        {
            for (int z = 0; z < gridHeight - 1; z++)
            {
                int index = x * gridWidth + z;
                triangles.Add(index);
                triangles.Add(index + 1);
                triangles.Add(index + gridWidth);

                triangles.Add(index + 1);
                triangles.Add(index + gridWidth + 1);
                triangles.Add(index + gridWidth);
            }
        }

        // Assign vertices and indices to the mesh
        terrainMesh.vertices = vertices;
        terrainMesh.triangles = triangles.ToArray();
        terrainMesh.RecalculateNormals();

        // Assign the mesh to the MeshFilter component
        meshFilter.mesh = terrainMesh;

        // The tile keeps its own copy of the smoothed heights. The edge averaging above applies
        // only to the mesh vertices, not to this copy.
        float[,] heightsCopy = new float[gridWidth, gridHeight];

        for (int i = 0; i < gridWidth; i++)
        {
            for (int j = 0; j < gridHeight; j++)
            {
                heightsCopy[i, j] = heights[i, j];
            }
        }

        tile.Heights = heightsCopy;

        // Each grid step becomes 100 units and heights are doubled. A grid of 10 steps spans 1000
        // units, the spacing PlacePlane uses.
        terrainPlane.transform.localScale =
            new Vector3(100, 2, 100); // Make it little bigger than generated terrain mesh

        // Added after the mesh is assigned, so the collider picks up the MeshFilter's mesh that
        // the road raycasts hit.
        terrainPlane.AddComponent<MeshCollider>();

        return terrainPlane;
    }

    private void PlacePlane(GameObject terrainPlane, PointD[,] positions, float i, float j)
    {
        // Example: a positions array 3 wide gives 1500, so tile (1,1) is placed at (−500, 0,
        // −500).
        float center = (1000f * (positions.GetLength(0) / 2f));


        terrainPlane.transform.position = new Vector3((i * 1000f) - center, 0f,
            (j * 1000f) - center);
    }

    // Function to wait until acquired roads becomes true
    async Task WaitForCompletion(Tile tile)
    {
        // Polls once per second with no timeout.
        while (tile.AcquiredRoads == false)
        {
            await Task.Delay(1000);
        }
    }

    private Vector3[,] ConvertLinearTo2D(Vector3[] linearVertices, int width, int height)
    {
        Vector3[,] gridVertices = new Vector3[width, height];

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                // Uses i * height + j, which matches GenerateMesh's indexing only when width
                // equals height.
                int index = i * height + j;
                gridVertices[i, j] = linearVertices[index];
            }
        }

        return gridVertices;
    }

    private Vector3[] Convert2DToLinear(Vector3[,] gridVertices)
    {
        int width = gridVertices.GetLength(0);
        int height = gridVertices.GetLength(1);

        Vector3[] linearVertices = new Vector3[width * height];

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                int index = i * height + j;
                linearVertices[index] = gridVertices[i, j];
            }
        }

        return linearVertices;
    }

    /// <summary>
    /// Also appends one positions array per point to tilePositionsArrays and sets newbigBlockArray.
    /// foreach over a 2D array runs the last index fastest, which gives the x-then-y order used
    /// when placing tiles.
    /// </summary>
    private async Task<string> GetOEAPIResponse(
        PointD[,] positions,
        GetElevationApiResponseService apiService,
        List<PointD[,]> oldbigBlockArray,
        List<string> direction
    )
    {
        //declares new string for positions
        string AllPoints = "";

        //obtains all the positions of the tile
        foreach (PointD position in positions)
        {
            PositionOnMap newPosition = new PositionOnMap(position.X, position.Y);
            ElevationArray elevationArray = new ElevationArray(newPosition);
            string points = elevationArray.CoordinatesArrayIntoString();
            AllPoints += points + "|";

            // adds positions array
            tilePositionsArrays.Add(elevationArray.positions);
        }

        //removes trailing |
        AllPoints = AllPoints.Remove(AllPoints.Length - 1, 1);

        //creates the big block array
        newbigBlockArray = ElevationArray.CombineArrays(tilePositionsArrays);

        //sets the furtherelements
        if (oldbigBlockArray != null)
        {
            for (int i = 0; i < oldbigBlockArray.Count; i++)
            {
                // direction must have an entry for every entry of oldbigBlockArray.
                PointD[] furtherElements =
                    ElevationArray.ExtractFurthestElements(oldbigBlockArray[i], direction[i]);
                ElevationArray.UpdateOriginalArray(newbigBlockArray, furtherElements, direction[i]);
            }
        }

        // response from API with the given coordinates
        return await apiService.GetOpenElevationResponse(newbigBlockArray);
    }
}
