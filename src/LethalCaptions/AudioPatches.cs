using System;
using HarmonyLib;
using UnityEngine;

namespace LethalCaptions
{
    // Every sound in the game plays through an AudioSource, so these are the one door
    // everything passes through. Each patch runs after the game's own call and hands the
    // sound to Captions; playback itself is left exactly as the game asked.
    [HarmonyPatch(typeof(AudioSource))]
    internal static class AudioPatches
    {
        /// <summary>
        /// Only the (clip, volumeScale) overload is patched. __1 is that volume scale, and false
        /// marks a one-shot.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch("PlayOneShot", new[] { typeof(AudioClip), typeof(float) })]
        static void OneShot(AudioSource __instance, AudioClip __0, float __1)
        {
            // The setting is checked first so a disabled mod does no work per sound.
            if (!Plugin.Enabled.Value || __0 == null) return;
            // Errors go to Captions.Fail instead of escaping into the game's audio call.
            try { Captions.Heard(__instance, __0, __1, false); }
            catch (Exception e) { Captions.Fail(e); }
        }

        /// <summary>
        /// Only the parameterless Play is patched. It passes the source's own clip at volume 1,
        /// with true instead of false.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch("Play", new System.Type[] { })]
        static void Play(AudioSource __instance)
        {
            if (!Plugin.Enabled.Value) return;
            try
            {
                AudioClip clip = __instance.clip;
                if (clip != null) Captions.Heard(__instance, clip, 1f, true);
            }
            catch (Exception e) { Captions.Fail(e); }
        }

        /// <summary>
        /// The postfix runs at call time, so the caption is posted before the delayed sound starts.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch("PlayDelayed", new[] { typeof(float) })]
        static void PlayDelayed(AudioSource __instance)
        {
            if (!Plugin.Enabled.Value) return;
            try
            {
                AudioClip clip = __instance.clip;
                if (clip != null) Captions.Heard(__instance, clip, 1f, true);
            }
            catch (Exception e) { Captions.Fail(e); }
        }
    }
}
