/*
 * Base behaviour for items placed on the desk: it keeps the sprite, selection highlight and click
 * collider in step with Size, and handles drag and drop snapped to a whole-unit grid. A drag is
 * Pickup, then Drag for each mouse move, then DragRelease, which either commits through the
 * subclass's ValidRelease and PostRelease or puts the item back where it was picked up. Each item
 * records its containing folder, and LookUp reassigns it from a physics point query while keeping
 * both folders' item lists and saved state in step through SaveManager.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public abstract class DeskItem : MonoBehaviour
{
    protected SpriteRenderer renderer;
    protected SpriteRenderer selectionRenderer;
    protected BoxCollider2D collider;
    protected Vector2 pickupPosition;
    protected Vector2 mousePositionOnPickup;
    private Canvas canvas;
    private Vector2 size;

    private static float colliderPadding = 0;
    private static float rendererPadding = 0.1f;

    public string id { get; set; }
    
    public void Select()
    {
        selectionRenderer.enabled = true;
    }

    public void Unselect()
    {
        selectionRenderer.enabled = false;
    }

    public Folder folder { get; set; }

    public virtual Vector2 Position
    {
        get => transform.position;
        set => transform.position = value;
    }

    public virtual Vector2 Size
    {
        get => size;
        set
        {
            size = value;
            renderer.size = selectionRenderer.size = value - rendererPadding * Vector2.one;
            renderer.transform.localPosition = Vector3.one * rendererPadding / 2;
            selectionRenderer.transform.localPosition = Vector3.one * rendererPadding / 2;

            collider.size = value;
            // Position is the item's lower-left corner, so the collider is offset by half the
            // size: a 4×2 item's collider is centred at (2,1) from the transform.
            collider.offset = 0.5f * value;
            collider.size -= Vector2.one * colliderPadding * 2;
        }
    }

    public float Area => Size.x * Size.y;
    
    /// <summary>
    /// Expects child objects named "Sprite" and "SelectionSprite" and a child Canvas; overrides
    /// must call base.Awake before using these references.
    /// </summary>
    protected virtual void Awake()
    {
        collider = GetComponent<BoxCollider2D>();
        renderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();
        selectionRenderer = transform.Find("SelectionSprite").GetComponent<SpriteRenderer>();
        selectionRenderer.color = Palette.highlight;
        canvas = GetComponentInChildren<Canvas>();
    }

    public void Pickup(Vector2 mousePositionOnPickup)
    {
        pickupPosition = Position;
        this.mousePositionOnPickup = mousePositionOnPickup;
        DrawOverEverything();
    }

    public void DrawOverEverything()
    {
        renderer.sortingLayerID = SortingLayer.NameToID("Dragged");
        renderer.sortingOrder = 0;
        
        canvas.sortingLayerID = SortingLayer.NameToID("Dragged");
        canvas.sortingOrder = 1;
    }

    public void DrawNormal()
    {
        renderer.sortingLayerID = SortingLayer.NameToID("Nodes");
        canvas.sortingLayerID = SortingLayer.NameToID("Text");
    }

    public virtual void Drag(Vector2 newMousePosition)
    {
        // Moves by the mouse delta since pickup rather than jumping to the pointer, so the grabbed
        // point of the item stays under the cursor.
        Position = pickupPosition + (newMousePosition - mousePositionOnPickup);
    }

    public virtual void UndoDrag()
    {
        Position = pickupPosition;
    }

    public bool DragRelease()
    {
        AlignToGrid();
        // Snapping happens before the comparison, so a drop that rounds back to the pickup
        // position is undone: picked up at (2,3) and dropped at (2.4,2.6), it rounds to (2,3) and
        // returns false.
        bool validRelease = ValidRelease() && Position != pickupPosition;

        if (validRelease)
        {
            PostRelease();
            ZoomController.Instance.UpdateBoundingRect(Position.x, Position.y, Size.x, Size.y);
        }
        else
        {
            UndoDrag();
        }

        // Runs on both outcomes, restoring the sorting layers changed by DrawOverEverything in
        // Pickup.
        DrawNormal();
        return validRelease;
    }

    public void AlignToGrid()
    {
        Position = new Vector2(Mathf.RoundToInt(Position.x), Mathf.RoundToInt(Position.y));
    }

    /// <summary>
    /// Finds the folder with the smallest area that fully contains this item
    /// </summary>
    public void LookUp()
    {
        // The strict area comparison skips folders no larger than this item; if none is left,
        // newFolder is null and the item ends up in no folder.
        var newFolder = Physics2D.OverlapPointAll(
                Position + Size / 2) // Objects whose collider contains this item's center (any part of item)
            .Select(item => item.GetComponent<Folder>()) // Filters out non folders
            .Where(item => item is not null && item != this)
            .OrderBy(item => item.Area) // Select the folder with smallest area
            .FirstOrDefault(item => Area < item.Area); // Folder must be bigger

        // Both the old and the new folder are saved because each one's items list changes.
        if (newFolder != folder)
        {
            if (folder is not null)
            {
                folder.items.Remove(this);
                SaveManager.Instance.Update(folder);
            }
            if (newFolder is not null)
            {
                newFolder.items.Add(this);
                SaveManager.Instance.Update(newFolder);
            }
            folder = newFolder;
        }
    }

    /// <summary>
    /// Corners are inclusive (Position + Size − 1) and comparisons strict, so sharing an edge is
    /// not within: size 2 at (0,0) inside size 5 at (0,0) fails since 0 &gt; 0 is false, while at
    /// (1,1) its corners (1,1)-(2,2) sit inside (0,0)-(4,4) and it passes.
    /// </summary>
    public bool Within(DeskItem other)
    {
        // Return true if this item's box is entirely within the other's box
        Vector2 thisLeftDown = Position;
        Vector2 thisRightUp = Position + Size - Vector2.one;
        Vector2 otherLeftDown = other.Position;
        Vector2 otherRightUp = other.Position + other.Size - Vector2.one;
        
        var within = thisLeftDown.x > otherLeftDown.x && thisLeftDown.y > otherLeftDown.y
            && thisRightUp.x < otherRightUp.x && thisRightUp.y < otherRightUp.y;
        return within;
    }

    protected void RemoveSelfFromParent()
    {
        // Saves the parent after removal so its stored item list matches.
        if (folder != null)
        {
            folder.items.Remove(this);
            SaveManager.Instance.Update(folder);
        }
    }
    
    /// <summary>
    /// Subclass hooks: ValidRelease decides whether a drop is kept, PostRelease runs only after a
    /// kept drop, PostCreate finishes a newly placed item and Delete removes one.
    /// </summary>
    public abstract void PostRelease();
    public abstract bool ValidRelease();
    public abstract void PostCreate();
    public abstract void Delete();
}
