/*
 * A desk item that is either an original node or a shortcut to one (LinkedFrom set), joined to it
 * by Link objects. An original pushes title changes to its shortcuts, and only an original sets
 * its colour from its review priority. Dragging, undoing a drag and releasing keep the link lines
 * anchored at the node centres; releasing also saves the node. Creation and deletion each run a
 * fixed sequence across the server, in-memory lists and Unity objects.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class Node : DeskItem
{
    public Node LinkedFrom { get; set; }
    public List<Link> links { get; private set; } = new();

    /// <summary>
    /// Read once, when the component is constructed, so the GameModeManager singleton must already
    /// exist at that point.
    /// </summary>
    private GameModeManager gmManager = GameModeManager.Instance;

    public string Title
    {
        get => inputField.text;
        set
        {
            inputField.text = value;
            // Only an original forwards its title to each link's To node. The shortcut's own
            // LinkedFrom is set, so the update stops there.
            if (LinkedFrom == null)
                foreach (Link link in links)
                {
                    link.To.Title = value;
                }
        }
    }

    private IO.Swagger.Model.ReviewPriority priority;
    public TMP_InputField inputField { get; private set; }
    public string noteId { get; set; }

    public IO.Swagger.Model.ReviewPriority ReviewPriority
    {
        get => priority;
        set
        {
            priority = value;
            if (LinkedFrom == null)
                renderer.color = priority == IO.Swagger.Model.ReviewPriority.NUMBER_1 ? Palette.deskItem : Palette.shouldReview;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        inputField = GetComponentInChildren<TMP_InputField>();
        Size = Vector2.one;
    }

    public void SetShortcutColor()
    {
        renderer.color = Palette.shortcut;
    }

    public void SetNormalColor()
    {
        renderer.color = Palette.deskItem;
    }

    public override void Drag(Vector2 newMousePosition)
    {
        base.Drag(newMousePosition);
        UpdateLinks();
    }

    public override void UndoDrag()
    {
        base.UndoDrag();
        UpdateLinks();
    }

    public override void PostRelease()
    {
        LookUp();
        UpdateLinks();

        SaveManager.Instance.Update(this);
    }

    public void UpdateLinks()
    {
        foreach (Link link in links)
        {
            // Each end sits at the node's centre; for example, position (2,3) with size (1,1)
            // gives (2.5,3.5).
            link.Renderer.SetPosition(0, link.From.Position + link.From.Size / 2);
            link.Renderer.SetPosition(1, link.To.Position + link.To.Size / 2);
        }
    }

    public override bool ValidRelease()
    {
        // https://docs.unity3d.com/ScriptReference/Physics2D.OverlapPointAll.html
        Vector2 p = Position + Size / 2;
        // The release is valid when every collider at the centre is either a folder for which
        // Within holds, a non-node object, or this node itself. With no colliders there, All
        // returns true.
        return Physics2D.OverlapPointAll(p).All(item =>
        {
            Folder folder = item.GetComponent<Folder>();
            if (folder != null)
            {
                return Within(folder);
            }
            Node node = item.GetComponent<Node>();
            return node == null || node == this;
        });
    }

    public override void PostCreate()
    {
        AlignToGrid();
        SaveManager.Instance.Create(this); // memory to server
        // memory to Unity: Unity name
        gameObject.name = "Node " + id;

        LookUp(); // memory to Unity: update parent and index again because of child Link objects
        SaveManager.Instance.Update(this);
        UpdateLinks();
        // New nodes start at NUMBER_1, so an original takes the normal item colour.
        ReviewPriority = IO.Swagger.Model.ReviewPriority.NUMBER_1;
        if (LinkedFrom == null)
        {
            gmManager.TransitionToNoteView(this);
        }

        ZoomController.Instance.UpdateBoundingRect(Position.x, Position.y, Size.x, Size.y);
    }

    /// <summary>
    /// An original deletes every shortcut it links to. A shortcut only removes its single link,
    /// links[0], from the original's list.
    /// </summary>
    public void DeleteLinks()
    {
        if (LinkedFrom == null)
        {
            links.ForEach(link =>
            {
                link.To.RemoveSelfFromParent(); // Unity
                link.To.DeleteSelf(); // server and memory

                Player.Instance.linksList.Remove(link); // memory
                Player.Instance.linksPool.Release(link); // Unity
            });
        }
        else
        {
            Link myLink = links[0];
            myLink.From.links.Remove(myLink);
            Player.Instance.linksList.Remove(myLink); // memory
            Player.Instance.linksPool.Release(myLink); // Unity
        }
    }

    public void DeleteSelf()
    {
        Debug.Log("Deleting node: " + this.id);
        SaveManager.Instance.DeleteNode(this.id); // server
        Player.Instance.nodesDict.Remove(id); // memory
        Player.Instance.nodesPool.Release(this); // Unity
    }

    /// <summary>
    /// Links go first, because DeleteSelf releases this node back to the pool.
    /// </summary>
    public override void Delete()
    {
        DeleteLinks();
        RemoveSelfFromParent(); // Unity
        DeleteSelf();
    }

    public void RenderLinks(bool value)
    {
        links.ForEach(link => link.Renderer.enabled = value);
    }

    public void Open()
    {
        gmManager.TransitionToNoteView(this);
    }
}
