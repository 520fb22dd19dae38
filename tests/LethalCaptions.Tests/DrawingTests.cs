/*
 * Checks the caption box as it is drawn: its place for each corner setting and its row height, and
 * the order and marks of its lines. It also covers arrows beside lines and around the screen
 * centre, colours by kind, the fade and hit bar, and the switch to the game HUD's colour and font.
 * Each test builds sources, advances time with Frames, then reads GUI.drawn or Lines() and
 * Texts().
 */
using System.Linq;
using LCVitals;
using TMPro;
using UnityEngine;
using Xunit;

namespace LethalCaptions.Tests
{
    public class DrawingTests : HostTest
    {
        private static readonly Vector3 At = new Vector3(0f, 0f, 3f);

        /// <summary>
        /// Compares only red, green and blue, to three decimals, so a line that has started fading
        /// still matches its kind's colour.
        /// </summary>
        private static void SameHue(Color want, Color got)
        {
            Assert.Equal(want.r, got.r, 3);
            Assert.Equal(want.g, got.g, 3);
            Assert.Equal(want.b, got.b, 3);
        }

        /// <summary>A line kept up by a looping, non-dangerous sound.</summary>
        private static AudioSource Hum(Vector3 at)
        {
            var snail = Make<EnemyAI>("Snail", at);
            snail.enemyType = new EnemyType { enemyName = "Snail" };
            AudioSource s = Source(snail);
            s.clip = Clip("hum");
            s.loop = true;
            s.Play();
            return s;
        }

        [Fact]
        public void TheBoxSitsAtItsCornerAndSizesItsRows()
        {
            Hum(At);
            Plugin.OffsetX.Value = 40f;
            Plugin.OffsetY.Value = 100f;
            foreach (string corner in new[] { "BottomRight", "BottomLeft", "TopRight", "TopLeft", "BottomCenter" })
            {
                Plugin.Corner.Value = corner;
                Frames(0.05f);
                // The box is the first thing drawn in the Repaint. Offsets count inward from the
                // chosen edges of a 1920 by 1080 screen: on the right x is 1920 - 40 - width, at
                // the bottom y is 1080 - 100 - height, and BottomCenter centres x.
                Rect box = GUI.drawn[0].rect;
                float x = corner == "BottomCenter" ? (1920f - box.width) / 2f : corner.EndsWith("Left") ? 40f : 1880f - box.width;
                Assert.Equal(x, box.x, 2);
                Assert.Equal(corner.StartsWith("Top") ? 100f : 980f - box.height, box.y, 2);
            }
            // Rows are 28 px at the default settings; TextSize 20 at Scale 2 makes them 64.
            Assert.Equal(28f, Lines()[0].Rect.height, 2);
            Plugin.TextSize.Value = 20f;
            Plugin.Scale.Value = 2f;
            Frames(0.05f);
            Assert.Equal(64f, Lines()[0].Rect.height, 2);
        }

        [Fact]
        public void DangerComesFirstThenTheNewestWithTheirMarks()
        {
            Plugin.Other.Value = true;
            var closet = Make<AnimatedObjectTrigger>("Closet", new Vector3(5f, 6f, 0f));
            closet.boolTrueAudios = new[] { Clip("creak") };
            Source(closet).PlayOneShot(closet.boolTrueAudios[0]);
            var wall = Make<BoxCollider>("Wall", new Vector3(0f, 0f, 5f));
            wall.gameObject.layer = 8;
            // Both thumpers sit behind the layer 8 collider at z 5, so their line is muffled; b
            // plays 0.4 s after a and joins it as X2.
            AudioSource a = Thumper(new Vector3(0f, 0f, 10f)), b = Thumper(new Vector3(0.5f, 0f, 10f));
            a.PlayOneShot(a.clip);
            Frames(0.4f);
            b.PlayOneShot(b.clip);
            var pit = Make<AnimatedObjectTrigger>("Pit", new Vector3(0f, -6f, 3f));
            pit.boolTrueAudios = new[] { Clip("thud") };
            Source(pit).PlayOneShot(pit.boolTrueAudios[0]);
            Frames(0.05f);
            // The thumper line leads though it is older; of the other two, the pit, played last,
            // comes before the closet. ABOVE and BELOW follow from their y of 6 and -6.
            Assert.Equal(new[] { "THUMPER ROARS  X2  (MUFFLED)", "PIT OPENS  (BELOW)", "CLOSET OPENS  (ABOVE)" }, Texts());
            Plugin.MaxLines.Value = 2;
            Frames(0.05f);
            Assert.Equal(2, Texts().Length);
        }

        [Fact]
        public void ArrowsPointAtTheirSources()
        {
            // Plays a one-shot from a new thumper and returns the only line's arrow; a blend of 0
            // makes the sound 2D, which gets no arrow.
            float? ArrowTo(Vector3 at, float blend = 1f)
            {
                AudioSource s = Thumper(at);
                s.spatialBlend = blend;
                OneShot(s, s.clip);
                return Lines().Single().Arrow;
            }
            // With the listener facing +z, a source ahead reads 0, one at +x reads 90 and one
            // behind reads 180; once the listener faces +x, that +x source reads 0.
            Assert.Equal(0f, ArrowTo(new Vector3(0f, 0f, 5f)).Value, 1);
            Assert.Equal(90f, ArrowTo(new Vector3(5f, 0f, 0f)).Value, 1);
            Assert.Equal(180f, ArrowTo(new Vector3(0f, 0f, -5f)).Value, 1);
            Assert.Null(ArrowTo(At, 0f));
            Listener.transform.forward = new Vector3(1f, 0f, 0f);
            Assert.Equal(0f, ArrowTo(new Vector3(5f, 0f, 0f)).Value, 1);

            // Around the crosshair too, for a danger line.
            int Around() => GUI.drawn.Count(d => d.texture?.width == 48 && (d.rect.center - new Vector2(960f, 540f)).magnitude < 100f);
            // Around counts 48 px wide textures centred within 100 px of (960, 540): the thumper
            // line gives two, the looping hum none.
            Assert.Equal(2, Around());
            Plugin.CrosshairArrows.Value = false;
            Frames(0.05f);
            Assert.Equal(0, Around());
            Plugin.CrosshairArrows.Value = true;
            ClearBox();
            Hum(At);
            Frames(0.3f);
            Assert.Equal(0, Around());
        }

        [Fact]
        public void LinesAreColouredByKindAndFade()
        {
            AudioSource thumper = Thumper(At);
            // A one-shot thumper line is red and the ship-depart clip gold; the looping hum is
            // orange in the open and OrangeDim once a wall stands between.
            SameHue(HudDraw.Red, Color(OneShot(thumper, thumper.clip)));
            Round.shipDepartSFX = Clip("depart");
            SameHue(HudDraw.Gold, Color(OneShot(Source(new GameObject("Ship").transform, 0f), Round.shipDepartSFX)));
            ClearBox();
            AudioSource hum = Hum(new Vector3(0f, 0f, 10f));
            Frames(0.3f);
            SameHue(HudDraw.Orange, Lines()[0].Color);
            Make<BoxCollider>("Wall", new Vector3(0f, 0f, 5f)).gameObject.layer = 8;
            Frames(0.3f);
            SameHue(HudDraw.OrangeDim, Lines()[0].Color);
            hum.Stop();

            // 3 s plus the 1 s clip: full until the last second, then fading; the hit bar only at first.
            ClearBox();
            thumper.PlayOneShot(thumper.clip);
            // Bars counts 3 px wide draws, the hit bar. The line lasts 4 s: at 2.0 s its alpha is
            // still full, and at 3.5 s, halfway through the last second, it is half.
            int Bars() => GUI.drawn.Count(d => d.rect.width == 3f);
            Frames(0.1f);
            Assert.Equal(1, Bars());
            Frames(1.9f);
            Assert.Equal(0, Bars());
            float full = Lines()[0].Color.a;
            Frames(1.5f);
            Assert.Equal(0.5f, Lines()[0].Color.a / full, 1);
        }

        private static Color Color(string[] shown) => Lines().Single(l => l.Text == shown.Single()).Color;

        [Fact]
        public void TheBoxTakesTheGameHudsLookOnceItLoads()
        {
            var amber = new Color(1f, 0.39f, 0.02f);
            Hum(At);
            // A near-black weight counter colour is not taken up, so the box stays amber; the
            // bright cyan one is, along with the font asset's source font.
            Frames(5.1f);
            SameHue(amber, Lines()[0].Color);
            var hud = Make<HUDManager>("HUD", Vector3.zero);
            hud.weightCounter = Make<TextMeshProUGUI>("Weight", Vector3.zero);
            hud.weightCounter.color = new Color(0.1f, 0.1f, 0.05f);
            Frames(5.1f);
            SameHue(amber, Lines()[0].Color);

            var font = new Font("HUD font");
            hud.weightCounter.color = new Color(0.2f, 0.85f, 1f);
            hud.weightCounter.font = new TMP_FontAsset { sourceFontFile = font };
            Frames(5.1f);
            SameHue(new Color(0.2f, 0.85f, 1f), Lines()[0].Color);
            Assert.Same(font, Lines()[0].Font);
        }
    }
}
