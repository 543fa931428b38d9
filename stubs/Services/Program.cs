// Stands in for the web services the scripts call, as one minimal-API program on the address
// --urls gives: the Overpass interpreter (this file), Open-Elevation (Elevation.cs) and Mapbox
// static images (StaticImage.cs). Every answer is computed from the files in data/, no network.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
string data = Path.Combine(AppContext.BaseDirectory, "data");
var overpass = Overpass.Load(Path.Combine(data, "osm.json"));
var elevation = ElevationGrid.Load(Path.Combine(data, "elevation.asc"));

app.MapPost("/api/interpreter", async (HttpRequest request) =>
{
    using var reader = new StreamReader(request.Body);
    return overpass.Answer(await reader.ReadToEndAsync());
});
app.MapPost("/api/v1/lookup", (HttpRequest request) => elevation.Lookup(request.Body));
app.MapGet("/styles/v1/{user}/{style}/static/{bbox}/{size}", (string size) => StaticImage.Answer(size));
app.Run();

/// <summary>The Overpass interpreter, for the three query forms the scripts send, over data/osm.json.</summary>
sealed class Overpass
{
    record Node(long Id, double Lat, double Lon, Dictionary<string, string>? Tags);
    record Way(long Id, long[] Nodes, Dictionary<string, string> Tags);

    readonly Dictionary<long, Node> nodes = new();
    readonly List<Way> ways = new();

    // Matched after Normalize, so whitespace is already gone except between words.
    const string Box = @"\(([^,()]+),([^,()]+),([^,()]+),([^,()]+)\)";
    static readonly Regex WaysThenNodes = new($@"^\[out:json\];\(way\[(['""]?)([\w:]+)\1\]{Box};\);out body;>;out skel qt;$");
    static readonly Regex NodesById = new(@"^\[out:json\];node\(id:(\d+(?:,\d+)*)\);out body;$");
    static readonly Regex WaysWithGeometry = new($@"^\[out:json\];way\[(['""]?)([\w:]+)\1\]{Box};out geom;$");

    public static Overpass Load(string path)
    {
        var o = new Overpass();
        using var doc = JsonDocument.Parse(File.ReadAllText(path));
        foreach (var e in doc.RootElement.GetProperty("elements").EnumerateArray())
        {
            long id = e.GetProperty("id").GetInt64();
            var tags = e.TryGetProperty("tags", out var t) ? t.Deserialize<Dictionary<string, string>>() : null;
            if (e.GetProperty("type").GetString() == "node")
                o.nodes[id] = new Node(id, e.GetProperty("lat").GetDouble(), e.GetProperty("lon").GetDouble(), tags);
            else if (e.GetProperty("type").GetString() == "way")
                o.ways.Add(new Way(id, e.GetProperty("nodes").EnumerateArray().Select(n => n.GetInt64()).ToArray(), tags ?? new()));
        }
        return o;
    }

    public IResult Answer(string query)
    {
        // Runs of whitespace become one space, then spaces next to punctuation go.
        string q = Regex.Replace(Regex.Replace(query, @"\s+", " ").Trim(), @" ?([^\w. ]) ?", "$1");

        var m = NodesById.Match(q);
        if (m.Success)
        {
            var ids = m.Groups[1].Value.Split(',').Select(s => long.TryParse(s, out long id) ? id : -1);
            return Elements(ids.Where(nodes.ContainsKey).Distinct().Order().Select(id => NodeJson(nodes[id], withTags: true)));
        }

        bool geometry = false;
        // The real interpreter answers any Overpass QL query. Here, anything other than these
        // forms, and the node-by-id form above, gets a 400 reply.
        if (!(m = WaysThenNodes.Match(q)).Success && !(geometry = (m = WaysWithGeometry.Match(q)).Success))
            return Results.Text("Error: this stand-in answers only the scripts' three Overpass queries.", "text/plain", statusCode: 400);

        var box = new double[4]; // south, west, north, east
        for (int i = 0; i < 4; i++)
            if (!double.TryParse(m.Groups[3 + i].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out box[i]))
                return Results.Text($"Error: bad bounding box number \"{m.Groups[3 + i].Value}\".", "text/plain", statusCode: 400);

        string key = m.Groups[2].Value;
        bool Inside(long id) => nodes.TryGetValue(id, out var n) && n.Lat >= box[0] && n.Lat <= box[2] && n.Lon >= box[1] && n.Lon <= box[3];
        var found = ways.Where(w => w.Tags.ContainsKey(key) && w.Nodes.Any(Inside)).ToList();

        if (geometry)
            return Elements(found.Select(w => (object)new
            {
                type = "way", id = w.Id, nodes = w.Nodes, tags = w.Tags,
                geometry = w.Nodes.Where(nodes.ContainsKey).Select(id => new { lat = nodes[id].Lat, lon = nodes[id].Lon }),
            }));

        var wayNodes = found.SelectMany(w => w.Nodes).Distinct().Where(nodes.ContainsKey).Select(id => NodeJson(nodes[id], withTags: false));
        return Elements(found.Select(w => (object)new { type = "way", id = w.Id, nodes = w.Nodes, tags = w.Tags }).Concat(wayNodes));
    }

    static object NodeJson(Node n, bool withTags) => withTags && n.Tags != null
        ? new { type = "node", id = n.Id, lat = n.Lat, lon = n.Lon, tags = n.Tags }
        : new { type = "node", id = n.Id, lat = n.Lat, lon = n.Lon };

    /// <summary>
    /// Real Overpass JSON replies also carry version, generator and osm3s fields before elements.
    /// Here the reply holds only elements.
    /// </summary>
    static IResult Elements(IEnumerable<object> elements) => Results.Json(new { elements = elements.ToList() });
}
