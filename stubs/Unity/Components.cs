// Stand-in for the Unity engine: the camera, renderers, colliders and 2D physics queries. Renderers, the canvas,
// bodies and edge colliders only hold what they are given: nothing is drawn and nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An orthographic camera over Screen.width by Screen.height pixels.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        public Color backgroundColor { get; set; }
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The active camera tagged MainCamera.</summary>
        public static Camera main => GameObject.all.Where(g => g.activeInHierarchy && g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = new Color(1, 1, 1);
        public Vector2 size { get; set; }
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public Gradient colorGradient { get; set; }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; }
        public GradientAlphaKey[] alphaKeys { get; private set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Canvas : Behaviour
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public static class SortingLayer
    {
        static readonly List<string> names = new();

        public static int NameToID(string name)
        {
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name) + 1;
        }
    }

    public class Collider2D : Behaviour { }

    /// <summary>Its box is the position plus offset, of its size.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public Vector2 offset { get; set; }

        internal bool Overlaps(Vector2 min, Vector2 max)
        {
            var center = (Vector2)transform.position + offset;
            Vector2 lo = center - size / 2, hi = center + size / 2;
            return lo.x <= max.x && min.x <= hi.x && lo.y <= max.y && min.y <= hi.y;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; }
    }

    public enum ForceMode2D { Impulse }

    public class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public void AddForce(Vector2 force, ForceMode2D mode) { }
        public void AddTorque(float torque, ForceMode2D mode) { }
    }

    public class Collision2D
    {
        public Collider2D collider { get; set; }
    }

    /// <summary>Queries over the enabled box colliders of objects active in hierarchy.</summary>
    public static class Physics2D
    {
        static IEnumerable<BoxCollider2D> Boxes() => GameObject.all.Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<BoxCollider2D>()).Where(box => box.enabled);

        public static Collider2D[] OverlapPointAll(Vector2 point) =>
            Boxes().Where(box => box.Overlaps(point, point)).ToArray();

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) =>
            Boxes().Where(box => box.Overlaps(point - size / 2, point + size / 2)).ToArray();
    }
}
