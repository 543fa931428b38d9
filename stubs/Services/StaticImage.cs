// Stands in for Mapbox's static images API, GET /styles/v1/{user}/{style}/static/{bbox}/{width}x{height}:
// a PNG of the asked size in one flat colour (no map is rendered; bbox and access_token are ignored).
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

static class StaticImage
{
    static readonly byte[] Colour = { 0xE8, 0xE4, 0xD8 };
    static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        return c;
    }).ToArray();

    public static IResult Answer(string size)
    {
        var m = Regex.Match(size, @"^(\d{1,4})x(\d{1,4})$");
        int width = m.Success ? int.Parse(m.Groups[1].Value) : 0, height = m.Success ? int.Parse(m.Groups[2].Value) : 0;
        if (width is < 1 or > 1280 || height is < 1 or > 1280)
            return Results.Text("Error: the size must be {width}x{height}, each 1 to 1280.", "text/plain", statusCode: 400);
        return Results.File(Png(width, height), "image/png");
    }

    static byte[] Png(int width, int height)
    {
        int stride = 1 + 3 * width; // filter byte 0, then RGB
        var raw = new byte[stride * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                Colour.CopyTo(raw, y * stride + 1 + 3 * x);
        var idat = new MemoryStream();
        using (var zlib = new ZLibStream(idat, CompressionLevel.Optimal, leaveOpen: true)) zlib.Write(raw);

        var ihdr = new byte[13]; // width, height, bit depth 8, colour type 2 (RGB), deflate, no filter, no interlace
        BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
        ihdr[8] = 8;
        ihdr[9] = 2;

        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        var chunk = new byte[12 + data.Length]; // length, type, data, CRC of type and data
        BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
        data.CopyTo(chunk, 8);
        BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), Crc32(chunk.AsSpan(4, 4 + data.Length)));
        png.Write(chunk);
    }

    static uint Crc32(ReadOnlySpan<byte> bytes)
    {
        uint c = 0xFFFFFFFF;
        foreach (byte b in bytes) c = CrcTable[(c ^ b) & 0xFF] ^ (c >> 8);
        return c ^ 0xFFFFFFFF;
    }
}
