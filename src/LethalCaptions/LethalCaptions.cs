/*
 * Turns game audio into on-screen text captions, each with a direction arrow. Sounds reach Heard
 * either from callers reporting playback or from Update's quarter-second polls, which cover
 * looping sources, enemy and hazard sources, teammate deaths and ship-leaving alerts. Heard
 * filters by distance, category and ownership, then passes the sound through Audible to Add. Add
 * merges captions that share the same text into one entry in caps, and each entry expires after a
 * time. OnGUI sorts the live captions with danger first, then the most recent, and draws them in a
 * corner panel. Unloading a scene clears every cache, since they are keyed by Unity instance ids.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LethalCaptions
{
    /// <summary>
    /// Caption categories; Plugin.CatOn gates each one, and Teammates and Ship are also produced
    /// directly by the polls below.
    /// </summary>
    internal enum Cat { Enemies, Footsteps, Doors, Traps, Ship, Teammates, Items, Weather, Other }

    internal class Captions : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; Heard drops every sound while this is null.
        /// </summary>
        internal static Captions Instance;
        /// <summary>
        /// Values from the previous poll, so PollAlerts adds a caption only when a flag turns from
        /// false to true.
        /// </summary>
        private bool leaveAlert, shipLeaving;
        /// <summary>
        /// Time.time deadlines: polls run every 0.25 s and hazards are rescanned every 5 s.
        /// </summary>
        private float nextPoll, nextHazardScan;
        /// <summary>
        /// Static and never reset, so only the first five errors of the whole session are logged.
        /// </summary>
        private static int fails;

        private void Awake()
        {
            Instance = this;
            arrow = MakeArrow();
            // Cached sources, curves and clip ids belong to the unloaded scene's objects, so all
            // of them are dropped.
            SceneManager.sceneUnloaded += s => ClearAll();
        }

        private void ClearAll()
        {
            Sounds.Clear();
            caps.Clear(); watches.Clear(); playing.Clear(); enemySources.Clear();
            // Zero forces a hazard rescan on the next poll.
            hazardSources.Clear(); curves.Clear(); nextHazardScan = 0f;
        }

        internal static void Fail(Exception e)
        {
            // Post-increment logs while fails is 0 through 4, which gives five warnings; later
            // errors are silent.
            if (fails++ < 5) Plugin.Log.LogWarning("Caption error: " + e);
        }

        private static Transform Listener()
        {
            var r = StartOfRound.Instance;
            // Null means there is no round or listener yet; every caller then skips its work.
            return r != null && r.audioListener != null ? r.audioListener.transform : null;
        }

        private static PlayerControllerB Local()
        {
            var m = GameNetworkManager.Instance;
            return m != null ? m.localPlayerController : null;
        }

        // ---------------- world sounds ----------------

        internal static void Heard(AudioSource src, AudioClip clip, float volumeScale, bool isPlay)
        {
            var self = Instance;
            if (self == null || src == null) return;

            // Recorded before the mute check, so Check sees this clip as already known and does
            // not report it a second time.
            if (isPlay) self.playing[src.GetInstanceID()] = clip.GetInstanceID();
            if (src.mute) return;

            Transform lis = Listener();
            if (lis == null) return;

            // Looping starts skip the range check, so a loop that is still out of range is still
            // added to watches and can be captioned later when the player comes close.
            if (!(isPlay && src.loop))
            {
                // The squared comparison avoids a square root; sources with a spatial blend below
                // 0.5 are treated as 2D and always pass.
                if (src.spatialBlend >= 0.5f &&
                    (src.transform.position - lis.position).sqrMagnitude
                        > Plugin.MaxDistance.Value * Plugin.MaxDistance.Value)
                    return;
            }

            Info info = Sounds.Resolve(src, clip, out EnemyAI enemy, out GrabbableObject held,
                out PlayerControllerB voice);
            if (info == null || info.Text == null || !Plugin.CatOn(info.Cat)) return;

            PlayerControllerB me = Local();
            // A sound counts as the player's own when the player holds the item that made it, or,
            // with no item, when the sound is the player's voice; Info.Self exempts a sound from
            // this check.
            if (me != null && !info.Self && !Plugin.OwnSounds.Value &&
                (held != null ? held.playerHeldBy == me : voice == me)) return;

            // Each looping source gets one watch; a new clip or Info on the same source updates
            // that watch in place, so PollLoops does not drop it.
            if (isPlay && src.loop)
            {
                bool found = false;
                for (int i = 0; i < self.watches.Count; i++)
                    if (self.watches[i].Src == src) { self.watches[i].Clip = clip; self.watches[i].Info = info; found = true; break; }
                if (!found)
                    self.watches.Add(new Watch { Src = src, Clip = clip, Info = info });
            }

            // Loops pass a length of 0, so their captions last only Seconds and are renewed by
            // polling; one-shot sounds add their clip length, up to 6 s.
            self.Try(src, info, volumeScale, lis, isPlay && src.loop ? 0f : clip.length);
        }

        private void Try(AudioSource src, Info info, float volumeScale, Transform lis, float clipLength)
        {
            if (!Audible(src, volumeScale, lis, out float gain, out bool muffled)) return;
            Add(info.Text, info.Cat, info.Danger, src, src.transform.position,
                src.spatialBlend >= 0.5f, gain, muffled, clipLength);
        }

        /// <summary>
        /// Estimates the heard volume from Unity's rolloff settings. Example: with linear rolloff,
        /// min 1, max 21 and distance 11, rolloff is 0.5; with volume 0.8 and blend 1, gain is 0.4.
        /// </summary>
        private bool Audible(AudioSource src, float volumeScale, Transform lis, out float gain, out bool muffled)
        {
            muffled = false;
            float v = src.volume * volumeScale;
            gain = v;
            if (src.spatialBlend < 0.5f) return v >= Plugin.MinLoudness.Value;

            Vector3 p = src.transform.position;
            Vector3 l = lis.position;
            float d = Vector3.Distance(p, l);
            if (d > Plugin.MaxDistance.Value) { gain = 0f; return false; }

            // These clamps keep mn above 0 and mx above mn, so the divisions below never divide by
            // zero.
            float mn = Mathf.Max(0.01f, src.minDistance);
            float mx = Mathf.Max(mn + 0.01f, src.maxDistance);
            float rolloff;
            switch (src.rolloffMode)
            {
                case AudioRolloffMode.Linear:
                    rolloff = Mathf.Clamp01(1f - (d - mn) / (mx - mn));
                    break;
                case AudioRolloffMode.Custom:
                    int id = src.GetInstanceID();
                    // Each custom curve is read once per source id and kept until the scene
                    // unloads.
                    if (!curves.TryGetValue(id, out AnimationCurve cur))
                    {
                        cur = src.GetCustomCurve(AudioSourceCurveType.CustomRolloff);
                        curves[id] = cur;
                    }
                    // The curve is sampled at distance over max, in 0..1; an empty or missing
                    // curve falls back to a straight fade from 0 to mx.
                    rolloff = cur != null && cur.length > 0
                        ? Mathf.Clamp01(cur.Evaluate(Mathf.Clamp01(d / mx)))
                        : Mathf.Clamp01(1f - d / mx);
                    break;
                default:
                    // Inverse falloff beyond min distance: with min 2 and distance 8, rolloff is
                    // 0.25.
                    rolloff = d <= mn ? 1f : d >= mx ? 0f : mn / d;
                    break;
            }
            // Spatial blend mixes between no falloff and full falloff: with blend 0.5 and rolloff
            // 0.2, the factor is 0.6.
            gain = v * Mathf.Lerp(1f, rolloff, src.spatialBlend);
            if (gain < Plugin.MinLoudness.Value) return false;

            // A thin wall does not stop hearing but it changes the sound, which is
            // the useful signal: you know something is close without seeing it.
            StartOfRound r = StartOfRound.Instance;
            // A hit counts only when it lies more than 1.5 m short of the source, so colliders at
            // the source itself do not mark the sound as muffled.
            if (d > 1.5f && r != null &&
                Physics.Linecast(l, p, out RaycastHit hit, r.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore) &&
                hit.distance < d - 1.5f)
            {
                muffled = true;
                // The damped gain is checked again below, so a wall can make a quiet sound drop
                // out entirely.
                gain *= Mathf.Clamp01(Plugin.WallMuffle.Value);
            }
            return gain >= Plugin.MinLoudness.Value;
        }

        /// <summary>
        /// Captions are keyed by their text: a repeat refreshes the existing entry instead of
        /// adding a new line.
        /// </summary>
        private void Add(string text, Cat cat, bool danger, AudioSource src, Vector3 pos, bool spatial,
            float gain, bool muffled, float clipLength)
        {
            float now = Time.time;
            // Example: with Seconds at 3 and an 8 s clip, dur is 3 + 6 = 9 s.
            float dur = Mathf.Max(0.5f, Plugin.Seconds.Value) + Mathf.Clamp(clipLength, 0f, 6f);

            for (int i = 0; i < caps.Count; i++)
            {
                Cap c = caps[i];
                if (c.Text != text) continue;
                // A different source counts as a new hit after 0.35 s. The same source counts
                // again only for one-shot clips after 0.6 s, so a polled loop refreshes its
                // caption without raising the count.
                if (src != c.Src && now - c.LastHit > 0.35f) { c.Count++; c.Dirty = true; }
                else if (src == c.Src && clipLength > 0f && now - c.LastHit > 0.6f) { c.Count++; c.Dirty = true; }
                // Position and gain move to the new source when it is at least 70% as loud, when
                // the entry has gone quiet for 0.5 s, or when it is the same source; the arrow
                // therefore follows the loudest recent source.
                if (gain >= c.Gain * 0.7f || now - c.LastHit > 0.5f || c.Src == src)
                {
                    c.Src = src; c.Pos = pos; c.Spatial = spatial; c.Gain = gain;
                    if (c.Muffled != muffled) { c.Muffled = muffled; c.Dirty = true; }
                }
                // The expiry time only grows, so a short repeat never cuts a longer caption short.
                c.Until = Mathf.Max(c.Until, now + dur);
                c.LastHit = now;
                return;
            }

            // At 24 entries, the entry hit least recently is evicted.
            if (caps.Count >= 24)
            {
                int drop = 0;
                for (int i = 1; i < caps.Count; i++) if (caps[i].LastHit < caps[drop].LastHit) drop = i;
                caps.RemoveAt(drop);
            }
            caps.Add(new Cap
            {
                Text = text, Cat = cat, Danger = danger, Src = src, Pos = pos, Spatial = spatial,
                Gain = gain, Muffled = muffled, Born = now, LastHit = now, Until = now + dur,
            });
        }

        // ---------------- per-frame bookkeeping ----------------

        private void Update()
        {
            // While disabled, captions are cleared and no polling runs.
            if (!Plugin.Enabled.Value) { if (caps.Count > 0) caps.Clear(); return; }

            float now = Time.time;
            // The loop runs backwards so RemoveAt does not skip entries; a destroyed source leaves
            // the caption at its last position.
            for (int i = caps.Count - 1; i >= 0; i--)
            {
                Cap c = caps[i];
                if (now > c.Until) caps.RemoveAt(i);
                else if (c.Src != null) c.Pos = c.Src.transform.position;
            }
            if (now < nextPoll) return;
            nextPoll = now + 0.25f;

            Transform lis = Listener();
            if (lis == null) return;
            // A poll that throws is cut short for this tick; the error goes through the
            // rate-limited Fail.
            try
            {
                PollLoops(lis);
                PollSources();
                PollDeaths(lis);
                PollAlerts();
            }
            catch (Exception e) { Fail(e); }
        }

        /// <summary>
        /// Drops a watch once its source is destroyed, stops, or switches clip. Otherwise it checks
        /// audibility again at volume scale 1 and length 0, which keeps the caption alive while the
        /// loop is heard.
        /// </summary>
        private void PollLoops(Transform lis)
        {
            for (int i = watches.Count - 1; i >= 0; i--)
            {
                Watch w = watches[i];
                if (w.Src == null || !w.Src.isPlaying || w.Src.clip != w.Clip) { watches.RemoveAt(i); continue; }
                if (w.Src.mute || !Plugin.CatOn(w.Info.Cat)) continue;
                Try(w.Src, w.Info, 1f, lis, 0f);
            }
        }

        // Enemy and hazard audio found by polling. The clip id is remembered per
        // source, so Heard only fires when the clip actually changes.
        private void PollSources()
        {
            RoundManager rm = RoundManager.Instance;
            if (rm != null && rm.SpawnedEnemies != null)
                foreach (EnemyAI e in rm.SpawnedEnemies)
                {
                    if (e == null) continue;
                    int id = e.GetInstanceID();
                    // Audio sources are gathered once per enemy, including inactive children, and
                    // cached until the scene unloads.
                    if (!enemySources.TryGetValue(id, out AudioSource[] set))
                    {
                        set = e.GetComponentsInChildren<AudioSource>(true);
                        enemySources[id] = set;
                    }
                    foreach (var s in set) Check(s);
                }

            float t = Time.time;
            if (t >= nextHazardScan)
            {
                // FindObjectsOfType searches the whole scene, so the hazard list is rebuilt only
                // every 5 s and reused between rebuilds.
                nextHazardScan = t + 5f;
                hazardSources.Clear();
                foreach (var x in UnityEngine.Object.FindObjectsOfType<Turret>())
                    hazardSources.AddRange(x.GetComponentsInChildren<AudioSource>(true));
                foreach (var x in UnityEngine.Object.FindObjectsOfType<SpikeRoofTrap>())
                    hazardSources.AddRange(x.GetComponentsInChildren<AudioSource>(true));
                foreach (var x in UnityEngine.Object.FindObjectsOfType<ShipAlarmCord>())
                    hazardSources.AddRange(x.GetComponentsInChildren<AudioSource>(true));
            }
            foreach (var s in hazardSources) Check(s);
        }

        /// <summary>
        /// Reports a source only when its playing clip id changes to a nonzero value. Example: clip
        /// A starts and is reported; A still playing does nothing; stopping records 0; A playing
        /// again is reported again.
        /// </summary>
        private void Check(AudioSource s)
        {
            if (s == null) return;
            int id = s.GetInstanceID();
            AudioClip clip = s.clip;
            int now = s.isPlaying && clip != null ? clip.GetInstanceID() : 0;
            int old;
            playing.TryGetValue(id, out old);
            if (now == old) return;
            playing[id] = now;
            if (now != 0) Heard(s, clip, 1f, true);
        }

        // Teammate deaths by polling.
        private void PollDeaths(Transform lis)
        {
            StartOfRound r = StartOfRound.Instance;
            if (r == null || r.allPlayerScripts == null) return;
            PlayerControllerB[] all = r.allPlayerScripts;
            // A change in player count resets every flag to false, so no death fires on that poll.
            if (wasAlive.Length != all.Length) wasAlive = new bool[all.Length];
            PlayerControllerB me = Local();

            for (int i = 0; i < all.Length; i++)
            {
                PlayerControllerB p = all[i];
                bool alive = p != null && p.isPlayerControlled && !p.isPlayerDead;
                // A death fires on the switch from alive at the last poll to dead now, and never
                // for the local player or during the ship phase.
                if (wasAlive[i] && p != null && p.isPlayerDead && p != me && !r.inShipPhase && Plugin.Teammates.Value)
                {
                    // A zero placeOfDeath is treated as unset, and the player's current position
                    // is used instead.
                    Vector3 pos = p.placeOfDeath != Vector3.zero ? p.placeOfDeath : p.transform.position;
                    float d = Vector3.Distance(pos, lis.position);
                    if (d <= Plugin.TeammateDeathRange.Value)
                    {
                        bool muffled = d > 1.5f && Physics.Linecast(lis.position, pos + Vector3.up, out RaycastHit hit,
                            r.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore) && hit.distance < d - 1.5f;
                        string name = string.IsNullOrEmpty(p.playerUsername) ? "A teammate" : p.playerUsername;
                        // Gain falls from 1 to 0.4 across the range: with range 40 and distance
                        // 20, gain is 1 − 0.5 × 0.6 = 0.7.
                        Add(name + " died", Cat.Teammates, true, null, pos, true,
                            1f - d / Mathf.Max(1f, Plugin.TeammateDeathRange.Value) * 0.6f, muffled, 3f);
                    }
                }
                wasAlive[i] = alive;
            }
        }

        private void PollAlerts()
        {
            TimeOfDay td = TimeOfDay.Instance;
            StartOfRound r = StartOfRound.Instance;
            bool alert = td != null && td.shipLeavingAlertCalled;
            bool leaving = r != null && r.shipIsLeaving;

            // The flags below are stored even while Ship is off, so turning it on later does not
            // fire a stale alert.
            if (Plugin.Ship.Value)
            {
                // These captions are not spatial, so their zero position is never used for an
                // arrow.
                if (alert && !leaveAlert) Add("Ship leaving soon - get back!", Cat.Ship, true, null, Vector3.zero, false, 1f, false, 4f);
                if (leaving && !shipLeaving) Add("Ship is leaving!", Cat.Ship, true, null, Vector3.zero, false, 1f, false, 4f);
            }
            leaveAlert = alert;
            shipLeaving = leaving;
        }

        // ---------------- drawing ----------------

        private readonly List<Cap> caps = new List<Cap>();
        /// <summary>
        /// Looping sources that are checked again on every poll.
        /// </summary>
        private readonly List<Watch> watches = new List<Watch>();
        /// <summary>
        /// Source instance id mapped to the id of the clip last seen playing, with 0 meaning
        /// stopped.
        /// </summary>
        private readonly Dictionary<int, int> playing = new Dictionary<int, int>();
        private readonly Dictionary<int, AudioSource[]> enemySources = new Dictionary<int, AudioSource[]>();
        private readonly List<AudioSource> hazardSources = new List<AudioSource>();
        private readonly Dictionary<int, AnimationCurve> curves = new Dictionary<int, AnimationCurve>();
        /// <summary>
        /// A reusable sort buffer, so sorting for display leaves caps in its own order.
        /// </summary>
        private readonly List<Cap> shown = new List<Cap>();
        private bool[] wasAlive = new bool[0];
        private Texture2D arrow;

        private void OnGUI()
        {
            // OnGUI runs for several events per frame; drawing only on Repaint draws each frame
            // once.
            if (Event.current.type != EventType.Repaint || !Plugin.Enabled.Value || caps.Count == 0) return;
            Transform lis = Listener();
            if (lis == null) return;

            LCVitals.HudDraw.Begin(Mathf.Clamp(Plugin.Scale.Value, 0.5f, 3f));
            float s = LCVitals.HudDraw.ScaleFactor;
            float size = Mathf.Clamp(Plugin.TextSize.Value, 10f, 40f);

            float now = Time.time;
            shown.Clear();
            shown.AddRange(caps);
            shown.Sort(order);

            // At least one row is shown, even if MaxLines is zero or less.
            int rows = Mathf.Min(shown.Count, Mathf.Max(1, Plugin.MaxLines.Value));
            Vector3 fwd = lis.forward;
            fwd.y = 0f;
            // Looking straight up or down leaves almost no horizontal forward vector, so the up
            // vector, flattened, stands in for it.
            if (fwd.sqrMagnitude < 0.0001f) fwd = lis.up;
            fwd.y = 0f;
            fwd.Normalize();

            float rowH = (size + 12f) * s;
            float icon = rowH;
            float pad = 10f * s;
            float widest = 0f;
            for (int i = 0; i < rows; i++)
            {
                Cap c = shown[i];
                int vert = 0;
                if (c.Spatial)
                {
                    Vector3 d = c.Pos - lis.position;
                    Vector2 flat = new Vector2(d.x, d.z);
                    float across = flat.magnitude;
                    // Tagged as above or below when the vertical offset is over 4 m and larger
                    // than the horizontal offset: with a rise of 6 and a horizontal distance of 3,
                    // the tag is "above".
                    if (Mathf.Abs(d.y) > 4f && Mathf.Abs(d.y) > across) vert = d.y > 0f ? 1 : -1;
                }
                if (vert != c.Vert) { c.Vert = vert; c.Dirty = true; }
                // The display string is rebuilt only after its count, muffling or vertical tag has
                // changed.
                if (c.Dirty)
                {
                    string t = c.Text;
                    if (c.Count > 1) t += "  x" + LCVitals.Num.ToCachedString(c.Count);
                    if (c.Vert > 0) t += "  (above)"; else if (c.Vert < 0) t += "  (below)";
                    if (c.Muffled && Plugin.ShowMuffled.Value) t += "  (muffled)";
                    c.Display = t.ToUpperInvariant();
                    c.Dirty = false;
                }
                widest = Mathf.Max(widest, LCVitals.HudDraw.Width(c.Display, size));
            }

            float w = widest + icon + pad * 2.5f;
            float h = rows * rowH + pad;
            float cx = Plugin.OffsetX.Value * s, cy = Plugin.OffsetY.Value * s;
            float x, y;
            switch (Plugin.Corner.Value)
            {
                case "BottomLeft": x = cx; y = Screen.height - cy - h; break;
                case "TopRight": x = Screen.width - cx - w; y = cy; break;
                case "TopLeft": x = cx; y = cy; break;
                case "BottomCenter": x = (Screen.width - w) / 2f; y = Screen.height - cy - h; break;
                // Any other Corner value places the panel at the bottom right.
                default: x = Screen.width - cx - w; y = Screen.height - cy - h; break;
            }
            LCVitals.HudDraw.Panel(new Rect(x, y, w, h), 0.55f);

            float ccx = Screen.width / 2f, ccy = Screen.height / 2f;
            for (int i = 0; i < rows; i++)
            {
                Cap c = shown[i];
                // Lines fade in quickly and fade out over their last second.
                float a = Mathf.Clamp01((c.Until - now) / 1.0f) * Mathf.Clamp01((now - c.Born) / 0.12f + 0.3f);
                // Gain 0 maps to half opacity, and a gain of 0.45 or more maps to full opacity.
                float loud = Mathf.Lerp(0.5f, 1f, Mathf.Clamp01(c.Gain / 0.45f));
                a *= loud;
                Color accent = c.Danger ? LCVitals.HudDraw.Red
                    : c.Cat == Cat.Ship ? LCVitals.HudDraw.Gold
                    : c.Muffled ? LCVitals.HudDraw.OrangeDim : LCVitals.HudDraw.Orange;
                if (c.Danger && c.Muffled) accent = Color.Lerp(LCVitals.HudDraw.Red, LCVitals.HudDraw.OrangeDim, 0.35f);
                accent.a = a;
                // A side bar flashes for 0.4 s after each hit and fades linearly.
                if (now - c.LastHit < 0.4f)
                    LCVitals.HudDraw.Fill(new Rect(x + 2f * s, y + pad * 0.5f + i * rowH + 3f * s, 3f * s, rowH - 6f * s),
                        new Color(accent.r, accent.g, accent.b, a * (1f - (now - c.LastHit) / 0.4f)));

                Rect row = new Rect(x + pad, y + pad * 0.5f + i * rowH, w - pad * 2f, rowH);
                Rect ir = new Rect(row.x, row.y + (rowH - icon * 0.62f) / 2f, icon * 0.62f, icon * 0.62f);
                if (c.Spatial)
                {
                    float rel = Angle(fwd, c.Pos - lis.position);
                    DrawArrow(ir, rel, accent);
                    if (c.Danger && Plugin.CrosshairArrows.Value)
                    {
                        // Danger arrows sit on a circle of radius 90·s around the screen centre:
                        // at an angle of 90 the arrow is directly right of the crosshair.
                        float ra = 90f * s, rr = rel * Mathf.Deg2Rad, arrowS = 22f * s;
                        Rect ar = new Rect(ccx + Mathf.Sin(rr) * ra - arrowS / 2f,
                            ccy - Mathf.Cos(rr) * ra - arrowS / 2f, arrowS, arrowS);
                        DrawArrow(ar, rel, new Color(LCVitals.HudDraw.Red.r, LCVitals.HudDraw.Red.g, LCVitals.HudDraw.Red.b, a * 0.9f));
                    }
                }
                else
                {
                    // Non-spatial captions get a dot in place of an arrow.
                    float d = 6f * s;
                    LCVitals.HudDraw.Fill(new Rect(ir.center.x - d / 2f, ir.center.y - d / 2f, d, d), accent);
                }
                LCVitals.HudDraw.Text(new Rect(row.x + icon, row.y, row.width - icon, rowH), c.Display,
                    size, accent, TextAnchor.MiddleLeft);
            }
            LCVitals.HudDraw.End();
        }

        // Signed angle around the listener: 0 = ahead, +90 = right, 180 = behind.
        private static float Angle(Vector3 fwd, Vector3 to)
        {
            // Direction is measured in the horizontal plane only; a source directly overhead
            // counts as ahead.
            to.y = 0f;
            if (to.sqrMagnitude < 0.0001f) return 0f;
            return Vector3.SignedAngle(fwd, to.normalized, Vector3.up);
        }

        /// <summary>
        /// Rotates the GUI matrix around the rect's centre, then draws an ink shadow offset by 1.5
        /// scaled pixels and the coloured arrow on top; the saved matrix is restored afterwards.
        /// </summary>
        private void DrawArrow(Rect r, float angle, Color c)
        {
            Matrix4x4 m = GUI.matrix;
            GUIUtility.RotateAroundPivot(angle, r.center);
            GUI.color = new Color(LCVitals.HudDraw.Ink.r, LCVitals.HudDraw.Ink.g, LCVitals.HudDraw.Ink.b, c.a * 0.8f);
            GUI.DrawTexture(new Rect(r.x + 1.5f * LCVitals.HudDraw.ScaleFactor, r.y + 1.5f * LCVitals.HudDraw.ScaleFactor, r.width, r.height), arrow);
            GUI.color = c;
            GUI.DrawTexture(r, arrow);
            GUI.matrix = m;
        }

        /// <summary>
        /// Builds a 48×48 white arrow whose alpha comes from signed distances: a triangle with a
        /// smaller notch triangle cut from its base. The distance d is the larger of the outer
        /// distance and the negated notch distance; alpha 0.5 − d softens edges over about one
        /// pixel.
        /// </summary>
        private static Texture2D MakeArrow()
        {
            Texture2D t = new Texture2D(48, 48, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            t.wrapMode = TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Bilinear;
            Color32[] px = new Color32[48 * 48];
            Vector2 a = new Vector2(24f, 3f), b = new Vector2(43f, 44f), c = new Vector2(5f, 44f);
            Vector2 ca = (a + b + c) / 3f;
            Vector2 n1 = new Vector2(12f, 46f), n2 = new Vector2(36f, 46f), n3 = new Vector2(24f, 33f);
            Vector2 cn = (n1 + n2 + n3) / 3f;
            for (int y = 0; y < 48; y++)
                for (int x = 0; x < 48; x++)
                {
                    // Y is flipped because texture rows start at the bottom; this puts the tip at
                    // the top, which matches an angle of 0 meaning ahead.
                    Vector2 p = new Vector2(x + 0.5f, 48f - (y + 0.5f));
                    float d1 = Mathf.Max(Edge(p, a, b, ca), Mathf.Max(Edge(p, b, c, ca), Edge(p, c, a, ca)));
                    float d2 = Mathf.Max(Edge(p, n1, n2, cn), Mathf.Max(Edge(p, n2, n3, cn), Edge(p, n3, n1, cn)));
                    float d = Mathf.Max(d1, -d2);
                    byte alpha = (byte)(Mathf.Clamp01(0.5f - d) * 255f);
                    px[y * 48 + x] = new Color32(255, 255, 255, alpha);
                }
            t.SetPixels32(px);
            // No mipmaps, and the CPU copy of the pixels is released.
            t.Apply(false, true);
            return t;
        }

        /// <summary>
        /// Signed distance from p to line a–b, with the normal turned away from the inside point,
        /// so the result is negative on the inner side. The largest of a triangle's three edge
        /// distances is negative only inside it.
        /// </summary>
        private static float Edge(Vector2 p, Vector2 a, Vector2 b, Vector2 inside)
        {
            Vector2 e = (b - a);
            Vector2 n = new Vector2(e.y, -e.x).normalized;
            if (Vector2.Dot(inside - a, n) > 0f) n = -n;
            return Vector2.Dot(p - a, n);
        }

        /// <summary>
        /// Danger captions sort first; within each group, the most recently hit caption comes
        /// first.
        /// </summary>
        private static readonly Comparison<Cap> order = (a, b) =>
            a.Danger != b.Danger ? (a.Danger ? -1 : 1) : b.LastHit.CompareTo(a.LastHit);

        /// <summary>
        /// Born is set once, LastHit is updated on every merge, and Until is the expiry time. Vert
        /// is −1, 0 or 1. Dirty starts true, so Display is built on the first draw.
        /// </summary>
        private sealed class Cap
        {
            public string Text, Display;
            public Cat Cat;
            public bool Danger, Dirty = true, Spatial, Muffled;
            public AudioSource Src;
            public Vector3 Pos;
            public float Gain, Born, Until, LastHit;
            public int Count = 1, Vert;
        }

        /// <summary>
        /// A looping source together with the clip and Info it was registered with; a change of
        /// clip ends the watch.
        /// </summary>
        private sealed class Watch
        {
            public AudioSource Src;
            public AudioClip Clip;
            public Info Info;
        }
    }
}
