using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LCVitals
{
    // IMGUI drawing kit in the ship's CRT style: amber text over dark plates, segment rails,
    // and a life icon that turns red with damage.
    internal static class HudDraw
    {
        public static Color Orange = new Color(1.00f, 0.39f, 0.02f, 1f);  // #FF6405
        public static Color OrangeDim = new Color(0.72f, 0.28f, 0.02f, 1f);
        public static readonly Color Red = new Color(1.00f, 0.17f, 0.12f, 1f);  // #FF2B1E
        public static readonly Color Scrap = new Color(0.40f, 1.00f, 0.38f, 1f);
        public static readonly Color Blue = new Color(0.38f, 0.72f, 1.00f, 1f);
        public static readonly Color Gold = new Color(1.00f, 0.80f, 0.25f, 1f);
        public static readonly Color Grey = new Color(0.52f, 0.50f, 0.48f, 1f);
        public static readonly Color Ink = new Color(0.03f, 0.012f, 0f, 1f);
        public static float ScaleFactor = 1f;
        private static GUIStyle text;
        // The game's own UI font (3270) and warm orange, borrowed from HUDManager.
        private static Font font;
        private static Texture2D scan;
        private static Texture2D silOutline;
        private static Texture2D silFill;
        private static Texture iconOut;       // game's life icon outline
        private static Texture iconRed;       // same icon, the red part
        private static Rect iconOutUV, iconRedUV;
        private static bool gameIcon, gameFont, gameColor;
        private static int tries;
        private static float nextTry;

        public static GUIStyle Style { get { return text; } }
        public static Font Font { get { return font; } }
        public static void Begin(float scale)
        {
            // Layout is written in 1080p pixels. A 1440p screen at scale 1 gives 1.333, and at
            // scale 0.5 gives 0.667.
            ScaleFactor = Screen.height / 1080f * scale;
            // Built on the first Begin because GUI.skin can only be read inside OnGUI. Borrow
            // relies on text already existing here.
            if (text == null)
            {
                text = new GUIStyle(GUI.skin.label);
                text.fontStyle = FontStyle.Bold;
                text.wordWrap = false;
                text.clipping = TextClipping.Overflow;
                text.richText = false;  // an item or room name may contain < > &: must print verbatim
                scan = MakeScan();  // scanlines to tile across panels
                MakeSilhouette(out silOutline, out silFill);
            }
            // The game loads its assets a little after we start, so keep watching for a while.
            if ((!gameIcon || !gameFont || !gameColor) && tries < 6 && Time.unscaledTime >= nextTry)
            {
                // The next check is scheduled before HUDManager is tested, so a missing HUD also
                // waits 5 s.
                nextTry = Time.unscaledTime + 5f;
                // Only attempts made while the HUD exists count. That allows at most 6 attempts, 5
                // s apart, once it appears.
                if (HUDManager.Instance != null) { tries++; Borrow(); }
            }
        }

        // The HUD's look, checked in one go:
        //   its life icon (outline, with the red part drawn over it as damage),
        //   the text pixel font (HUDManager.weightCounter.font is "3270-Regular SDF"), and amber = the weight counter's colour.
        private static void Borrow()
        {
            // Any exception ends this attempt silently. Whatever was borrowed stays, and each flag
            // still false is tried again on a later attempt.
            try
            {
                var h = HUDManager.Instance;
                if (h == null) return;
                if (!gameColor && h.weightCounter != null)
                {
                    Color c = h.weightCounter.color;
                    // A near-black colour (r+g+b ≤ 0.3) is ignored, so the default amber stays and
                    // the colour is checked again next time.
                    if (c.r + c.g + c.b > 0.3f)
                    {
                        Orange = new Color(c.r, c.g, c.b, 1f);
                        // Dim stays at 72% of the borrowed colour, the same ratio as the defaults
                        // (1.00 → 0.72).
                        OrangeDim = new Color(c.r * 0.72f, c.g * 0.72f, c.b * 0.72f, 1f);
                        gameColor = true;
                    }
                }
                if (!gameFont)
                {
                    Font f = null;
                    if (h.weightCounter != null && h.weightCounter.font != null)
                        f = h.weightCounter.font.sourceFontFile;
                    // Falls back to the first loaded Font whose name contains "3270", in any case.
                    if (f == null)
                        foreach (Font x in Resources.FindObjectsOfTypeAll<Font>())
                            if (x != null && x.name.IndexOf("3270", StringComparison.OrdinalIgnoreCase) >= 0) { f = x; break; }
                    if (f != null) { font = f; text.font = f; gameFont = true; }
                }
                if (!gameIcon && h.selfRedCanvasGroup != null)
                {
                    Image red = h.selfRedCanvasGroup.GetComponent<Image>();
                    Image outline = null;
                    Transform parent = h.selfRedCanvasGroup.transform.parent;
                    if (parent != null)
                    {
                        // The outline is the parent's Image, or else the first sibling other than
                        // the red one that has a sprite.
                        outline = parent.GetComponent<Image>();
                        if (outline == null)
                            foreach (Transform t in parent)
                                if (t != h.selfRedCanvasGroup.transform) { Image im = t.GetComponent<Image>(); if (im != null && im.sprite != null) { outline = im; break; } }
                    }
                    if (red != null && red.sprite != null && outline != null && outline.sprite != null)
                    {
                        iconRed = red.sprite.texture; iconRedUV = UV(red.sprite);
                        iconOut = outline.sprite.texture; iconOutUV = UV(outline.sprite);
                        // The game icon is used only when both textures exist. Otherwise Icon
                        // draws the built silhouette.
                        gameIcon = iconRed != null && iconOut != null;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sprites may sit in an atlas, so the pixel rect becomes 0..1 texture coords: x 256 in a
        /// 1024-wide texture gives 0.25.
        /// </summary>
        private static Rect UV(Sprite s)
        {
            Rect r = s.textureRect; float w = s.texture.width, h = s.texture.height;
            return new Rect(r.x / w, r.y / h, r.width / w, r.height / h);
        }

        public static void Fill(Rect r, Color c)
        {
            // GUI.color is left set. Later draws set their own, and End restores white.
            GUI.color = c;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
        }

        // Readable text: a black drop shadow underneath, then the colour on top.
        public static void Text(Rect r, string s, float size, Color c, TextAnchor a)
        {
            if (string.IsNullOrEmpty(s)) return;
            text.fontSize = FontPx(size);
            text.alignment = a;
            // The shadow offset is at least 1 px: ScaleFactor 1 gives round(1.2) = 1, and 2 gives
            // round(2.4) = 2.
            float d = Mathf.Max(1f, Mathf.Round(ScaleFactor * 1.2f));
            GUI.color = new Color(Ink.r, Ink.g, Ink.b, c.a * 0.9f);
            GUI.Label(new Rect(r.x + d, r.y + d, r.width, r.height), s, text);
            // A second shadow, half the offset up-left, thickens the dark edge on every side.
            GUI.Label(new Rect(r.x - d * 0.5f, r.y - d * 0.5f, r.width, r.height), s, text);
            GUI.color = c;
            GUI.Label(r, s, text);
        }
        /// <summary>
        /// Size is floored at 12 before scaling and the result at 10 px: 16 at ScaleFactor 0.5
        /// gives 8, then 10.
        /// </summary>
        static int FontPx(float size) { return Mathf.Max(10, Mathf.RoundToInt(Mathf.Max(size, 12f) * ScaleFactor)); }

        // Width the label would take at that size, for laying panels out around it.
        static readonly GUIContent tmp = new GUIContent();
        public static float Width(string s, float size)
        {
            // Uses the same FontPx and shared style as Text, so the measured width matches what
            // Text draws.
            text.fontSize = FontPx(size);
            tmp.text = s;
            return text.CalcSize(tmp).x;
        }

        // Dark plate under each item, with faint scanlines and a floodlight-orange frame.
        public static void Panel(Rect r, float alpha)
        {
            Fill(r, new Color(0.02f, 0.008f, 0.0f, alpha));
            GUI.color = new Color(Orange.r, Orange.g, Orange.b, 0.06f);
            // The 3-pixel tile repeats every 3·ScaleFactor px: a 90 px panel at scale 1 gets 30
            // repeats. Max(1, …) avoids dividing by zero at tiny scales.
            GUI.DrawTextureWithTexCoords(r, scan, new Rect(0, 0, 1, r.height / Mathf.Max(1f, 3f * ScaleFactor)), true);
            Color o = new Color(Orange.r, Orange.g, Orange.b, 0.35f);
            float t = Mathf.Max(1f, ScaleFactor);
            Fill(new Rect(r.x, r.y, r.width, t), o);
            Fill(new Rect(r.x, r.yMax - t, r.width, t), o);
            Fill(new Rect(r.x, r.y, t, r.height), o);
            Fill(new Rect(r.xMax - t, r.y, t, r.height), o);
            // Corner brackets are 12 scaled px, but at most 30% of the shorter side so they never
            // meet on small panels.
            float cnr = Mathf.Min(12f * ScaleFactor, Mathf.Min(r.width, r.height) * 0.3f);
            float th = Mathf.Max(2f, 2f * ScaleFactor);
            Color b = Orange;
            Fill(new Rect(r.x, r.y, cnr, th), b); Fill(new Rect(r.x, r.y, th, cnr), b);
            Fill(new Rect(r.xMax - cnr, r.y, cnr, th), b); Fill(new Rect(r.xMax - th, r.y, th, cnr), b);
            Fill(new Rect(r.x, r.yMax - th, cnr, th), b); Fill(new Rect(r.x, r.yMax - cnr, th, cnr), b);
            Fill(new Rect(r.xMax - cnr, r.yMax - th, cnr, th), b); Fill(new Rect(r.xMax - th, r.yMax - cnr, th, cnr), b);
        }

        // A segment rail: `frac` filled, in `c`.
        public static void Bar(Rect r, float frac, Color c, int segments)
        {
            frac = Mathf.Clamp01(frac);
            // With no segments, a dim track is drawn with one continuous fill over it.
            if (segments <= 0) { Fill(r, new Color(c.r, c.g, c.b, 0.15f)); Fill(new Rect(r.x, r.y, r.width * frac, r.height), c); return; }
            float gap = Mathf.Max(1f, 2f * ScaleFactor);
            // Width 100, 5 segments, gap 2 gives (100 − 8) / 5 = 18.4 px each.
            float segW = (r.width - gap * (segments - 1)) / segments;
            float lit = frac * segments;
            for (int i = 0; i < segments; i++)
            {
                // Each segment's own fill: frac 0.5 over 5 segments gives lit 2.5, so segments 0–1
                // are full, 2 is half, and 3–4 are empty.
                float f = Mathf.Clamp01(lit - i);
                Rect sr = new Rect(r.x + i * (segW + gap), r.y, segW, r.height);
                Fill(sr, new Color(c.r, c.g, c.b, 0.14f));
                if (f > 0f) Fill(new Rect(sr.x, sr.y, sr.width * f, sr.height), c);
            }
        }

        // life icon: amber when OK; its own red when hurt, grey with an X when dead
        public static void Icon(Rect r, float damage01, bool dead, Color tint)
        {
            Color outline = dead ? Grey : tint;
            if (gameIcon)
            {
                // The game's icon: its outline, with the red part drawn over it as damage.
                GUI.color = outline;
                GUI.DrawTextureWithTexCoords(r, iconOut, iconOutUV, true);
                // Damage below 0.01 draws no red. Otherwise the red part's alpha equals the
                // damage.
                if (!dead && damage01 > 0.01f)
                {
                    // A white tint keeps the sprite's own red.
                    GUI.color = new Color(1f, 1f, 1f, Mathf.Clamp01(damage01));
                    GUI.DrawTextureWithTexCoords(r, iconRed, iconRedUV, true);
                }
            }
            else
            {
                GUI.color = outline;
                GUI.DrawTexture(r, silOutline, ScaleMode.ScaleToFit, true);
                if (!dead && damage01 > 0.01f)
                {
                    GUI.color = new Color(Red.r, Red.g, Red.b, Mathf.Clamp01(damage01));
                    GUI.DrawTexture(r, silFill, ScaleMode.ScaleToFit, true);
                }
            }
            // Divided by ScaleFactor because FontPx multiplies it back, making the X about 70% of
            // the rect height in pixels (subject to FontPx's floors).
            if (dead) { GUI.color = Red; Text(r, "X", r.height * 0.70f / Mathf.Max(0.01f, ScaleFactor), Red, TextAnchor.MiddleCenter); }
        }

        // one-line note with its own little panel
        public static void Toast(string s, float yFrac, Color c)
        {
            // Measured text plus 18 scaled px of padding on each side, centred across the screen,
            // with its top at yFrac of the screen height.
            float w = Width(s, 17f) + 36f * ScaleFactor, h = 30f * ScaleFactor;
            Rect r = new Rect((Screen.width - w) / 2f, Screen.height * yFrac, w, h);
            Panel(r, 0.6f);
            Text(r, s, 17f, c, TextAnchor.MiddleCenter);
        }
        public static void End() { GUI.color = Color.white; }

        // 1x3 scanline tile: one lit pixel over two empty ones (the CRT look), tiled across panels
        private static Texture2D MakeScan()
        {
            // Point filtering with repeat keeps each scanline one crisp texel when tiled.
            Texture2D t = new Texture2D(1, 3, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Point, hideFlags = HideFlags.HideAndDontSave };
            t.SetPixels(new Color[] { new Color(1, 1, 1, 1), new Color(1, 1, 1, 0), new Color(1, 1, 1, 0) });
            // The second argument frees the CPU copy, so these pixels can't be written again.
            t.Apply(false, true);
            return t;
        }

        // a chunky suited silhouette built from distance fields:
        // one shape filled as a plate, one as an outline
        private static void MakeSilhouette(out Texture2D outline, out Texture2D fill)
        {
            int w = 48, h = 96;
            outline = new Texture2D(w, h, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
            fill = new Texture2D(w, h, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
            Color32[] o = new Color32[w * h];
            Color32[] f = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    // pixel centre, y measured up from the bottom
                    float px = x + 0.5f, py = (h - y) - 0.5f;
                    float d = Body(px, py);          // < 0 inside, ~px from edge each pixel
                    // The fill is opaque at d ≤ −0.5 and fades to 0 at d = 0.5, giving a one-pixel
                    // anti-aliased edge.
                    byte fa = (byte)(Mathf.Clamp01(0.5f - d) * 255f);
                    // The ring is centred 1.2 px inside the edge and fades out 1.6 px either side,
                    // covering d −2.8 to 0.4.
                    byte oa = (byte)(Mathf.Clamp01(1.6f - Mathf.Abs(d + 1.2f)) * 255f);
                    f[y * w + x] = new Color32(255, 255, 255, fa);
                    // The outline also carries the fill at a sixth of its alpha (255 → 42), so the
                    // body reads faintly inside.
                    o[y * w + x] = new Color32(255, 255, 255, (byte)Mathf.Max(oa, fa / 6));
                }
            outline.SetPixels32(o); outline.Apply(false, true);
            fill.SetPixels32(f); fill.Apply(false, true);
        }
        static float Body(float x, float y)
        {
            // Shape coords: head at y 12, legs ending by y 94.5. Unity fills rows from the bottom,
            // so with py = h − y the head lands at the top of the texture.
            float d = Circle(x, y, 24, 12, 8.5f);                                  // head
            d = Mathf.Min(d, Box(x, y, 24, 38, 11, 16, 5));                        // torso
            d = Mathf.Min(d, Capsule(x, y, 14, 26, 8, 52, 3.6f));                  // L arm
            d = Mathf.Min(d, Capsule(x, y, 34, 26, 40, 52, 3.6f));                 // R arm
            d = Mathf.Min(d, Capsule(x, y, 19, 54, 18, 90, 4.5f));                 // L leg
            d = Mathf.Min(d, Capsule(x, y, 29, 54, 30, 90, 4.5f));                 // R leg
            return d;
        }
        static float Circle(float x, float y, float cx, float cy, float r) { return new Vector2(x - cx, y - cy).magnitude - r; }
        static float Box(float x, float y, float cx, float cy, float hx, float hy, float rad)
        {
            float dx = Mathf.Abs(x - cx) - (hx - rad), dy = Mathf.Abs(y - cy) - (hy - rad);
            // Rounded box: hx and hy are half extents including the corner radius rad.
            return new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0) - rad;
        }
        static float Capsule(float x, float y, float ax, float ay, float bx, float by, float r)
        {
            Vector2 p = new Vector2(x - ax, y - ay), ab = new Vector2(bx - ax, by - ay);
            // Clamping t to 0..1 rounds the ends. Every call gives distinct endpoints, so
            // sqrMagnitude is never zero.
            float t = Mathf.Clamp01(Vector2.Dot(p, ab) / ab.sqrMagnitude);
            return (p - ab * t).magnitude - r;
        }
    }

    // Cached strings for 0..1000, so a number drawn every frame builds no garbage.
    internal static class Num
    {
        static readonly string[] small = new string[1001];
        /// <summary>
        /// Each value is cached on first use. Values outside 0..1000 allocate a new string on every
        /// call.
        /// </summary>
        public static string ToCachedString(int v) { return v >= 0 && v <= 1000 ? (small[v] ?? (small[v] = v.ToString())) : v.ToString(); }
    }

    // A string rebuilt from a few moving numbers (a distance, a countdown). Only rebuilt when
    // the whole-units key changes, so the label builds garbage a few times a second instead of 60.
    internal sealed class Cached
    {
        /// <summary>
        /// Starts at long.MinValue so the first Stale with any other key returns true. Stale stores
        /// the key, so the caller must rebuild Value whenever it returns true.
        /// </summary>
        long key = long.MinValue;
        public string Value = "";
        public bool Stale(long k) { if (k == key) return false; key = k; return true; }
        public void Reset() { key = long.MinValue; }
    }
}
