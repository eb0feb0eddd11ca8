/*
 * Keeps a 3×3 block of dotted background tiles centred on the camera's cell, moving tiles that
 * fall out of range to the cells that come into range instead of creating new ones. Start creates
 * the nine tiles under a container parented to the player and subscribes to the player's zoom
 * event; Update maps the camera position to a cell each frame and relocates stale tiles; OnZoom
 * shows or hides them all; OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using Camera = UnityEngine.Camera;

public class DottedBackground : MonoBehaviour
{
    private static readonly Vector2Int[] cellsOffsets =
    {
        new(-1, 1), new(0, 1), new(1, 1), // top row
        new(-1, 0), new(0, 0), new(1, 0), // middle row
        new(-1, -1), new(0, -1), new(1, -1) // bottom row
    };

    [SerializeField] private Vector3 boxSize;
    [SerializeField] private Transform dottedBackgroundPrefab;

    private Transform camera;
    /// <summary>
    /// Holds exactly nine entries after Start, since Update removes one key for each key it adds.
    /// </summary>
    private Dictionary<Vector2Int, Transform> activeCells; // Cells we should display

    // Store these as fields so we don't have to allocate them (and gargabe collect) every frame
    private List<Vector2Int> cellsThatNeedToBeActive;
    private Queue<Vector2Int> cellsToBeRecycled;
    private Vector2Int prevPlayerCell;

    [SerializeField] private float thresholdCameraSize;
    private Transform parent;

    private void Start()
    {
        camera = Camera.main.transform;

        activeCells = new Dictionary<Vector2Int, Transform>();

        parent = new GameObject("Dotted background").transform;
        // Update places relocated tiles through localPosition, so their positions are relative to
        // this container.
        parent.parent = Player.Instance.transform;

        // Instantiate the 9 dotted background boxes around player for the first time
        for (var i = 0; i < 9; i++)
        {
            var dottedBackgroundBox = Instantiate(dottedBackgroundPrefab,
                CellToWorld(cellsOffsets[i]), Quaternion.identity);
            dottedBackgroundBox.parent = parent;
            
            activeCells.Add(cellsOffsets[i], dottedBackgroundBox);
            activeCells[cellsOffsets[i]].GetComponentInChildren<SpriteRenderer>().color = Palette.deskItem;
        }

        cellsThatNeedToBeActive = new List<Vector2Int>();
        cellsToBeRecycled = new Queue<Vector2Int>();
        
        Player.Instance.cameraZoomEvent.AddListener(OnZoom);
    }

    private void Update()
    {
        cellsThatNeedToBeActive.Clear();
        // WorldToCell rounds to the nearest cell: with a box width of 10, a camera at x = 14 is in
        // cell 1 and at x = 16 in cell 2.
        var playerCell = WorldToCell(camera.position);
        for (var i = 0; i < 9; i++)
        {
            cellsThatNeedToBeActive.Add(playerCell + cellsOffsets[i]);
        }

        // Recycle any cell that was not supposed to be active
        cellsToBeRecycled.Clear();
        foreach (var cell in activeCells.Keys)
        {
            if (!cellsThatNeedToBeActive.Contains(cell)) 
            {
                cellsToBeRecycled.Enqueue(cell);
            }
        }

        // Move recycled object to new active cell location
        foreach (var newCell in cellsThatNeedToBeActive)
        {
            if (!activeCells.ContainsKey(newCell))
            {
                // The number of stale cells always equals the number of missing ones, since both
                // sets hold nine distinct cells, so Dequeue never runs on an empty queue.
                var oldCell = cellsToBeRecycled.Dequeue();
                var box = activeCells[oldCell];
                
                activeCells.Remove(oldCell);
                box.localPosition = CellToWorld(newCell);
                activeCells.Add(newCell, box);
            }
        }
    }

    private Vector2Int WorldToCell(Vector2 worldPosition)
    {
        var x = Mathf.RoundToInt(worldPosition.x / boxSize.x);
        var y = Mathf.RoundToInt(worldPosition.y / boxSize.y);
        return new Vector2Int(x, y);
    }

    private Vector3 CellToWorld(Vector2 cellPosition)
    {
        // x and y scale the cell index by the box size; z is set to minus half the box depth.
        return new Vector3(cellPosition.x * boxSize.x, cellPosition.y * boxSize.y, -boxSize.z / 2);
    }

    public void OnDestroy()
    {
        Player.Instance.cameraZoomEvent.RemoveListener(OnZoom);
    }

    // Turn off/on the dotted background based on zoom level
    public void OnZoom(float screenWidth, float screenHeight)
    {
        // Tiles stay visible while either screen dimension is below the threshold; zooming out
        // until both exceed it hides every tile, though Update keeps relocating them.
        var shouldBeOn = screenHeight < thresholdCameraSize || screenWidth < thresholdCameraSize;
        foreach (var dottedBackground in activeCells)
        {
            dottedBackground.Value.gameObject.SetActive(shouldBeOn);
        }
    }
}
