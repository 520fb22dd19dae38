// The example: plays the host's part (the mod loader, the game and its engine) around the plug-in,
// and prints the caption box it draws once a second.
using System;
using GameNetcodeStuff;
using LethalCaptions;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

// The loader: a persistent manager object, and the plug-in added to it.
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<Plugin>();

// The game: the round with the listener, the local player, and a HUD whose weight counter is cyan.
var round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
round.audioListener = new GameObject("Camera").AddComponent<AudioListener>();
round.collidersAndRoomMaskAndDefault = 1 << 8;
round.shipDepartSFX = Clip("ShipDepart", 8f);
var me = new GameObject("Player").AddComponent<PlayerControllerB>();
me.isPlayerControlled = true;
round.allPlayerScripts = new[] { me };
new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = me;
var hud = new GameObject("HUD").AddComponent<HUDManager>();
hud.weightCounter = new GameObject("WeightCounter").AddComponent<TextMeshProUGUI>();
hud.weightCounter.color = new Color(0.2f, 0.85f, 1f);

// A Thumper 5 m to the listener's right roars once and takes a step.
var thumper = new GameObject("Crawler").AddComponent<CrawlerAI>();
thumper.transform.position = new Vector3(5f, 0f, 0f);
thumper.shortRoar = Clip("CrawlerShortRoar", 1.5f);
var mouth = thumper.gameObject.AddComponent<AudioSource>();
mouth.spatialBlend = 1f;
mouth.PlayOneShot(thumper.shortRoar);
mouth.PlayOneShot(Clip("CrawlerFootstep2", 0.3f));

// The ship takes off, on a 2D source.
var ship = new GameObject("Ship").AddComponent<AudioSource>();
ship.clip = round.shipDepartSFX;
ship.Play();

// A turret 12 m behind, past a wall, starts firing on the engine's side: no Play call for the
// plug-in to catch, so only its polling finds it.
var turret = new GameObject("Turret").AddComponent<Turret>();
turret.transform.position = new Vector3(0f, 0f, -12f);
turret.firingSFX = Clip("TurretFire", 0.6f);
var gun = turret.gameObject.AddComponent<AudioSource>();
gun.spatialBlend = 1f;
gun.minDistance = 3f;
gun.loop = true;
gun.clip = turret.firingSFX;
gun.PlayScheduled(AudioSettings.dspTime);
var wall = new GameObject("Wall") { layer = 8 };
wall.transform.position = new Vector3(0f, 0f, -6f);
wall.AddComponent<BoxCollider>().size = new Vector3(10f, 4f, 0.5f);

for (int frame = 1; frame <= 6 * 60; frame++)
{
    EngineLoop.Frame(1f / 60f);
    if (frame % 60 == 0) Print(frame / 60);
}

static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

// The box is the first thing drawn; each caption is drawn as a label three times (two shadows,
// then the text in its colour), after its arrow (the 48 px arrow texture) or its dot.
static void Print(int second)
{
    Console.WriteLine($"t={second}s");
    if (GUI.drawn.Count == 0) { Console.WriteLine("  (no captions)"); return; }
    Console.WriteLine($"  box {GUI.drawn[0].rect}");
    string arrow = null;
    int shadows = 0;
    foreach (GUI.Drawn d in GUI.drawn)
    {
        if (d.texture != null && d.texture.width == 48) arrow ??= $"arrow {d.rotation:0}";
        if (d.text == null || ++shadows < 3) continue;
        Console.WriteLine($"  {d.text,-32} {d.color}  {arrow ?? "dot"}");
        arrow = null;
        shadows = 0;
    }
}
