/*
 * Checks the grid arithmetic of ElevationArray. It finds the tile centres of a set around a typed
 * point and the 11 by 11 grid of points in each tile. It combines nine grids into a 33 by 33 block
 * and splits heights back per tile. It also copies an outer edge of one block onto the facing edge
 * of the next.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ElevationArrayTests
{
    [Fact]
    public void PlacesTheTypedPointAtTheMiddleOfTheSetAndOfItsTile()
    {
        PointD[,] centres = ElevationArray.CalculatePositions(new PositionOnMap(46.05, 14.5), 0.01, 3, 3);
        Assert.Equal(new PointD(46.05, 14.5), centres[1, 1]);
        // First index 0, one below the middle, gives latitude one step higher; second index 2, one
        // above, gives longitude one step lower.
        Assert.Equal(new PointD(46.05 + 0.01, 14.5 - 0.01), centres[0, 2]);

        PointD[,] grid = new ElevationArray(new PositionOnMap(46.05, 14.5)).positions;
        Assert.Equal(11, grid.GetLength(0));
        Assert.Equal(11, grid.GetLength(1));
        Assert.Equal(new PointD(46.05, 14.5), grid[5, 5]);
        // In a tile grid the second index moves latitude and the first moves longitude, both
        // upward, 0.001 per step from [5,5]: [2,7] is 46.052, 14.497.
        Assert.Equal(new PointD(46.05 + (7 - 5) * 0.001, 14.5 + (2 - 5) * 0.001), grid[2, 7]);
    }

    [Fact]
    public void SplitGivesEachTileBackWhatCombinePutInTheBlock()
    {
        List<PointD[,]> tiles = Enumerable.Range(0, 9)
            .Select(k => new ElevationArray(new PositionOnMap(k, -k)).positions).ToList();

        PointD[,] block = ElevationArray.CombineArrays(tiles);
        Assert.Equal(33, block.GetLength(0));
        // Tile 5 sits at block offset (11, 22), the second block down its first index and the
        // third along its second.
        Assert.Equal(tiles[5][3, 4], block[1 * 11 + 3, 2 * 11 + 4]);

        float[,] heights = new float[33, 33];
        for (int x = 0; x < 33; x++)
            for (int y = 0; y < 33; y++)
                heights[x, y] = (float)(block[x, y].X * 1000 + block[x, y].Y);
        List<float[,]> split = ElevationArray.SplitArray(heights);

        Assert.Equal(9, split.Count);
        for (int k = 0; k < 9; k++)
            for (int i = 0; i < 11; i++)
                for (int j = 0; j < 11; j++)
                    Assert.Equal((float)(tiles[k][i, j].X * 1000 + tiles[k][i, j].Y), split[k][i, j]);
    }

    [Fact]
    public void ANeighboursEdgeLandsOnTheFacingEdgeOfTheNewBlock()
    {
        PointD[,] old = new PointD[33, 33];
        for (int x = 0; x < 33; x++)
            for (int y = 0; y < 33; y++)
                old[x, y] = new PointD(x, y);

        foreach (string direction in new[] { "right", "left", "down", "top" })
        {
            PointD[,] fresh = new PointD[33, 33];
            // Each direction takes the old block's edge that faces the new block and must write it
            // onto the opposite edge: right moves first index 32 to 0, down moves second index 32
            // to 0.
            ElevationArray.UpdateOriginalArray(fresh, ElevationArray.ExtractFurthestElements(old, direction), direction);

            for (int n = 0; n < 33; n++)
            {
                switch (direction)
                {
                    case "right": Assert.Equal(old[32, n], fresh[0, n]); break;
                    case "left": Assert.Equal(old[0, n], fresh[32, n]); break;
                    case "down": Assert.Equal(old[n, 32], fresh[n, 0]); break;
                    case "top": Assert.Equal(old[n, 0], fresh[n, 32]); break;
                }
            }
        }
    }
}
