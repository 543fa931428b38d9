/*
 * Fetches and builds the buildings for each newly generated tile. Start subscribes
 * AcquireBuildings to OnTerrainGenerated. Each call then fetches JSON through
 * BuildingGenerationService, parses it, generates the buildings, marks the tile and raises
 * OnBuildingsGenerated.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

public class GenerateBuildings : MonoBehaviour
{
    private GenerateTerrain generateTerrainScript;
    public LayerMask terrainLayerMask;
    public event Func<Tile, Task> OnBuildingsGenerated;
    void Start()
    {
        generateTerrainScript = GetComponent<GenerateTerrain>();
        generateTerrainScript.OnTerrainGenerated += AcquireBuildings;
    }

    // Update is called once per frame
    void Update()
    {

    }
    public async Task AcquireBuildings(Tile tile)
    {
        try
        {
            string jsonResponse = await BuildingGenerationService.GetApiResponse(tile);
            Buildings buildings = new Buildings(jsonResponse);
            await BuildingGenerationService.DivideAndGenerateBuildings(buildings, tile);
            tile.AcquiredBuildings = true;
            // The handlers' task is not awaited, and any earlier exception is logged, which leaves
            // AcquiredBuildings false and the event unraised.
            OnBuildingsGenerated?.Invoke(tile);
            await Task.Delay(1000);
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }
    }
}
