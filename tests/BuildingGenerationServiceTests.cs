/*
 * Checks that DivideBuildings cuts a building list into consecutive batches of at most a hundred,
 * keeping input order: 250 entries give 100, 100 and 50.
 */
using System.Linq;
using Xunit;

public class BuildingGenerationServiceTests
{
    [Fact]
    public void DividesBuildingsIntoConsecutiveBatchesOfAHundred()
    {
        // An empty elements array gives an empty list, which the test then fills by hand with ids
        // 0 to 249.
        Buildings buildings = new Buildings(@"{""elements"":[]}");
        buildings.buildingDataList.AddRange(Enumerable.Range(0, 250).Select(i => new BuildingData { iD = i }));

        var batches = BuildingGenerationService.DivideBuildings(buildings);

        Assert.Equal(new[] { 100, 100, 50 }, batches.Select(b => b.Length));
        Assert.Equal(Enumerable.Range(0, 250), batches.SelectMany(b => b).Select(b => b.iD));
    }
}
