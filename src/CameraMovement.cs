/*
 * Flies the camera over the generated terrain and asks the terrain generator for a new tile set
 * when the camera moves onto an edge tile of a set. Every 0.5 s a coroutine raycasts down onto the
 * Terrain layer and finds the Tile whose plane was hit. If the set lying that way does not exist
 * yet, it computes that set's index and geographic centre and calls GenerateTerrainWithAPI with
 * the existing neighbouring sets. Update handles WASD, Space/Ctrl and middle-mouse look, and
 * SetBasePosition places the camera over Tiles[4] after OnAllGenerated. Tiles is read as
 * consecutive blocks of nine per set, with the fifth tile of each block as its centre.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    /// <summary>
    /// World units per second, used for both horizontal and vertical motion.
    /// </summary>
    private float moveSpeed = 1500f;
    private float rotationSpeedX = 10f;
    private float rotationSpeedY = 10f;
    private GenerateTerrain terrainScript;
    private List<Tile> Tiles;
    public LayerMask terrainLayerMask;
    /// <summary>
    /// Set once SetBasePosition finds ground; ResetPosition clears it so the next OnAllGenerated
    /// places the camera again.
    /// </summary>
    private bool IsBasePositionSet = false;
    private BackMenuButtonPanel backMenuScript;

    void Start()
    {
        backMenuScript = GetComponent<BackMenuButtonPanel>();
        terrainScript = GetComponent<GenerateTerrain>();
        // terrainScript is assigned first because StartCoroutine runs the coroutine's first step
        // at once.
        StartCoroutine(DynamicallyGenerate());
        terrainScript.OnAllGenerated += SetBasePosition;
        backMenuScript.OnReset += ResetPosition;
        // Tiles refers to the list that terrainScript.Tiles held at Start, so tiles the generator
        // adds to that list are seen here.
        Tiles = terrainScript.Tiles;
    }

    void Update()
    {
        HandleMovement();
        HandleRotation();
    }
    public void ResetPosition()
    {
        IsBasePositionSet = false;
    }
    IEnumerator DynamicallyGenerate()
    {
        while (true)
        {
            GetTilePositionAndDynamicallyGenerate();
            yield return new WaitForSeconds(0.5f);
        }
    }
    private void AdjustCameraHeight()
    {
        Ray ray = new Ray(transform.position, Vector3.down);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Terrain")))
        {
            // Puts the camera 2000 units above the terrain directly below it; nothing changes if
            // the ray misses.
            float newHeight = hit.point.y + 2000f;

            transform.position = new Vector3(transform.position.x, newHeight, transform.position.z);
        }
    }

    private void GetTilePositionAndDynamicallyGenerate()
    {
        // Skipped while a set is being generated. CalculateIndexAndCoords and the Generate button's
        // start clear canGenerate before each request, so only one request is made at a time.
        if (terrainScript.canGenerate)
        {
            // Cast a ray straight down from the camera's position
            Ray ray = new Ray(transform.position, Vector3.down);

            // Declare a variable to store raycast hit information
            RaycastHit hit;

            // Perform the raycast with a given maximum distance and a specified layer mask
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Terrain")))
            {
                // Every tile is checked against the hit collider, and only the tile whose Plane
                // was hit goes on to the direction check.
                GameObject hitObject = hit.collider.gameObject;
                foreach (Tile Tile in terrainScript.Tiles)
                {
                    if (hitObject == Tile.Plane)
                    {
                        string direction = DetermineDirection(Tile, terrainScript.Tiles);
                        // Offsets and bearings per direction: left subtracts (4,1) and heads 270,
                        // right subtracts (-2,1) and heads 90, top subtracts (1,4) and heads 180,
                        // and down subtracts (1,-2) and heads 0.
                        if (direction == "left")
                        {
                            CalculateIndexAndCoords(4, 1, 270, Tile, direction);
                        }
                        if (direction == "right")
                        {
                            CalculateIndexAndCoords(-2, 1, 90, Tile, direction);
                        }
                        if (direction == "top")
                        {
                            CalculateIndexAndCoords(1, 4, 180, Tile, direction);
                        }
                        if (direction == "down")
                        {
                            CalculateIndexAndCoords(1, -2, 0, Tile, direction);
                        }
                    }
                }
            }
        }
    }

    private void CalculateIndexAndCoords(double x, double y, double bearing, Tile Tile, string direction)
    {
        // With a set middle of (10,10) and "left", newindex is (6,9); ReturnTileNeighbors adds
        // (1,1), so the new set's middle is (7,10), three tiles along X from the current one.
        PointD newindex = new PointD(Tile.middleIndexOfTileSet.X - x, Tile.middleIndexOfTileSet.Y - y);
        // If the index already exists, that set has been generated and nothing is requested.
        if (DoesIndexExist(terrainScript.Tiles, newindex))
        {
        }
        else{
            Tile middleTile = GetMiddleTile(terrainScript.Tiles, Tile);
            // The starting point is positionsInDouble[5,5] of the current set's middle tile,
            // passed to MovePoint with X as latitude and Y as longitude.
            PointD middleTileCenter = middleTile.positionsInDouble[5, 5]; 
            (double newLat, double newLong) = GeoUtils.MovePoint(middleTileCenter.X, middleTileCenter.Y, bearing, Tile);
            // canGenerate is cleared before the request, so the polling coroutine makes no further
            // requests until the generator sets it again.
            terrainScript.canGenerate = false;
            // Item1 and Item2 are parallel lists that hold the block array and direction name of
            // each existing neighbour, in the same order.
            System.Tuple<List<PointD[,]>, List<string>> Neighbors = ReturnTileNeighbors(Tiles, newindex);
            terrainScript.GenerateTerrainWithAPI((float)newLat, (float)newLong, newindex, Neighbors.Item1, Neighbors.Item2);
        }
    }

    private string DetermineDirection(Tile Tile, List<Tile> Tiles)
    {
        // Only tiles in the same row or column as the set's middle get a direction, while the
        // centre and the four corners give "none". A Y greater than the middle's gives "down" and
        // a smaller one gives "top".
        if (!IsCenterTile(Tile, Tiles))
        {
            if (Tile.indexOfTile.X < Tile.middleIndexOfTileSet.X && Tile.indexOfTile.Y == Tile.middleIndexOfTileSet.Y)
            {
                return "left";
            }
            else if (Tile.indexOfTile.X > Tile.middleIndexOfTileSet.X && Tile.indexOfTile.Y == Tile.middleIndexOfTileSet.Y)
            {
                return "right";
            }
            else if (Tile.indexOfTile.X == Tile.middleIndexOfTileSet.X && Tile.indexOfTile.Y > Tile.middleIndexOfTileSet.Y)
            {
                return "down";
            }
            else if (Tile.indexOfTile.X == Tile.middleIndexOfTileSet.X && Tile.indexOfTile.Y < Tile.middleIndexOfTileSet.Y)
            {
                return "top";
            }
        }
        return "none";
    }

    private bool IsCenterTile(Tile Tile, List<Tile> Tiles)
    {
        int tileSetIndex = 0;
        // The search covers only Tiles.Count / 9 whole blocks, so tiles beyond the last full block
        // are never checked, and a tile that is not found falls back to block 0.
        int tilesSetLength = Tiles.Count / 9;
        for (int j = 0; j < tilesSetLength; j++)
        {
            for (int i = j * 9; i < j * 9 + 9; i++)
            {
                if (Tile.indexOfTile == Tiles[i].indexOfTile)
                {
                    // If an index occurs in more than one block, the last matching block wins.
                    tileSetIndex = j;
                }
            }
        }

        // The fifth tile of a block is its centre.
        if(Tile.indexOfTile == Tiles[tileSetIndex * 9 + 4].indexOfTile){
            return true;
        }
        else return false;
    }
    bool DoesIndexExist(List<Tile> Tiles, PointD index)
    {
        foreach (Tile Tile in Tiles)
        {
            if (Tile.indexOfTile == index)
            {
                return true;
            }
        }
        return false;
    }
    private Tile GetMiddleTile(List<Tile> Tiles, Tile Tile)
    {
        int tileSetIndex = 0;
        int setlength = Tiles.Count / 9;
        for (int j = 0; j < setlength; j++)
        {
            for (int i = j * 9; i < j * 9 + 9; i++)
            {
                if (Tile.indexOfTile == Tiles[i].indexOfTile)
                {
                    tileSetIndex = j;
                }
            }
        }
        // Uses the same block search as IsCenterTile and returns that block's fifth tile.
        return Tiles[tileSetIndex * 9 + 4];
    }

    private Tile GetTileByIndex(List<Tile> Tiles, PointD index)
    {
        foreach (Tile Tile in Tiles)
        {
            if (Tile.indexOfTile == index)
            {
                return Tile;
            }
        }
        // Returns null when no tile has this index; ReturnTileNeighbors calls it only after
        // DoesIndexExist.
        return null;
    }

    private System.Tuple<List<PointD[,]>, List<string>> ReturnTileNeighbors(List<Tile> Tiles, PointD startingPoint)
    {
        // Each probe is one less in X and Y than the middle of an adjacent set three tiles away,
        // which matches how newindex sits relative to its own middle. For a new middle of (7,10),
        // "left" probes (9,9), the start of the set whose middle is (10,10).
        PointD newMiddleTile = new PointD(startingPoint.X + 1, startingPoint.Y + 1);
        PointD rightmiddleTile = new PointD(newMiddleTile.X - 4, newMiddleTile.Y - 1);
        PointD leftmiddleTile = new PointD(newMiddleTile.X + 2, newMiddleTile.Y - 1);
        PointD topTile = new PointD(newMiddleTile.X - 1, newMiddleTile.Y + 2);
        PointD downTile = new PointD(newMiddleTile.X - 1, newMiddleTile.Y - 4);
        List<PointD[,]> positions = new List<PointD[,]>();
        List<string> neighborDirections = new List<string>();
        if (DoesIndexExist(Tiles, rightmiddleTile))
        {
            Tile rightNeighbor = GetTileByIndex(Tiles, rightmiddleTile);
            neighborDirections.Add("right");
            positions.Add(rightNeighbor.bigBlockArray);

        }
        if (DoesIndexExist(Tiles, leftmiddleTile))
        {
            Tile leftmiddleNeighbor = GetTileByIndex(Tiles, leftmiddleTile);
            neighborDirections.Add("left");
            positions.Add(leftmiddleNeighbor.bigBlockArray);
        }
        if (DoesIndexExist(Tiles, downTile))
        {
            Tile downNeighbor = GetTileByIndex(Tiles, downTile);
            neighborDirections.Add("down");
            positions.Add(downNeighbor.bigBlockArray);
        }
        if (DoesIndexExist(Tiles, topTile))
        {
            Tile topNeighbor = GetTileByIndex(Tiles, topTile);
            neighborDirections.Add("top");
            positions.Add(topNeighbor.bigBlockArray);
        }

        return System.Tuple.Create(positions, neighborDirections);
    }

    private void HandleMovement()
    {
        try
        {
            // Movement stays off until at least one full set of nine tiles exists.
            if (Tiles.Count >= 9)
            {
                Vector3 moveDirection = Vector3.zero;
                Vector3 jumpDir = Vector3.zero;

                // W wins over S, and A over D, when both keys of a pair are held.
                if (Input.GetKey(KeyCode.W))
                {
                    moveDirection += transform.forward;
                }
                else if (Input.GetKey(KeyCode.S))
                {
                    moveDirection -= transform.forward;
                }

                if (Input.GetKey(KeyCode.A))
                {
                    moveDirection -= transform.right;
                }
                else if (Input.GetKey(KeyCode.D))
                {
                    moveDirection += transform.right;
                }

                if (moveDirection != Vector3.zero)
                {
                    moveDirection.Normalize();
                }



                float height = 0f;

                if (Input.GetKey(KeyCode.Space))
                {
                    height = 1f;
                }
                else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    height = -1f;
                }

                jumpDir = Vector3.up * height;

                if (jumpDir != Vector3.zero)
                {
                    // The horizontal and vertical parts are normalised separately, so moving
                    // diagonally while climbing covers about 1.41 times moveSpeed per second.
                    jumpDir.Normalize();
                }

                moveDirection *= moveSpeed * Time.deltaTime;
                jumpDir *= moveSpeed * Time.deltaTime;

                transform.Translate(moveDirection + jumpDir, Space.World);
            }  
        }
        catch { }
    }
    public void SetBasePosition(){
        // Once a base position has been found, later OnAllGenerated events leave the camera where
        // it is until ResetPosition runs.
        if(IsBasePositionSet){
        }else{
        // x and z are Tiles[4]'s plane position plus half of its renderer's bounds size on each
        // axis, and the ray origin below reuses them at height 9000.
        Vector3 startingPosition = new Vector3(Tiles[4].Plane.transform.position.x + (Tiles[4].Plane.GetComponent<Renderer>().bounds.size.x/2), 4000f, Tiles[4].Plane.transform.position.z + (Tiles[4].Plane.GetComponent<Renderer>().bounds.size.z / 2));
        transform.position = startingPosition;

        Vector3 rayOrigin = new Vector3((transform.position.x), 9000, (transform.position.z));

        // Perform a raycast from above the current position straight down
        Ray ray = new Ray(rayOrigin, Vector3.down);
        RaycastHit hit;
        float maxDistance = 10000f; // Set a maximum distance for the raycast
        Debug.DrawRay(ray.origin, ray.direction * maxDistance, Color.red, 1f);
        // This ray has no layer mask, so any collider within 10000 units below height 9000 counts
        // as ground.
        if (Physics.Raycast(ray, out hit, maxDistance))
        {
            // Set the starting position above the hit location
            float terrainHeight = hit.point.y + 1000f;
            Vector3 newStartingPosition = new Vector3(Tiles[4].Plane.transform.position.x + (Tiles[4].Plane.GetComponent<Renderer>().bounds.size.x/2), terrainHeight, Tiles[4].Plane.transform.position.z + (Tiles[4].Plane.GetComponent<Renderer>().bounds.size.z / 2));
            transform.position = newStartingPosition;

            // Adjust the rotation to look towards the center of the terrain
            transform.rotation = Quaternion.Euler(75f, 0f, 0f);
            IsBasePositionSet = true;
        }
        else
        {
            // Handle the case when the raycast doesn't hit anything
            Debug.Log("Raycast didn't hit anything. Setting default position.");
            // Set a default starting position and rotation
            Vector3 defaultStartingPosition = new Vector3(Tiles[4].Plane.transform.position.x + (Tiles[4].Plane.GetComponent<Renderer>().bounds.size.x/2), 1000f, Tiles[4].Plane.transform.position.z + (Tiles[4].Plane.GetComponent<Renderer>().bounds.size.z / 2));
            // On a miss the camera goes to height 1000 at a 45-degree pitch and IsBasePositionSet
            // stays false, so the next OnAllGenerated tries again.
            transform.position = defaultStartingPosition;
            transform.rotation = Quaternion.Euler(45f, 0f, 0f);
        }
        }
    }
    private void HandleRotation()
    {
        if (Input.GetMouseButton(2))
        {
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");

            float sensitivityX = 2f;
            float sensitivityY = 2f;

            Vector3 currentRotation = transform.rotation.eulerAngles;
            // Mouse movement is scaled by 2 on each axis, and moving the mouse up lowers the pitch
            // angle, which tilts the view upward.
            float newRotationY = currentRotation.y + mouseX * sensitivityX;
            // eulerAngles gives 0..360, so a pitch above the horizon is taken back below 0 first.
            float newRotationX = (currentRotation.x > 180f ? currentRotation.x - 360f : currentRotation.x) - mouseY * sensitivityY;

            const float maxRotationX = 90f;

            // Pitch is clamped to ±90 degrees, so the view cannot tip past straight up or straight
            // down.
            if (newRotationX < -maxRotationX)
            {
                newRotationX = -maxRotationX;
            }
            else if (newRotationX > maxRotationX)
            {
                newRotationX = maxRotationX;
            }

            transform.rotation = Quaternion.Euler(newRotationX, newRotationY, currentRotation.z);
        }
    }
}
