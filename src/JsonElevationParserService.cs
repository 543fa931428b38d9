using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads an Open-Elevation answer {"results":[{"latitude","longitude","elevation"},…]} into its
/// elevations, in the order the points were asked for.
/// </summary>
public class JsonElevationParserService
{
    public List<float> elevations = new List<float>();

    public JsonElevationParserService(string jsonResponse)
    {
        JObject json = JObject.Parse(jsonResponse);

        foreach (var result in json["results"])
        {
            elevations.Add((float)result["elevation"]);
        }
    }
}
