// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener, AnimationCurve)
// and physics (Physics.Linecast against box colliders). No sound is made: a source only keeps
// its settings and whether it is playing, by the engine clock.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSourceCurveType { CustomRolloff }

    public sealed class AudioClip : Object
    {
        private AudioClip() { }
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public sealed class AudioListener : Component { }

    public static class AudioSettings
    {
        public static double dspTime => Time.unscaledTime;
    }

    public sealed class AudioSource : Component
    {
        private AnimationCurve rolloff;
        private bool started;
        private float from;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }

        /// <summary>From Play until Stop or, unless it loops, until the clip's length has passed.</summary>
        public bool isPlaying => started && clip != null && (loop || Time.time < from + clip.length);

        // CustomRolloff is the only curve type.
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => rolloff = curve;
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => rolloff;

        // The three methods the plug-in patches are kept from inlining, so the patch is seen.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Play() => Begin(0f);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayDelayed(float delay) => Begin(delay);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>Starts at a time on the dspTime clock, without Play.</summary>
        public void PlayScheduled(double time) => Begin((float)(time - AudioSettings.dspTime));
        public void Stop() => started = false;

        private void Begin(float delay) { started = true; from = Time.time + delay; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public sealed class AnimationCurve
    {
        private readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public int length => keys.Length;

        /// <summary>Straight lines between keys; the end values hold outside them.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct RaycastHit
    {
        public float distance;
    }

    /// <summary>An axis-aligned box around its transform's position.</summary>
    public sealed class BoxCollider : Component
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
        public bool isTrigger { get; set; }
    }

    public static class Physics
    {
        /// <summary>The nearest box the segment crosses, among objects on a layer in the mask.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool any = false;
            Vector3 d = end - start;
            foreach (BoxCollider b in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << b.gameObject.layer)) == 0) continue;
                if (b.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Vector3 lo = b.transform.position + b.center - b.size / 2f, hi = lo + b.size;
                float t0 = 0f, t1 = 1f;
                if (!Slab(start.x, d.x, lo.x, hi.x, ref t0, ref t1) || !Slab(start.y, d.y, lo.y, hi.y, ref t0, ref t1)
                    || !Slab(start.z, d.z, lo.z, hi.z, ref t0, ref t1)) continue;
                float dist = t0 * d.magnitude;
                if (!any || dist < hitInfo.distance) { hitInfo.distance = dist; any = true; }
            }
            return any;
        }

        // Narrows [t0, t1] to where the segment lies between lo and hi on one axis.
        private static bool Slab(float s, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (Mathf.Abs(d) < 1e-6f) return s >= lo && s <= hi;
            float a = (lo - s) / d, b = (hi - s) / d;
            if (a > b) (a, b) = (b, a);
            t0 = Mathf.Max(t0, a);
            t1 = Mathf.Min(t1, b);
            return t0 <= t1;
        }
    }
}
