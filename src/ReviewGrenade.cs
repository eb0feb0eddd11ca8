using UnityEngine;

public class ReviewGrenade : MonoBehaviour
{
    public ReviewBoxes reviewBoxes;
    
    private SpriteRenderer spriteRenderer;
    
    
    private void Awake()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        spriteRenderer.color = Palette.shortcut;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Bursts only on touching another box tagged ReviewBox, then reverts to a plain box. Destroy
        // waits for the frame's end, so reviewBoxes is cleared to stop a second contact in the same
        // step from firing it twice.
        if (reviewBoxes != null && collision.collider.CompareTag("ReviewBox"))
        {
            reviewBoxes.Explode();
            reviewBoxes = null;
            Cleanup();
        }
    }
    
    public void Cleanup()
    {
        spriteRenderer.color = Palette.deskItem;
        // Removes only this component; the box itself stays pooled.
        Destroy(this);
    }
}
