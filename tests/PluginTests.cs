using System;
using System.IO;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using TwoHandedLadders.Patches;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace TwoHandedLadders.Tests;

/// <summary>
/// Loads the plug-in as the loader does for each test and drives the game's methods as the engine would.
/// The patches and the game's statics are shared, so the tests run one at a time.
/// </summary>
[Collection("Plugin")]
public class PluginTests : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put the console back after the constructor redirects it into log.
    /// </summary>
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();
    private readonly GameObject loader = new GameObject();
    private readonly Plugin plugin;

    public PluginTests()
    {
        // The registry is static, so ladders from an earlier test would otherwise stay registered
        // and be found by GetNearestLadder.
        LadderManager.RegisteredLadders.Clear();
        GameNetworkManager.Instance = null;
        Keyboard.current = null;
        // Fixes the frame length, so each expected per-frame offset below is the motion of 0.1 s:
        // 0.45 in one frame is 4.5 units per second.
        Time.deltaTime = 0.1f;
        // Redirected before the plug-in is added, since AddComponent both builds it and calls its
        // Awake, and the load message must land in log.
        Console.SetOut(log);
        plugin = loader.AddComponent<Plugin>();
    }

    public void Dispose()
    {
        // Sends OnDestroy to the plug-in; the first test expects that to remove every patch, so
        // each test starts from unpatched methods.
        UnityEngine.Object.Destroy(loader);
        Console.SetOut(console);
    }

    private static Transform At(float x, float y)
    {
        var transform = new GameObject().transform;
        transform.position = new Vector3(x, y, 0);
        return transform;
    }

    /// <summary>
    /// Attaches T to a fresh GameObject at (x, y, 0), so AddComponent calls its Awake as the engine
    /// would.
    /// </summary>
    private static T Make<T>(float x, float y) where T : Component, new() => At(x, y).gameObject.AddComponent<T>();

    /// <summary>A ladder at x from y 0 to 4 with both markers, started as the engine starts it.</summary>
    private static InteractTrigger Ladder(float x = 0, bool start = true)
    {
        var ladder = Make<InteractTrigger>(x, 0);
        ladder.isLadder = true;
        ladder.bottomOfLadderPosition = At(x, 0);
        ladder.topOfLadderPosition = At(x, 4);
        // Tests pass start false to get a ladder that has had no Start and so isn't registered.
        if (start)
            ladder.gameObject.SendMessage("Start");
        return ladder;
    }

    private static PlayerControllerB Player(float y, InteractTrigger? hovering = null)
    {
        // At x 0.5 the player stands half a unit from a default ladder at x 0. twoHanded is set so
        // every player starts in the case the game refuses.
        var player = Make<PlayerControllerB>(0.5f, y);
        player.thisController = player.gameObject.AddComponent<CharacterController>();
        player.playerActions = new PlayerActions();
        player.cursorTip = player.gameObject.AddComponent<TextMeshProUGUI>();
        player.cursorIcon = player.gameObject.AddComponent<Image>();
        player.hoveringOverTrigger = hovering;
        player.twoHanded = true;
        return player;
    }

    private static Vector3 Frame(PlayerControllerB player, float forward)
    {
        player.moveInputVector = new Vector2(0, forward);
        // Update goes to every component on the player's GameObject; PlayerControllerB is the only
        // one of them that has an Update.
        player.gameObject.SendMessage("Update");
        return player.transform.position;
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Four decimal places absorb float rounding, such as 1 + 0.45 not landing exactly on 1.45.
        Assert.Equal(expected.x, actual.x, 4);
        Assert.Equal(expected.y, actual.y, 4);
        Assert.Equal(expected.z, actual.z, 4);
    }

    [Fact]
    public void LoadPatchesBothClassesAndUnloadRemovesThem()
    {
        Assert.Same(plugin, Plugin.Instance);
        Assert.Equal("TwoHandedLadders", Plugin.Log.SourceName);
        Assert.Contains("TwoHandedLadders v1.0.1 by Veltabex loaded successfully!", log.ToString());
        var interact = Harmony.GetPatchInfo(AccessTools.Method(typeof(InteractTrigger), "Interact"))!;
        // Two prefixes on InteractTrigger.Interact are expected after loading.
        Assert.Equal(2, interact.Prefixes.Count);

        UnityEngine.Object.Destroy(loader);

        Assert.False(Harmony.HasAnyPatches(Plugin.PLUGIN_GUID));
    }

    [Fact]
    public void LaddersRegisterOnceAndUnregister()
    {
        var ladder = Ladder();
        // A second registration through OnEnable must not add a duplicate, so the registry still
        // holds the ladder once.
        ladder.gameObject.SendMessage("OnEnable");
        // A trigger that isn't a ladder: Start must neither register it nor change its item flags.
        var crate = Make<InteractTrigger>(0, 0);
        crate.gameObject.SendMessage("Start");

        Assert.Equal(new[] { ladder }, LadderManager.RegisteredLadders);
        Assert.True(ladder.twoHandedItemAllowed && ladder.oneHandedItemAllowed);
        Assert.False(crate.twoHandedItemAllowed || crate.oneHandedItemAllowed);

        // SetActive sends OnDisable and OnEnable, which are expected to drop and re-add the
        // ladder; Destroy sends OnDestroy, which drops it for good.
        ladder.gameObject.SetActive(false);
        Assert.Empty(LadderManager.RegisteredLadders);
        ladder.gameObject.SetActive(true);
        Assert.Single(LadderManager.RegisteredLadders);
        UnityEngine.Object.Destroy(ladder.gameObject);
        Assert.Empty(LadderManager.RegisteredLadders);
    }

    [Fact]
    public void TwoHandedPlayerIsAllowedOnLaddersOnly()
    {
        var ladder = Ladder(start: false);
        var player = Player(1);
        // The ladder never got Start, yet Interact lets the two-handed player climb and sets
        // twoHandedItemAllowed, so the allowance doesn't wait for Start.
        ladder.Interact(player.transform);
        Assert.True(player.isClimbingLadder);
        Assert.True(ladder.twoHandedItemAllowed);

        var crate = Make<InteractTrigger>(0, 0);
        crate.Interact(player.transform);
        // Neither Interact nor Update may lift the rule for a trigger that isn't a ladder.
        crate.gameObject.SendMessage("Update");
        Assert.False(crate.twoHandedItemAllowed);

        var unstarted = Ladder(start: false);
        unstarted.gameObject.SendMessage("Update");
        Assert.True(unstarted.twoHandedItemAllowed);
    }

    [Fact]
    public void NearestLadderIsHorizontallyClosestWithinRangeAndHeight()
    {
        var far = Ladder(1.2f);
        var near = Ladder(-0.5f);
        // From x 0 the ladders are 0.5 and 1.2 away, so the nearer one wins. From x 1.5 they are
        // 2.0 and 0.3 away, so only the far one is within 1.55, and a height of -0.7, under the
        // bottom at 0, still counts.
        Assert.Same(near, LadderManager.GetNearestLadder(new Vector3(0, 2, 0), 1.55f));
        Assert.Same(far, LadderManager.GetNearestLadder(new Vector3(1.5f, -0.7f, 0), 1.55f));
        // From x 3 the closest ladder is 1.8 away, outside 1.55. At -0.8, below the bottom, and at
        // 5.3, 1.3 over the top at 4, the player is out of height.
        Assert.Null(LadderManager.GetNearestLadder(new Vector3(3, 2, 0), 1.55f));
        Assert.Null(LadderManager.GetNearestLadder(new Vector3(0, -0.8f, 0), 1.55f));
        Assert.Null(LadderManager.GetNearestLadder(new Vector3(0, 5.3f, 0), 1.55f));
    }

    [Fact]
    public void NearestLadderSkipsInactiveAndDefaultsMissingMarkers()
    {
        var inactive = Ladder();
        inactive.gameObject.SetActive(false);
        // Registered again while inactive, it must still be skipped because its GameObject isn't
        // active in hierarchy.
        LadderManager.Register(inactive);
        Assert.Null(LadderManager.GetNearestLadder(new Vector3(0, 2, 0)));

        // A ladder with no markers at (5, 10). Without a range argument, a point 1.5 across is
        // found and one 1.7 across isn't; 5.2 above the ladder's own position is found and 5.3
        // isn't.
        var bare = Make<InteractTrigger>(5, 10);
        bare.isLadder = true;
        LadderManager.Register(bare);
        Assert.Same(bare, LadderManager.GetNearestLadder(new Vector3(6.5f, 15.2f, 0)));
        Assert.Null(LadderManager.GetNearestLadder(new Vector3(6.7f, 15.2f, 0)));
        Assert.Null(LadderManager.GetNearestLadder(new Vector3(5, 15.3f, 0)));
    }

    [Fact]
    public void ForwardClimbsAtClimbSpeedAndClearsFalling()
    {
        Ladder();
        var player = Player(1);
        // Falling state set beforehand must be cleared by a climbing frame.
        player.fallValue = player.fallValueUncapped = -5;
        player.isFallingFromJump = player.isFallingNoJump = true;

        // One frame of forward lifts the player from 1 to 1.45, with x and z unchanged.
        Near(new Vector3(0.5f, 1.45f, 0), Frame(player, 1));
        Assert.Equal(0, player.fallValue);
        Assert.Equal(0, player.fallValueUncapped);
        Assert.False(player.isFallingFromJump || player.isFallingNoJump);
    }

    [Fact]
    public void BackwardOrLookingDownGoesDownAndStopsAtLowerEnd()
    {
        Ladder();
        var player = Player(1);
        // Holding back moves the player down by the same 0.45, from 1 to 0.55.
        Assert.Equal(0.55f, Frame(player, -1).y, 4);
        player.gameplayCamera = player.gameObject.AddComponent<Camera>();
        // With the camera pointing downward, forward also goes down, from 0.55 to 0.1, and the
        // next frame stays at 0.1 at the lower end.
        player.gameplayCamera.transform.forward = new Vector3(0, -0.5f, 0.8f);
        Assert.Equal(0.1f, Frame(player, 1).y, 4);
        Assert.Equal(0.1f, Frame(player, 1).y, 4);
    }

    [Fact]
    public void ForwardNearUpperEndLaunchesOver()
    {
        Ladder();
        // At 3.7, 0.3 under the top marker, forward is expected to lift the player by 0.1225 and
        // move it 0.35 along z, carrying it over the top.
        var player = Player(3.7f);
        Near(new Vector3(0.5f, 3.8225f, 0.35f), Frame(player, 1));
    }

    [Fact]
    public void JumpKicksBackAndUp()
    {
        Ladder();
        var player = Player(1);
        player.playerActions!.Movement.Jump.triggered = true;
        // A jump from (0.5, 1, 0) moves the player up 0.3 and 0.4 along negative z, opposite the
        // default forward (0, 0, 1), and sets fallValue to -2.5.
        Near(new Vector3(0.5f, 1.3f, -0.4f), Frame(player, 1));
        Assert.Equal(-2.5f, player.fallValue);
        player.playerActions.Movement.Jump.triggered = false;
        // A following frame without a jump must keep fallValue at -2.5.
        Frame(player, 0);
        Assert.Equal(-2.5f, player.fallValue);

        // With playerActions gone, the space key of Keyboard.current serves as the jump input: the
        // same kick again, from (0.5, 1.3, -0.4) to (0.5, 1.6, -0.8).
        player.playerActions = null;
        Keyboard.current = new Keyboard();
        Keyboard.current.spaceKey.wasPressedThisFrame = true;
        Near(new Vector3(0.5f, 1.6f, -0.8f), Frame(player, 0));
    }

    [Fact]
    public void NoInputHoldsPlayerBetweenTheEnds()
    {
        Ladder();
        var player = Player(1);
        player.fallValue = player.fallValueUncapped = -3;
        // With no input at height 1, the player holds still and both fall values go to 0.
        Near(new Vector3(0.5f, 1, 0), Frame(player, 0));
        Assert.Equal(0, player.fallValue);
        Assert.Equal(0, player.fallValueUncapped);

        // At 0.2, near the lower end, fallValue -3 is expected to stay as it is.
        player.transform.position = new Vector3(0.5f, 0.2f, 0);
        player.fallValue = -3;
        Frame(player, 0);
        Assert.Equal(-3, player.fallValue);

        player.transform.position = new Vector3(0.5f, 1, 0);
        // With isFallingNoJump set, fallValue -3 is expected to stay as well.
        player.isFallingNoJump = true;
        Frame(player, 0);
        Assert.Equal(-3, player.fallValue);
    }

    [Fact]
    public void UpdateLeavesOtherPlayersAlone()
    {
        Ladder();
        // Players 1 to 6 each have one state under which Update must leave them in place: dead,
        // special menu, terminal menu, already climbing, 3 units from the ladder, or no two-handed
        // item.
        var players = new PlayerControllerB[7];
        for (var i = 0; i < players.Length; i++)
            players[i] = Player(1);
        players[1].isPlayerDead = true;
        players[2].inSpecialMenu = true;
        players[3].inTerminalMenu = true;
        players[4].isClimbingLadder = true;
        players[5].transform.position = new Vector3(3, 1, 0);
        players[6].twoHanded = false;
        // The other tests leave Instance null and their players still move, so only here does the
        // local-player check come into play.
        GameNetworkManager.Instance = new GameNetworkManager();
        foreach (var player in players)
        {
            // players[0] is not the local player; the others are.
            GameNetworkManager.Instance.localPlayerController = player == players[0] ? null : player;
            // Forward is held, so an unchanged position shows the frame was left to the game.
            Assert.Equal(player.transform.position, Frame(player, 1));
        }
    }

    [Fact]
    public void HoverPromptOnLadderOffersClimb()
    {
        var ladder = Ladder(start: false);
        ladder.hoverIcon = new Sprite();
        var player = Player(1, ladder);
        // On an unstarted ladder, the two-handed player is expected to see the climb prompt with
        // the ladder's hover icon shown.
        player.gameObject.SendMessage("SetHoverTipAndCurrentInteractTrigger");
        Assert.Equal("Climb : [E]", player.cursorTip!.text);
        Assert.True(player.cursorIcon!.enabled);
        Assert.Same(ladder.hoverIcon, player.cursorIcon.sprite);

        player.cursorTip.text = "Inspect : [E]";
        // A prompt that is already set is expected to be left as it is.
        player.gameObject.SendMessage("SetHoverTipAndCurrentInteractTrigger");
        Assert.Equal("Inspect : [E]", player.cursorTip.text);

        // A trigger that isn't a ladder keeps the game's rule: "[Hands full]" with the icon
        // hidden.
        player.hoveringOverTrigger = Make<InteractTrigger>(0, 0);
        player.gameObject.SendMessage("SetHoverTipAndCurrentInteractTrigger");
        Assert.Equal("[Hands full]", player.cursorTip.text);
        Assert.False(player.cursorIcon.enabled);
    }

    [Fact]
    public void InteractWithTwoHandedItemStartsClimb()
    {
        var ladder = Ladder(start: false);
        var player = Player(1, ladder);
        // Interact_performed reaches the game's Interact, which refuses a two-handed player
        // without the allowance. Here the climb starts, the item stays held and
        // specialCharacterAnimation is set.
        player.gameObject.SendMessage("Interact_performed");
        Assert.True(player.isClimbingLadder);
        Assert.True(player.twoHanded);
        Assert.True(ladder.specialCharacterAnimation);

        var held = Ladder(start: false);
        player.hoveringOverTrigger = held;
        // ClickHoldInteraction alone is expected to set both item flags on a ladder that had no
        // Start.
        player.gameObject.SendMessage("ClickHoldInteraction");
        Assert.True(held.twoHandedItemAllowed && held.oneHandedItemAllowed);
    }
}
