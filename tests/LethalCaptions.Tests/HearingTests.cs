/*
 * Checks which sounds reach the caption box by how loud they would be where the listener stands.
 * It covers distance under each rolloff mode, 2D volume, muffling by walls, teammate deaths by
 * distance and walls, and ship alerts shown once each. Heard moves a source along +z and reports
 * whether a one-shot gave any caption.
 */
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace LethalCaptions.Tests
{
    public class HearingTests : HostTest
    {
        private static bool Heard(AudioSource s, float at)
        {
            s.transform.position = new Vector3(0f, 0f, at);
            return OneShot(s, s.clip).Length > 0;
        }

        [Fact]
        public void OnlyWhatIsLoudEnoughWhereYouStandIsCaptioned()
        {
            AudioSource s = Thumper(Vector3.zero);
            // With minDistance 100 the gain is still full at 60 m, so the cut between 59 and 61 m
            // comes from a distance limit, not from loudness.
            s.minDistance = 100f;
            Assert.True(Heard(s, 59f));
            Assert.False(Heard(s, 61f));

            // Gain 0.03 (MinLoudness) is reached at 33.3 m logarithmic (1 / d) ...
            s.minDistance = 1f;
            Assert.True(Heard(s, 32f));
            Assert.False(Heard(s, 35f));
            // ... at 10.7 m linear between 1 and 11 m ...
            s.rolloffMode = AudioRolloffMode.Linear;
            s.maxDistance = 11f;
            Assert.True(Heard(s, 10.5f));
            Assert.False(Heard(s, 10.9f));
            // ... and at 19.4 m on a curve falling from 1 to 0 over maxDistance 20.
            s.rolloffMode = AudioRolloffMode.Custom;
            s.maxDistance = 20f;
            s.SetCustomCurve(AudioSourceCurveType.CustomRolloff, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f)));
            Assert.True(Heard(s, 19f));
            Assert.False(Heard(s, 19.8f));

            // A 2D sound by its volume alone.
            s.spatialBlend = 0f;
            // A 2D sound ignores distance: volume 0.04 is heard even at 500 m, past that limit,
            // while 0.02 is not heard even at 0 m, which puts the bar between them.
            s.volume = 0.04f;
            Assert.True(Heard(s, 500f));
            s.volume = 0.02f;
            Assert.False(Heard(s, 0f));
        }

        [Fact]
        public void WallsMuffle()
        {
            AudioSource s = Thumper(new Vector3(0f, 0f, 10f));
            var wall = Make<BoxCollider>("Wall", new Vector3(0f, 0f, 5f));
            wall.gameObject.layer = 8;
            wall.size = new Vector3(4f, 4f, 0.2f);
            Assert.Equal(new[] { "THUMPER ROARS  (MUFFLED)" }, OneShot(s, s.clip));

            // 0.04 in the open, 0.04 x 0.55 behind the wall.
            s.volume = 0.4f;
            Assert.Empty(OneShot(s, s.clip));
            // Moving the wall 10 m aside takes it off the line to the source, and the open 0.04
            // passes.
            wall.transform.position = new Vector3(10f, 0f, 5f);
            Assert.Single(OneShot(s, s.clip));

            s.volume = 1f;
            wall.transform.position = new Vector3(0f, 0f, 5f);
            // With ShowMuffled off the line still shows, only without its mark; a wall at 0.7 m
            // with the source at 1.4 m leaves no mark either.
            Plugin.ShowMuffled.Value = false;
            Assert.Equal(new[] { "THUMPER ROARS" }, OneShot(s, s.clip));
            Plugin.ShowMuffled.Value = true;
            s.transform.position = new Vector3(0f, 0f, 1.4f);
            wall.transform.position = new Vector3(0f, 0f, 0.7f);
            Assert.Equal(new[] { "THUMPER ROARS" }, OneShot(s, s.clip));
        }

        [Fact]
        public void TeammatesDyingNearbyAreCaptioned()
        {
            var mate = Make<PlayerControllerB>("Mate", new Vector3(10f, 0f, 0f));
            Round.allPlayerScripts = new[] { Me, mate };
            // Dies sets the player alive and controlled, waits, then marks them dead, so the
            // caption comes from that change; it returns the lines shown afterwards.
            string[] Dies(PlayerControllerB p, string name, Vector3 at)
            {
                ClearBox();
                p.isPlayerDead = false;
                p.isPlayerControlled = true;
                p.playerUsername = name;
                p.placeOfDeath = at;
                Frames(0.3f);
                p.isPlayerDead = true;
                Frames(0.3f);
                return Texts();
            }
            Assert.Equal(new[] { "MATE DIED" }, Dies(mate, "Mate", Vector3.zero));
            // An empty username gives the generic text; a death 20 m away is heard and one 31 m
            // away is not, and the local player's own death never is.
            Assert.Equal(new[] { "A TEAMMATE DIED" }, Dies(mate, "", new Vector3(0f, 0f, 20f)));
            Assert.Empty(Dies(mate, "Mate", new Vector3(0f, 0f, 31f)));
            Assert.Empty(Dies(Me, "Me", Vector3.zero));
            var wall = Make<BoxCollider>("Wall", new Vector3(5f, 0f, 0f));
            wall.gameObject.layer = 8;
            wall.size = new Vector3(0.2f, 4f, 4f);
            Assert.Equal(new[] { "MATE DIED  (MUFFLED)" }, Dies(mate, "Mate", Vector3.zero));
            // While the ship phase is on, no death is captioned.
            Round.inShipPhase = true;
            Assert.Empty(Dies(mate, "Mate", Vector3.zero));
        }

        [Fact]
        public void ShipAlertsShowOnceEach()
        {
            var time = Make<TimeOfDay>("TimeOfDay", Vector3.zero);
            Frames(0.3f);
            time.shipLeavingAlertCalled = true;
            Frames(0.3f);
            Round.shipIsLeaving = true;
            Frames(0.3f);
            // The leaving line, raised later, is listed first; both are gone after 8 s more.
            Assert.Equal(new[] { "SHIP IS LEAVING!", "SHIP LEAVING SOON - GET BACK!" }, Texts());
            Frames(8f);
            Assert.Empty(Texts());

            // Flags raised while Ship is off are not captioned once it is back on, so the alerts
            // don't show late.
            time.shipLeavingAlertCalled = Round.shipIsLeaving = false;
            Frames(0.3f);
            Plugin.Ship.Value = false;
            time.shipLeavingAlertCalled = Round.shipIsLeaving = true;
            Frames(0.3f);
            Plugin.Ship.Value = true;
            Frames(0.3f);
            Assert.Empty(Texts());
        }
    }
}
