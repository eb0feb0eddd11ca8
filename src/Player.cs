/*
 * Runs the desk editor's per-frame input and owns the desk's nodes, folders and links, keeping
 * them in dictionaries and a list keyed by their ids. Awake sets up a cached camera, a cursor and
 * three object pools that reset items on release so they can be reused. Load rebuilds a desk from
 * SaveManager data, and Unload returns everything to the pools; Unload must run before another
 * desk is loaded. Update turns mouse and keyboard input into camera pan and zoom, selection,
 * dragging, folder rescale and creation, and node and link creation. Only one drag, creation or
 * rescale runs at a time, and NothingIsDraggedCreatedRescaled blocks new ones while one is in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;
using UnityEngine.Serialization;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Set by Awake to the first Player that wakes; a later instance destroys its own GameObject.
    /// </summary>
    private static Player instance;

    public static Player Instance
    {
        get
        {
            return instance;
        }
    }

    [SerializeField]
    public Transform deskTransform;

    private Camera camera;

    [Header("Prefabs")]
    [SerializeField]
    private Node nodePrefab;

    [SerializeField]
    private Link linkPrefab;

    [SerializeField]
    private Cursor cursorPrefab;

    [SerializeField]
    private Folder folderPrefab;

    [Header("Lateral camera movement")]
    private Vector3 prevMousePosition;

    [SerializeField]
    private float keyboardInputCameraSpeed;

    [SerializeField]
    private float verticalScreenHeightPercent;

    [SerializeField]
    private float screenEdgeMovementSpeed;

    [Header("Camera zoom")]
    [SerializeField]
    private float zoomScrollSpeed;

    [SerializeField]
    private float minOrthographicSize;

    [SerializeField]
    private float maxOrthographicSize;

    [SerializeField]
    private float doubleClickTimeWindow;
    private float doubleClickDeadline;

    [SerializeField]
    private float singleClickTimeWindow;
    private float LMBsingleClickDeadline;
    private float RMBsingleClickDeadline;
    private Link linkCreated;
    private Cursor cursor;
    private Folder folderCreated;
    private Folder folderRescaled;
    private Vector2 rescaledFolderSize;
    private Vector2 rescaledFolderPosition;
    private Vector2 rescaledFolderVertexOffset;
    private bool topEdge;
    private bool bottomEdge;
    private bool leftEdge;
    private bool rightEdge;
    private float minHeight;
    private float minWidth;
    private Rect rescaledFolderBoundingRect;

    private bool continuousLMB;
    private bool continuousRMB;
    private Vector2Int startHoldMouseGridPosition;
    private bool folderCreationIntended; // mouse has moved at all during mouse being held down at a tile
    /// <summary>
    /// Created in Load, not at declaration, so Update relies on Load having run before it reads or
    /// changes the selection.
    /// </summary>
    private HashSet<DeskItem> selectedItems;
    private Node prevNodeWithLinks;
    /// <summary>
    /// Invoked with the visible world width and height by UpdateFoldersLOD, and only while nothing
    /// is dragged, created or rescaled.
    /// </summary>
    public UnityEvent<float, float> cameraZoomEvent;
    /// <summary>
    /// Keyed by folder id; Load resolves parent and child ids through this and nodesDict, and Add
    /// throws on a duplicate id.
    /// </summary>
    public Dictionary<string, Folder> foldersDict { get; private set; } = new Dictionary<string, Folder>();

    public Dictionary<string, Node> nodesDict { get; private set; } = new Dictionary<string, Node>();

    public List<Link> linksList { get; set; } = new List<Link>();

    /// <summary>
    /// True only when none of the four in-progress slots holds an item; a new drag, rescale or
    /// creation starts only then, and level-of-detail updates wait until it is true again.
    /// </summary>
    private bool NothingIsDraggedCreatedRescaled
    {
        get
        {
            return folderRescaled == null && folderCreated == null && itemDragged == null && linkCreated == null;
        }
    }

    [SerializeField]
    private float doubleClickOrthographicSize;

    [SerializeField]
    private ZoomController zoomController;
    /// <summary>
    /// Item under the pointer when the left button went down; it becomes itemDragged only once the
    /// button has been held longer than singleClickTimeWindow.
    /// </summary>
    private DeskItem deskItemBuffer;
    /// <summary>
    /// World position of that press; the pickup uses it rather than the pointer's later position,
    /// so the grab offset matches where the user pressed.
    /// </summary>
    private Vector2 mousePosBuffer;

    /// <summary>
    /// Closed folders opened because a drag passed over them; all are closed and the list is
    /// cleared when the drag ends.
    /// </summary>
    private List<Folder> openedFolders = new List<Folder>();

    private void Awake()
    {
        // A second Player destroys its own GameObject and leaves the existing instance in place.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
        Debug.Log("Device id: " + GameModeManager.DeviceId);

        camera = Camera.main;

        // sprite color here is not changed and needs to have the desired color before the game starts. Regular colors within the ObjectPool code.
        camera.backgroundColor = Palette.background;

        cursor = Instantiate(cursorPrefab, Vector2.zero, Quaternion.identity);
        cursor.transform.parent = deskTransform;
        // All three pools use collection checks, so releasing an item that is already in its pool
        // throws; each starts with capacity 10 and keeps at most 10000 idle items.
        nodesPool = new ObjectPool<Node>(() =>
            {
                return Instantiate(nodePrefab, Vector3.zero, Quaternion.identity);
            },
            (item) =>
            {
                item.gameObject.SetActive(true);
            },
            (item) =>
            {
                // Resets every field Load and the creation paths set, so a node taken from the
                // pool again starts blank: no links, no note, low priority, no folder, one cell in
                // size at the origin.
                item.gameObject.SetActive(false);
                item.Unselect();
                item.SetNormalColor();
                item.links.Clear();
                item.LinkedFrom = null;
                item.noteId = null;
                item.inputField.text = "";
                item.ReviewPriority = IO.Swagger.Model.ReviewPriority.Low;
                item.folder = null;
                item.Position = Vector2.zero;
                item.Size = Vector2.one;
            },
            (item) =>
            {
                Destroy(item.gameObject);
            },
            true, 10, 10000);
        linksPool = new ObjectPool<Link>(() =>
            {
                return Instantiate(linkPrefab, Vector3.zero, Quaternion.identity);
            },
            (item) =>
            {
                item.gameObject.SetActive(true);
                // The link renderer is switched off again during Load and creation, and is shown
                // only while a linked node is hovered or dragged.
                item.Renderer.enabled = true;
            },
            (item) =>
            {
                item.gameObject.SetActive(false);
                item.Renderer.enabled = false;
            },
            (item) =>
            {
                Destroy(item.gameObject);
            },
            true, 10, 10000);
        foldersPool = new ObjectPool<Folder>(() =>
            {
                return Instantiate(folderPrefab, Vector3.zero, Quaternion.identity);
            },
            (item) =>
            {
                item.gameObject.SetActive(true);
                item.AddCameraZoomEvent();
            },
            (item) =>
            {
                // Clears the title, the child list and the parent, and closes the folder, so a
                // reused folder carries nothing from the desk it came from.
                item.gameObject.SetActive(false);
                item.Title = "";
                item.Unselect();
                item.items.Clear();
                item.Close();
                item.folder = null;
                item.Position = Vector2.zero;
                item.Size = Vector2.one;
                item.RemoveCameraZoomEvent();
            },
            (item) =>
            {
                Destroy(item.gameObject);
            },
            true, 10, 10000);
    }

    public float MinOrthographicSize { get { return minOrthographicSize; } }

    public float MaxOrthographicSize { get { return maxOrthographicSize; } }

    public DeskItem itemDragged { get; private set; }

    public ObjectPool<Node> nodesPool { get; private set; }
    public ObjectPool<Folder> foldersPool { get; private set; }
    public ObjectPool<Link> linksPool { get; private set; }

    public float ScreenHeight
    {
        get
        {
            // An orthographic size is half the visible height, so a size of 5 shows 10 world units
            // vertically.
            return camera.orthographicSize * 2f;
        }
    }

    public float ScreenWidth
    {
        get
        {
            // Scales the height by the screen's aspect ratio; at height 10 on a 1920×1080 screen
            // this gives 10·1920/1080 ≈ 17.78.
            return ScreenHeight * Screen.width / Screen.height;
        }
    }

    private void OnApplicationQuit()
    {
        var t = camera.transform.position;
        // Stores the camera's x, y and orthographic size so the view can be restored later.
        SaveManager.Instance.UpdateCamera(t.x, t.y, camera.orthographicSize);
    }

    // do not forget to call this before loading another desk
    public void Unload()
    {
        // Saves the view first, while the camera still shows the desk being unloaded.
        SaveManager.Instance.UpdateCamera(camera.transform.position.x, camera.transform.position.y, camera.orthographicSize);

        // Every item is released before the collections are cleared, because the loops read those
        // same collections.
        foreach (var folder in foldersDict.Values)
        {
            foldersPool.Release(folder);
        }
        foreach (var node in nodesDict.Values)
        {
            nodesPool.Release(node);
        }
        foreach (var link in linksList)
        {
            linksPool.Release(link);
        }
        foldersDict.Clear();
        nodesDict.Clear();
        linksList.Clear();
        // Clears the loaded desk, so code that reads SaveManager.Instance.loadedDesk sees no desk
        // until Load runs again.
        SaveManager.Instance.loadedDesk = null;
    }

    public void Load(IO.Swagger.Model.Desk deskModel)
    {
        SaveManager.Instance.loadedDesk = deskModel;
        Debug.Log("Set loaded desk to " + SaveManager.Instance.loadedDesk);

        // The camera values and the item coordinates are nullable; reading .Value on a missing
        // value throws.
        Vector3 newPosition = new Vector3(deskModel.CameraPositionX.Value, deskModel.CameraPositionY.Value, camera.transform.position.z);
        camera.transform.position = newPosition;
        camera.orthographicSize = Mathf.Clamp(deskModel.CameraOrthograpgicSize.Value, MinOrthographicSize, MaxOrthographicSize);


        // Folders are built first so that nodes can find their parent folder by id; a parent id
        // missing from foldersDict throws.
        var loadedFolders = SaveManager.Instance.LoadFolders(deskModel.Id);
        loadedFolders.ForEach(folderDto =>
        {
            Folder folder = foldersPool.Get();
            folder.gameObject.name = "Folder " + folderDto.Id;
            folder.transform.parent = deskTransform;
            folder.id = folderDto.Id;
            folder.Position = new Vector2(folderDto.X.Value, folderDto.Y.Value);
            folder.Size = new Vector2(folderDto.SizeX.Value, folderDto.SizeY.Value);
            folder.Title = folderDto.Title;
            foldersDict.Add(folder.id, folder);
            folder.AlignToGrid();
        });
        var loadedNodes = SaveManager.Instance.LoadNodes(deskModel.Id);
        loadedNodes.ForEach(nodeDto =>
        {
            Node node = nodesPool.Get();
            node.gameObject.name = "Node " + nodeDto.Id;
            node.transform.parent = deskTransform;
            node.id = nodeDto.Id;
            node.noteId = nodeDto.NoteId;
            node.Position = new Vector2(nodeDto.X.Value, nodeDto.Y.Value);
            node.Title = nodeDto.Title;
            node.ReviewPriority = nodeDto.ReviewPriority;
            if (!String.IsNullOrEmpty(nodeDto.Parent))
            {
                node.folder = foldersDict[nodeDto.Parent];
            }
            nodesDict.Add(node.id, node);
        });
        // A second pass over the folders runs once all nodes exist, because parent and child ids
        // can refer to folders or nodes built later. A child id found in neither dictionary is
        // logged and skipped, and each folder is closed after its children are attached.
        loadedFolders.ForEach(folderDto =>
        {
            Folder folder = foldersDict[folderDto.Id];
            if (!String.IsNullOrEmpty(folderDto.Parent))
            {
                folder.folder = foldersDict[folderDto.Parent];
            }
            folderDto.Children.ForEach(childId =>
            {
                Node nodeChild = null;
                nodesDict.TryGetValue(childId, out nodeChild);
                Folder folderChild = null;
                foldersDict.TryGetValue(childId, out folderChild);
                DeskItem child = nodeChild != null ? nodeChild : folderChild;
                if (child == null)
                {
                    Debug.LogError("Child " + childId + " not found in folder " + folderDto.Id);
                    return;
                }
                folder.items.Add(child);
            });
            folder.Close();
        });
        // Nodes without LinkedFrom are skipped; a linked node gets a link from its source node,
        // drawn between the two centres, hidden until hovered, added to both nodes' link lists and
        // coloured as a shortcut.
        loadedNodes.ForEach(item =>
        {
            if (item.LinkedFrom == null)
            {
                return;
            }
            Node node = nodesDict[item.Id];
            Link link = linksPool.Get();
            linksList.Add(link);
            link.transform.parent = deskTransform;

            Node nodeFrom = nodesDict[item.LinkedFrom];
            node.LinkedFrom = nodeFrom;
            link.From = nodeFrom;
            link.To = node;
            link.Renderer.SetPosition(0, nodeFrom.Position + nodeFrom.Size / 2);
            link.Renderer.SetPosition(1, node.Position + node.Size / 2);
            link.Renderer.enabled = false;
            node.links.Add(link);
            nodeFrom.links.Add(link);
            node.SetShortcutColor();
        });

        selectedItems = new HashSet<DeskItem>();

        // Once everything is placed, the zoom controller gets the loaded data and listeners get
        // the current view size.
        zoomController.CalculateBoundingRect(loadedNodes, loadedFolders);
        UpdateFoldersLOD();
        Canvas.ForceUpdateCanvases();
    }

    public void UpdateFoldersLOD()
    {
        // Skipped during a drag, creation or rescale; those paths call this again when they
        // finish.
        if(NothingIsDraggedCreatedRescaled) cameraZoomEvent?.Invoke(ScreenWidth, ScreenHeight);
    }

    void Update()
    {
        // World-space distance the mouse moved since the last frame, read before prevMousePosition
        // is overwritten; the middle button subtracts it from the camera so the desk follows the
        // pointer.
        var cameraMove = camera.ScreenToWorldPoint(Input.mousePosition) - camera.ScreenToWorldPoint(prevMousePosition);// mouse input
        prevMousePosition = Input.mousePosition;

        bool doubleLMB = false;
        bool doubleRMB = false;
        // A press counts as a double click when it comes before the previous press's deadline; the
        // deadline restarts on every press, so three quick presses give two double clicks.
        if (Input.GetMouseButtonDown(0))
        {
            continuousLMB = true;
            if (Time.time < doubleClickDeadline)
            {
                doubleLMB = true;
            }
            doubleClickDeadline = Time.time + doubleClickTimeWindow;
            LMBsingleClickDeadline = Time.time + singleClickTimeWindow;
        }
        // Stays true only from a press until the button is let go; the hold time it gates decides
        // between a click and a drag.
        continuousLMB = continuousLMB && Input.GetMouseButton(0);
        if (continuousLMB)
        {
            continuousLMBDeltaTime += Time.deltaTime;
        }
        else
        {
            continuousLMBDeltaTime = 0f;
        }
        // A release counts as a single click only if it comes within singleClickTimeWindow of the
        // press.
        bool singleLMB = Input.GetMouseButtonUp(0) && Time.time < LMBsingleClickDeadline; // menší závadka - pokud myš drží dole a delta-time je malinký

        if (Input.GetMouseButtonDown(1))
        {
            continuousRMB = true;
        }
        continuousRMB = continuousRMB && Input.GetMouseButton(1);

        var pos = UnityEngine.Camera.main.ScreenToWorldPoint(Input.mousePosition);
        pos.z = 0;

        // Gathers the active desk items under the pointer, smallest area first, so a node inside a
        // folder comes before that folder.
        var hitDeskItems = Physics2D.OverlapPointAll(pos).Select(item => item.GetComponent<DeskItem>()).Where(item => item != null && item.gameObject.activeSelf).OrderBy(item => item.Area).ToList();
        hitDeskItems.ForEach(item =>
        {
            // While an item is dragged, each closed folder under the pointer with a larger area
            // than the dragged item is opened and remembered.
            if (itemDragged != null && item is Folder && itemDragged != item)
            {
                Folder f = ((Folder)item);
                if (!f.isOpen && itemDragged.Area < f.Area)
                {
                    f.Open();
                    openedFolders.Add(f);
                }
            }
        });
        // The smallest item under the pointer is the target; an open folder is never selected, but
        // hitFolder still points to it.
        DeskItem itemToSelect = hitDeskItems.FirstOrDefault();
        Node hitNode = itemToSelect as Node;
        Folder hitFolder = itemToSelect as Folder;
        if (hitFolder != null && hitFolder.isOpen)
        {
            itemToSelect = null;
        }
        // Folders opened by the drag close again once the pointer leaves them, but stay in the
        // list until the drag ends.
        openedFolders.ForEach(folder =>
        {
            if (!hitDeskItems.Contains(folder))
            {
                folder.Close();
            }
        });

        // A double click on a node opens it and clears the whole selection.
        if (doubleLMB && hitNode != null)
        {
            hitNode.Open();
            foreach (var item in selectedItems)
            {
                item.Unselect();
            }
            selectedItems.Clear();
        }
        if (doubleLMB && hitFolder != null && !hitFolder.isOpen && NothingIsDraggedCreatedRescaled)
        {
            // A double click on a closed folder zooms to fit its size, within the zoom limits, and
            // centres the camera on it.
            camera.orthographicSize = Mathf.Clamp(ZoomController.FindOrthographicSize(hitFolder.Size.x, hitFolder.Size.y, camera.aspect), MinOrthographicSize, MaxOrthographicSize);
            var focusPosition = hitFolder.Position + hitFolder.Size / 2;
            camera.transform.position = new Vector3(focusPosition.x, focusPosition.y, camera.transform.position.z);
            UpdateFoldersLOD();
            openedFolder = hitFolder;
        }

        if (Input.GetMouseButton(2))
        {
            camera.transform.position -= cameraMove;
        }

        if (Input.mouseScrollDelta.y != 0)
        {
            // The zoom step is proportional to the current size, so zoom is multiplicative: one
            // scroll notch with speed 0.1 at size 10 gives size 9.
            float rawZoom = Input.mouseScrollDelta.y * zoomScrollSpeed * camera.orthographicSize;
            float nextOrthographicSize = camera.orthographicSize - rawZoom;

            // The camera then shifts by how far the world point under the mouse moved, so that
            // point stays under the pointer.
            var mousePositionBefore = camera.ScreenToWorldPoint(Input.mousePosition);
            camera.orthographicSize = Mathf.Clamp(nextOrthographicSize, MinOrthographicSize, MaxOrthographicSize);
            var mousePositionAfter = camera.ScreenToWorldPoint(Input.mousePosition);

            var deltaMousePosition = mousePositionBefore - mousePositionAfter;
            var nextCameraPosition = camera.transform.position;
            camera.transform.position = new Vector3(nextCameraPosition.x + deltaMousePosition.x, nextCameraPosition.y + deltaMousePosition.y, nextCameraPosition.z);
            UpdateFoldersLOD();
        }

        // Floors the world position to a cell: (2.7, −0.3) becomes (2, −1).
        Vector2Int cursorGridPosition = new Vector2Int(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
        Vector3 gridPosition3 = (Vector3)(Vector2)cursorGridPosition;

        cursor.Position = gridPosition3;
        cursor.Size = Vector2.one;
        // Over a closed folder the cursor outlines the whole folder instead of a single cell.
        if (hitFolder != null && !hitFolder.isOpen)
        {
            cursor.Position = hitFolder.Position;
            cursor.Size = hitFolder.Size;
        }

        // Shows the links of the hovered or dragged node and hides those of the node shown last
        // frame; while a folder is dragged the last state is kept.
        if (!(itemDragged is Folder))
        {
            Node nodeWithLinks = hitNode ?? itemDragged as Node;
            if (prevNodeWithLinks != nodeWithLinks && nodeWithLinks != null)
            {
                nodeWithLinks.RenderLinks(true);
            }
            if (prevNodeWithLinks != nodeWithLinks && prevNodeWithLinks != null)
            {
                prevNodeWithLinks.RenderLinks(false);
            }
            prevNodeWithLinks = nodeWithLinks;
        }

        // When the loaded desk is not the user's own, only the view and navigation above run; all
        // editing below is skipped.
        if (!SaveManager.Instance.myDesk)
        {
            return;
        }

        // Node selection stuff
        if (singleLMB && !doubleLMB && itemToSelect != null)
        {
            // HashSetExtension.Toggle(HashSet)(set, item) seems not to work (always select)
            if (selectedItems.Contains(itemToSelect))
            {
                // A click on a selected item removes it from the selection, and a click on any
                // other item adds it.
                selectedItems.Remove(itemToSelect);
                itemToSelect.Unselect();
                Debug.Log("Unselected " + itemToSelect);
            }
            else
            {
                selectedItems.Add(itemToSelect);
                itemToSelect.Select();
                Debug.Log("Selected " + itemToSelect);
            }

        }
        // A press on empty space or on an open folder clears the selection.
        if (Input.GetMouseButtonDown(0) && itemToSelect == null) // Without itemToSelect == null, the selected are unselected AFTER the opening of a folder, for example
        {
            foreach (var item in selectedItems)
            {
                item.Unselect();
            }
            selectedItems.Clear();
        }
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            // Folders get key −1, linked nodes 0 and other nodes 1; the sorted items go back into
            // a set, each is deleted, and the selection is emptied.
            selectedItems = selectedItems.OrderBy(item => { return item is Node ? ((Node)item).LinkedFrom != null ? 0 : 1 : -1; }).ToHashSet();
            foreach (var item in selectedItems)
            {
                item.Delete();
            }
            selectedItems.Clear();
        }

        // Once the folder zoomed into by a double click shows up in the selection on a frame
        // without a double click, it is unselected and the marker is cleared.
        if (openedFolder != null && this.selectedItems.Contains(openedFolder) && !doubleLMB)
        {
            this.selectedItems.Remove(openedFolder);
            openedFolder.Unselect();
            openedFolder = null;
        }

        // Item dragging buffering
        if (Input.GetMouseButtonDown(0) && itemToSelect != null)
        {
            // The press is only buffered here; the drag starts once the hold time exceeds
            // singleClickTimeWindow.
            deskItemBuffer = itemToSelect;
            mousePosBuffer = pos;
        }
        if (Input.GetMouseButtonUp(0) || doubleLMB)
        {
            deskItemBuffer = null; // just in case
        }
        // Picks up the buffered item at the press position, hides the cursor and moves its
        // rendering to the "Dragged" sorting layer.
        if (continuousLMBDeltaTime > singleClickTimeWindow && deskItemBuffer != null && NothingIsDraggedCreatedRescaled)
        {
            itemToSelect = deskItemBuffer;
            deskItemBuffer = null;
            itemDragged = itemToSelect;
            itemToSelect.Pickup(mousePosBuffer);
            cursor.gameObject.SetActive(false);
            cursor.renderer.sortingLayerID = SortingLayer.NameToID("Dragged");
            cursor.renderer.sortingOrder = 0; // ostatní omezuju sorting own na 9999.
            Debug.Log("Picked up " + itemToSelect.id + " at " + itemToSelect.Position);
        }
        if (continuousLMB && itemDragged != null)
        {
            itemDragged.Drag(pos);
        }
        if (Input.GetMouseButtonUp(0) && itemDragged != null)
        {
            // DragRelease returning false is treated as a click, so the dragged item's selection
            // is toggled instead.
            if (itemDragged.DragRelease())
            {
                Debug.Log("Released " + itemDragged.id + " at " + itemDragged.Position);
            }
            else
            {
                DeskItem rDeskItemToSelect = itemDragged;
                if (this.selectedItems.Contains(rDeskItemToSelect))
                {
                    this.selectedItems.Remove(rDeskItemToSelect);
                    rDeskItemToSelect.Unselect();
                    Debug.Log("Unselected " + rDeskItemToSelect);
                }
                else
                {
                    this.selectedItems.Add(rDeskItemToSelect);
                    rDeskItemToSelect.Select();
                    Debug.Log("Selected " + rDeskItemToSelect);
                }
            }
            // Ending the drag restores the cursor and its sorting layer, closes every folder the
            // drag opened, and sends the view size that was held back during the drag.
            itemDragged = null;
            cursor.gameObject.SetActive(true);
            cursor.renderer.sortingLayerID = SortingLayer.NameToID("Cursor");
            openedFolders.ForEach(folder => folder.Close());
            openedFolders.Clear();
            UpdateFoldersLOD();
        }

        // This runs before the rescale and creation handlers finish below, so a right release that
        // ends one of them does not also focus a folder's title.
        if (Input.GetMouseButtonUp(1) && hitFolder != null && NothingIsDraggedCreatedRescaled)
        {
            hitFolder.FocusInputField();
        }

        // Folder rescale
        if (Input.GetMouseButtonDown(1) && hitFolder != null && NothingIsDraggedCreatedRescaled)
        {
            // The rescaled edges are the border cells the press landed on. For a folder at (4,2)
            // sized (5,3), x 4 is left, x 8 right, y 2 bottom and y 4 top, and a corner cell sets
            // two edges. A press inside the border does nothing.
            startHoldMouseGridPosition = cursorGridPosition;
            if (cursorGridPosition.x == hitFolder.Position.x)
            {
                leftEdge = true;
            }
            if (cursorGridPosition.x == hitFolder.Position.x + hitFolder.Size.x - 1)
            {
                rightEdge = true;
            }
            if (cursorGridPosition.y == hitFolder.Position.y)
            {
                bottomEdge = true;
            }
            if (cursorGridPosition.y == hitFolder.Position.y + hitFolder.Size.y - 1)
            {
                topEdge = true;
            }
            if (leftEdge || rightEdge || bottomEdge || topEdge)
            {
                folderRescaled = hitFolder;
                folderRescaled.DrawOverEverything();
                rescaledFolderSize = folderRescaled.Size;
                rescaledFolderPosition = folderRescaled.Position;
                cursor.gameObject.SetActive(false);

                // Bounding box of the folder's children, grown by one cell on every side. A
                // shrinking edge may not pass it, and the limit never falls below 3. With no
                // children the int sentinels leave the child terms far below 3, so 3 applies.
                Vector2 minCorner = new Vector2Int(int.MaxValue, int.MaxValue);
                Vector2 maxCorner = new Vector2Int(int.MinValue, int.MinValue);
                foreach (var item in hitFolder.items)
                {
                    minCorner.x = Mathf.Min(minCorner.x, item.Position.x);
                    minCorner.y = Mathf.Min(minCorner.y, item.Position.y);
                    maxCorner.x = Mathf.Max(maxCorner.x, item.Position.x + item.Size.x);
                    maxCorner.y = Mathf.Max(maxCorner.y, item.Position.y + item.Size.y);
                }
                minCorner.x -= 1;
                minCorner.y -= 1;
                maxCorner.x += 1;
                maxCorner.y += 1;

                rescaledFolderBoundingRect = default(Rect);
                rescaledFolderBoundingRect.min = minCorner;
                rescaledFolderBoundingRect.max = maxCorner;

                if (topEdge)
                {
                    // Example: a folder at y 2 with children reaching y 6 has a box top of 7, so
                    // minHeight is max(3, 7 − 2) = 5.
                    minHeight = Mathf.Max(3f, rescaledFolderBoundingRect.yMax - rescaledFolderPosition.y);
                }
                if (rightEdge)
                {
                    minWidth = Mathf.Max(3f, rescaledFolderBoundingRect.xMax - rescaledFolderPosition.x);
                }
                if (leftEdge)
                {
                    minWidth = Mathf.Max(3f, rescaledFolderPosition.x + rescaledFolderSize.x - rescaledFolderBoundingRect.xMin); // also crude
                }
                if (bottomEdge)
                {
                    minHeight = Mathf.Max(3f, rescaledFolderPosition.y + rescaledFolderSize.y - rescaledFolderBoundingRect.yMin); // crude but works
                }
            }
        }
        // Size and position are worked out from the values at the press plus the grid delta, so
        // each frame gives the same result for the same cursor cell.
        if (folderRescaled != null && continuousRMB)
        {
            Vector2 delta = cursorGridPosition - startHoldMouseGridPosition;
            Vector2 newSize = rescaledFolderSize;
            Vector2 newPosition = rescaledFolderPosition;
            if (topEdge)
            {
                newSize.y = Mathf.Max(newSize.y + delta.y, minHeight);
            }
            if (rightEdge)
            {
                newSize.x = Mathf.Max(newSize.x + delta.x, minWidth);
            }
            if (leftEdge)
            {
                // Left and bottom edges move the folder so the opposite edge stays fixed: at x 4,
                // width 5, dragging two cells left gives width 7 and x 2, and the right edge stays
                // at 9.
                newSize.x = Mathf.Max(newSize.x - delta.x, minWidth);
                newPosition.x = rescaledFolderPosition.x - (newSize.x - rescaledFolderSize.x);
            }
            if (bottomEdge)
            {
                newSize.y = Mathf.Max(newSize.y - delta.y, minHeight);
                newPosition.y = rescaledFolderPosition.y - (newSize.y - rescaledFolderSize.y);
            }

            folderRescaled.Size = newSize;
            folderRescaled.Position = newPosition;
        }
        // On release the edge flags reset. An invalid shape reverts to the size and position from
        // the press; a valid one is saved and the zoom controller's bounding rect is updated.
        if (!continuousRMB && folderRescaled != null)
        {
            folderRescaled.DrawNormal();
            topEdge = bottomEdge = leftEdge = rightEdge = false;
            if (!folderRescaled.ValidCreate())
            {
                folderRescaled.Size = rescaledFolderSize;
                folderRescaled.Position = rescaledFolderPosition;
            }
            else
            {
                folderRescaled.Open();
                folderRescaled.LookDown();
                folderRescaled.OnZoom(ScreenWidth, ScreenHeight);
                SaveManager.Instance.Update(folderRescaled);
                ZoomController.Instance.UpdateBoundingRect(folderRescaled.Position.x, folderRescaled.Position.y, folderRescaled.Size.x, folderRescaled.Size.y);
                Debug.Log("Rescaled folder " + folderRescaled.id + " to " + folderRescaled.Position + " " + folderRescaled.Size);
            }
            folderRescaled = null;
            cursor.gameObject.SetActive(true);
            UpdateFoldersLOD();
        }

        // Folder create
        if (Input.GetMouseButtonDown(1) && itemToSelect == null && NothingIsDraggedCreatedRescaled)
        {
            // A right press on empty space, or inside an open folder, starts a one-cell folder
            // taken from the pool at the cursor cell.
            folderCreated = foldersPool.Get();
            folderCreated.transform.position = gridPosition3;
            folderCreated.transform.parent = deskTransform;
            folderCreated.Position = cursorGridPosition;
            startHoldMouseGridPosition = cursorGridPosition;
            cursor.gameObject.SetActive(false);
            folderCreated.DrawOverEverything();
        }
        if (folderCreated != null && continuousRMB)
        {
            // The folder spans the start cell and the cursor cell whatever the drag direction:
            // from (3,3) to (1,5) the delta is (−2,2), giving size (3,3) at position (1,3).
            Vector2 gridDelta = (Vector2)(cursorGridPosition - startHoldMouseGridPosition) + rescaledFolderVertexOffset;
            Vector2 newSize = new Vector2(Math.Abs(gridDelta.x) + 1, Mathf.Abs(gridDelta.y) + 1);
            Vector2 positionShift = new Vector2(Mathf.Min(0, gridDelta.x), Mathf.Min(0, gridDelta.y));
            Vector2 newPosition = (Vector2)startHoldMouseGridPosition + positionShift;
            if (newSize.x > 1 || newSize.y > 1)
            {
                folderCreationIntended = true;
            }
            folderCreated.Size = newSize;
            folderCreated.Position = newPosition;
        }
        bool createDeskItemAfter = false;
        if (folderCreated != null && !continuousRMB)
        {
            cursor.gameObject.SetActive(true);
            // An invalid folder goes back to the pool; a valid one is finished with PostCreate and
            // registered under its id.
            bool invalid = !folderCreated.ValidCreate();
            if (invalid)
            {
                foldersPool.Release(folderCreated);
            }
            else
            {
                folderCreated.PostCreate();
                foldersDict.Add(folderCreated.id, folderCreated);
                Debug.Log("Created folder " + folderCreated.id + " at " + folderCreated.Position + " with size " + folderCreated.Size);
            }
            folderCreated = null;

            // A right click that never grew past one cell and was rejected as a folder creates a
            // node at that cell later in this frame.
            createDeskItemAfter = !folderCreationIntended && invalid;
            folderCreationIntended = false;
        }

        // Node create and also link create
        if (Input.GetMouseButtonDown(1) && hitNode != null && NothingIsDraggedCreatedRescaled)
        {
            // A press on a node that is itself linked starts the link from that node's source
            // instead.
            Node sourceNode = hitNode;
            if (hitNode.LinkedFrom != null)
            {
                sourceNode = hitNode.LinkedFrom;
            }
            linkCreated = linksPool.Get();
            linksList.Add(linkCreated);
            linkCreated.transform.parent = deskTransform;
            linkCreated.Renderer.SetPosition(0, sourceNode.Position + sourceNode.Size / 2);
            linkCreated.From = sourceNode;
            // The new node is a pooled node placed on the pressed node, picked up at the pointer,
            // coloured as a shortcut and given the source's title.
            itemDragged = nodesPool.Get();
            itemDragged.transform.position = hitNode.Position;
            itemDragged.transform.parent = deskTransform;
            itemDragged.Pickup(pos);
            ((Node)itemDragged).SetShortcutColor();
            ((Node)itemDragged).Title = sourceNode.Title;
            itemDragged.DrawOverEverything();
            cursor.gameObject.SetActive(false);
        }
        if (linkCreated != null && continuousRMB)
        {
            // While the right button is held, the link's end and the new node both follow the
            // pointer.
            linkCreated.Renderer.SetPosition(1, pos);
            itemDragged.Drag(pos);
        }
        if (linkCreated != null && !continuousRMB)
        {
            // On release the node snaps to the cursor cell. If that spot is accepted, the link is
            // joined to both nodes, the node records its source, and it is registered under its
            // id.
            itemDragged.Position = cursorGridPosition;
            if (itemDragged.ValidRelease())
            {
                linkCreated.From.links.Add(linkCreated);
                linkCreated.To = itemDragged as Node;
                linkCreated.To.links.Add(linkCreated);
                (itemDragged as Node).LinkedFrom = linkCreated.From;
                itemDragged.PostCreate();
                nodesDict.Add(itemDragged.id, itemDragged as Node);
                itemDragged.DrawNormal();
                Debug.Log($"Created link {itemDragged.id} from {linkCreated.From.id} at {itemDragged.Position}");
            }
            else
            {
                // A rejected shortcut returns both the link and the node to their pools, and the
                // link, added to linksList at press time, leaves the list.
                linksList.Remove(linkCreated);
                linksPool.Release(linkCreated);
                nodesPool.Release((Node)itemDragged);
            }
            // All link-creation state is cleared on both outcomes, so the next right press can
            // start something new.
            itemDragged = null;
            linkCreated = null;
            cursor.gameObject.SetActive(true);
        }
        if (createDeskItemAfter)
        {
            // Placed at the cursor cell and kept only if ValidRelease accepts the spot; otherwise
            // it goes straight back to the pool.
            Node node = nodesPool.Get();
            node.transform.position = gridPosition3;
            node.transform.parent = deskTransform;
            if (!node.ValidRelease())
            {
                nodesPool.Release(node);
            }
            else
            {
                node.PostCreate();
                nodesDict.Add(node.id, node);
                Debug.Log($"Created node {node.id} at {node.Position}");
            }
        }
    }

    /// <summary>
    /// Folder last zoomed into by a double click; cleared once it is removed from the selection.
    /// </summary>
    private DeskItem openedFolder;
    /// <summary>
    /// Seconds the left button has been held in the current press; reset to zero whenever it is up.
    /// </summary>
    private float continuousLMBDeltaTime;
}
