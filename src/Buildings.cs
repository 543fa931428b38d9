/*
 * Holds a bounding box type and turns a JSON response that lists map elements into BuildingData
 * records. The Buildings constructor walks the "elements" array and keeps each "way" that carries
 * tags. For each one it copies the id, the building, building:ruian:type and building:levels tags,
 * a numeric height and the node ids into one BuildingData. buildingFootPrint is left unset here.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;


public class BoundingBox
{
    public double MaxX { get; set; }
    public double MaxY { get; set; }
    public double MinX { get; set; }
    public double MinY { get; set; }

    /// <summary>
    /// Parameters come in min-then-max order, which differs from the order of the property
    /// declarations.
    /// </summary>
    public BoundingBox(double _minX, double _minY, double _maxX, double _maxY)
    {
        MaxX = _maxX;
        MaxY = _maxY;
        MinX = _minX;
        MinY = _minY;
    }
}

public class Buildings
{
    public List<BuildingData> buildingDataList = new List<BuildingData>();

    public Buildings(string jsonResponse)
    {
        JObject json = JObject.Parse(jsonResponse);
        // A response without "elements" gives null here, and the foreach below then throws.
        var elements = json["elements"];

        foreach (var element in elements)
        {
            string type = (string)element["type"];
            if (type == "way")
            {
                // The id is cast to int, so an id outside int range makes the cast throw.
                int id = (int)element["id"];
                // Ways without tags are skipped, as is every element whose type is not "way".
                if (element["tags"] != null)
                {
                    BuildingData buildingData = new BuildingData();

                    JObject tags = (JObject)element["tags"];

                    string isBuilding = (string)tags["building"];
                    string ruianType = (string)tags["building:ruian:type"];
                    double? levels = (double?)tags["building:levels"];
                    if (tags.ContainsKey("height")){
                        string height = tags["height"].ToString();
                        // Parsed with a dot as the decimal separator under any culture. Text with
                        // units or another decimal separator fails, and height stays null.
                        if(double.TryParse(height, NumberStyles.Float, CultureInfo.InvariantCulture, out double result)){
                            buildingData.tags.height = result;
                        }
                    }


                    List<string> nodes = new List<string>();
                    // Node ids are kept as strings, in the order the way lists them.
                    foreach (var node in element["nodes"])
                    {
                        nodes.Add(node.ToString());
                    }
                    buildingData.iD = id;
                    buildingData.tags.isBuilding = isBuilding;
                    buildingData.tags.levels = levels;
                    buildingData.tags.ruiantype = ruianType;
                    buildingData.nodes = nodes.ToArray();
                    buildingDataList.Add(buildingData);
                }
            }

        }
    }
}

public class BuildingData
{
    public int iD { get; set; }
    public BuildingFootPrint buildingFootPrint { get; set; }
    public string[] nodes { get; set; }
    /// <summary>
    /// tags is created along with each BuildingData, so the constructor can set its properties
    /// without a null check.
    /// </summary>
    public Tags tags = new Tags();
}
public class BuildingFootPrint {
    public List<PointD> footprint { get; set; }
}

public class Tags
{
    public string isBuilding { get; set; }
    public double? levels { get; set; }
    //ni nujno da je enako tip stavbe
    public string ruiantype { get; set; }
    public double? height { get; set; }
}
