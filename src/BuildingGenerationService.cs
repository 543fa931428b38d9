using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Diagnostics;

/// <summary>
/// Builds gray building meshes for a tile. It splits the buildings into batches, fetches the node
/// coordinates for each batch from the Overpass interpreter, then generates walls and roof and
/// parents each building to the tile plane.
/// </summary>
public class BuildingGenerationService
{
    // Method to divide buildings into batches of 100
    public static List<BuildingData[]> DivideBuildings(Buildings buildings)
    {
        // Produces consecutive slices of at most 100 buildings in list order. For example, 250
        // buildings give batches of 100, 100 and 50, and an empty list gives no batches.
        List<BuildingData[]> batchedBuildings = new List<BuildingData[]>();
        int remainingBuildings = buildings.buildingDataList.Count;
        // ! WARNING ! Slight subsections of buildings per area may not be generated due to overpass using backup API after 1000 calls in 5000s quota and also only 5 requests at a time.
        int batchSize = 100;

        while (remainingBuildings > 0)
        {
            int currentBatchSize = Math.Min(batchSize, remainingBuildings);
            // The start index is Count minus remaining, so each slice begins where the previous
            // one ended. The footprints written into these array elements are what the generation
            // loop later reads.
            BuildingData[] currentBatch =  buildings.buildingDataList.GetRange(buildings.buildingDataList.Count - remainingBuildings, currentBatchSize).ToArray();

            batchedBuildings.Add(currentBatch);
            remainingBuildings -= currentBatchSize;
        }

        return batchedBuildings;
    }

    // Method to Generate Buildings, using tile data and the unity coordinates,then apply the correct rotation
    public async static Task<GameObject> GenerateBuilding(Vector3[] unityCoordinates, float height, Tile tile)
    {

        // Create a new game object for the building
        GameObject building = new GameObject("Building");

        // Add MeshFilter and MeshRenderer components to the building game object
        MeshFilter meshFilter = building.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = building.AddComponent<MeshRenderer>();

        int bottomVerticesCount = unityCoordinates.Length;

        // Generate building and roof mesh
        Mesh buildingMesh = GenerateBuildingMesh(unityCoordinates, height, bottomVerticesCount, tile);
        Mesh roofMesh = GenerateRoofMesh(bottomVerticesCount, unityCoordinates, height, tile);
        
        // Combine walls and roof mesh, assign combined mesh to the mesh filter
        CombineInstance[] combine = CombineWallsAndRoof(buildingMesh, roofMesh);
        buildingMesh = new Mesh();
        buildingMesh.name = "CombinedMesh";
        // Merging submeshes lets one material cover walls and roof. With useMatrices false, the
        // identity transforms are not applied.
        buildingMesh.CombineMeshes(combine, true, false);

        
        meshFilter.mesh = buildingMesh;

        // Create a new material and set it to the mesh renderer
        Material buildingMaterial = new Material(Shader.Find("Custom/DoubleSided"));
        buildingMaterial.color = Color.gray;
        meshRenderer.material = buildingMaterial;
    
        return building;
    }

    // Method to set the correct rotation for the building
    public async static Task SetBuildingPosition(Vector3[] unityCoordinates, Tile tile, GameObject building)
    {
        // GenerateAndPlaceBuilding already rotates the vertices by the same -90 degrees about the
        // tile centre, so applying this as well turns the building twice.
        building.transform.RotateAround(tile.GetTileCenter(), Vector3.up, -90);
    }

    /* This methods purpose is to divide all the buildings into batches of 100 as well as the nodes that belong to those buildings 
    The API doesn't allow 1000 queries per 5000s. This it was necessary to divide the buildings into batches so the query is complete. 
    If your code calls the API regularly for the same data you need to wait until you can call the API again. If you try to make the calls before the quota limit resets, for the first 4000 seconds (1h 6min 40s) all calls will fail with the message "You have run out of ..."
    After that you can query successfully, but this is extremely unreliable, as the system can now switch between the backup and primary API, causing missing buildings*/
    public async static Task DivideAndGenerateBuildings(Buildings buildings, Tile tile) { 

        // The counter runs across all batches, so building names stay distinct over the whole
        // tile.
        int buildingsCount = 0;

        // Call the method to divide buildings into batches
        var dividedBuildingArray = DivideBuildings(buildings);

        // Iterate through each batch 
        foreach (var currentBatch in dividedBuildingArray)
        {
            // Get all node IDs for the building from building data
            List<string> allNodes = new List<string>();

            foreach (var building in currentBatch)
            {
                // Every node ID of the batch goes into a single query, so each batch costs one
                // request.
                allNodes.AddRange(building.nodes);
            }

            // Get node details based on different IDs for a particular building
            await GetNodesForBatch(allNodes, currentBatch);

            // Generate and place buildings per batch
            foreach (var building in currentBatch)
            {
                // The centre argument is the grid point one past the middle of positionsInDouble.
                // For example, a 5x5 grid gives index [3,3].
                await GenerateAndPlaceBuilding(
                        building.buildingFootPrint.footprint.ToArray(),
                        tile.positionsInDouble[tile.positionsInDouble.GetLength(0) / 2 + 1, tile.positionsInDouble.GetLength(1) / 2 + 1], Utilities.GetBuildingHeight(building), tile, buildingsCount
                    );
                buildingsCount++;
            }

            // Wait for a short delay before processing the next batch
            await Task.Delay(1500);
        }
    }

    // This method sends the API response
    public async static Task<string> GetApiResponse(Tile tile)
    {
        string overpassUrl = Environment.GetEnvironmentVariable("OVERPASS_URL") ?? "https://overpass-api.de/api/interpreter";
        // Overpass QL: ways tagged building inside the tile's bbox with tags and node lists, then
        // ">" recurses to their nodes as skeleton output. tile.BoundingBox must format as the bbox
        // filter Overpass expects.
        string query = $@"[out:json];(way['building']({tile.BoundingBox}););out body;>;out skel qt;";

        using (HttpClient client = new HttpClient())
        {
            HttpResponseMessage response = await client.PostAsync(overpassUrl,new StringContent(query));

            if (response.IsSuccessStatusCode)
            {
                // Read the JSON response
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                UnityEngine.Debug.Log($"Error: {response.StatusCode}");
            }
        }
        // A non-success status returns the literal "error" instead of JSON, so callers must check
        // before parsing. Exceptions from PostAsync are not caught here.
        return "error";
    }
    
    // Method to convert coordinates, generate a building and set the buildings position
    public async static Task<GameObject> GenerateAndPlaceBuilding(PointD[] footprint, PointD tileCenter, float height, Tile tile, int buildingCount)
    {
        // Convert footprint coordinates to Unity coordinates based on the tiles upper and lower bounds
        Vector3[] unityCoordinatesUnrotated = await Utilities.ConvertFootprintToUnityCoordinates(footprint, tile.RealWorldToUnityMapping, tile);

        // Rotate the added building
        Vector3[] unityCoordinates = Utilities.RotateVerticesAroundPoint(unityCoordinatesUnrotated, tile.GetTileCenter(), Vector3.up, -90);

        // Generate the building based on the unity coordinates and tile data
        GameObject building = await GenerateBuilding(unityCoordinates, height, tile);

        // Set the parent of the building to the predefined tile
        building.transform.parent = tile.Plane.transform;
        // The name carries the running index, giving BuildingN.0, BuildingN.1 and so on.
        building.name = "BuildingN." + buildingCount;

        return building;
    }
    
    // Method to post the API call for each node, by passing in the dynamic building data
    public async static Task GetNodesForBatch(List<string> allNodes, BuildingData[] currentBatch)
    {
        // Any exception from the request or the parsing is logged and not rethrown. Buildings not
        // yet reached in the loop keep whatever footprint they had.
        try
        {
            // Overpass API endpoint
            string overpassUrl = Environment.GetEnvironmentVariable("OVERPASS_URL") ?? "https://overpass-api.de/api/interpreter";

            // Construct the Overpass query
            string query = $"[out:json];node(id:{string.Join(",", allNodes)});out body;";
            string jsonResponse = "";

            using (HttpClient client =  new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(overpassUrl, new StringContent(query));

                if(response.IsSuccessStatusCode)
                {
                    // Parse the JSON response
                    jsonResponse = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    UnityEngine.Debug.Log($"Error: {response.StatusCode}");  
                }
            }

            // Parse the JSON response
            JObject data = JObject.Parse(jsonResponse);

            // Loop through each building and process its nodes
            for (int i = 0; i < currentBatch.Length; i++)
            {
                // Points follow the building's node order, which is the outline order. Nodes
                // missing from the response are skipped, so a footprint can have fewer points than
                // node IDs.
                List<PointD> coordinates = new List<PointD>();

                // Iterate through nodes in the current batch
                foreach (string nodeId in currentBatch[i].nodes)
                {
                    // This is a linear search per node, with IDs compared as strings. The cost
                    // grows with batch nodes times response elements.
                    var element = data["elements"].FirstOrDefault(e => e["id"].ToString() == nodeId);
                    if (element != null)
                    {
                        double lat = (double)element["lat"];
                        double lon = (double)element["lon"];
                        // PointD is built as (lat, lon), so X holds latitude and Y longitude from
                        // here on.
                        coordinates.Add(new PointD(lat, lon));
                    }
                }

                // Assign the positions to the corresponding building
                currentBatch[i].buildingFootPrint = new BuildingFootPrint{ footprint = coordinates};
            }
        }
        catch (Exception e)
        {
            //If the main API fails then there is a backup API. However Overpass does not allow 10000 more requests after the call quota is up. Framerate drops occur, likely due to the overpass backup API
            UnityEngine.Debug.Log(e);
        }
    }

    // Method to create the bottom, top, left, right vertices and the wall triangles
    public static void CreateBuildingVertAndTria(int bottomVerticesCount, Vector3[] unityCoordinates, Vector3[] vertices, Vector3[] normals, int[] triangles, float height, Tile tile)
    {
        // Iterate through each vertex of the footprint
        for(int i = 0; i < bottomVerticesCount; i++)
        {
            Vector3 worldPosition = unityCoordinates[i]; 
            float groundHeight = Utilities.GetTerrainHeightAtPoint(worldPosition, tile).Result;
            // The result is identical for every i, and each call raycasts every footprint point.
            float highestPoint = Utilities.GetHighestPointInCoordinates(unityCoordinates, tile);
            // Vertices sit in four bands of n. [0,n) follows the terrain, [n,2n) is the roof
            // height, [2n,3n) is at highestPoint, and [3n,4n) is the roof height again. For
            // example, with n=4 the ground band is 0-3 and the top band 4-7.
            vertices[i] = new Vector3(worldPosition.x, groundHeight, worldPosition.z);
            normals[i] = -Vector3.up;
            // The top uses highestPoint + height, so the roof is flat even on a slope while the
            // base follows the terrain.
            vertices[i + bottomVerticesCount] = new Vector3(worldPosition.x, highestPoint + height, worldPosition.z);
            normals[i + bottomVerticesCount] = Vector3.up;
            vertices[i + 2 * bottomVerticesCount] = new Vector3(worldPosition.x, highestPoint, worldPosition.z);
            normals[i + 2 * bottomVerticesCount] = -Vector3.forward;
            vertices[i + 3 * bottomVerticesCount] = new Vector3(worldPosition.x, highestPoint + height, worldPosition.z);
            normals[i + 3 * bottomVerticesCount] = Vector3.forward;
        }

        // Indices of vertices that make up the walls
        int index = 0;
        // Walls join consecutive points only. A closed outline repeats its first node at the end,
        // which is what closes the ring.
        for(int i = 0; i < bottomVerticesCount - 1; i++)
        {
            
            // Triangle 1
            triangles[index++] = i;
            // Quad i uses ground i and i+1 with top i+n and i+1+n. For example, with n=5 and i=0
            // this gives (0,5,1) and (1,5,6).
            triangles[index++] = i + bottomVerticesCount;
            triangles[index++] = i + 1;

            // Triangle 2
            triangles[index++] = i + 1;
            triangles[index++] = i + bottomVerticesCount;
            triangles[index++] = i + 1 + bottomVerticesCount;
        }
      
    }

    // Create the whole building
    private static Mesh GenerateBuildingMesh(Vector3[] unityCoordinates, float height, int bottomVerticesCount, Tile tile)
    {
        Mesh buildingMesh = new Mesh();
        buildingMesh.name = "BuildingMesh";

        Vector3[] vertices = new Vector3[bottomVerticesCount * 6 + 3];
        Vector3[] normals = new Vector3[bottomVerticesCount * 6 + 3];
        int[] triangles = new int[(bottomVerticesCount - 1) * 6 + 9];

        CreateBuildingVertAndTria(bottomVerticesCount, unityCoordinates, vertices, normals, triangles, height, tile);

        // Assign vertices, indices, and recalculate normals
        buildingMesh.vertices = vertices;
        // Unity checks indices against the current vertex count, so vertices must be assigned
        // first.
        buildingMesh.triangles = triangles;
        buildingMesh.normals = normals;
        // This overwrites the normals assigned just above.
        buildingMesh.RecalculateNormals();

        return buildingMesh;
    }

    // Create the roof mesh
    private static Mesh GenerateRoofMesh(int bottomVerticesCount, Vector3[] unityCoordinates, float height, Tile tile)
    {
        // Generate roof mesh
        Mesh roofMesh = new Mesh();
        roofMesh.name = "RoofMesh";

        // Removing the first element to ensure correct triangularization of the roof by setting half the footprint to below the buildings appears to have a weird graphical error that is hard to explain
        List<Vector3> updatedUnityCoordinates = unityCoordinates.ToList();
        // In a closed ring the last point repeats the first, so dropping index 0 leaves each
        // corner once for the roof.
        updatedUnityCoordinates.RemoveAt(0);
        unityCoordinates = updatedUnityCoordinates.ToArray();

        //Check to see if triangles are facing the wrong direction and reverse them using polygon class
        Polygon MainPolygon = new Polygon(unityCoordinates);
        if (Utilities.DetermineOrientation(MainPolygon, height) > 0)
            Array.Reverse(unityCoordinates);

        // Calculate triangles to make the roof
        roofMesh = CalculateRoofTriangles(MainPolygon, height, roofMesh, tile);


        return roofMesh;
    }

    // Combine the bottome and top mesh for the building
    private static CombineInstance[] CombineWallsAndRoof(Mesh buildingMesh, Mesh roofMesh)
    {
        // Combine walls and roof mesh
        CombineInstance[] combine = new CombineInstance[2];
        combine[0].mesh = buildingMesh;
        combine[0].transform = Matrix4x4.identity;
        combine[1].mesh = roofMesh;
        combine[1].transform = Matrix4x4.identity;

        return combine;
    }

    // Calculate the roof triangles
    private static Mesh CalculateRoofTriangles(Polygon MainPolygon, float height, Mesh roofMesh, Tile tile)
    {
        // Check if convex
        List<List<Vector2>> polygonData = ConcaveToConvex.SplitConcaveToConvex(MainPolygon.To2D().ToList());

        List<Mesh> meshList = new List<Mesh>();

        // The raycast ignores y, so this is the highest terrain under the footprint, the same
        // value the walls use. That keeps the roof on the wall tops.
        float highestPoint = Utilities.GetHighestPointInCoordinates(Polygon.To3D(MainPolygon.To2D(), height).ToArray(), tile);
                
        //For each polygon sector in the footprint (Generally speaking this is used to divide concave polygons into convex sectors so we can easily triangularize them)
        foreach (var convex in polygonData)
        {
            Vector3 centroid = PolygonUtils.CalculateCentroid(convex, height);

            List<Vector3> concaveVector3s = Polygon.To3D(convex.ToArray(), height);
            // The centroid goes in at index 0 as the hub of the triangle fan.
            concaveVector3s.Insert(0, centroid);


            Vector3[] concaveVertices3D = concaveVector3s.ToArray(); 

            //Apply highest point of the building to all points of the roof
            for (int i = 0; i < concaveVertices3D.Length; i++)
            {
                // The centroid is flattened along with the outline points, matching the top wall
                // band.
                concaveVertices3D[i].y = highestPoint + height;
            }

            // Change to list to allow easy insertion
            concaveVector3s = concaveVertices3D.ToList();

            // Triangle indices
            int[] triangles = new int[concaveVector3s.Count * 3]; // Number of triangles * 3 vertices per triangle

            int index = 0;
            Mesh ConcaveSectionMesh = new Mesh();

            // The fan gives triangles (0,i,i+1). For a square, Count is 5, giving (0,1,2), (0,2,3)
            // and (0,3,4).
            for (int i = 1; i < concaveVector3s.Count - 1; i++)
            {
                triangles[index++] = 0;
                triangles[index++] = i;
                triangles[index++] = i + 1;
            }

            // This closing triangle joins the last point back to the first through the centroid,
            // e.g. (1,0,4) for a square.
            triangles[index++] = 1;
            triangles[index++] = 0;
            triangles[index++] = concaveVector3s.Count - 1;

            ConcaveSectionMesh.vertices = concaveVector3s.ToArray();
            ConcaveSectionMesh.triangles = triangles;

            meshList.Add(ConcaveSectionMesh);
        }

        /*Combine meshes with correct order of operations. Order of operation is applied from bottom to top. Applies the triangluarization and recalculates normals beofre applying the mesh*/
        CombineInstance[] combine = new CombineInstance[meshList.Count];
        for (int u = 0; u < meshList.Count; u++)
        {
            meshList[u].RecalculateNormals();
            combine[u].mesh = meshList[u];
            combine[u].transform = Matrix4x4.identity;
        }
                
        //Apply to single roof mesh
        roofMesh.CombineMeshes(combine, true, false);
        roofMesh.RecalculateNormals();

        return roofMesh;
    }

}
