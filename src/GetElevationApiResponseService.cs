/*
 * Sends one JSON body, {"locations":[{"latitude","longitude"},…]}, with X as the latitude and Y as
 * the longitude of each point. It goes to the address in OPEN_ELEVATION_URL, or to the public
 * endpoint if that variable isn't set, and the raw response text is returned. A non-success status
 * is logged and gives the string "error" instead of throwing, and JObject.Parse would not accept
 * that string as JSON.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// Asks Open-Elevation for the heights of a block of points, sent in its foreach order.
/// </summary>
public class GetElevationApiResponseService
{
    public async Task<string> GetOpenElevationResponse(PointD[,] positions)
    {
        string openElevationUrl = Environment.GetEnvironmentVariable("OPEN_ELEVATION_URL") ?? "https://api.open-elevation.com/api/v1/lookup";

        JArray locations = new JArray();
        foreach (PointD position in positions)
        {
            locations.Add(new JObject { ["latitude"] = position.X, ["longitude"] = position.Y });
        }
        string body = new JObject { ["locations"] = locations }.ToString();

        using (HttpClient client = new HttpClient())
        {
            HttpResponseMessage response = await client.PostAsync(openElevationUrl, new StringContent(body, Encoding.UTF8, "application/json"));

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }

            UnityEngine.Debug.Log($"Error: {response.StatusCode}");
        }

        return "error";
    }
}
