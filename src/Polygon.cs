/*
 * Converts building outlines between 3D points and the x–z plane and splits them into triangles
 * for meshing. Polygon keeps its arrays in static fields that every instance and To3D share, so
 * To2D projects whichever array was stored last. ConcaveToConvex clips ears from a vertex list.
 * PolygonUtils adds winding, vertex-average centroid and centroid-fan triangulation helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
public class Polygon
{
    public static Vector2[] TwoDcoordinates;
    public static Vector3[] ThreeDcoordinates;

    public Polygon (Vector3[] coordinates){
        ThreeDcoordinates = coordinates;
    }
    public Vector2[] To2D(){
        TwoDcoordinates = new Vector2[ThreeDcoordinates.Length];
        for(int i = 0; i < ThreeDcoordinates.Length; i++){
            // The 2D y takes the 3D z, and the height is dropped.
            TwoDcoordinates[i].x = ThreeDcoordinates[i].x;
            TwoDcoordinates[i].y = ThreeDcoordinates[i].z;
        }
        return TwoDcoordinates;
    }
    public static List<Vector3> To3D(Vector2[] points, float height){
        ThreeDcoordinates = new Vector3[points.Length];
        for(int i = 0; i < points.Length; i++){
            ThreeDcoordinates[i].x = points[i].x;
            ThreeDcoordinates[i].z = points[i].y;
            // Every point gets the same height.
            ThreeDcoordinates[i].y = height;
        }
        return ThreeDcoordinates.ToList();
    }
}

public class ConcaveToConvex
{
    public static List<List<Vector2>> SplitConcaveToConvex(List<Vector2> concavePolygon)
    {
        List<List<Vector2>> convexTriangles = new List<List<Vector2>>();

        // clippedEars counts the triangles cut so far, and convexAngles counts the candidate
        // corners tested across all searches.
        int clippedEars = 0;
        int convexAngles = 0;

        // Keep splitting until there are no more convex angles to split
        //(stavbo ki je sestavljena samo iz dveh tock)
        while (concavePolygon.Count >= 3)
        {
            // Find the first convex angle
            int earVertexIndex = FindEarVertex(concavePolygon, ref convexAngles);
            // If no ear is found before any clip, the input comes back as the only polygon; if one
            // runs out after some clips, the loop stops and the leftover vertices are not
            // returned.
            if (earVertexIndex == -1)
            {
                if (clippedEars == 0)
                {
                    List<List<Vector2>> convexPolygons = new List<List<Vector2>>();
                    convexPolygons.Add(concavePolygon);
                    return convexPolygons;
                }
                break;
            }

            // Split the polygon at the ear vertex
            Vector2 earVertex = concavePolygon[earVertexIndex];
            Vector2 previousVertex = concavePolygon[(earVertexIndex + concavePolygon.Count - 1) % concavePolygon.Count];
            Vector2 nextVertex = concavePolygon[(earVertexIndex + 1) % concavePolygon.Count];

            List<Vector2> triangle = new List<Vector2> { previousVertex, earVertex, nextVertex };

            convexTriangles.Add(triangle);
            // This shortens the caller's own list, which loses one vertex per triangle cut.
            concavePolygon.RemoveAt(earVertexIndex);

            clippedEars++;
        }
        // This is reached with zero candidates only when the input had fewer than three points,
        // because a first search that tests none already returned above.
        if (convexAngles == 0)
        {
            return null;
        }

        return convexTriangles;
    }
    private static int FindEarVertex(List<Vector2> polygon, ref int convexAngles)
    {
        int numVertices = polygon.Count;

        for (int i = 0; i < numVertices; i++)
        {
            Vector2 previousVertex = polygon[(i + numVertices - 1) % numVertices];
            Vector2 earVertex = polygon[i];
            Vector2 nextVertex = polygon[(i + 1) % numVertices];

            // Check if the angle is not convex (one of the building's nodes creates aconvex harbour like angle)
            if (!IsConvex(previousVertex, earVertex, nextVertex))
            {
                // A candidate corner has a cross product of zero or less. For the square
                // (0,0),(1,0),(1,1),(0,1), every corner gives +1, so no ear is found and the
                // square comes back whole; the same square listed in reverse order is cut into two
                // triangles.
                bool isEar = true;
                convexAngles++;

                for (int j = 0; j < numVertices; j++)
                {
                    // The triangle's own three corners are skipped.
                    if (j != (i - 1 + numVertices) % numVertices && j != i && j != (i + 1) % numVertices)
                    {
                        Vector2 testVertex = polygon[j];

                        if (IsPointInTriangle(testVertex, previousVertex, earVertex, nextVertex))
                        {
                            isEar = false;
                            break;
                        }
                    }
                }

                if (isEar)
                    return i;
            }
        }

        return -1; // Ear vertex not found
    }

    private static bool IsConvex(Vector2 a, Vector2 b, Vector2 c)
    {
        Vector2 ab = b - a;
        Vector2 bc = c - b;

        float crossProduct = ab.x * bc.y - ab.y * bc.x;

        //clockwise if < 0, anticlockwise if > 0, Linear if == 0
        return crossProduct > 0;
    }

    private static bool IsPointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        float denominator = (b.y - c.y) * (a.x - c.x) + (c.x - b.x) * (a.y - c.y);
        float alpha = ((b.y - c.y) * (p.x - c.x) + (c.x - b.x) * (p.y - c.y)) / denominator;
        float beta = ((c.y - a.y) * (p.x - c.x) + (a.x - c.x) * (p.y - c.y)) / denominator;
        float gamma = 1.0f - alpha - beta;

        // The bounds are inclusive, so a vertex lying on an edge or corner of the triangle also
        // blocks the ear.
        return (alpha >= 0 && alpha <= 1) && (beta >= 0 && beta <= 1) && (gamma >= 0 && gamma <= 1);
    }
}

public static class PolygonUtils
{   
    public static float CalculateOrientation(Vector2 referencePoint, Vector2[] points)
    {
        float orientation = 0;
        for (int i = 0; i < points.Length; i++)
        {
            Vector2 p1 = points[i];
            Vector2 p2 = points[(i + 1) % points.Length];

            // Summed cross products about any reference point give twice the signed area, which is
            // positive for counterclockwise order, for example 2 for the unit square listed
            // counterclockwise.
            float value = (p1.x - referencePoint.x) * (p2.y - referencePoint.y) - (p1.y - referencePoint.y) * (p2.x - referencePoint.x);
            orientation += value;
        }

        return orientation;
    }

    public static Vector3 CalculateCentroid(List<Vector2> polygon, float height)
    {
        float centroidX = 0f;
        float centroidZ = 0f;

        foreach (Vector2 point in polygon)
        {
            centroidX += point.x;
            centroidZ += point.y;
        }

        // This is the average of the vertices, not the area centroid, and an empty list gives NaN.
        centroidX /= polygon.Count;
        centroidZ /= polygon.Count;

        
        return new Vector3(centroidX, height ,centroidZ);

    }
    public static Vector2 CalculateCentroid(List<Vector3> polygon)
    {
        float centroidX = 0f;
        float centroidZ = 0f;

        foreach (Vector3 point in polygon)
        {
            centroidX += point.x;
            centroidZ += point.z;
        }

        centroidX /= polygon.Count;
        centroidZ /= polygon.Count;

        // The 3D x and z are returned as the 2D x and y.
        return new Vector2(centroidX ,centroidZ);

    }
    public static List<int> TriangulatePolygonWithCentroid(Vector2[] vertices, Vector2 centroid)
    {    
        List<int> triangleIndices = new List<int>();

        // The centroid is addressed as index vertices.Length, so the caller's vertex array must
        // have the centroid appended after the outline. For four vertices the triangles are
        // (0,1,4), (1,2,4), (2,3,4) and (3,0,4).
        int centroidIndex = vertices.Length;
        
        for (int i = 0; i < vertices.Length - 1; i++)
        {
            triangleIndices.Add(i);
            triangleIndices.Add(i + 1);
            triangleIndices.Add(centroidIndex);
        }
      
        // This closing triangle joins the last vertex back to the first.
        triangleIndices.Add(vertices.Length - 1);
        triangleIndices.Add(0);
        triangleIndices.Add(centroidIndex);

        return triangleIndices;
    }
}
