/*
 * Checks that CreateDoublePositions lays the parsed elevations into a square array row by row in
 * their given order: four results become 2 by 2, with the first two forming row 0.
 */
using Xunit;

public class HeightMapTests
{
    [Fact]
    public void LaysTheParsedElevationsIntoASquareInTheOrderAsked()
    {
        JsonElevationParserService parser = new JsonElevationParserService(@"{""results"":[
            {""latitude"":1,""longitude"":1,""elevation"":10},{""latitude"":1,""longitude"":2,""elevation"":20.5},
            {""latitude"":1,""longitude"":3,""elevation"":30},{""latitude"":2,""longitude"":1,""elevation"":40}]}");
        HeightMap heightMap = new HeightMap();

        heightMap.CreateDoublePositions(parser);

        Assert.Equal(new float[,] { { 10, 20.5f }, { 30, 40 } }, heightMap.positions);
    }
}
