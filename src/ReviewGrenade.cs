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
        // Bursts only on touching another box tagged ReviewBox, then reverts to a plain box so it
        // cannot fire twice.
        if (collision.collider.CompareTag("ReviewBox"))
        {
            reviewBoxes.Explode();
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
