/*
 * Checks captions over time. Looping sources stay up while playing and audible, and sources
 * started without a one-shot call are found by polling. Repeats merge and the number of lines is
 * capped. A scene unload clears the box and the caches, and errors in the caption path are logged
 * without reaching the game's audio call.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace LethalCaptions.Tests
{
    public class OverTimeTests : HostTest
    {
        private static readonly Vector3 At = new Vector3(0f, 0f, 3f);

        [Fact]
        public void LoopsStayUpWhilePlayingAndAudible()
        {
            // At 80 m the loop is out of range; moved to 3 m, its line appears and still shows 5 s
            // later.
            AudioSource s = Thumper(new Vector3(0f, 0f, 80f));
            s.loop = true;
            s.Play();
            Frames(0.3f);
            Assert.Empty(Texts());
            s.transform.position = At;
            Frames(0.3f);
            Frames(5f);
            Assert.Equal(new[] { "THUMPER ROARS" }, Texts());
            // Stopping the source, destroying its object, or swapping the clip of a playing source
            // each removes the line within 3.3 s. The new clip is not captioned, since the source
            // was not started again.
            s.Stop();
            Frames(3.3f);
            Assert.Empty(Texts());

            s.Play();
            Frames(0.3f);
            Object.Destroy(s.gameObject);
            Frames(3.3f);
            Assert.Empty(Texts());

            s = Thumper(At);
            s.loop = true;
            s.Play();
            Frames(0.3f);
            s.clip = Clip("another");
            Frames(3.3f);
            Assert.Empty(Texts());
        }

        [Fact]
        public void SourcesThatStartUnseenAreFoundByPolling()
        {
            var enemies = Make<RoundManager>("RoundManager", Vector3.zero);
            AudioSource roar = Thumper(At);
            enemies.SpawnedEnemies.Add(roar.GetComponent<EnemyAI>());
            var turret = Make<Turret>("Turret", At);
            turret.firingSFX = Clip("fire");
            AudioSource gun = Source(turret);
            gun.clip = turret.firingSFX;
            var spikes = Make<SpikeRoofTrap>("Spikes", At);
            spikes.spikeTrapAudio = Source(spikes);
            spikes.spikeTrapAudio.clip = Clip("slam");
            var cord = Make<ShipAlarmCord>("Cord", At);
            cord.hornClose = Source(cord);
            cord.hornClose.clip = Clip("horn");

            // Each source is set up the way its owner holds it and started with PlayScheduled; its
            // caption must appear within 0.3 s.
            foreach ((AudioSource s, string text) in new[] { (roar, "THUMPER ROARS"), (gun, "TURRET FIRING!"),
                (spikes.spikeTrapAudio, "SPIKE TRAP SLAMS"), (cord.hornClose, "SHIP HORN") })
            {
                ClearBox();
                s.PlayScheduled(AudioSettings.dspTime);
                Frames(0.3f);
                Assert.Equal(new[] { text }, Texts());
            }
            // Started again while playing: nothing new; after it stopped: heard again.
            cord.hornClose.PlayScheduled(AudioSettings.dspTime);
            Frames(1.5f);
            Assert.Equal(new[] { "SHIP HORN" }, Texts());
            cord.hornClose.PlayScheduled(AudioSettings.dspTime);
            Frames(0.3f);
            Assert.Equal(new[] { "SHIP HORN  X2" }, Texts());
        }

        [Fact]
        public void RepeatsMergeIntoOneLine()
        {
            // Right and left merge into one X2 line, and its arrow reads -90, the direction of
            // left at x -2 rather than right at x 5.
            AudioSource right = Thumper(new Vector3(5f, 0f, 0f)), left = Thumper(new Vector3(-2f, 0f, 0f));
            right.PlayOneShot(right.clip);
            Frames(0.4f);
            left.PlayOneShot(left.clip);
            Frames(0.05f);
            right.PlayOneShot(right.clip);
            Frames(0.05f);
            Line line = Lines().Single();
            Assert.Equal("THUMPER ROARS  X2", line.Text);
            Assert.Equal(-90f, line.Arrow.Value, 1);

            ClearBox();
            // After ClearBox, the looping source gives a plain line with no count.
            left.loop = true;
            left.Play();
            Frames(3f);
            Assert.Equal(new[] { "THUMPER ROARS" }, Texts());

            left.Stop();
            ClearBox();
            // Although MaxLines is 30, 25 distinct lines leave only 24, and the first, E0, is the
            // one dropped.
            Plugin.MaxLines.Value = 30;
            for (int i = 0; i < 25; i++)
            {
                var e = Make<EnemyAI>("Enemy", At);
                e.enemyType = new EnemyType { enemyName = "E" + i };
                Source(e).PlayOneShot(Clip("x"));
                Frames(0.05f);
            }
            string[] texts = Texts();
            Assert.Equal(24, texts.Length);
            Assert.DoesNotContain("E0 NOISE", texts);
            Assert.Contains("E1 NOISE", texts);
        }

        [Fact]
        public void ASceneUnloadClearsTheBoxAndTheCaches()
        {
            AudioSource s = Thumper(At);
            AudioClip roar = s.clip;
            Assert.Single(OneShot(s, roar));
            // Loading another scene empties the box while Captions.Instance lives on. Afterwards
            // the bare speaker gets nothing for the roar, so the clip's earlier caption is
            // forgotten, and a new thumper is captioned again.
            SceneManager.LoadScene("Next");
            Frames(0.05f);
            Assert.Empty(Texts());
            Assert.True(Captions.Instance != null);

            Make<StartOfRound>("StartOfRound", Vector3.zero).audioListener = Make<AudioListener>("Camera", Vector3.zero);
            Assert.Empty(OneShot(Source(new GameObject("Speaker").transform), roar));
            s = Thumper(At);
            Assert.Equal(new[] { "THUMPER ROARS" }, OneShot(s, s.clip));
        }

        [Fact]
        public void ErrorsStayOutOfTheGamesAudioCall()
        {
            AudioSource s = Thumper(At);
            var entry = Plugin.MaxDistance;
            // A null MaxDistance makes each caption attempt throw, yet all seven PlayOneShot calls
            // return and only five errors are logged; the finally puts the entry back for later
            // tests.
            Plugin.MaxDistance = null;
            try { for (int i = 0; i < 7; i++) s.PlayOneShot(s.clip); }
            finally { Plugin.MaxDistance = entry; }
            Assert.Equal(5, Regex.Matches(Log.ToString(), "Caption error: System.NullReferenceException").Count);
        }
    }
}
