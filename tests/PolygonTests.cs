/*
 * Checks that SplitConcaveToConvex clips ear triangles off a clockwise outline: a six-corner L
 * gives four triangles. A counter-clockwise outline comes back whole, and fewer than three points
 * give null.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PolygonTests
{
    [Fact]
    public void ClipsAConcaveOutlineIntoTriangles()
    {
        // An L-shaped outline, clockwise
        List<Vector2> outline = new List<Vector2>
        {
            new Vector2(0, 0), new Vector2(0, 2), new Vector2(1, 2), new Vector2(1, 1), new Vector2(2, 1), new Vector2(2, 0)
        };

        List<List<Vector2>> triangles = ConcaveToConvex.SplitConcaveToConvex(outline);

        // A simple polygon of n corners clips into n - 2 triangles, so six corners give four.
        Assert.Equal(4, triangles.Count);
        Assert.All(triangles, triangle => Assert.Equal(3, triangle.Count));
    }

    [Fact]
    public void KeepsAnOutlineWithoutEarCandidatesWholeAndGivesNullUnderThreePoints()
    {
        // Counter-clockwise, so no corner is an ear candidate
        List<Vector2> square = new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };

        List<List<Vector2>> pieces = ConcaveToConvex.SplitConcaveToConvex(square);

        // Same means the very list passed in is returned as the only piece.
        Assert.Same(square, Assert.Single(pieces));
        Assert.Null(ConcaveToConvex.SplitConcaveToConvex(new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0) }));
    }
}
