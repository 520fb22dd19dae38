// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUIStyle, GUIUtility, Event), its
// textures, sprites and fonts, and the UI pieces the game's HUD is made of (UnityEngine.UI.Image,
// CanvasGroup, TMPro's TextMeshProUGUI). Nothing is rendered: each label and texture drawn during
// a Repaint is recorded in GUI.drawn instead, so the host can read back what was drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Records what would be drawn instead of rendering it: GUI.Label and every DrawTexture
    /// overload go through Record. Record keeps an entry only while Event.current.type is Repaint,
    /// so a Layout pass leaves the list untouched. Each entry stores the current GUI.color and the
    /// turn read from the rotation part of GUI.matrix, which RotateAroundPivot composes onto.
    /// </summary>
    public enum EventType { Repaint = 7, Layout = 8 }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }
    public enum TextAnchor { UpperLeft, MiddleLeft = 3, MiddleCenter }
    public enum ScaleMode { StretchToFill, ScaleToFit = 2 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public sealed class Event
    {
        public static Event current { get; } = new Event();
        public EventType type { get; set; }
    }

    public sealed class GUIContent
    {
        public string text;
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontStyle = other.fontStyle; wordWrap = other.wordWrap; clipping = other.clipping; richText = other.richText;
            font = other.font; fontSize = other.fontSize; alignment = other.alignment;
        }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public bool richText { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }

        /// <summary>An estimate: each character 0.6 of the font size wide (13 px when unset).</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float px = fontSize > 0 ? fontSize : 13f;
            return new Vector2((content.text ?? "").Length * px * 0.6f, px * 1.3f);
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { wordWrap = true, clipping = TextClipping.Clip, richText = true };
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) => Record(position, text, null, style.font);
        public static void DrawTexture(Rect position, Texture image) => Record(position, null, image, null);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => Record(position, null, image, null);
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) => Record(position, null, image, null);

        /// <summary>Stand-in only: one label (text set) or texture drawn, with the colour and the
        /// rotation in degrees that GUI.matrix held.</summary>
        public struct Drawn
        {
            public Rect rect;
            public string text;
            public Texture texture;
            public Font font;
            public Color color;
            public float rotation;
        }

        /// <summary>Stand-in only: what the last Repaint drew, in order.</summary>
        public static readonly List<Drawn> drawn = new List<Drawn>();

        private static void Record(Rect r, string text, Texture tex, Font font)
        {
            if (Event.current.type != EventType.Repaint) return;
            float turn = (float)Math.Atan2(matrix.m10, matrix.m00) * Mathf.Rad2Deg;
            drawn.Add(new Drawn { rect = r, text = text, texture = tex, font = font, color = color, rotation = turn < -179.99f ? 180f : turn });
        }
    }

    public static class GUIUtility
    {
        /// <summary>Turns what is drawn next by angle degrees (clockwise on screen) around pivot.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            float c = Mathf.Cos(angle * Mathf.Deg2Rad), s = Mathf.Sin(angle * Mathf.Deg2Rad);
            var rot = new Matrix4x4
            {
                m00 = c, m01 = -s, m03 = pivot.x - c * pivot.x + s * pivot.y,
                m10 = s, m11 = c, m13 = pivot.y - s * pivot.x - c * pivot.y,
            };
            GUI.matrix = rot * GUI.matrix;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D white;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture => white ?? (white = new Texture2D(4, 4, TextureFormat.RGBA32, false));
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        /// <summary>
        /// SetPixels32, SetPixels and Apply do nothing in this stub, unlike Unity, which stores the
        /// pixels and uploads them on Apply; only width and height are kept.
        /// </summary>
        public void SetPixels32(Color32[] colors) { }
        public void SetPixels(Color[] colors) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        /// <summary>
        /// The pivot is ignored in this stub, unlike Unity, where the created sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public sealed class CanvasGroup : Component { }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.ScriptableObject
    {
        public UnityEngine.Font sourceFontFile;
    }

    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
        public TMP_FontAsset font { get; set; }
    }
}
