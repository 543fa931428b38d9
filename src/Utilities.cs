using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using System.Linq;

/// <summary>
/// Static helpers for terrain sampling, geo-to-Unity mapping, heights and rotation.
/// </summary>
public class Utilities
{
    // This method returns the height of the terrain for the building
    public async static Task<float> GetTerrainHeightAtPoint(Vector3 worldPosition, Tile tile)
    {
        // The ray starts at y 9000 and runs 10000 units down the Terrain layer, so hits between
        // -1000 and 9000 count. The input y is ignored.
        worldPosition.y = 9000;

        // Cast a ray from the world position downwards to detect the terrain
        RaycastHit hit;
        if (Physics.Raycast(worldPosition, Vector3.down, out hit, 10000, LayerMask.GetMask("Terrain")))
        {
            // Return terrain height
            return hit.point.y ;
        }

        // A miss yields 0. The method contains no await, so its task is already complete and
        // callers' .Result returns at once.
        return 0f;
    }

    // This method takes 2D coordinates and creates a bounding box
    public static BoundingBox CalculateBoundingBox(PointD[,] positionsInDouble)
    {
        // Starting at the extremes lets the first point set all four bounds.
        double left = double.MaxValue;
        double bottom = double.MaxValue;
        double right = double.MinValue;
        double top = double.MinValue;

        // Loop through all the 2d coordinates
        foreach (var point in positionsInDouble)
        {
            left = Math.Min(left, point.X);
            bottom = Math.Min(bottom, point.Y);
            right = Math.Max(right, point.X);
            top = Math.Max(top, point.Y);
        }

        return new BoundingBox(left, bottom, right, top);
    }

    // Method to convert the defined footprint of the building based on the 2D coordinates of the tile footprint, to unity coordinates
    public async static Task<Vector3[]> ConvertFootprintToUnityCoordinates(PointD[] footprint, Dictionary<PointD, Vector3> realWorldToUnityMapping, Tile tile)
    {
        Vector3 unityTopLeft;
        Vector3 unityTopRight;
        Vector3 unityBottomLeft;
        Vector3 unityBottomRight;

        // Check the 2D coordinate has a matching unity coordinate
        if (!realWorldToUnityMapping.TryGetValue(tile.positionsInDouble[0, 0], out unityTopLeft) ||
        !realWorldToUnityMapping.TryGetValue(tile.positionsInDouble[0, tile.positionsInDouble.GetLength(1) - 1], out unityTopRight) ||
        !realWorldToUnityMapping.TryGetValue(tile.positionsInDouble[tile.positionsInDouble.GetLength(0) - 1, 0], out unityBottomLeft) ||
        !realWorldToUnityMapping.TryGetValue(tile.positionsInDouble[tile.positionsInDouble.GetLength(0) - 1, tile.positionsInDouble.GetLength(1) - 1], out unityBottomRight))
        {
            // Handle case where corresponding Unity coordinates are not found
            return null;
        }

        var boundingBox = CalculateBoundingBox(tile.positionsInDouble);
        // Convert footprint coordinates to Unity coordinates
        Vector3[] unityCoordinates = new Vector3[footprint.Length];
        for (int i = 0; i < footprint.Length; i++)
        {
            // Normalize coordinates within the bounding box  
            float normalizedX = (float)((footprint[i].X - boundingBox.MinX) / (boundingBox.MaxX - boundingBox.MinX));
            float normalizedY = (float)((footprint[i].Y - boundingBox.MinY) / (boundingBox.MaxY - boundingBox.MinY));

            // Map footprint coordinates to Unity coordinates using linear interpolation
            float unityX = Mathf.Lerp(unityTopLeft.x, unityTopRight.x, normalizedX);
            float unityZ = Mathf.Lerp(unityTopLeft.z, unityBottomLeft.z, normalizedY);
            float unityY = 0.0f; // Assuming the footprint is on the ground

            unityCoordinates[i] = new Vector3(unityX, unityY, unityZ);
        }

        return unityCoordinates;

    }
    
    // This method determines the building height based on the building tags, if building height does not exist, then build levels is used, if both do not exist then a default height is used
    public static float GetBuildingHeight(BuildingData building)
    {
        if (building.tags.height != null)
        {
            return (float)building.tags.height;
        }
        else if (building.tags.levels != null)
        {
            // Each level counts as 3 units, so 4 levels give 12. With no tags the height is 5.
            return (float)(3 * building.tags.levels);
        }
        else
        {
            return 5f;
        }
    }
    
    // Method to calculate the footprint center 
    public static Vector3 CalculateFootprintCenter(Vector3[] unityCoordinates, float height)
    {
        Vector3 center = Vector3.zero;
        foreach (var vertex in unityCoordinates)
        {
            center.x += vertex.x;
            center.z += vertex.z;
           
        }
        // An empty array gives NaN components.
        center /= unityCoordinates.Length;
        center.y = height;
        return center;
    }

    // Method to rotate the footprint around the center, to ensure correct drawing order
    public static void RotateVerticesAroundCenter(ref Vector3[] vertices, Vector3 center, float angleDegrees)
    {
        Quaternion rotation = Quaternion.Euler(0, angleDegrees, 0);

        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] -= center;
            vertices[i] = rotation * vertices[i];
            vertices[i] += center;
        }
    }

    // Method to determine the orientation to allow for triangles to be applied in the correct winding order
    public static float DetermineOrientation(Polygon MainPolygon, float height)
    {
        Vector3 centroid = PolygonUtils.CalculateCentroid(MainPolygon.To2D().ToList(), height);

        Vector2 arbitrary = new Vector2(centroid.x, centroid.z);

        return PolygonUtils.CalculateOrientation(arbitrary, MainPolygon.To2D());
    }

    // Method to determine what is the hoghest point in the unity coordinates
    public static float GetHighestPointInCoordinates(Vector3[] unityCoordinates, Tile tile)
    {
        // Starting at 0 means terrain below zero never lowers the result.
        float highestPoint = 0;
        foreach(Vector3 worldPosition in unityCoordinates)
        {
            highestPoint = Math.Max(highestPoint, Utilities.GetTerrainHeightAtPoint(worldPosition, tile).Result);    
        }
        
        return highestPoint;
    }

    // Method to enable rotation around the center point with a given angle
    public static Vector3[] RotateVerticesAroundPoint(Vector3[] vertices, Vector3 point, Vector3 axis, float angle)
    {
        
        // This is Rodrigues' rotation, and axis must be unit length. For example, -90 degrees
        // about up maps an offset of (1,0,0) to (0,0,1).
        float radians = angle * Mathf.Deg2Rad;
        float cosTheta = Mathf.Cos(radians);
        float sinTheta = Mathf.Sin(radians);

        Vector3[] rotatedVerticesUnity = new Vector3[vertices.Length];

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 translatedVertex = vertices[i] - point;

            Vector3 rotatedVertex = translatedVertex * cosTheta +
                                    Vector3.Cross(axis, translatedVertex) * sinTheta +
                                    axis * Vector3.Dot(axis, translatedVertex) * (1 - cosTheta);

            rotatedVerticesUnity[i] = rotatedVertex + point;
        }

        return rotatedVerticesUnity;
    }
}
