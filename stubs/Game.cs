// Stand-in for the game's own scripts that the plug-in reads: the managers, the players, enemies,
// items, doors and hazards. Each holds only the fields the plug-in reads, under the game's field
// names, since the plug-in finds clips and sources by reflection over those names. The host (the
// example, the tests) makes and fills them; each manager's Awake makes it the Instance.
using System.Collections.Generic;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerControlled, isPlayerDead;
        public Vector3 placeOfDeath;
        public string playerUsername;
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public AudioListener audioListener;
    public PlayerControllerB[] allPlayerScripts;
    public bool inShipPhase, shipIsLeaving;
    public int collidersAndRoomMaskAndDefault;
    public AudioClip shipDepartSFX;
    private void Awake() { Instance = this; }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
    private void Awake() { Instance = this; }
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance;
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    private void Awake() { Instance = this; }
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;
    public bool shipLeavingAlertCalled;
    private void Awake() { Instance = this; }
}

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;
    public AudioClip[] DaytimeMusic;
    private void Awake() { Instance = this; }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    public TextMeshProUGUI weightCounter;
    public CanvasGroup selfRedCanvasGroup;
    public AudioClip criticalInjury;
    private void Awake() { Instance = this; }
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public AudioClip deathSFX, stunSFX, hitBodySFX, hitEnemyVoiceSFX;
}

public class EnemyAI : MonoBehaviour
{
    public EnemyType enemyType;
    public AudioClip dieSFX;
}

public class CrawlerAI : EnemyAI
{
    public AudioClip shortRoar;
}

public class Item : ScriptableObject
{
    public string itemName;
    public AudioClip dropSFX;
}

public class GrabbableObject : MonoBehaviour
{
    public PlayerControllerB playerHeldBy;
    public Item itemProperties;
}

public class NoisemakerProp : GrabbableObject { }

public class WalkieTalkie : GrabbableObject
{
    public AudioClip playerDieOnWalkieTalkieSFX;
}

public class JetpackItem : GrabbableObject
{
    public AudioClip jetpackWarningBeepSFX;
}

public class DoorLock : MonoBehaviour { }

public class AnimatedObjectTrigger : MonoBehaviour
{
    public AudioClip[] boolTrueAudios, boolFalseAudios;
}

public class PlayAudioAnimationEvent : MonoBehaviour
{
    public AudioClip audioToPlay;
}

public class Turret : MonoBehaviour
{
    public AudioClip firingSFX;
}

public class SpikeRoofTrap : MonoBehaviour
{
    public AudioSource spikeTrapAudio;
}

public class ShipAlarmCord : MonoBehaviour
{
    public AudioSource hornClose, hornFar;
}
