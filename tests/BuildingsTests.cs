/*
 * Checks how Buildings reads an Overpass-style JSON answer. Untagged ways and nodes are left out.
 * A kept way carries its node ids and its building tag, with height and levels read as numbers. A
 * dotted height must read the same whatever the current culture is.
 */
using System.Globalization;
using System.Linq;
using Xunit;

public class BuildingsTests
{
    [Fact]
    public void KeepsTaggedWaysWithTheirHeightLevelsAndNodeIds()
    {
        Buildings buildings = new Buildings(@"{""elements"":[
            {""type"":""node"",""id"":1,""lat"":46.05,""lon"":14.5},
            {""type"":""way"",""id"":10,""nodes"":[1,2,3,1]},
            {""type"":""way"",""id"":11,""nodes"":[1,2,3,1],""tags"":{""building"":""yes"",""height"":""12.5""}},
            {""type"":""way"",""id"":12,""nodes"":[4,5,6,4],""tags"":{""building"":""house"",""building:levels"":""4""}}
        ]}");

        // Way 10 has no tags and the first element is a node, so only 11 and 12 remain, in input
        // order.
        Assert.Equal(new[] { 11, 12 }, buildings.buildingDataList.Select(b => b.iD));
        BuildingData tall = buildings.buildingDataList[0];
        Assert.Equal(12.5, tall.tags.height);
        Assert.Null(tall.tags.levels);
        // Node ids come back as strings, and the repeated first node that closes the ring is kept.
        Assert.Equal(new[] { "1", "2", "3", "1" }, tall.nodes);
        BuildingData house = buildings.buildingDataList[1];
        Assert.Null(house.tags.height);
        Assert.Equal(4, house.tags.levels);
        Assert.Equal("house", house.tags.isBuilding);
    }

    [Fact]
    public void ReadsADottedHeightTheSameUnderACommaCulture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so a culture-bound parse of "12.5" would not give
        // 12.5; the finally restores the culture so later tests are unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Buildings buildings = new Buildings(@"{""elements"":[{""type"":""way"",""id"":11,""nodes"":[1,2,3,1],""tags"":{""height"":""12.5""}}]}");
            Assert.Equal(12.5, buildings.buildingDataList[0].tags.height);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
