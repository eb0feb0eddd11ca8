/*
 * Draws a connection between two nodes. Awake colours its LineRenderer in the shortcut palette
 * colour, and Equals treats two links as equal when both have the same From and To node
 * references.
 */
using UnityEngine;

public class Link : MonoBehaviour
{
    public Node From { get; set; }
    public Node To { get; set; }
    [SerializeField] public LineRenderer Renderer;

    void Awake()
    {
        SetLineRendererColor(Renderer, Palette.shortcut);
    }

    static void SetLineRendererColor(LineRenderer renderer, Color color)
    {
        // Create a gradient
        Gradient gradient = new Gradient();
        // A single colour key and a single alpha key of 1 at time 0 give the whole line one solid,
        // opaque colour.
        gradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(color, 0.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f) }
        );

        // Set the gradient as the line's colorGradient
        renderer.colorGradient = gradient;
    }

    public bool Equals(Link other)
    {
        return From == other.From && To == other.To;
    }
}
