using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using LethalCaptions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LethalCaptions.Tests
{
    /// <summary>
    /// The host's part, as the example plays it. The loader starts Plugin once per run (its patches
    /// would stack); each test then gets a new scene with the round, its listener at the origin
    /// facing +z, and the local player, and the settings as they were after loading.
    /// </summary>
    public abstract class HostTest
    {
        protected const string Cfg = "BepInEx/config/local.lethalcaptions.cfg";
        protected static readonly StringWriter Log = new StringWriter();
        private static readonly Dictionary<FieldInfo, object> loaded = new Dictionary<FieldInfo, object>();
        protected readonly StartOfRound Round;
        protected readonly AudioListener Listener;
        protected readonly PlayerControllerB Me;

        static HostTest()
        {
            Console.SetOut(Log);
            Directory.CreateDirectory(Path.GetDirectoryName(Cfg));
            File.WriteAllText(Cfg, "[Display]\nOffsetX = 30\n");
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            manager.AddComponent<Plugin>();
            foreach (FieldInfo f in typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (f.FieldType.Name.StartsWith("ConfigEntry")) loaded[f] = Setting(f).GetValue(f.GetValue(null));
        }

        protected HostTest()
        {
            SceneManager.LoadScene("Test");
            foreach (var kv in loaded) Setting(kv.Key).SetValue(kv.Key.GetValue(null), kv.Value);
            Round = Make<StartOfRound>("StartOfRound", Vector3.zero);
            Listener = Make<AudioListener>("Camera", Vector3.zero);
            Round.audioListener = Listener;
            Round.collidersAndRoomMaskAndDefault = 1 << 8;
            Me = Make<PlayerControllerB>("Me", Vector3.zero);
            Me.isPlayerControlled = true;
            Round.allPlayerScripts = new[] { Me };
            Make<GameNetworkManager>("Network", Vector3.zero).localPlayerController = Me;
        }

        private static PropertyInfo Setting(FieldInfo f) => f.FieldType.GetProperty("Value");

        protected static T Make<T>(string name, Vector3 at) where T : Component
        {
            var g = new GameObject(name);
            g.transform.position = at;
            return g.AddComponent<T>();
        }

        protected static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

        /// <summary>A 3D source on the object, or 2D with blend 0.</summary>
        protected static AudioSource Source(Component on, float blend = 1f)
        {
            AudioSource s = on.gameObject.AddComponent<AudioSource>();
            s.spatialBlend = blend;
            return s;
        }

        /// <summary>A Thumper whose source holds its table clip ("Thumper roars").</summary>
        protected static AudioSource Thumper(Vector3 at)
        {
            var t = Make<CrawlerAI>("Crawler", at);
            t.shortRoar = Clip("roar");
            AudioSource s = Source(t);
            s.clip = t.shortRoar;
            return s;
        }

        protected static void Frames(float seconds)
        {
            for (float t = 0f; t < seconds - 0.001f; t += 0.05f) EngineLoop.Frame(0.05f);
        }

        /// <summary>Turning Enabled off for a frame clears the box.</summary>
        protected static void ClearBox()
        {
            Plugin.Enabled.Value = false;
            Frames(0.05f);
            Plugin.Enabled.Value = true;
        }

        /// <summary>The box's lines as drawn: each label comes three times (two shadows, then the
        /// text in its colour), after the line's arrow (the 48 px arrow texture) if it has one.</summary>
        protected static List<Line> Lines()
        {
            var lines = new List<Line>();
            float? arrow = null;
            int n = 0;
            foreach (GUI.Drawn d in GUI.drawn)
            {
                if (d.texture != null && d.texture.width == 48) arrow ??= d.rotation;
                if (d.text == null || ++n < 3) continue;
                lines.Add(new Line(d.text, d.color, arrow, d.rect, d.font));
                arrow = null;
                n = 0;
            }
            return lines;
        }

        protected static string[] Texts() => Lines().Select(l => l.Text).ToArray();

        /// <summary>The lines shown just after a one-shot on this source, from a clear box.</summary>
        protected static string[] OneShot(AudioSource s, AudioClip clip, float scale = 1f)
        {
            ClearBox();
            s.PlayOneShot(clip, scale);
            Frames(0.05f);
            return Texts();
        }

        protected record Line(string Text, Color Color, float? Arrow, Rect Rect, Font Font);
    }
}
