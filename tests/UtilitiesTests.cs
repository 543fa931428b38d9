/*
 * Checks the order GetBuildingHeight uses: a height tag wins over levels, four levels alone give
 * 12, and no tags give 5.
 */
using Xunit;

public class UtilitiesTests
{
    [Fact]
    public void BuildingHeightComesFromHeightThenLevelsThenDefault()
    {
        BuildingData both = new BuildingData();
        both.tags.height = 12.5;
        both.tags.levels = 4;
        BuildingData levels = new BuildingData();
        levels.tags.levels = 4;

        Assert.Equal(12.5f, Utilities.GetBuildingHeight(both));
        Assert.Equal(12f, Utilities.GetBuildingHeight(levels));
        Assert.Equal(5f, Utilities.GetBuildingHeight(new BuildingData()));
    }
}
