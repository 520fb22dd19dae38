/*
 * Checks that the mod loads its settings, patches audio playback and builds its caption object,
 * then follows caption lines from sound to screen. One-shot, Play and PlayDelayed sounds must each
 * produce caption text. Lines must point toward their source as it moves, expire on time and clear
 * when captions are switched off.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace LethalCaptions.Tests
{
    public class StartTests : HostTest
    {
        [Fact]
        public void LoadingBindsEverySettingPatchesAndMakesTheCaptionObject()
        {
            string[] cfg = File.ReadAllLines(Cfg);
            // Each setting should write one description header and one key assignment, so both
            // counts must match the number of settings.
            Assert.Equal(24, cfg.Count(l => l.StartsWith("## ")));
            Assert.Equal(24, cfg.Count(l => !l.StartsWith("#") && l.Contains(" = ")));
            Assert.Contains("OffsetX = 30", cfg);
            Assert.Equal(30f, Plugin.OffsetX.Value);
            Assert.Contains("LethalCaptions loaded", Log.ToString());
            Assert.Equal("LethalCaptions", Captions.Instance.gameObject.name);
            // HideAndDontSave keeps the object out of the hierarchy and stops it from being saved
            // with or destroyed by a scene.
            Assert.Equal(HideFlags.HideAndDontSave, Captions.Instance.gameObject.hideFlags);
        }

        [Fact]
        public void AOneShotIsCaptionedAtItsVolumeScale()
        {
            AudioSource s = Thumper(new Vector3(5f, 0f, 0f));
            Assert.Equal(new[] { "THUMPER ROARS" }, OneShot(s, s.clip));
            // 1/5 of the volume reaches the listener; a tenth of that is under MinLoudness.
            Assert.Empty(OneShot(s, s.clip, 0.1f));
        }

        [Fact]
        public void PlayAndPlayDelayedAreCaptioned()
        {
            Round.shipDepartSFX = Clip("depart", 8f);
            AudioSource ship = Source(new GameObject("Ship").transform, 0f);
            ship.clip = Round.shipDepartSFX;
            ship.Play();
            Frames(0.05f);
            Assert.Equal(new[] { "SHIP TAKING OFF" }, Texts());
            // Clearing first means the second assertion can only pass if PlayDelayed itself
            // captions.
            ClearBox();
            ship.PlayDelayed(2f);
            Frames(0.05f);
            Assert.Equal(new[] { "SHIP TAKING OFF" }, Texts());
        }

        [Fact]
        public void LinesExpireFollowTheirSourceAndClearWhenDisabled()
        {
            Plugin.Seconds.Value = 2f;
            AudioSource s = Thumper(new Vector3(5f, 0f, 0f));
            s.PlayOneShot(s.clip);
            Frames(2.8f);
            // A source at +x gives an arrow of 90 degrees, and the mirrored position gives -90.
            Assert.Equal(90f, Lines().Single().Arrow.Value, 1);
            s.transform.position = new Vector3(-5f, 0f, 0f);
            Frames(0.1f);
            Assert.Equal(-90f, Lines().Single().Arrow.Value, 1);
            Frames(0.3f);
            Assert.Empty(Texts());

            // A 10 s clip adds at most 6 s.
            s.PlayOneShot(Clip("long roar", 10f));
            s.PlayOneShot(s.clip);
            // 2 s plus the 6 s cap makes 8 s, so the line is present at 7.8 s and gone by 8.2 s.
            Frames(7.8f);
            Assert.Single(Texts());
            Frames(0.4f);
            Assert.Empty(Texts());

            s.PlayOneShot(s.clip);
            // Switching captions off must drop the live line, and switching them back on must not
            // restore it.
            Plugin.Enabled.Value = false;
            Frames(0.05f);
            Plugin.Enabled.Value = true;
            Frames(0.05f);
            Assert.Empty(Texts());
        }
    }
}
