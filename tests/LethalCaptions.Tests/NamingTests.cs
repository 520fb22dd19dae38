/*
 * Checks the caption text chosen for a sound from what surrounds its source. The text can come
 * from the enemy or item that owns it, the field or EnemyType entry holding the clip, the object's
 * name, a relay such as a walkie, or HUD clips. It also covers how Sounds.Human makes asset names
 * readable, the per-category switches, and the skipping of the player's own items.
 */
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace LethalCaptions.Tests
{
    public class NamingTests : HostTest
    {
        // Enemies of another mod: named from their fields, their EnemyType or their type's name.
        public class PushyAI : EnemyAI { public AudioClip pushingAlertSFX; }
        public class SnowGolemAI : EnemyAI { }

        private static readonly Vector3 At = new Vector3(0f, 0f, 3f);

        /// <summary>The caption of a one-shot of the clip on a new source on the owner's object.</summary>
        private static string Name(Component owner, AudioClip clip) => OneShot(Source(owner), clip).SingleOrDefault();

        [Fact]
        public void SoundsAreNamedFromWhatHoldsThemAndWhoOwnsThem()
        {
            Plugin.Other.Value = true;
            var hud = Make<HUDManager>("HUD", Vector3.zero);
            hud.criticalInjury = Clip("injury");
            // DaytimeMusic is registered so that the bare speaker below, playing it, gives no
            // caption.
            Make<SoundManager>("SoundManager", Vector3.zero).DaytimeMusic = new[] { Clip("day") };

            var thumper = Make<CrawlerAI>("Crawler", At);
            thumper.enemyType = new EnemyType { enemyName = "Crawler" };
            // Thumper is the name shown for this enemy. A clip held in shortRoar says ROARS, an
            // unknown clip says NOISE, and one named with Walk says FOOTSTEPS.
            thumper.shortRoar = Clip("roar");
            Assert.Equal("THUMPER ROARS", Name(thumper, thumper.shortRoar));
            Assert.Equal("THUMPER NOISE", Name(thumper, Clip("grunt")));
            Assert.Equal("THUMPER FOOTSTEPS", Name(thumper, Clip("CrawlerWalk3")));

            var trap = Make<SpikeRoofTrap>("Trap", At);
            trap.spikeTrapAudio = Source(trap);
            Assert.Equal(new[] { "SPIKE TRAP SLAMS" }, OneShot(trap.spikeTrapAudio, Clip("slam")));

            // Clips in the EnemyType give DIES, STUNNED and HURT, and the other mod's
            // pushingAlertSFX field gives its readable field name. A clip held only by the
            // animation event falls back to NOISE. A class with no EnemyType is named from its
            // type, so SnowGolemAI reads SNOW GOLEM.
            var type = new EnemyType { enemyName = "Snail", deathSFX = Clip("a"), stunSFX = Clip("b"), hitBodySFX = Clip("c") };
            var pushy = Make<PushyAI>("Pushy", At);
            pushy.enemyType = type;
            pushy.pushingAlertSFX = Clip("d");
            var anim = pushy.gameObject.AddComponent<PlayAudioAnimationEvent>();
            anim.audioToPlay = Clip("e");
            Assert.Equal("SNAIL DIES", Name(pushy, type.deathSFX));
            Assert.Equal("SNAIL STUNNED", Name(pushy, type.stunSFX));
            Assert.Equal("SNAIL HURT", Name(pushy, type.hitBodySFX));
            Assert.Equal("SNAIL PUSHING ALERT", Name(pushy, pushy.pushingAlertSFX));
            Assert.Equal("SNAIL NOISE", Name(pushy, anim.audioToPlay));
            Assert.Equal("SNOW GOLEM NOISE", Name(Make<SnowGolemAI>("Golem", At), Clip("f")));

            var door = Make<AnimatedObjectTrigger>("Door", At);
            // boolTrueAudios read as OPENS and boolFalseAudios as CLOSES; the object name is split
            // into words, so StorageCloset gives STORAGE CLOSET.
            door.gameObject.AddComponent<DoorLock>();
            door.boolTrueAudios = new[] { Clip("g") };
            door.boolFalseAudios = new[] { Clip("h") };
            Assert.Equal("DOOR OPENS", Name(door, door.boolTrueAudios[0]));
            Assert.Equal("DOOR CLOSES", Name(door, door.boolFalseAudios[0]));
            var closet = Make<AnimatedObjectTrigger>("StorageCloset", At);
            closet.boolTrueAudios = new[] { Clip("i") };
            Assert.Equal("STORAGE CLOSET OPENS", Name(closet, closet.boolTrueAudios[0]));

            // Items are named from itemProperties.itemName: a noisemaker SOUNDS, and a drop clip
            // adds ': DROP'. A walkie puts its prefix on the caption the clip already had, and
            // gives nothing for a clip never captioned.
            var horn = Make<NoisemakerProp>("Horn", At);
            horn.itemProperties = new Item { itemName = "Airhorn" };
            Assert.Equal("AIRHORN SOUNDS", Name(horn, Clip("j")));
            var mug = Make<GrabbableObject>("Mug", At);
            mug.itemProperties = new Item { itemName = "Mug", dropSFX = Clip("k") };
            Assert.Equal("MUG: DROP", Name(mug, mug.itemProperties.dropSFX));
            var walkie = Make<WalkieTalkie>("Walkie", At);
            Assert.Equal("WALKIE: THUMPER ROARS", Name(walkie, thumper.shortRoar));
            Assert.Null(Name(walkie, Clip("never heard")));

            // A source with no owner still gets captions for clips known from HUD fields or
            // already captioned elsewhere, but not for music.
            Transform bare = new GameObject("Speaker").transform;
            Assert.Equal("CRITICAL INJURY", Name(bare, hud.criticalInjury));
            Assert.Null(Name(bare, SoundManager.Instance.DaytimeMusic[0]));
            Assert.Equal("THUMPER ROARS", Name(bare, thumper.shortRoar));

            // A relay or a bare source that plays a clip before it was captioned on its real source.
            AudioClip late = Clip("grunt 2");
            // The relay and the speaker get nothing until the clip has been captioned on the
            // thumper; after that, both reuse its caption.
            AudioSource relay = Source(walkie), speaker = Source(bare);
            Assert.Empty(OneShot(relay, late));
            Assert.Empty(OneShot(speaker, late));
            Assert.Equal("THUMPER NOISE", Name(thumper, late));
            Assert.Equal(new[] { "WALKIE: THUMPER NOISE" }, OneShot(relay, late));
            Assert.Equal(new[] { "THUMPER NOISE" }, OneShot(speaker, late));
        }

        [Fact]
        public void HumanMakesAssetNamesReadable()
        {
            // As these cases show, SFX and Clip endings and an underscore-digit suffix are
            // dropped, and camelCase and underscores split into lowercase words;
            // doorLockOpenedClip becomes door lock opened.
            Assert.Equal("pushing alert", Sounds.Human("pushingAlertSFX"));
            Assert.Equal("tornado launch", Sounds.Human("tornadoLaunchSFX"));
            Assert.Equal("door lock opened", Sounds.Human("doorLockOpenedClip"));
            Assert.Equal("alarm sounds", Sounds.Human("AlarmSounds_2"));
            Assert.Equal("lethal mon cable cutter", Sounds.Human("LethalMon_Cable_Cutter"));
        }

        [Fact]
        public void CategoriesTurnTheirCaptionsOff()
        {
            AudioSource s = Thumper(At);
            AudioClip step = Clip("CrawlerStep");
            // Footsteps off stops only the step clip, recognised by its name; Enemies off stops
            // the roar too.
            Plugin.Footsteps.Value = false;
            Assert.Single(OneShot(s, s.clip));
            Assert.Empty(OneShot(s, step));
            Plugin.Enemies.Value = false;
            Assert.Empty(OneShot(s, s.clip));

            var mug = Make<GrabbableObject>("Mug", At);
            mug.itemProperties = new Item { itemName = "Mug", dropSFX = Clip("drop") };
            AudioSource m = Source(mug);
            // The mug's drop needs Other, which stays off until it is set here.
            Assert.Empty(OneShot(m, mug.itemProperties.dropSFX));
            Plugin.Other.Value = true;
            Assert.Single(OneShot(m, mug.itemProperties.dropSFX));
        }

        [Fact]
        public void YourOwnItemsAreSkippedButNotTheirWarnings()
        {
            var horn = Make<NoisemakerProp>("Horn", At);
            horn.itemProperties = new Item { itemName = "Airhorn" };
            // An item the local player holds is skipped unless OwnSounds is on, and is shown again
            // once a teammate holds it; the jetpack's warning beep shows even in the player's own
            // hands.
            horn.playerHeldBy = Me;
            AudioSource s = Source(horn);
            AudioClip honk = Clip("honk");
            Assert.Empty(OneShot(s, honk));
            Plugin.OwnSounds.Value = true;
            Assert.Single(OneShot(s, honk));
            Plugin.OwnSounds.Value = false;
            horn.playerHeldBy = Make<PlayerControllerB>("Mate", At);
            Assert.Single(OneShot(s, honk));

            var jetpack = Make<JetpackItem>("Jetpack", At);
            jetpack.playerHeldBy = Me;
            jetpack.jetpackWarningBeepSFX = Clip("beep");
            Assert.Equal(new[] { "JETPACK WARNING BEEPING!" }, OneShot(Source(jetpack), jetpack.jetpackWarningBeepSFX));
        }
    }
}
