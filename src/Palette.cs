/*
 * Holds the app's colors as static UnityEngine.Color fields, filled once in the static constructor
 * from hex strings, along with two text alpha values. Convert parses the hex through
 * System.Drawing, scales each channel to the 0 to 1 range and fixes alpha at 1.
 */
using System.Drawing;

/// <summary>
/// Handling colors with the [0,1] range of RGBA [0,1] values in mind
/// </summary>
public static class Palette
{
    public static UnityEngine.Color background;
    public static UnityEngine.Color shortcut;
    public static UnityEngine.Color deskItem; // should be saturated, this item is main focus
    public static UnityEngine.Color shouldReview;
    /// <summary>
    /// A new array is built on each access, so it reflects the current deskItem and shouldReview
    /// values.
    /// </summary>
    public static UnityEngine.Color[] nodeGradations => new UnityEngine.Color[]{ deskItem, shouldReview };
    public static UnityEngine.Color text;
    public static float textAlpha1, textAlpha2;
    public static UnityEngine.Color highlight;

    /// <summary>
    /// The hex digits are parsed into an int and split into channels, each divided by 255; for
    /// example, 0x27 becomes 39/255, about 0.153. Any alpha byte is ignored.
    /// </summary>
    private static UnityEngine.Color Convert(string htmlColor)
    {
        var c = Color.FromArgb(int.Parse(
            htmlColor.Replace("#", ""),
            System.Globalization.NumberStyles.HexNumber));
        return new UnityEngine.Color(c.R / 255f, c.G / 255f, c.B / 255f, 1f);
    }

    static Palette()
    {
        background = Convert("#ffffff");
        deskItem = Convert("#f0f0f1");
        shortcut = Convert("#ecf6fb");
        shouldReview = Convert("#ffd8d2");
        text = Convert("#272f40");
        highlight = Convert("#ff9e8f");
        textAlpha1 = 0.9f;
        textAlpha2 = 0.6f;
    }
}
