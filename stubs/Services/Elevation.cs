// Stands in for Open-Elevation's POST /api/v1/lookup: each height is interpolated bilinearly from
// the ESRI ASCII grid data/elevation.asc (values at cell centres, rows north to south), 0 outside it.
using System.Globalization;
using System.Text.Json;

/// <summary>
/// Load reads header name and value pairs until the first token that does not start with a letter,
/// then fills z with rows × cols values, row by row. Lookup calls At for each posted location. At
/// blends the four nearest cell centres, clamping at the grid's edges.
/// </summary>
sealed class ElevationGrid
{
    int cols, rows;
    double xll, yll, cell;
    double[,] z = new double[0, 0]; // [row from the north, column from the west]

    public static ElevationGrid Load(string path)
    {
        var tokens = File.ReadAllText(path).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var head = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        int k = 0;
        for (; char.IsLetter(tokens[k][0]); k += 2) head[tokens[k]] = double.Parse(tokens[k + 1], CultureInfo.InvariantCulture);
        var g = new ElevationGrid
        {
            cols = (int)head["ncols"], rows = (int)head["nrows"],
            xll = head["xllcorner"], yll = head["yllcorner"], cell = head["cellsize"],
        };
        g.z = new double[g.rows, g.cols];
        for (int r = 0; r < g.rows; r++)
            for (int c = 0; c < g.cols; c++)
                g.z[r, c] = double.Parse(tokens[k++], CultureInfo.InvariantCulture);
        return g;
    }

    public double At(double lat, double lon)
    {
        const double slack = 1e-9; // so the grid's own corners, like 14.56, count as inside
        if (lon < xll - slack || lon > xll + cols * cell + slack || lat < yll - slack || lat > yll + rows * cell + slack) return 0;
        // Fractional column and row between the outermost cell centres.
        double fx = Math.Clamp((lon - xll) / cell - 0.5, 0, cols - 1);
        double fy = Math.Clamp((yll + rows * cell - lat) / cell - 0.5, 0, rows - 1);
        int c0 = (int)fx, r0 = (int)fy, c1 = Math.Min(c0 + 1, cols - 1), r1 = Math.Min(r0 + 1, rows - 1);
        double tx = fx - c0, ty = fy - r0;
        double north = z[r0, c0] + (z[r0, c1] - z[r0, c0]) * tx;
        double south = z[r1, c0] + (z[r1, c1] - z[r1, c0]) * tx;
        return north + (south - north) * ty;
    }

    public async Task<IResult> Lookup(Stream body)
    {
        var results = new List<object>();
        try
        {
            using var doc = await JsonDocument.ParseAsync(body);
            foreach (var p in doc.RootElement.GetProperty("locations").EnumerateArray())
            {
                double lat = p.GetProperty("latitude").GetDouble(), lon = p.GetProperty("longitude").GetDouble();
                results.Add(new { latitude = lat, longitude = lon, elevation = At(lat, lon) });
            }
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            return Results.Text("Error: expected {\"locations\":[{\"latitude\":…,\"longitude\":…},…]}.", "text/plain", statusCode: 400);
        }
        return Results.Json(new { results });
    }
}
