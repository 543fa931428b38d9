using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The 11×11 grid of points of one tile, 0.001° apart, and the helpers that join the nine grids of
/// a tile set into one block and cut it back. Index [i, j] walks longitude with i and latitude
/// with j, so [5, 5] is the tile's centre.
/// </summary>
public class ElevationArray
{
    private const int PointsPerSide = 11;
    private const double Step = 0.001;

    public PointD[,] positions;

    public ElevationArray(PositionOnMap centre)
    {
        positions = new PointD[PointsPerSide, PointsPerSide];
        int half = PointsPerSide / 2;

        for (int i = 0; i < PointsPerSide; i++)
        {
            for (int j = 0; j < PointsPerSide; j++)
            {
                positions[i, j] = new PointD(centre.Latitude + (j - half) * Step, centre.Longitude + (i - half) * Step);
            }
        }
    }

    // "lat,lon|lat,lon|…" in the foreach order of positions
    public string CoordinatesArrayIntoString()
    {
        return string.Join("|", positions.Cast<PointD>().Select(p =>
            p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// The centres of a rows × columns set around first: [a, b] lies (a − rows / 2) steps east and
    /// (b − columns / 2) steps north of it, so for 3 × 3 the first point is the middle [1, 1].
    /// </summary>
    public static PointD[,] CalculatePositions(PositionOnMap first, double step, int rows, int columns)
    {
        PointD[,] centres = new PointD[rows, columns];

        for (int a = 0; a < rows; a++)
        {
            for (int b = 0; b < columns; b++)
            {
                centres[a, b] = new PointD(first.Latitude + (b - columns / 2) * step, first.Longitude + (a - rows / 2) * step);
            }
        }

        return centres;
    }

    // Puts list item k = a·n + b at block[a·side + i, b·side + j], n tiles to a side
    public static PointD[,] CombineArrays(List<PointD[,]> arrays)
    {
        int tilesPerSide = (int)System.Math.Round(System.Math.Sqrt(arrays.Count));
        int side = arrays[0].GetLength(0);
        PointD[,] block = new PointD[tilesPerSide * side, tilesPerSide * side];

        for (int k = 0; k < arrays.Count; k++)
        {
            int a = k / tilesPerSide;
            int b = k % tilesPerSide;
            for (int i = 0; i < side; i++)
            {
                for (int j = 0; j < side; j++)
                {
                    block[a * side + i, b * side + j] = arrays[k][i, j];
                }
            }
        }

        return block;
    }

    // The reverse of CombineArrays for a block of heights of a 3 × 3 set
    public static List<float[,]> SplitArray(float[,] heights)
    {
        const int tilesPerSide = 3;
        int side = heights.GetLength(0) / tilesPerSide;
        List<float[,]> tiles = new List<float[,]>();

        for (int a = 0; a < tilesPerSide; a++)
        {
            for (int b = 0; b < tilesPerSide; b++)
            {
                float[,] tile = new float[side, side];
                for (int i = 0; i < side; i++)
                {
                    for (int j = 0; j < side; j++)
                    {
                        tile[i, j] = heights[a * side + i, b * side + j];
                    }
                }
                tiles.Add(tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// The block's edge on the given side: "right" the last column of i, "left" the first, "down"
    /// the last of j and "top" the first.
    /// </summary>
    public static PointD[] ExtractFurthestElements(PointD[,] block, string direction)
    {
        int last = block.GetLength(0) - 1;
        PointD[] elements = new PointD[block.GetLength(0)];

        for (int n = 0; n < elements.Length; n++)
        {
            switch (direction)
            {
                case "right": elements[n] = block[last, n]; break;
                case "left": elements[n] = block[0, n]; break;
                case "down": elements[n] = block[n, last]; break;
                case "top": elements[n] = block[n, 0]; break;
            }
        }

        return elements;
    }

    /// <summary>
    /// Writes a neighbour's edge onto the facing edge of the new block, so both ask for the
    /// elevations of the same ground: "right" goes to the first column of i, "left" to the last,
    /// "down" to the first of j and "top" to the last.
    /// </summary>
    public static void UpdateOriginalArray(PointD[,] block, PointD[] elements, string direction)
    {
        int last = block.GetLength(0) - 1;

        for (int n = 0; n < elements.Length; n++)
        {
            switch (direction)
            {
                case "right": block[0, n] = elements[n]; break;
                case "left": block[last, n] = elements[n]; break;
                case "down": block[n, 0] = elements[n]; break;
                case "top": block[n, last] = elements[n]; break;
            }
        }
    }
}
