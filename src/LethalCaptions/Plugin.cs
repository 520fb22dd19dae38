/*
 * Loads as a BepInEx plugin. Awake binds every setting under General, Categories and Display,
 * applies this assembly's Harmony patches, and creates a hidden, persistent object that carries
 * the Captions component. The static ConfigEntry fields are shared state that other classes read;
 * the AudioSource postfixes, for example, check Enabled first. CatOn turns a category into its
 * on/off setting.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace LethalCaptions
{
    [BepInPlugin(Guid, "LethalCaptions", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as both the BepInEx plugin id and the Harmony instance id, so changing it changes
        /// both.
        /// </summary>
        public const string Guid = "local.lethalcaptions";
        /// <summary>
        /// Set from the plugin's Logger in Awake, and null before Awake runs.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Static so that other classes can read settings without holding the plugin. Every entry
        /// is null until Awake binds it.
        /// </summary>
        internal static ConfigEntry<bool> Enabled, Enemies, Footsteps, Doors, Traps, Ship, Teammates, Items, Weather, Other, OwnSounds;
        internal static ConfigEntry<float> MaxDistance, MinLoudness, WallMuffle, TeammateDeathRange, TextSize, Scale, Seconds,
            OffsetX, OffsetY;
        internal static ConfigEntry<int> MaxLines;
        internal static ConfigEntry<string> Corner;
        internal static ConfigEntry<bool> CrosshairArrows, ShowMuffled;

        void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "Show captions for sounds.");
            MaxDistance = Config.Bind("General", "MaxDistance", 60f, "Never caption sounds farther away than this many meters, even if they'd still be faintly audible.");
            MinLoudness = Config.Bind("General", "MinLoudness", 0.03f, "How loud a sound must be where you stand to get a caption (0-1, after the game's own falloff with distance). Lower = fainter sounds too.");
            WallMuffle = Config.Bind("General", "WallMuffle", 0.55f, "Sounds behind a wall count as this much quieter (0-1). They're marked MUFFLED.");
            // The config key here is CaptionYourOwnSounds, not the field name. BepInEx stores
            // values by section and key, so renaming a key leaves users' saved values behind. The
            // same goes for EnemyFootsteps, ShipAndAlerts and MarkMuffled.
            OwnSounds = Config.Bind("General", "CaptionYourOwnSounds", false, "Also caption sounds you make yourself (your own items). Warnings like a jetpack about to blow are always shown.");

            Enemies = Config.Bind("Categories", "Enemies", true, "Monster screeches, growls, attacks and other noises.");
            Footsteps = Config.Bind("Categories", "EnemyFootsteps", true, "Monster footsteps and movement.");
            Doors = Config.Bind("Categories", "Doors", true, "Doors, locks, the facility entrance, ship doors, elevators.");
            Traps = Config.Bind("Categories", "Traps", true, "Turrets, landmines, spike traps, steam pipes, bridges.");
            Ship = Config.Bind("Categories", "ShipAndAlerts", true, "Ship horn, take-off and landing, the leave warning, system alerts.");
            Teammates = Config.Bind("Categories", "Teammates", true, "A teammate dying near you.");
            Items = Config.Bind("Categories", "Items", true, "Gunshots, flashbangs, horns, boomboxes, jetpack warnings, the Cruiser.");
            Weather = Config.Bind("Categories", "Weather", true, "Lightning (and the static crackle before a strike), thunder, meteors.");
            Other = Config.Bind("Categories", "Other", false, "Everything else the mod can name (item drops, small props, ambience). Can be busy.");
            TeammateDeathRange = Config.Bind("Categories", "TeammateDeathRange", 30f, "A teammate's death is captioned only within this many meters (about how far you'd hear it).");

            // AcceptableValueList limits Corner to these five names.
            Corner = Config.Bind("Display", "Corner", "BottomRight", new ConfigDescription("Where the caption box sits.", new AcceptableValueList<string>("BottomRight", "BottomLeft", "TopRight", "TopLeft", "BottomCenter")));
            OffsetX = Config.Bind("Display", "OffsetX", 24f, "Distance from the side of the screen (1080p pixels).");
            OffsetY = Config.Bind("Display", "OffsetY", 170f, "Distance from the top/bottom of the screen (1080p pixels).");
            TextSize = Config.Bind("Display", "TextSize", 16f, "Caption text size (1080p pixels).");
            Scale = Config.Bind("Display", "Scale", 1f, "Overall size of the caption box.");
            MaxLines = Config.Bind("Display", "MaxLines", 6, "Most captions shown at once (the loudest/newest win).");
            Seconds = Config.Bind("Display", "Seconds", 3f, "How long a caption stays after its sound ends.");
            CrosshairArrows = Config.Bind("Display", "CrosshairArrows", true, "Also show a small arrow around the crosshair pointing at dangerous sounds (attacks, traps, screams).");
            ShowMuffled = Config.Bind("Display", "MarkMuffled", true, "Mark sounds coming through a wall as MUFFLED.");

            // This runs only after every setting is bound. The AudioSource postfixes read
            // Plugin.Enabled.Value outside their try blocks, so a patched call that arrived before
            // binding would throw on a null entry. PatchAll applies every [HarmonyPatch] class in
            // this assembly.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

            var go = new GameObject("LethalCaptions");
            // DontDestroyOnLoad keeps the object, and the Captions component on it, alive across
            // scene loads. HideAndDontSave keeps it out of the hierarchy and out of saved scenes.
            DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<Captions>();

            Log.LogInfo("LethalCaptions loaded");
        }

        /// <summary>
        /// The default branch means that any category without a case of its own follows the Other
        /// setting, which is off by default.
        /// </summary>
        internal static bool CatOn(Cat c)
        {
            switch (c)
            {
                case Cat.Enemies: return Enemies.Value;
                case Cat.Footsteps: return Footsteps.Value;
                case Cat.Doors: return Doors.Value;
                case Cat.Traps: return Traps.Value;
                case Cat.Ship: return Ship.Value;
                case Cat.Teammates: return Teammates.Value;
                case Cat.Items: return Items.Value;
                case Cat.Weather: return Weather.Value;
                default: return Other.Value;
            }
        }
    }
}
