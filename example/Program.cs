// Plays the host's part on the stand-ins in stubs/: loads the plug-in as the loader does, then plays the
// frames of a short climb as the engine and the game would, and prints what came back.
using System;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using TwoHandedLadders;
using UnityEngine;
using UnityEngine.UI;

// Drives the plug-in through a short climb the way the loader, engine and game would, and prints
// each result. The plug-in is attached first, so its Awake runs inside AddComponent before any
// ladder or player exists. The ladder then gets its Start, and the player gets a hover, thirty
// Update frames with forward held, a jump frame and an interact. Destroying the loader at the end
// sends OnDestroy to the plug-in.
var loader = new GameObject();
loader.AddComponent<Plugin>();

var ladder = new GameObject().AddComponent<InteractTrigger>();
ladder.isLadder = true;
ladder.bottomOfLadderPosition = new GameObject().transform;
ladder.topOfLadderPosition = new GameObject().transform;
ladder.topOfLadderPosition.position = new Vector3(0, 4, 0);
// Start is sent as the engine would send it on the first frame; the tests expect a started ladder
// to join LadderManager.RegisteredLadders.
ladder.gameObject.SendMessage("Start");

var player = new GameObject().AddComponent<PlayerControllerB>();
player.transform.position = new Vector3(0.5f, 0, 0);
player.thisController = player.gameObject.AddComponent<CharacterController>();
player.playerActions = new PlayerActions();
player.cursorTip = player.gameObject.AddComponent<TextMeshProUGUI>();
player.cursorIcon = player.gameObject.AddComponent<Image>();
player.twoHanded = true;
player.hoveringOverTrigger = ladder;
// Marks this player as the local one, because the tests expect a player that isn't local to be
// left in place.
GameNetworkManager.Instance = new GameNetworkManager { localPlayerController = player };
Time.deltaTime = 1f / 60;

player.gameObject.SendMessage("SetHoverTipAndCurrentInteractTrigger");
Console.WriteLine($"Hovering the ladder with a two-handed item, the prompt reads \"{player.cursorTip.text}\"");

player.moveInputVector = new Vector2(0, 1);
for (var frame = 0; frame < 30; frame++)
    player.gameObject.SendMessage("Update");
var position = player.transform.position;
Console.WriteLine($"After 30 frames holding forward the player is at height {position.y:0.000}");

player.moveInputVector = new Vector2(0, 0);
player.playerActions.Movement.Jump.triggered = true;
player.gameObject.SendMessage("Update");
position = player.transform.position;
Console.WriteLine($"After jump the player is at ({position.x:0.000}, {position.y:0.000}, {position.z:0.000}) with fallValue {player.fallValue}");

// The game's Interact refuses a two-handed player unless the trigger allows it, so the printed
// result shows whether that allowance is in place.
player.gameObject.SendMessage("Interact_performed");
Console.WriteLine($"Pressing interact {(player.isClimbingLadder ? "started" : "did not start")} the climb; still holding the two-handed item: {player.twoHanded}");

UnityEngine.Object.Destroy(loader);
Console.WriteLine($"After the loader's GameObject is destroyed, patches of the plug-in remain: {Harmony.HasAnyPatches(Plugin.PLUGIN_GUID)}");
