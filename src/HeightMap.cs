using System;

/// <summary>
/// The heights of a whole tile set as a square array, in the order they were asked for.
/// </summary>
public class HeightMap
{
    public float[,] positions;

    // positions[i, j] = elevations[i·side + j], the foreach order of the block that was sent
    public void CreateDoublePositions(JsonElevationParserService parser)
    {
        int side = (int)Math.Round(Math.Sqrt(parser.elevations.Count));
        positions = new float[side, side];

        for (int i = 0; i < side; i++)
        {
            for (int j = 0; j < side; j++)
            {
                positions[i, j] = parser.elevations[i * side + j];
            }
        }
    }
}
