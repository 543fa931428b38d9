/*
 * Draws the roads of each terrain tile once GenerateBuildings reports that tile's buildings are
 * done. Each tile gets an Overpass query for highway ways inside its bounding box, and
 * ProcessRoads turns the JSON into Road objects in the shared roads list. Each road's
 * latitude/longitude nodes are mapped into the tile's Unity extent, and nodes next to points
 * clamped onto the border are dropped. The points are then rotated about the tile centre, dropped
 * onto the terrain by raycast, and drawn as a LineRenderer whose colour and width follow the
 * highway type. After a one-second pause the tile's AcquiredRoads flag is set.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class GenerateRoads : MonoBehaviour
{
    /// <summary>
    /// Looked up in Start; its OnBuildingsGenerated event is the only trigger for AcquireRoads in
    /// this class.
    /// </summary>
    private GenerateBuildings generateBuildingsScript;
    /// <summary>
    /// ProcessRoads clears the list before it parses, so the drawing loop in AcquireRoads walks
    /// only the current tile's roads.
    /// </summary>
    public List<Road> roads = new List<Road>();

    // Start is called before the first frame update
    void Start()
    {
        // GetComponent searches only this GameObject, so GenerateBuildings must sit on the same
        // object as this script.
        generateBuildingsScript = GetComponent<GenerateBuildings>();
        // Each time the event fires for a tile, the whole fetch, parse and draw sequence below
        // runs for that tile.
        generateBuildingsScript.OnBuildingsGenerated += AcquireRoads;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Any exception from the request, the JSON parse or a dictionary lookup is caught and logged,
    /// and AcquiredRoads is then left as it was.
    /// </summary>
    private async Task AcquireRoads(Tile tile)
    {
        try
        {
            // URL of the OpenStreetMap Overpass API
            string overpassUrl = Environment.GetEnvironmentVariable("OVERPASS_URL") ?? "https://overpass-api.de/api/interpreter";

            //define query
            string query = $@"[out:json];
way[highway]({tile.BoundingBox});
out geom;";
            string jsonResponse = "";

            //make request to obtain data
            using (HttpClient client = new HttpClient())
            {
                // The query goes as the raw POST body; "out geom" makes Overpass put each way's
                // node coordinates inline in a "geometry" array, which ProcessRoads reads instead
                // of resolving node ids.
                HttpResponseMessage response = await client.PostAsync(overpassUrl, new StringContent(query));
                if (response.IsSuccessStatusCode)
                {
                    jsonResponse = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    Debug.Log($"Error: {response.StatusCode}");
                }
            }

            //define roads
            ProcessRoads(jsonResponse);

            // Roads are converted and drawn one after another, each conversion awaited before the
            // next road starts.
            foreach (var road in roads)
            {
                Vector3[] unityCoordinates = await ConvertRoadNodesToUnityCoordinates(road.Nodes, tile.RealWorldToUnityMapping, tile);

                // One LineRenderer GameObject is created per road, even when conversion returned
                // no points.
                GenerateAndApplyTexture(unityCoordinates, tile, road);
            }

            // The flag is raised only after a one-second pause following the last road.
            await Task.Delay(1000);

            tile.AcquiredRoads = true;
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }

    }

    /// <summary>
    /// Counts the road points whose x or z exactly equals a tile border value and reports the road
    /// as on the edge when two or more do. For example, points clamped to topLeft.x and to
    /// topLeft.z give a count of 2 and return true.
    /// </summary>
    private bool IsRoadOnEdge(Vector3[] unityCoordinates, Tile tile)
    {
        // The box is recomputed from every grid position of the tile on each call.
        BoundingBox boundingBox = CalculateBoundingBox(tile.positionsInDouble);

        // Calculate Unity coordinates for the corners of the bounding box
        Vector3 unityTopLeft = tile.RealWorldToUnityMapping[new PointD(boundingBox.MinX, boundingBox.MinY)];
        // The corner keys must match entries of RealWorldToUnityMapping exactly; a Dictionary
        // indexer throws KeyNotFoundException for a missing key.
        Vector3 unityTopRight = tile.RealWorldToUnityMapping[new PointD(boundingBox.MaxX, boundingBox.MinY)];
        Vector3 unityBottomLeft = tile.RealWorldToUnityMapping[new PointD(boundingBox.MinX, boundingBox.MaxY)];
        Vector3 unityBottomRight = tile.RealWorldToUnityMapping[new PointD(boundingBox.MaxX, boundingBox.MaxY)];

        // Check if any of the Unity coordinates lie on the edge of the bounding box

        int pointsOnEdge = 0;
        foreach (Vector3 coordinate in unityCoordinates)
        {

            if (IsCoordinateOnEdge(coordinate.x, coordinate.z, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight))
            {
                pointsOnEdge++;
            }
        }

        if (pointsOnEdge >= 2)
        {
            return true;
        }

        return false;
    }

    private bool IsCoordinateOnEdge(float unityX, float unityZ, Vector3 unityTopLeft, Vector3 unityTopRight, Vector3 unityBottomLeft, Vector3 unityBottomRight)
    {
        // Uses exact float equality against only the top corners' x values and the left corners' z
        // values, so it matches points that Mathf.Lerp has clamped to the border rather than
        // points merely near it.
        if (unityX == unityTopLeft.x || unityX == unityTopRight.x || unityZ == unityTopLeft.z || unityZ == unityBottomLeft.z)
        {
            return true;
        }

        return false;

    }

    public void GenerateAndApplyTexture(Vector3[] unityCoordinates, Tile tile, Road road)
    {
        // Create a new game object for the road
        GameObject line = new GameObject("Road");
        // A fresh Material is created for every road line.
        LineRenderer lr = line.AddComponent<LineRenderer>();
        lr.material = new Material(Shader.Find("Sprites/Default"));
        SetPathColorAndThickness(lr, road);

        // positionCount is set first so SetPositions copies every converted point.
        lr.positionCount = unityCoordinates.Length;
        lr.SetPositions(unityCoordinates);
        // Parenting to the tile's plane means Unity destroys the road line along with that plane.
        line.transform.SetParent(tile.Plane.transform);
        line.transform.localPosition = Vector3.zero;
        line.transform.localRotation = Quaternion.identity;
    }

    private void SetPathColorAndThickness(LineRenderer line, Road road)
    {
        // Widths are in world units. A highway value not listed here, or a null Type, leaves the
        // LineRenderer's default width and colour.
        switch (road.Type)
        {
            case "motorway":
            case "trunk":
            case "primary":
                line.startWidth = 10f;
                line.endWidth = 10f;
                line.startColor = Color.yellow;
                line.endColor = Color.yellow;

                break;

            case "secondary":
            case "tertiary":
            case "motorway_link":
            case "trunk_link":
            case "primary_link":
            case "secondary_link":
            case "tertiary_link":
            case "bus_guideway":
            case "road":
            case "residential":
            case "living_street":
            case "track":
            case "service":
                line.startWidth = 6f;
                line.endWidth = 6f;
                line.startColor = Color.white;
                line.endColor = Color.white;
                break;

            case "unclassified":
            case "pedestrian":
                line.startWidth = 6f;
                line.endWidth = 6f;
                line.startColor = Color.gray;
                line.endColor = Color.gray;
                break;

            case "footway":
            case "bridleway":
            case "steps":
            case "corridor":
            case "path":
                line.startWidth = 5f;
                line.endWidth = 5f;
                // Footway-class paths share one pale green, given as RGBA components from 0 to 1.
                line.startColor = new Color(0.78f, 0.87f, 0.54f, 1f);
                line.endColor = new Color(0.78f, 0.87f, 0.54f, 1f);
                break;

            case "raceway":
                line.startWidth = 6f;
                line.endWidth = 6f;
                line.startColor = Color.red;
                line.endColor = Color.red;
                break;

        }
    }

    private void ProcessRoads(string jsonResponse)
    {
        roads.Clear();
        // Malformed JSON makes JObject.Parse throw, and the exception is caught in AcquireRoads.
        JObject data = JObject.Parse(jsonResponse);
        // Extract roads from the JSON response
        foreach (var element in data["elements"])
        {
            // Only elements of type "way" become roads; other element types are skipped.
            if ((string)element["type"] == "way")
            {
                Road road = new Road();
                List<Node> nodes = new List<Node>();

                // Extract nodes that make up the road
                foreach (var node in element["geometry"])
                {
                    // Check if "lat" and "lon" properties exist and are not null
                    if (node["lat"] != null && node["lon"] != null &&
                        double.TryParse(node["lat"].ToString(), out double latitude) &&
                        double.TryParse(node["lon"].ToString(), out double longitude))
                    {
                        // A node with missing or unparsable coordinates is skipped and logged, so
                        // the line joins its neighbours straight across the gap.
                        Node n = new Node { Latitude = latitude, Longitude = longitude };
                        nodes.Add(n);
                    }
                    else
                    {
                        Debug.LogWarning("Invalid or missing latitude/longitude values for node: " + node);
                    }
                }

                road.Nodes = nodes;

                // Extract road type
                if (element["tags"] != null && element["tags"]["highway"] != null)
                {
                    // Type holds the raw highway tag value that SetPathColorAndThickness switches
                    // on.
                    road.Type = (string)element["tags"]["highway"];

                    // A way without a highway tag is discarded even though its nodes were parsed.
                    roads.Add(road);
                }
                else
                {
                    Debug.LogWarning("Element does not contain the 'highway' tag.");
                }

            }
        }
    }

    /// <summary>
    /// Maps each node into the tile's Unity extent, drops some points next to border-clamped
    /// neighbours, rotates the rest about the tile centre and sets each point's y to the terrain
    /// height. Empty input gives an empty array.
    /// </summary>
    private async Task<Vector3[]> ConvertRoadNodesToUnityCoordinates(List<Node> nodes, Dictionary<PointD, Vector3> realWorldToUnityMapping, Tile tile)
    {

        // Initialize a list to store valid Unity coordinates
        List<Vector3> unityCoordinatesList = new List<Vector3>();

        // Calculate the bounding box of the griven parts of the tile
        BoundingBox boundingBox = CalculateBoundingBox(tile.positionsInDouble);

        // Calculate Unity coordinates for the corners of the bounding box
        Vector3 unityTopLeft = tile.RealWorldToUnityMapping[new PointD(boundingBox.MinX, boundingBox.MinY)];
        Vector3 unityTopRight = tile.RealWorldToUnityMapping[new PointD(boundingBox.MaxX, boundingBox.MinY)];
        Vector3 unityBottomLeft = tile.RealWorldToUnityMapping[new PointD(boundingBox.MinX, boundingBox.MaxY)];
        Vector3 unityBottomRight = tile.RealWorldToUnityMapping[new PointD(boundingBox.MaxX, boundingBox.MaxY)];

        // Convert each node's coordinates to Unity coordinates
        for (int i = 0; i < nodes.Count; i++)
        {

            // Latitude is scaled against the box's X range and longitude against its Y range. With
            // MinX 50.00, MaxX 50.01 and latitude 50.0025, normalizedX is 0.25; between corner x
            // values 0 and 1000 that gives unityX 250.
            float normalizedX = (float)((nodes[i].Latitude - boundingBox.MinX) / (boundingBox.MaxX - boundingBox.MinX));
            float normalizedY = (float)((nodes[i].Longitude - boundingBox.MinY) / (boundingBox.MaxY - boundingBox.MinY));

            // Interpolate Unity coordinates within the intersection
            float unityX = Mathf.Lerp(unityTopLeft.x, unityTopRight.x, normalizedX);
            // Mathf.Lerp clamps t to 0..1, so a node outside the tile lands exactly on a border
            // value. A latitude of 50.02 in the box above gives t 2, clamped to 1, so unityX
            // becomes topRight.x.
            float unityZ = Mathf.Lerp(unityTopLeft.z, unityBottomLeft.z, normalizedY);
            float unityY = 0f;

            // The first node has no predecessor, so only its successor is checked.
            if (i == 0)
            {
                // The first point is kept unless the next point is clamped onto the border.
                if (IsFirstPointValid(nodes, i, boundingBox, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight))
                {
                    Vector3 coordinate = new Vector3(unityX, unityY, unityZ);
                    unityCoordinatesList.Add(coordinate);
                }

                continue;
            }

            // The last node has no successor, so only its predecessor is checked.
            if (i == nodes.Count - 1)
            {
                if (IsLastPointValid(nodes, i, boundingBox, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight))
                {
                    Vector3 coordinate = new Vector3(unityX, unityY, unityZ);
                    unityCoordinatesList.Add(coordinate);
                }

                continue;
            }

            // An interior point is dropped only when both of its neighbours are clamped onto the
            // border. It is still kept when just one neighbour is.
            if (IsPointValid(nodes, i, boundingBox, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight))
            {
                Vector3 coordinate = new Vector3(unityX, unityY, unityZ);
                unityCoordinatesList.Add(coordinate);
            }
        }

        Vector3[] unityCoordinates = unityCoordinatesList.ToArray();


        // Rotation must happen before the height lookup, because the raycast uses each point's
        // final x and z.
        RotateVerticesAroundCenter(unityCoordinates, tile.GetTileCenter(), -90);

        for (int i = 0; i < unityCoordinates.Length; i++)
        {
            // Heights are looked up one point at a time and replace the y of 0 set during
            // interpolation.
            unityCoordinates[i].y = await GetTerrainHeightAtPoint(unityCoordinates[i], tile);
        }

        return unityCoordinates;
    }

    private bool IsEdgeCoordinate(float unityX, float unityZ, Vector3 unityTopLeft, Vector3 unityTopRight, Vector3 unityBottomLeft, Vector3 unityBottomRight)
    {
        // Unlike IsCoordinateOnEdge, this compares x and z against all four corners.
        if (unityX == unityTopLeft.x || unityX == unityTopRight.x || unityX == unityBottomLeft.x ||
            unityX == unityBottomRight.x
            || unityZ == unityTopLeft.z || unityZ == unityBottomLeft.z || unityZ == unityTopRight.z ||
            unityZ == unityBottomRight.z)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Recomputes the neighbours' Unity positions with the same interpolation as the caller and
    /// reports the point valid unless both neighbours fall on a border value.
    /// </summary>
    private bool IsPointValid(List<Node> nodes, int i, BoundingBox boundingBox, Vector3 unityTopLeft, Vector3 unityTopRight,
        Vector3 unityBottomLeft, Vector3 unityBottomRight)
    {
        float normalizedXPrevious = (float)((nodes[i - 1].Latitude - boundingBox.MinX) / (boundingBox.MaxX - boundingBox.MinX));
        float normalizedYPrevious = (float)((nodes[i - 1].Longitude - boundingBox.MinY) / (boundingBox.MaxY - boundingBox.MinY));

        // Interpolate Unity coordinates within the intersection
        float unityXPrevious = Mathf.Lerp(unityTopLeft.x, unityTopRight.x, normalizedXPrevious);
        float unityZPrevious = Mathf.Lerp(unityTopLeft.z, unityBottomLeft.z, normalizedYPrevious);

        float normalizedXNext = (float)((nodes[i + 1].Latitude - boundingBox.MinX) / (boundingBox.MaxX - boundingBox.MinX));
        float normalizedYNext = (float)((nodes[i + 1].Longitude - boundingBox.MinY) / (boundingBox.MaxY - boundingBox.MinY));

        // Interpolate Unity coordinates within the intersection
        float unityXNext = Mathf.Lerp(unityTopLeft.x, unityTopRight.x, normalizedXNext);
        float unityZNext = Mathf.Lerp(unityTopLeft.z, unityBottomLeft.z, normalizedYNext);

        bool prevIsOnEdge = IsEdgeCoordinate(unityXPrevious, unityZPrevious, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight);
        bool nextIsOnEdge = IsEdgeCoordinate(unityXNext, unityZNext, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight);


        if (prevIsOnEdge && nextIsOnEdge)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Valid unless the following node maps onto a border value; i is expected to be 0.
    /// </summary>
    private bool IsFirstPointValid(List<Node> nodes, int i, BoundingBox boundingBox, Vector3 unityTopLeft, Vector3 unityTopRight,
        Vector3 unityBottomLeft, Vector3 unityBottomRight)
    {
        float normalizedXNext = (float)((nodes[i + 1].Latitude - boundingBox.MinX) / (boundingBox.MaxX - boundingBox.MinX));
        float normalizedYNext = (float)((nodes[i + 1].Longitude - boundingBox.MinY) / (boundingBox.MaxY - boundingBox.MinY));

        // Interpolate Unity coordinates within the intersection
        float unityXNext = Mathf.Lerp(unityTopLeft.x, unityTopRight.x, normalizedXNext);
        float unityZNext = Mathf.Lerp(unityTopLeft.z, unityBottomLeft.z, normalizedYNext);

        bool nextIsOnEdge = IsEdgeCoordinate(unityXNext, unityZNext, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight);

        if (nextIsOnEdge)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Valid unless the preceding node maps onto a border value; i is expected to be the last
    /// index.
    /// </summary>
    private bool IsLastPointValid(List<Node> nodes, int i, BoundingBox boundingBox, Vector3 unityTopLeft, Vector3 unityTopRight,
        Vector3 unityBottomLeft, Vector3 unityBottomRight)
    {
        float normalizedXPrevious = (float)((nodes[i - 1].Latitude - boundingBox.MinX) / (boundingBox.MaxX - boundingBox.MinX));
        float normalizedYPrevious = (float)((nodes[i - 1].Longitude - boundingBox.MinY) / (boundingBox.MaxY - boundingBox.MinY));

        // Interpolate Unity coordinates within the intersection
        float unityXPrevious = Mathf.Lerp(unityTopLeft.x, unityTopRight.x, normalizedXPrevious);
        float unityZPrevious = Mathf.Lerp(unityTopLeft.z, unityBottomLeft.z, normalizedYPrevious);

        bool prevIsOnEdge = IsEdgeCoordinate(unityXPrevious, unityZPrevious, unityTopLeft, unityTopRight, unityBottomLeft, unityBottomRight);

        if (prevIsOnEdge)
        {
            return false;
        }

        return true;
    }


    // Method to calculate the bounding box of a collection of points
    private BoundingBox CalculateBoundingBox(PointD[,] positionsInDouble)
    {
        // Minimums start at double.MaxValue and maximums at double.MinValue, the most negative
        // double, so the first point replaces all four. An empty array returns these starting
        // values unchanged.
        double minX = double.MaxValue;
        double minY = double.MaxValue;
        double maxX = double.MinValue;
        double maxY = double.MinValue;

        // foreach on a two-dimensional array visits every element in row-major order.
        foreach (var positionInDouble in positionsInDouble)
        {
            minX = Math.Min(minX, positionInDouble.X);
            minY = Math.Min(minY, positionInDouble.Y);
            maxX = Math.Max(maxX, positionInDouble.X);
            maxY = Math.Max(maxY, positionInDouble.Y);
        }

        return new BoundingBox(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Rotates about the Y axis only by shifting each point to the centre, rotating it, and
    /// shifting it back; y values are unchanged.
    /// </summary>
    private void RotateVerticesAroundCenter(Vector3[] vertices, Vector3 center, float angleDegrees)
    {
        // Calculate rotation quaternion
        Quaternion rotation = Quaternion.Euler(0f, angleDegrees, 0f);

        // Iterate through each vertex
        for (int i = 0; i < vertices.Length; i++)
        {
            // Translate vertex to center space
            vertices[i] -= center;

            // Rotate vertex around the center point
            vertices[i] = rotation * vertices[i];

            // Translate vertex back to world space
            vertices[i] += center;
        }
    }

    /// <summary>
    /// Casts down from y 9000 over 10000 units, reaching y −1000, and hits only colliders on the
    /// "Terrain" layer. A hit returns the surface height plus 5 so the line sits above the ground;
    /// a miss returns 0.
    /// </summary>
    private async Task<float> GetTerrainHeightAtPoint(Vector3 worldPosition, Tile tile)
    {
        // Adjust World Position
        worldPosition.y = 9000f;

        // Perform a raycast to determine the terrain height at the given point
        if (Physics.Raycast(worldPosition, Vector3.down, out RaycastHit hit, 10000f,
                LayerMask.GetMask("Terrain")))
        {
            // Return the y-coordinate of the terrain surface at the given point
            return hit.point.y + 5f;
        }

        // If the raycast doesn't hit anything, return a default height (e.g., 0)
        return 0f;
    }
}

// Define Road Class
public class Road
{
    // Nodes that make up the road
    public List<Node> Nodes { get; set; }

    // Road type
    public string Type { get; set; }
}

// Define Node Class
public class Node
{
    /// <summary>
    /// Compared against the tile box's X bounds in the conversion code, with Longitude compared
    /// against the Y bounds.
    /// </summary>
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
