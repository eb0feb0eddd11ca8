/*
 * Positions a sprite cursor in world space and sizes its sprite slightly inset from the nominal
 * size, tinted with the shortcut colour.
 */
using UnityEngine;

public class Cursor : MonoBehaviour
{
    private void Start()
    {
        renderer = GetComponentInChildren<SpriteRenderer>();
        renderer.color = Palette.shortcut;
    }

    public SpriteRenderer renderer { get; private set; }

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
            // Start must have run first, since it assigns renderer. With padding 0.1 and size
            // (3,2) the sprite is (2.9,1.9) at offset (0.05,0.05), an even margin on each side.
            renderer.size = value - rendererPadding * Vector2.one;
            renderer.transform.localPosition = Vector3.one * rendererPadding / 2;
        }
    }

    private Vector2 size;
    private static float rendererPadding = 0.1f;
}
