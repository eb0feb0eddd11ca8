/*
 * A desk item that groups other items: when zoomed out it shows a closed sprite with a title input
 * and hides its children, and once it fills enough of the screen it switches to an open sprite
 * with its children visible. Membership is kept in step both ways, LookUp finding the parent and
 * LookDown claiming the items underneath, with each change saved through SaveManager. Moving a
 * folder shifts every descendant by the same offset, and ValidRelease and ValidCreate use physics
 * box overlaps to reject partial overlaps with other items. Deleting hands the children to the
 * parent folder and returns this object to the player's pool.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = System.Random;

public class Folder : DeskItem
{
    private static float overlapBoxPadding = 0.1f;
    
    [SerializeField] private Sprite openSprite;
    [SerializeField] private Sprite closedSprite;

    [SerializeField] private Canvas canvas;
    [SerializeField] private RectTransform canvasRectTransform;
    [SerializeField] private FolderInputField inputField;
    [SerializeField] private RectTransform inputFieldRectTransform;
    [SerializeField] private float inputFieldRectTransformSize;
    [SerializeField] private float screenSizePercentToShowItems;

    public bool isOpen { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // Created here so every later method can use the list without a null check.
        items = new System.Collections.Generic.List<DeskItem>();
        AddCameraZoomEvent();

        inputField.onEndEdit.AddListener(OnInputLoseFocus);
        renderer.color = Palette.deskItem;
    }

    public void AddCameraZoomEvent()
    {
        Player.Instance.cameraZoomEvent.AddListener(OnZoom);
    }

    public void FocusInputField()
    {
        inputField.ActivateInputField();
    }
    
    
    public System.Collections.Generic.List<DeskItem> items { get; set; }
    public string Title
    {
        get => inputField.text;
        set => inputField.text = value;
    }

    public override Vector2 Position
    {
        get => base.Position;
        set
        {
            base.Position = value;
            // The canvas is centred using the current Size; changing Size later does not move it
            // until Position is set again.
            canvasRectTransform.position = value + Size / 2;
        }
    }

    public override Vector2 Size
    {
        get => base.Size;
        set
        {
            base.Size = value;
            // The label scales with the shorter side and the input box widens along the longer
            // one, matching the folder's proportions: for base size s and a 6×3 folder, scale is 3
            // and sizeDelta is (2s, s).
            canvasRectTransform.localScale = Vector3.one * Mathf.Min(value.x, value.y);
            if (value.x > value.y)
            {
                inputFieldRectTransform.sizeDelta = new Vector2(inputFieldRectTransformSize * value.x / value.y,
                    inputFieldRectTransformSize);
            }
            else
            {
                inputFieldRectTransform.sizeDelta = new Vector2(inputFieldRectTransformSize,
                    inputFieldRectTransformSize * value.y / value.x);
            }
        }
    }

    private void OnInputLoseFocus(string arg0)
    {
        // Only acts while the folder is active: it restores the sorting layers, re-evaluates open
        // or closed for the current zoom, and saves the new title.
        if (gameObject.activeSelf) {
            DrawNormal();
            OnZoom(Player.Instance.ScreenWidth, Player.Instance.ScreenHeight);
            SaveManager.Instance.Update(this);
            Debug.Log("Renamed folder " + id + " to " + Title);
        }
    }

    public void OnZoom(float screenWidth, float screenHeight)
    {
        // Opens when either side exceeds its share of the screen: with a share of 0.5 and a screen
        // 20 units tall, a folder taller than 10 opens.
        var shouldBeOpen = screenHeight * screenSizePercentToShowItems < Size.y ||
                           screenWidth * screenSizePercentToShowItems < Size.x;
        // The isOpen checks make a zoom event that doesn't cross the threshold do nothing.
        if (shouldBeOpen && !isOpen) Open();
        else if (!shouldBeOpen && isOpen) Close();
    }

    public void Open()
    {
        isOpen = true;
        inputField.gameObject.SetActive(false);
        renderer.sprite = openSprite;

        items.ForEach(item => item.gameObject.SetActive(true));
    }

    public void Close()
    {
        isOpen = false;
        inputField.gameObject.SetActive(true);
        renderer.sprite = closedSprite;

        items.ForEach(item => item.gameObject.SetActive(false));
    }

    public void RemoveCameraZoomEvent()
    {
        Player.Instance.cameraZoomEvent.RemoveListener(OnZoom);
    }

    public void OnDestroy()
    {
        RemoveCameraZoomEvent();
        inputField.onEndEdit.RemoveListener(OnInputLoseFocus);
    }

    public override void PostRelease()
    {
        LookUp();
        SaveManager.Instance.Update(this);
        // Children are still at their old positions here, so each descendant is shifted by the
        // drop offset: picked up at (2,2) and released at (5,1), everything moves by (3,−1).
        PostReleaseRecursive(Position - pickupPosition);
    }

    private void PostReleaseRecursive(Vector2 offset)
    {
        items.ForEach(item =>
            {
                item.Position += offset;
                SaveManager.Instance.Update(item);
                // Nodes refresh their links after moving; nested folders recurse with the same
                // offset, so the whole subtree keeps its layout.
                if (item is Node nodeItem) nodeItem.UpdateLinks();
                else if (item is Folder folderItem) folderItem.PostReleaseRecursive(offset);
            }
        );
    }

    public void LookDown()
    {
        // An item is claimed if it is smaller than this folder and has no parent, a parent larger
        // than this folder, or this folder as parent; items whose parent is a smaller folder
        // inside this one stay with that folder.
        items = Physics2D.OverlapBoxAll(Position + Size / 2, Size - 2 * overlapBoxPadding * Vector2.one, 0) // Items whose collider is almost fully contained this item's collider
            .Select(item => item.GetComponent<DeskItem>()) // Filters out non desk items
            .Where(item => item is not null && 
                           item.gameObject.activeSelf && // Filters out null and disabled items
                           item != this && // Filters out this folder itself
                           // Filters out bigger folders that contain item and sibling folders
                           item.Area < Area && (item.folder == null || item.folder.Area > Area || item.folder == this)) // Selected only items whose parent area is bigger
            .ToList();

        Debug.Log(string.Format("Folder {0} LookDown()", id));
        items.ForEach(item =>
        {
            // Detaches the item from its previous parent's list and saves that parent, so it
            // appears in only one folder's list.
            if (item.folder is not null && this != item.folder)
            {
                item.folder.items.Remove(item);
                SaveManager.Instance.Update(item.folder);
            }
            item.folder = this;
            SaveManager.Instance.Update(item);
            Debug.Log(string.Format("LookDown added item: {0}", item));
        });
    }

    public override bool ValidRelease()
    {
        // Rejects the drop if any overlapped item is neither already a child of this folder nor
        // entirely inside it, so partly covering an outside item fails.
        return Physics2D.OverlapBoxAll(Position + Size / 2, Size - 2 * overlapBoxPadding * Vector2.one, 0) // Items whose collider is contained/overlapped by/with this item's collider
            .Select(item => item.GetComponent<DeskItem>()) // Filters out non desk items
            .Where(item => item is not null && item != this) // Filters out null and this folder itself
            .All(item => item.folder == this || Within(item)); // All items WHOSE parent is this folder OR are individually/entirely contained within this folder
    }
    
    public bool ValidCreate()
    {
        // The upper size bound is twice the player's maximum orthographic size scaled by the open
        // share; the lower bound is 3 on each side.
        var maxOrthoSize = 2 * Player.Instance.MaxOrthographicSize * screenSizePercentToShowItems;
        
        // Creation fails if some overlapped item neither lies inside this folder nor contains it,
        // meaning the two only partly overlap.
        var validCreate = !Physics2D.OverlapBoxAll(Position + Size / 2, Size - 2 * overlapBoxPadding * Vector2.one,
                0) 
            .Select(item => item.GetComponent<DeskItem>())
            .Where(item => item is not null && item != this) 
            .Any(item => !item.Within(this) && !Within(item)) // Finds another desk item that DOESN'T intersect this items or vice versa
            && Size.x >= 3 && Size.y >= 3 && Size.x < maxOrthoSize && Size.y < maxOrthoSize;
        
        return validCreate;
    }

    public override void PostCreate()
    {
        // Create runs before the name is built from id and before any Update call; Close comes
        // after LookDown so the newly claimed children are hidden.
        AlignToGrid();
        SaveManager.Instance.Create(this);
        gameObject.name = "Folder " + id;
        LookUp();
        LookDown();
        SaveManager.Instance.Update(this);
        Close();
        
        // Puts keyboard focus in the title field so the new folder can be named at once.
        inputField.ActivateInputField();
        
        ZoomController.Instance.UpdateBoundingRect(Position.x, Position.y, Size.x, Size.y);
    }

    public override void Delete()
    {
        Debug.Log("Deleting folder: " + id);
        // updatedItems is the same list object as items, not a copy; Open first makes the children
        // active again so they stay visible once this folder is gone.
        var updatedItems = items;
        Open();
        
        updatedItems.ForEach(item =>
        {
            // Children move up one level to this folder's parent, or to no folder when it has
            // none.
            item.folder = folder;
            SaveManager.Instance.Update(item);
        });
        SaveManager.Instance.DeleteFolder(id);

        if (folder != null) {
            folder.items.Remove(this);
            if (updatedItems != null) folder.items.AddRange(updatedItems);
            SaveManager.Instance.Update(folder);
        }
        
        // Removed from the player's lookup by id and returned to the pool rather than destroyed.
        Player.Instance.foldersDict.Remove(id);
        Player.Instance.foldersPool.Release(this);
    }
    
    private EventSystem eventSystem = EventSystem.current;
}
