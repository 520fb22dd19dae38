/*
 * Turns a playing AudioSource and its clip into a caption record (an Info), along with the enemy,
 * item or player that owns the source. Resolve first builds or reuses an Owner for the source by
 * walking up the hierarchy and across the owning prefab to gather nearby scripts. Work then uses
 * reflection to search those scripts, the owner's data assets and the game's manager singletons
 * for the field that holds the clip. That field's "Type.field" key is looked up in a table filled
 * by the static constructor. When the key is absent, a caption is built from the owner and a
 * readable form of the field name. Results live in static dictionaries that Clear empties, except
 * the table and the per-type reflected field lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using GameNetcodeStuff;
using UnityEngine;

namespace LethalCaptions
{
    /// <summary>
    /// Identifies what produced a heard sound.
    ///
    /// An AudioClip is a Unity asset and many objects can share one clip, so the clip alone does not
    /// say who played it.
    ///
    /// So this walks up from the AudioSource to the object that owns it, collects the scripts around
    /// it, and looks for the script field that holds the clip (or the source). That field's name is
    /// looked up in the table below, and failing that the caption is built from the owner and the
    /// field's name.
    ///
    /// The first resolution of each clip is recorded, so the same clip heard where it cannot be
    /// resolved (over a walkie, or with no known owner) still gets a caption.
    /// </summary>
    internal static class Sounds
    {
        /// <summary>
        /// Per-source facts gathered once by GetOwner and shared by every clip later heard on that
        /// source. At most one of Enemy, Item and Player is set, preferring them in that order.
        /// SrcField is a "Type.@field" key naming the script field that references the source, or
        /// null. Comps lists the scripts found, nearest to the source first, with no duplicates.
        /// </summary>
        private sealed class Owner
        {
            public EnemyAI Enemy;
            public GrabbableObject Item;
            public PlayerControllerB Player;
            public string SrcField;
            /// <summary>
            /// Set when a DoorLock is among the climbed scripts or on any ancestor of the source;
            /// in Work it turns otherwise unmatched sounds into door captions.
            /// </summary>
            public bool HasDoorLock;
            public readonly List<MonoBehaviour> Comps = new List<MonoBehaviour>();
        }

        /// <summary>
        /// Caption table keyed by "Type.field" or "Type.@field", filled once in the static
        /// constructor and compared ordinally, so keys must match the game's field names exactly,
        /// case included.
        /// </summary>
        private static readonly Dictionary<string, Info> table = new Dictionary<string, Info>(StringComparer.Ordinal);
        /// <summary>
        /// One Owner per AudioSource instance ID, so the hierarchy walk in GetOwner runs once per
        /// source until Clear.
        /// </summary>
        private static readonly Dictionary<int, Owner> owners = new Dictionary<int, Owner>();
        /// <summary>
        /// One result per source-and-clip pair, keyed by the long built in Resolve; failed lookups
        /// are stored as None rather than left out.
        /// </summary>
        private static readonly Dictionary<long, Info> cache = new Dictionary<long, Info>();
        /// <summary>The first resolution of each clip, reused when the same clip is heard where it
        /// cannot be resolved.</summary>
        private static readonly Dictionary<int, Info> lastForClip = new Dictionary<int, Info>();

        /// <summary>
        /// Drops every cached result tied to live objects. It also forgets which StartOfRound the
        /// global clip map was built for, so the next BuildGlobals call rebuilds it. The caption
        /// table and the per-type reflected field lists are kept, since they depend only on types.
        /// </summary>
        internal static void Clear()
        {
            owners.Clear();
            cache.Clear();
            lastForClip.Clear();
            globalClips.Clear();
            globalsFor = null;
        }

        /// <summary>AudioClip fields of a type and its bases.</summary>
        private static readonly Dictionary<Type, FieldInfo[]> clipFields = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// AudioSource fields of a type and its bases, cached per type the same way as clipFields.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> srcFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Builds the Owner of a source, or returns the one cached under its instance ID. The owner
        /// is the nearest GrabbableObject above the source, else the nearest EnemyAI, else the
        /// nearest PlayerControllerB. Scripts are then collected up the hierarchy and, except for
        /// players, through the whole prefab below a chosen root.
        /// </summary>
        private static Owner GetOwner(AudioSource src)
        {
            int id = src.GetInstanceID();
            if (owners.TryGetValue(id, out Owner cached)) return cached;

            Owner o = new Owner();
            // Items are checked before enemies, so an item nested under an enemy makes the item
            // the owner and leaves Enemy null.
            o.Item = src.GetComponentInParent<GrabbableObject>();
            if (o.Item == null) o.Enemy = src.GetComponentInParent<EnemyAI>();
            if (o.Item == null && o.Enemy == null) o.Player = src.GetComponentInParent<PlayerControllerB>();
            HashSet<int> have = new HashSet<int>();
            Transform ownTransform = null;
            Transform t = src.transform;
            // Climbs from the source's own transform through at most seven parents (eight levels
            // in all), gathering each level's scripts.
            for (int depth = 0; t != null && depth < 8; depth++, t = t.parent)
            {
                foreach (MonoBehaviour b in t.GetComponents<MonoBehaviour>())
                {
                    // The HashSet of instance IDs keeps a script from being added twice, here and
                    // in the prefab walk below; null entries are skipped.
                    if (b == null || !have.Add(b.GetInstanceID())) continue;
                    o.Comps.Add(b);
                    if (b is DoorLock) o.HasDoorLock = true;
                    // Which script field holds this very source.
                    if (o.SrcField == null)
                    {
                        // Only the first referencing field is kept: the inner break stops at it,
                        // and the null check skips the search for later scripts.
                        foreach (FieldInfo f in SrcFieldsOf(b.GetType()))
                        {
                            object v = null;
                            // A field whose read throws is skipped instead of aborting the whole
                            // walk.
                            try { v = f.GetValue(b); } catch { continue; }
                            if (ReferenceEquals(v, src))
                            {
                                // Marks the level where the referencing script sits; this ends the
                                // climb and becomes the prefab root for a source with no owner.
                                o.SrcField = Key(f.DeclaringType, f.Name, source: true);
                                ownTransform = t;
                                break;
                            }
                        }
                    }
                }
                // Stops climbing at the level where the referencing field was found, or at the
                // owner's own transform, so scripts above the owner are not collected. For
                // example, a source two levels under an EnemyAI stops at level two.
                if (ownTransform != null || o.Enemy != null && t == o.Enemy.transform || o.Item != null && t == o.Item.transform || o.Player != null && t == o.Player.transform) break;
            }

            // Scripts elsewhere in the same prefab are not on the path up, so walk the whole prefab for them.
            Transform root = o.Enemy != null ? o.Enemy.transform : o.Item != null ? o.Item.transform : (o.Player == null ? ownTransform : null);
            // The root is the owner's transform, or, for an unowned source, the transform whose
            // script references the source. For a player it is null, so no prefab walk happens.
            // With no owner and no referencing field the root is also null, and Comps holds only
            // the scripts from the climb.
            if (root != null)
            {
                // The true argument includes inactive children, so scripts on disabled parts of
                // the prefab are searched too.
                MonoBehaviour[] all = root.GetComponentsInChildren<MonoBehaviour>(true);
                // A prefab with more than 400 scripts is not walked at all; the owner then keeps
                // only the scripts from the climb.
                if (all.Length <= 400)
                {
                    foreach (MonoBehaviour b in all)
                    {
                        if (b == null || !have.Add(b.GetInstanceID())) continue;
                        // These are added after the climbed scripts, so Work's first-match search
                        // prefers scripts nearer the source.
                        o.Comps.Add(b);
                        if (o.SrcField == null)
                        {
                            foreach (FieldInfo f in SrcFieldsOf(b.GetType()))
                            {
                                object v = null;
                                try { v = f.GetValue(b); } catch { continue; }
                                if (ReferenceEquals(v, src))
                                {
                                    o.SrcField = Key(f.DeclaringType, f.Name, source: true);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The climb may stop below a DoorLock higher up, so this catches one on any ancestor.
            // A DoorLock found only by the prefab walk does not set the flag.
            if (!o.HasDoorLock && src.GetComponentInParent<DoorLock>() != null) o.HasDoorLock = true;
            // Cached even when nothing was found, so an unowned source is not walked again.
            owners[id] = o;
            return o;
        }

        /// <summary>
        /// What the clip playing on this source is, and which enemy, item or player owns the source.
        /// Results are cached per source and clip.
        /// </summary>
        internal static Info Resolve(AudioSource src, AudioClip clip, out EnemyAI enemy, out GrabbableObject item, out PlayerControllerB player)
        {
            // The out parameters come from the Owner before any cache check, so callers get the
            // owner even when the caption is null.
            Owner o = GetOwner(src);
            enemy = o.Enemy;
            item = o.Item;
            player = o.Player;

            // The source ID fills the high 32 bits and the clip ID the low 32. The uint cast stops
            // a negative clip ID from sign-extending over the source half: source 5 with clip -2
            // gives 0x00000005FFFFFFFE.
            long ck = ((long)src.GetInstanceID() << 32) ^ (uint)clip.GetInstanceID();
            // Failed resolutions are stored as the None sentinel, so a sound that got no caption
            // is not worked out again until its clip gets a caption elsewhere, which a walkie
            // relay or the per-clip fallback may reuse. Callers still receive null for it.
            if (cache.TryGetValue(ck, out Info hit) && (hit != None || !lastForClip.ContainsKey(clip.GetInstanceID()))) return hit == None ? null : hit;

            // A null from Work becomes None, and a table entry that is itself None (a suppressed
            // sound) passes through unchanged; both reach the caller as null.
            Info r = Work(src, clip, o) ?? None;
            cache[ck] = r;
            // Records only the first captioned result per clip; later resolutions of the same clip
            // never replace it, and suppressed or textless results are never recorded.
            if (r != None && r.Text != null && !lastForClip.ContainsKey(clip.GetInstanceID())) lastForClip[clip.GetInstanceID()] = r;
            return r == None ? null : r;
        }

        /// <summary>
        /// Finds the field holding the clip and turns it into a caption, or returns null when
        /// nothing suits. The steps run in order and the first that yields a result wins, so a
        /// table entry always beats a composed caption.
        /// </summary>
        private static Info Work(AudioSource src, AudioClip clip, Owner o)
        {
            // (1) Which field holds the clip: the owner's scripts, its EnemyType, its item properties or the game's managers.
            string match = null;
            MonoBehaviour mb = null;
            // Comps order decides which script wins when several hold the same clip. mb records
            // that script for the AnimatedObjectTrigger and PlayAudioAnimationEvent checks below;
            // it stays null when the match came from a data asset or a manager.
            foreach (MonoBehaviour c in o.Comps)
            {
                if (c == null) continue;
                string path = FindClip(c, clip);
                if (path != null) { match = path; mb = c; break; }
            }
            // Keys found here carry the asset's type name, such as "EnemyType.overrideVentSFX",
            // which is why the enemy branch below tests for the "EnemyType." prefix.
            if (match == null && o.Enemy != null && o.Enemy.enemyType != null) match = FindClip(o.Enemy.enemyType, clip);
            if (match == null && o.Item != null && o.Item.itemProperties != null) match = FindClip(o.Item.itemProperties, clip);
            if (match == null)
            {
                // The manager map is built lazily, only once no local field has matched.
                BuildGlobals();
                if (globalClips.TryGetValue(clip.GetInstanceID(), out string g)) match = g;
            }

            // (2) The field is in the table.
            if (match != null && table.TryGetValue(match, out Info hit)) return hit;
            // (3) The field holding the source is in the table.
            if (o.SrcField != null && table.TryGetValue(o.SrcField, out hit)) return hit;

            // (4) Otherwise describe it from its owner and the field's name.
            string enemyName = o.Enemy != null ? EnemyName(o.Enemy) : null;
            // Strips the type prefix and keeps the bare field name: "SandSpiderAI.footstepSFX"
            // gives "footstepSFX".
            string matched = match != null ? match.Substring(match.IndexOf('.') + 1) : null;
            // Footstep detection checks both the field name and the clip's asset name, lowercased;
            // with no match, hay is just a space followed by the clip name.
            string hay = ((matched ?? "") + " " + clip.name).ToLowerInvariant();

            // A walkie with no matching field replays the caption the clip first got elsewhere,
            // prefixed "Walkie: ", or gives none if the clip was never resolved. A walkie clip
            // whose field is in the table was already returned above.
            if (o.Item is WalkieTalkie && match == null)
            {
                return lastForClip.TryGetValue(clip.GetInstanceID(), out Info last) ? new Info("Walkie: " + last.Text, last.Cat, last.Danger) : null;
            }

            if (o.Enemy != null)
            {
                // Death, stun and hurt clips come from the enemy's EnemyType asset, so their field
                // names are the same across species; the enemy's name is used instead of the
                // field's.
                if (match != null && match.StartsWith("EnemyType.", StringComparison.Ordinal))
                {
                    if (matched == "deathSFX") return new Info(enemyName + " dies", Cat.Enemies);
                    if (matched == "stunSFX") return new Info(enemyName + " stunned", Cat.Enemies);
                    if (matched == "hitBodySFX" || matched == "hitEnemyVoiceSFX") return new Info(enemyName + " hurt", Cat.Enemies);
                }
                // dieSFX is recognised on any script, not only on EnemyType.
                if (matched == "dieSFX") return new Info(enemyName + " dies", Cat.Enemies);
                // This runs before the field-name fallback, so "footstepSFX" on an unlisted enemy
                // reads "<name> footsteps" rather than "<name> footstep".
                if (Steppy(hay)) return new Info(enemyName + " footsteps", Cat.Footsteps);
                // A field found on a PlayAudioAnimationEvent is not used for wording, so that
                // sound falls to the generic "noise" caption. Otherwise a matched
                // "pushingAlertSFX" on an unlisted enemy reads "<name> pushing alert".
                if (matched != null && !(mb is PlayAudioAnimationEvent)) return new Info(enemyName + " " + Human(matched), Cat.Enemies);
                return new Info(enemyName + " noise", Cat.Enemies);
            }
            if (o.Player != null)
            {
                // Player-owned sounds with no table entry get no caption, and this return comes
                // before the per-clip fallback at the end, so they do not borrow one either.
                return null;
            }

            // Reached only when the clip field was found on an AnimatedObjectTrigger script; its
            // boolTrueAudios and boolFalseAudios are read as opening and closing.
            if (mb is AnimatedObjectTrigger)
            {
                if (o.HasDoorLock)
                {
                    if (matched == "boolTrueAudios") return new Info("Door opens", Cat.Doors);
                    if (matched == "boolFalseAudios") return new Info("Door closes", Cat.Doors);
                    return new Info("Door", Cat.Doors);
                }
                // The object's own name labels it, and Human strips a trailing "(Clone)" along
                // with the other suffixes.
                string what = Human(mb.gameObject.name);
                if (matched == "boolTrueAudios") return new Info(what + " opens", Cat.Other);
                if (matched == "boolFalseAudios") return new Info(what + " closes", Cat.Other);
                return new Info(what, Cat.Other);
            }

            // Any other sound with a DoorLock near its source is captioned as a plain door, even
            // with no matched field.
            if (o.HasDoorLock)
            {
                return new Info("Door", Cat.Doors);
            }
            if (o.Item != null)
            {
                // Prefers the item's configured display name and otherwise uses its class name
                // made readable.
                string n = o.Item.itemProperties != null ? o.Item.itemProperties.itemName : Human(o.Item.GetType().Name);
                // Noisemaker items are captioned whichever field matched, or even when none did.
                if (o.Item is NoisemakerProp) return new Info(n + " sounds", Cat.Items);
                if (matched != null) return new Info(n + ": " + Human(matched), Cat.Other);
                // An item sound with no matched field gets no caption and skips the per-clip
                // fallback.
                return null;
            }

            // Reached only with no enemy, item, player, door or trigger; a matched manager field
            // such as "tornadoLaunchSFX" reads "tornado launch".
            if (match != null) return new Info(Human(matched), Cat.Other);

            // (5) The same clip was resolved somewhere else before.
            if (lastForClip.TryGetValue(clip.GetInstanceID(), out Info lastHit)) return lastHit;
            return null;
        }

        /// <summary>
        /// The tests are ordinal and case-sensitive, which is why hay is lowercased before this is
        /// called. "skipWalkSFX" passes on both "skip" and "walk".
        /// </summary>
        private static bool Steppy(string s) => s.Contains("step") || s.Contains("walk") || s.Contains("foot") || s.Contains("stomp") || s.Contains("skip");

        /// <summary>
        /// Display names keyed by the enemy script's runtime class name and checked first by
        /// EnemyName; a subclass with a different class name is not found here.
        /// </summary>
        private static readonly Dictionary<string, string> enemyNames = new Dictionary<string, string>
        {
            { "FlowermanAI", "Bracken" },
            { "CrawlerAI", "Thumper" },
            { "SpringManAI", "Coil-head" },
            { "MouthDogAI", "Eyeless Dog" },
            { "CentipedeAI", "Snare Flea" },
            { "HoarderBugAI", "Hoarding Bug" },
            { "JesterAI", "Jester" },
            { "NutcrackerEnemyAI", "Nutcracker" },
            { "PufferAI", "Spore Lizard" },
            { "SandSpiderAI", "Bunker Spider" },
            { "BaboonBirdAI", "Baboon Hawk" },
            { "SandWormAI", "Earth Leviathan" },
            { "ForestGiantAI", "Forest Giant" },
            { "RadMechAI", "Old Bird" },
            { "ButlerEnemyAI", "Butler" },
            { "ButlerBeesEnemyAI", "Mask Hornets" },
            { "ClaySurgeonAI", "Barber" },
            { "BushWolfEnemy", "Kidnapper Fox" },
            { "CaveDwellerAI", "Maneater" },
            { "DressGirlAI", "Ghost Girl" },
            { "MaskedPlayerEnemy", "Masked" },
            { "BlobAI", "Hygrodere" },
            { "FlowerSnakeEnemy", "Tulip Snake" },
            { "RedLocustBees", "Circuit Bees" },
            { "DocileLocustBeesAI", "Locusts" },
            { "DoublewingAI", "Manticoil" },
            { "GiantKiwiAI", "Giant Sapsucker" },
            { "LassoManAI", "Lasso Man" },
        };

        /// <summary>
        /// Gives a readable enemy name from the list above, then from the enemy type's own
        /// enemyName, and last from the class name. That last fallback removes every "AI" and
        /// "Enemy" and runs the rest through Human. For example, a class "BigWormAI" with no type
        /// name becomes "BigWorm" and then "big worm".
        /// </summary>
        internal static string EnemyName(EnemyAI e)
        {
            if (enemyNames.TryGetValue(e.GetType().Name, out string human)) return human;
            if (e.enemyType != null && !string.IsNullOrEmpty(e.enemyType.enemyName)) return e.enemyType.enemyName;
            return Human(e.GetType().Name.Replace("AI", "").Replace("Enemy", ""));
        }

        /// <summary>
        /// Returns the key of the first clip field on obj that holds this exact clip, alone or
        /// inside an array, or null if none does. Fields are tried in ClipFieldsOf order, derived
        /// type first, and compared by reference, so a different clip object with the same name
        /// does not count.
        /// </summary>
        private static string FindClip(UnityEngine.Object obj, AudioClip clip)
        {
            foreach (FieldInfo f in ClipFieldsOf(obj.GetType()))
            {
                object v;
                try { v = f.GetValue(obj); } catch { continue; }
                if (v == null) continue;
                if (v is AudioClip one)
                {
                    // The key uses the declaring type, so a field inherited from a base script is
                    // keyed by the base type's name, not obj's.
                    if (ReferenceEquals(one, clip)) return Key(f.DeclaringType, f.Name);
                    continue;
                }
                // Only plain arrays are searched; other collections of clips are skipped.
                var list = v as AudioClip[];
                if (list == null) continue;
                foreach (AudioClip ac in list) if (ReferenceEquals(ac, clip)) return Key(f.DeclaringType, f.Name);
            }
            return null;
        }

        /// <summary>
        /// "FlowermanAI" and "crackNeckSFX" give "FlowermanAI.crackNeckSFX"; with source set they
        /// give "FlowermanAI.@crackNeckSFX", the form used for fields that hold the AudioSource.
        /// </summary>
        private static string Key(Type t, string field, bool source = false) => t.Name + (source ? ".@" : ".") + field;

        /// <summary>
        /// Walks the type and each base until it reaches MonoBehaviour, ScriptableObject or object,
        /// reading only each level's own fields, so private base-class fields are included exactly
        /// once. Only fields typed exactly AudioClip or AudioClip[] are kept. The array is cached
        /// per type and never invalidated.
        /// </summary>
        private static FieldInfo[] ClipFieldsOf(Type t)
        {
            if (clipFields.TryGetValue(t, out FieldInfo[] v)) return v;
            var l = new List<FieldInfo>();
            for (Type c = t; c != null && c != typeof(MonoBehaviour) && c != typeof(ScriptableObject) && c != typeof(object); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(AudioClip) || f.FieldType == typeof(AudioClip[])) l.Add(f);
            v = l.ToArray();
            clipFields[t] = v;
            return v;
        }

        /// <summary>
        /// Same climb as ClipFieldsOf, for fields typed exactly AudioSource; it stops at
        /// MonoBehaviour or object because it is only called with script types.
        /// </summary>
        private static FieldInfo[] SrcFieldsOf(Type t)
        {
            if (srcFields.TryGetValue(t, out FieldInfo[] v)) return v;
            var l = new List<FieldInfo>();
            for (Type c = t; c != null && c != typeof(MonoBehaviour) && c != typeof(object); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(AudioSource)) l.Add(f);
            v = l.ToArray();
            srcFields[t] = v;
            return v;
        }

        /// <summary>
        /// Which field of the game's managers holds each clip, rebuilt whenever a new StartOfRound
        /// instance is seen.
        /// </summary>
        private static readonly Dictionary<int, string> globalClips = new Dictionary<int, string>();
        private static UnityEngine.Object globalsFor;

        /// <summary>
        /// Maps every clip held by the five manager singletons to its field key. It does nothing
        /// while no StartOfRound exists. It rebuilds only when StartOfRound.Instance is a different
        /// object from the last build, so the work is done once per round object.
        /// </summary>
        private static void BuildGlobals()
        {
            StartOfRound sor = StartOfRound.Instance;
            if (sor == null || ReferenceEquals(globalsFor, sor)) return;
            globalsFor = sor;
            globalClips.Clear();
            // Order matters: when a clip is held by two managers, or by two fields, the later
            // one's key wins because each assignment overwrites.
            var managers = new List<UnityEngine.Object> { sor, SoundManager.Instance, HUDManager.Instance, RoundManager.Instance, TimeOfDay.Instance };
            foreach (UnityEngine.Object u in managers)
            {
                if (u == null) continue;
                foreach (FieldInfo f in ClipFieldsOf(u.GetType()))
                {
                    object v;
                    try { v = f.GetValue(u); } catch { continue; }
                    string path = Key(f.DeclaringType, f.Name);
                    // The != null test is Unity's null check, so destroyed clips are skipped along
                    // with missing ones.
                    if (v is AudioClip one) { if (one != null) globalClips[one.GetInstanceID()] = path; continue; }
                    if (!(v is AudioClip[] arr)) continue;
                    foreach (AudioClip a in arr) if (a != null) globalClips[a.GetInstanceID()] = path;
                }
            }
        }

        /// <summary>
        /// An asset named the way Unity names assets: camelCase, plus whatever the modder or the bundle
        /// appended. "pushingAlertSFX", "tornadoLaunchSFX", "doorLockOpenedClip", "AlarmSounds_2",
        /// "LethalMon_Cable_Cutter" all become readable.
        /// </summary>
        internal static string Human(string s)
        {
            // Null or empty input gives an empty result.
            if (string.IsNullOrEmpty(s)) return "";
            // At most one suffix is removed: "doorLockOpenedClip" loses "Clip" and becomes "door
            // lock opened".
            string[] trailing = { "SFX", "Sfx", "Audios", "Audio", "Clips", "Clip", "Sounds", "Sound", "(Clone)" };
            foreach (string t in trailing)
                if (s.Length > t.Length && s.EndsWith(t, StringComparison.Ordinal)) { s = s.Substring(0, s.Length - t.Length); break; }
            var b = new StringBuilder(s.Length + 8);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Underscores and hyphens become spaces. "AlarmSounds_2" ends in "_2", which is
                // not a suffix, so it becomes "alarm sounds": the digit is dropped and the
                // trailing space trimmed.
                if (c == '_' || c == '-') { b.Append(' '); continue; }
                if (char.IsDigit(c)) continue; // "Voice1" is still a voice
                // A space goes before a capital that follows a non-capital, unless the output is
                // empty or already ends in a space. Runs of capitals therefore stay together:
                // "HUDSystemAlert" becomes "hudsystem alert".
                if (char.IsUpper(c) && i > 0 && !char.IsUpper(s[i - 1]) && b.Length > 0 && b[b.Length - 1] != ' ') b.Append(' ');
                b.Append(char.ToLowerInvariant(c));
            }
            return b.ToString().Trim();
        }

        // -- The table ----------------------------------------------------------
        // Key is "ComponentName.fieldName". A `@` before the field name means the field is the
        // AudioSource itself rather than a clip.

        private static readonly Info None = new Info(null, Cat.Other);

        /// <summary>
        /// Runs once, before any member is first used, and fills the table through the helpers at
        /// the bottom. Several fields may share one caption. The closing list maps keys to None,
        /// which Resolve hands out as null and caches, so those sounds get no caption and are not
        /// worked out again.
        /// </summary>
        static Sounds()
        {
            // enemies
            E("FlowermanAI.crackNeckSFX", "Bracken snaps a neck", true);
            // An "@" key means the field holds the AudioSource. Any clip played through that
            // source gets this caption, but only after the clip's own field has missed the table.
            E("FlowermanAI.@creatureAngerVoice", "Bracken growls angrily", true);
            E("JesterAI.popGoesTheWeaselTheme", "Jester winding up!", true);
            E("JesterAI.popUpSFX", "Jester pops out", true);
            E("JesterAI.screamingSFX", "Jester screaming", true);
            E("JesterAI.killPlayerSFX", "Jester attacks", true);
            E("CrawlerAI.shortRoar", "Thumper roars", true);
            E("CrawlerAI.longRoarSFX", "Thumper roars", true);
            E("CrawlerAI.hitWallSFX", "Thumper slams a wall", true);
            E("CrawlerAI.bitePlayerSFX", "Thumper bites", true);
            E("CrawlerAI.eatPlayerSFX", "Thumper eating", true);
            F("SpringManAI.springNoises", "Coil-head moving");
            E("SpringManAI.enterCooldownSFX", "Coil-head winds down");
            E("MouthDogAI.screamSFX", "Eyeless Dog howls", true);
            E("MouthDogAI.breathingSFX", "Eyeless Dog breathing");
            E("MouthDogAI.killPlayerSFX", "Eyeless Dog attacks", true);
            E("ForestGiantAI.giantCry", "Forest Giant cries out");
            E("ForestGiantAI.giantFall", "Forest Giant falls");
            E("ForestGiantAI.@giantBurningAudio", "Forest Giant burning");
            E("NutcrackerEnemyAI.aimSFX", "Nutcracker aiming", true);
            E("NutcrackerEnemyAI.kickSFX", "Nutcracker kicks", true);
            E("NutcrackerEnemyAI.torsoFinishTurningClips", "Nutcracker turning");
            E("NutcrackerEnemyAI.@torsoTurnAudio", "Nutcracker turning");
            E("CentipedeAI.fallShriek", "Snare Flea drops!", true);
            E("CentipedeAI.shriekClips", "Snare Flea shrieks", true);
            E("CentipedeAI.hitGroundSFX", "Snare Flea lands", true);
            E("CentipedeAI.clingToPlayer3D", "Snare Flea clinging to someone", true);
            E("HoarderBugAI.chitterSFX", "Hoarding Bug chitters");
            E("HoarderBugAI.angryScreechSFX", "Hoarding Bug screeches", true);
            E("HoarderBugAI.angryVoiceSFX", "Hoarding Bug angry", true);
            E("HoarderBugAI.bugFlySFX", "Hoarding Bug flying");
            E("HoarderBugAI.hitPlayerSFX", "Hoarding Bug attacks", true);
            E("BaboonBirdAI.cawScreamSFX", "Baboon Hawk screams", true);
            E("BaboonBirdAI.cawLaughSFX", "Baboon Hawk caws");
            E("BaboonBirdAI.@aggressionAudio", "Baboon Hawk threatening", true);
            F("SandSpiderAI.footstepSFX", "Bunker Spider footsteps");
            E("SandSpiderAI.attackSFX", "Bunker Spider attacks", true);
            E("SandSpiderAI.spoolPlayerSFX", "Bunker Spider wrapping someone", true);
            E("SandSpiderAI.hangPlayerSFX", "Bunker Spider hanging someone", true);
            E("SandSpiderAI.hitWebSFX", "Spider web touched");
            E("SandSpiderAI.breakWebSFX", "Spider web breaks");
            E("SandWormAI.groundRumbleSFX", "Ground rumbling!", true);
            E("SandWormAI.ambientRumbleSFX", "Distant rumbling");
            E("SandWormAI.emergeFromGroundSFX", "Earth Leviathan bursts out", true);
            E("SandWormAI.roarSFX", "Earth Leviathan roars", true);
            E("SandWormAI.hitGroundSFX", "Earth Leviathan crashes down", true);
            E("BlobAI.agitatedSFX", "Hygrodere agitated", true);
            E("BlobAI.jiggleSFX", "Hygrodere squelching");
            E("BlobAI.idleSFX", "Hygrodere squelching");
            E("BlobAI.killPlayerSFX", "Hygrodere attacks", true);
            E("PufferAI.frightenSFX", "Spore Lizard hisses");
            E("PufferAI.puff", "Spore Lizard puffs spores");
            E("PufferAI.rattleTail", "Spore Lizard rattles its tail", true);
            E("PufferAI.angry", "Spore Lizard angry", true);
            E("PufferAI.stomp", "Spore Lizard stomps", true);
            E("PufferAI.bitePlayerSFX", "Spore Lizard bites", true);
            E("PufferAI.nervousMumbling", "Spore Lizard mumbling");
            F("PufferAI.footstepsSFX", "Spore Lizard footsteps");
            E("DressGirlAI.appearStaringSFX", "Something is watching you", true);
            F("DressGirlAI.skipWalkSFX", "Skipping footsteps");
            E("DressGirlAI.breathingSFX", "Breathing");
            E("DressGirlAI.@heartbeatMusic", "Heartbeat", true);
            E("RadMechAI.shootGunSFX", "Old Bird firing", true);
            E("RadMechAI.largeExplosionSFX", "Explosion", true);
            E("RadMechAI.@LocalLRADAudio", "Old Bird blaring", true);
            E("RadMechAI.@LocalLRADAudio2", "Old Bird blaring", true);
            E("RadMechAI.@blowtorchAudio", "Old Bird blowtorch", true);
            E("RadMechAI.@chargeForwardAudio", "Old Bird charging", true);
            E("RadMechAI.@flyingDistantAudio", "Old Bird flying");
            E("RadMechAI.@spotlightOnAudio", "Old Bird spotlight");
            E("ButlerEnemyAI.broomSweepSFX", "Butler sweeping");
            F("ButlerEnemyAI.footsteps", "Butler footsteps");
            E("ButlerEnemyAI.@murderMusicAudio", "Butler attacking!", true);
            E("ButlerEnemyAI.@popAudio", "Butler pops", true);
            E("ButlerEnemyAI.@popAudioFar", "Butler pops", true);
            E("ButlerBeesEnemyAI.@buzzing", "Mask Hornets buzzing", true);
            E("ClaySurgeonAI.snipScissors", "Barber's scissors snip", true);
            E("ClaySurgeonAI.snareDrum", "Drum beat");
            E("ClaySurgeonAI.paradeClips", "Marching drums");
            E("BushWolfEnemy.snarlSFX", "Kidnapper Fox snarls", true);
            E("BushWolfEnemy.growlSFX", "Kidnapper Fox growls", true);
            E("BushWolfEnemy.shootTongueSFX", "Kidnapper Fox tongue lash", true);
            E("BushWolfEnemy.tongueShootSFX", "Kidnapper Fox tongue lash", true);
            E("BushWolfEnemy.killSFX", "Kidnapper Fox attacks", true);
            E("BushWolfEnemy.callsClose", "Kidnapper Fox calls");
            E("BushWolfEnemy.callsFar", "Kidnapper Fox calls (far)");
            E("CaveDwellerAI.fakeCrySFX", "Baby crying");
            E("CaveDwellerAI.scaredBabyVoiceSFX", "Baby crying");
            E("CaveDwellerAI.@babyCryingAudio", "Baby crying");
            E("CaveDwellerAI.growlSFX", "Maneater growls", true);
            E("CaveDwellerAI.transformationSFX", "Maneater transforming!", true);
            E("CaveDwellerAI.@screamAudio", "Maneater screams", true);
            E("CaveDwellerAI.biteSFX", "Maneater bites", true);
            F("CaveDwellerAI.@walkingAudio", "Maneater footsteps");
            E("RedLocustBees.@beesAngry", "Bees swarming angrily", true);
            E("RedLocustBees.@beesDefensive", "Bees buzzing loudly", true);
            E("RedLocustBees.@beesIdle", "Bees buzzing");
            E("RedLocustBees.@beeZapAudio", "Bees zapping", true);
            E("DoublewingAI.birdScreechSFX", "Manticoil screeches");
            E("GiantKiwiAI.screamSFX", "Giant Sapsucker screams", true);
            E("GiantKiwiAI.attackSFX", "Giant Sapsucker attacks", true);
            E("GiantKiwiAI.squawkSFX", "Giant Sapsucker squawks");
            E("GiantKiwiAI.peckTreeSFX", "Pecking");
            E("GiantKiwiAI.breakAndEnter", "Something smashed in", true);
            F("GiantKiwiAI.footstepSFX", "Giant Sapsucker footsteps");
            F("GiantKiwiAI.footstepBassSFX", "Giant Sapsucker footsteps");
            F("MaskedPlayerEnemy.@movementAudio", "Masked footsteps");
            E("FlowerSnakeEnemy.@flappingAudio", "Tulip Snake flapping");
            E("EnemyVent.ventCrawlSFX", "Something crawling out of a vent", true);
            // Matched through the EnemyType lookup in Work rather than through a script on the
            // source.
            E("EnemyType.overrideVentSFX", "Something crawling out of a vent", true);

            // doors & elevators
            A("DoorLock.pickingLockSFX", "Lock being picked", Cat.Doors);
            A("DoorLock.unlockSFX", "Door unlocked", Cat.Doors);
            // Manager keys like this one are found through the map BuildGlobals makes, unless that
            // manager is itself among the source's scripts.
            A("SoundManager.steelDoorOpenSFX", "Steel door opens", Cat.Doors);
            A("SoundManager.steelDoorCloseSFX", "Steel door closes", Cat.Doors);
            A("SoundManager.woodDoorOpenSFX", "Door opens", Cat.Doors);
            A("SoundManager.woodDoorCloseSFX", "Door closes", Cat.Doors);
            A("StartOfRound.shutDoorMetal", "Door closes", Cat.Doors);
            A("StartOfRound.shutDoorWooden", "Door closes", Cat.Doors);
            A("StartOfRound.creakOpenDoorMetal", "Door opens", Cat.Doors);
            A("StartOfRound.creakOpenDoorWooden", "Door opens", Cat.Doors);
            // An array field: every clip in doorAudios matches this one key and shares the
            // caption.
            A("EntranceTeleport.doorAudios", "Entrance door", Cat.Doors);
            // Captions anything played through the ship door source whose clip field has no entry
            // of its own.
            A("StartOfRound.@shipDoorAudioSource", "Ship doors", Cat.Doors);
            A("StartOfRound.openingHangarDoorAudio", "Ship doors opening", Cat.Doors);
            A("MineshaftElevatorController.elevatorStartUpSFX", "Elevator going up", Cat.Doors);
            A("MineshaftElevatorController.elevatorStartDownSFX", "Elevator going down", Cat.Doors);
            A("MineshaftElevatorController.elevatorTravelSFX", "Elevator moving", Cat.Doors);
            A("MineshaftElevatorController.elevatorFinishUpSFX", "Elevator arrives", Cat.Doors);
            A("MineshaftElevatorController.elevatorFinishDownSFX", "Elevator arrives", Cat.Doors);
            A("DepositItemsDesk.doorOpenSFX", "Company door opens", Cat.Doors);
            A("DepositItemsDesk.doorShutSFX", "Company door shuts", Cat.Doors);

            // traps
            A("Turret.detectPlayerSFX", "Turret spots someone", Cat.Traps, true);
            A("Turret.chargingSFX", "Turret charging", Cat.Traps, true);
            A("Turret.firingSFX", "Turret firing!", Cat.Traps, true);
            A("Turret.firingFarSFX", "Turret firing", Cat.Traps, true);
            A("Turret.bulletsHitWallSFX", "Bullets hitting", Cat.Traps, true);
            A("Turret.turretActivate", "Turret on", Cat.Traps);
            A("Turret.turretDeactivate", "Turret off", Cat.Traps);
            A("Turret.@berserkAudio", "Turret going berserk!", Cat.Traps, true);
            A("Landmine.mineTrigger", "Landmine clicks!", Cat.Traps, true);
            A("Landmine.minePress", "Landmine pressed!", Cat.Traps, true);
            A("Landmine.mineDetonate", "Explosion", Cat.Traps, true);
            A("Landmine.mineDetonateFar", "Distant explosion", Cat.Traps);
            A("Landmine.mineDeactivate", "Landmine disabled", Cat.Traps);
            A("SpikeRoofTrap.@spikeTrapAudio", "Spike trap slams", Cat.Traps, true);
            A("SteamValveHazard.valveBurstSFX", "Steam pipe bursts", Cat.Traps);
            A("SteamValveHazard.valveCrackSFX", "Steam pipe cracking", Cat.Traps);
            A("SteamValveHazard.steamBlowSFX", "Steam hissing", Cat.Traps);
            A("BridgeTrigger.bridgeCreakSFX", "Bridge creaking!", Cat.Traps, true);
            A("BridgeTrigger.bridgeFallSFX", "Bridge collapsing!", Cat.Traps, true);
            A("SandSpiderWebTrap.@webAudio", "Spider web", Cat.Traps);

            // ship
            A("ShipAlarmCord.@hornClose", "Ship horn", Cat.Ship);
            A("ShipAlarmCord.@hornFar", "Ship horn", Cat.Ship);
            A("StartOfRound.shipDepartSFX", "Ship taking off", Cat.Ship);
            A("StartOfRound.shipArriveSFX", "Ship landing", Cat.Ship);
            A("StartOfRound.alarmSFX", "Ship alarm", Cat.Ship, true);
            A("StartOfRound.allPlayersDeadAudio", "All crew lost", Cat.Ship);
            A("StartOfRound.zeroDaysLeftAlertSFX", "Zero days left alert", Cat.Ship);
            A("StartOfRound.HUDSystemAlertSFX", "System alert", Cat.Ship);
            A("StartOfRound.suckedIntoSpaceSFX", "Ejected into space", Cat.Ship);
            A("StartOfRound.airPressureSFX", "Air pressure", Cat.Ship);
            A("StartOfRound.magnetOnAudio", "Ship magnet on", Cat.Ship);
            A("StartOfRound.magnetOffAudio", "Ship magnet off", Cat.Ship);
            A("HUDManager.shipAlarmHornSFX", "Ship alarm horn", Cat.Ship, true);
            A("HUDManager.globalNotificationSFX", "Notification", Cat.Ship);
            A("HUDManager.radiationWarningAudio", "Radiation warning", Cat.Ship, true);
            A("HUDManager.meteorShowerWarningAudio", "Meteor shower warning", Cat.Ship, true);
            A("HUDManager.warningSFX", "Warning", Cat.Ship, true);
            A("HUDManager.criticalInjury", "Critical injury", Cat.Ship, true);
            A("ShipTeleporter.@shipTeleporterAudio", "Teleporter", Cat.Ship);
            A("ShipTeleporter.teleporterBeamUpSFX", "Teleporter beaming", Cat.Ship);
            A("BreakerBox.switchPowerSFX", "Breaker switched", Cat.Ship);
            A("RoundManager.@elevatorMotorAudio", "Ship motor", Cat.Ship);

            // items
            A("ShotgunItem.gunShootSFX", "Gunshot!", Cat.Items, true);
            A("ShotgunItem.gunReloadSFX", "Shotgun reloading", Cat.Items);
            A("ShotgunItem.noAmmoSFX", "Gun clicks empty", Cat.Items);
            A("StunGrenadeItem.explodeSFX", "Flashbang goes off", Cat.Items, true);
            A("StunGrenadeItem.pullPinSFX", "Flashbang pin pulled", Cat.Items);
            A("BoomboxItem.musicAudios", "Boombox music", Cat.Items);
            A("WhoopieCushionItem.fartAudios", "Whoopie cushion", Cat.Items);
            A("KiwiBabyItem.screamAudio", "Egg screaming", Cat.Items, true);
            A("KiwiBabyItem.scream3SFX", "Egg screaming", Cat.Items, true);
            A("RadarBoosterItem.flashSFX", "Radar booster flash", Cat.Items);
            A("RadarBoosterItem.pingSFX", "Radar booster ping", Cat.Items);
            // S marks these jetpack and flashlight warnings as dangerous Items captions and also
            // sets Info's fourth argument, which A cannot pass.
            S("JetpackItem.jetpackWarningBeepSFX", "Jetpack warning beeping!");
            S("JetpackItem.jetpackLowBatteriesSFX", "Jetpack battery low");
            A("JetpackItem.jetpackBrokenSFX", "Jetpack broke", Cat.Items, true);
            A("JetpackItem.startJetpackSFX", "Jetpack", Cat.Items);
            S("FlashlightItem.outOfBatteriesClip", "Flashlight out of battery");
            A("Shovel.hitSFX", "Shovel hit", Cat.Items);
            A("KnifeItem.hitSFX", "Knife hit", Cat.Items);
            A("ExtensionLadderItem.ladderExtendSFX", "Ladder extending", Cat.Items);
            A("ExtensionLadderItem.ladderFallSFX", "Ladder falling", Cat.Items);
            A("ExtensionLadderItem.blinkWarningSFX", "Ladder about to retract", Cat.Items);
            // Matched in Work's table step, before the walkie branch, so this clip keeps its own
            // caption on a walkie.
            A("WalkieTalkie.playerDieOnWalkieTalkieSFX", "Walkie: someone died", Cat.Teammates, true);
            A("VehicleController.@hornAudio", "Cruiser horn", Cat.Items);
            A("VehicleController.windshieldBreak", "Windshield shatters", Cat.Items);
            A("VehicleController.maxCollisions", "Cruiser crash!", Cat.Items, true);
            A("VehicleController.medCollisions", "Cruiser bump", Cat.Items);
            A("VehicleController.engineStartSuccessful", "Cruiser engine starts", Cat.Items);
            A("VehicleController.@radioAudio", "Cruiser radio", Cat.Items);

            // weather
            A("StormyWeather.strikeSFX", "Lightning strike!", Cat.Weather, true);
            A("StormyWeather.distantThunderSFX", "Distant thunder", Cat.Weather);
            A("StormyWeather.@staticElectricityAudio", "Static crackling - lightning about to strike!", Cat.Weather, true);
            A("ThunderAndLightningScript.ThunderSoundsNormal", "Thunder", Cat.Weather);
            A("ThunderAndLightningScript.ThunderSoundsIntense", "Thunder", Cat.Weather);
            A("MeteorShowers.insideFactoryMeteorClip", "Meteors hitting", Cat.Weather, true);

            // Sounds that get no caption at all: music, ambience and interface noise.
            foreach (string k in new[]
            {
                "SoundManager.DaytimeMusic", "SoundManager.EveningMusic", "SoundManager.heartbeatClips",
                "TimeOfDay.timeOfDayCues", "HUDManager.scanSFX", "HUDManager.dialogueBleeps",
                "HUDManager.addToScrapTotalSFX", "HUDManager.finishAddingToTotalSFX", "Terminal.keyboardClips",
                "StartOfRound.shipCreakSFX", "LevelAmbienceLibrary.insideAmbience", "LevelAmbienceLibrary.outsideAmbience",
            })
                table[k] = None;
        }

        /// <summary>
        /// A takes any category, E fixes Enemies, F fixes Footsteps with danger off, and S fixes
        /// Items with both flags on. Each assignment overwrites, so a key listed twice keeps its
        /// last caption.
        /// </summary>
        private static void A(string key, string text, Cat c, bool danger = false) => table[key] = new Info(text, c, danger);
        private static void E(string key, string text, bool danger = false) => table[key] = new Info(text, Cat.Enemies, danger);
        private static void F(string key, string text) => table[key] = new Info(text, Cat.Footsteps);
        private static void S(string key, string text) => table[key] = new Info(text, Cat.Items, true, true);
    }
}
