using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TwoHandedLadders
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "com.veltabex.twohandedladders";
        public const string PLUGIN_NAME = "TwoHandedLadders";
        public const string PLUGIN_VERSION = "1.0.1";
        public const string PLUGIN_AUTHOR = "Veltabex";

        public static Plugin Instance { get; private set; }
        public static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private Harmony? harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            try
            {
                harmony = new Harmony(PLUGIN_GUID);
                harmony.PatchAll();

                Log.LogInfo($"{PLUGIN_NAME} v{PLUGIN_VERSION} by {PLUGIN_AUTHOR} loaded successfully! 2-handed ladder climbing enabled.");
            }
            catch (Exception e)
            {
                Log.LogError($"Failed to patch {PLUGIN_NAME}: {e}");
            }
        }

        private void OnDestroy()
        {
            // harmony stays null if construction failed, hence the conditional call.
            harmony?.UnpatchSelf();
        }
    }
}

namespace TwoHandedLadders.Patches
{
    public static class LadderManager
    {
        public static readonly HashSet<InteractTrigger> RegisteredLadders = new HashSet<InteractTrigger>();

        /// <summary>
        /// Only ladder triggers are stored. Null and non-ladder triggers are ignored. Because this
        /// is a set, registering the same trigger twice from Start and OnEnable keeps one entry.
        /// </summary>
        public static void Register(InteractTrigger trigger)
        {
            if (trigger != null && trigger.isLadder)
            {
                trigger.twoHandedItemAllowed = true;
                trigger.oneHandedItemAllowed = true;
                RegisteredLadders.Add(trigger);
            }
        }

        public static void Unregister(InteractTrigger trigger)
        {
            if (trigger != null)
            {
                RegisteredLadders.Remove(trigger);
            }
        }

        /// <summary>
        /// Returns the registered ladder whose bottom point is horizontally nearest, or null when
        /// none lies within maxDistance. Distances are compared squared so no square root is
        /// needed: 1.55 gives a limit of 2.4025.
        /// </summary>
        public static InteractTrigger? GetNearestLadder(Vector3 playerPos, float maxDistance = 1.6f)
        {
            InteractTrigger? closest = null;
            float minDistSq = maxDistance * maxDistance;

            foreach (var trigger in RegisteredLadders)
            {
                // Destroyed or inactive triggers can still be in the set between events, so they
                // are skipped here rather than assumed absent.
                if (trigger == null || !trigger.gameObject.activeInHierarchy || !trigger.isLadder)
                    continue;

                // Without a bottom marker the trigger's own position is used, and without a top
                // marker the ladder is taken to be 4 units tall.
                Vector3 bottom = trigger.bottomOfLadderPosition != null ? trigger.bottomOfLadderPosition.position : trigger.transform.position;
                Vector3 top = trigger.topOfLadderPosition != null ? trigger.topOfLadderPosition.position : bottom + Vector3.up * 4.0f;

                // Height range check: player within ladder vertical segment bounds
                float yMin = Mathf.Min(bottom.y, top.y) - 0.75f;
                float yMax = Mathf.Max(bottom.y, top.y) + 1.25f;
                if (playerPos.y < yMin || playerPos.y > yMax)
                    continue;

                // Horizontal distance to the ladder's central spine
                float dx = playerPos.x - bottom.x;
                float dz = playerPos.z - bottom.z;
                float distSq = dx * dx + dz * dz;

                if (distSq < minDistSq)
                {
                    minDistSq = distSq;
                    closest = trigger;
                }
            }
            return closest;
        }
    }

    [HarmonyPatch(typeof(InteractTrigger))]
    public static class InteractTriggerPatches
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        public static void Start_Postfix(InteractTrigger __instance)
        {
            if (__instance != null && __instance.isLadder)
            {
                LadderManager.Register(__instance);
            }
        }

        [HarmonyPatch("OnEnable")]
        [HarmonyPostfix]
        public static void OnEnable_Postfix(InteractTrigger __instance)
        {
            if (__instance != null && __instance.isLadder)
            {
                LadderManager.Register(__instance);
            }
        }

        [HarmonyPatch("OnDisable")]
        [HarmonyPostfix]
        public static void OnDisable_Postfix(InteractTrigger __instance)
        {
            // Runs for every trigger. Removing one that was never registered leaves the set
            // unchanged.
            LadderManager.Unregister(__instance);
        }

        [HarmonyPatch("OnDestroy")]
        [HarmonyPostfix]
        public static void OnDestroy_Postfix(InteractTrigger __instance)
        {
            LadderManager.Unregister(__instance);
        }

        [HarmonyPatch("Interact")]
        [HarmonyPrefix]
        public static void Interact_Prefix(InteractTrigger __instance)
        {
            if (__instance != null && __instance.isLadder)
            {
                // These flags are set again just before the interaction is handled, so another
                // change to them between frames has no effect on the climb.
                __instance.twoHandedItemAllowed = true;
                __instance.oneHandedItemAllowed = true;
            }
        }
    }

    [HarmonyPatch(typeof(PlayerControllerB))]
    public static class PlayerControllerLadderPatches
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        public static void Update_Postfix(PlayerControllerB __instance)
        {
            if (__instance == null) return;

            // Only process local player
            if (GameNetworkManager.Instance != null && __instance != GameNetworkManager.Instance.localPlayerController)
                return;

            if (__instance.isPlayerDead || __instance.inSpecialMenu || __instance.inTerminalMenu)
                return;

            // Once the game has attached the player to the ladder, its own climbing logic applies
            // and this code stays out of the way, as it does for a player without a two-handed item.
            if (__instance.isClimbingLadder || !__instance.twoHanded)
                return;

            // Find nearest ladder manually registered
            Vector3 playerPos = __instance.transform.position;
            InteractTrigger? ladder = LadderManager.GetNearestLadder(playerPos, 1.55f);

            if (ladder != null)
            {
                // Ensure 2-handed flags are permanently set on the active ladder trigger
                ladder.twoHandedItemAllowed = true;
                ladder.oneHandedItemAllowed = true;

                Vector3 bottom = ladder.bottomOfLadderPosition != null ? ladder.bottomOfLadderPosition.position : ladder.transform.position;
                Vector3 top = ladder.topOfLadderPosition != null ? ladder.topOfLadderPosition.position : bottom + Vector3.up * 4.0f;

                float ladderTopY = Mathf.Max(bottom.y, top.y); // highest point reachable without exit jump
                float ladderBottomY = Mathf.Min(bottom.y, top.y); // lowest point before auto-exit

                Vector2 move = __instance.moveInputVector;

                // Check space jumps to throw player off ladder backwards
                bool isJumping = false;
                try
                {
                    isJumping = (__instance.playerActions != null && __instance.playerActions.Movement.Jump.triggered) ||
                                (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame);
                }
                catch { }

                if (isJumping)
                {
                    // Detach from ladder backwards/away and shoot upward
                    Vector3 kickVelocity = (-__instance.transform.forward * 4.0f) + (Vector3.up * 3.0f);
                    __instance.thisController.Move(kickVelocity * Time.deltaTime);
                    // A negative fallValue is set and the player is marked as falling from a jump,
                    // so the fall freezing further down lets go until climbing input clears the mark.
                    __instance.fallValue = -2.5f;
                    __instance.isFallingFromJump = true;
                    return;
                }

                // Handle intuitive climbing up and exit down controls (exactly like 1-handed)
                if (Mathf.Abs(move.y) > 0.1f)
                {
                    float lookPitch = __instance.gameplayCamera != null ? __instance.gameplayCamera.transform.forward.y : 0f;
                    float direction = 0f;

                    if (move.y > 0.0f)
                    {
                        // Pressing forward
                        if (lookPitch >= -0.28f)
                        {
                            direction = 1.0f; // almost horizontal/up
                        }
                        else
                        {
                            direction = -1.0f; // looking down while pressing forward exits ladder
                        }
                    }
                    else
                    {
                        // Pressing backward always exits downward
                        direction = -1.0f;
                    }

                    // Climbing up past the top exit threshold shoots player over the ladder spine
                    if (direction > 0.0f && playerPos.y >= ladderTopY - 0.35f)
                    {
                        Vector3 launchVelocity = (__instance.transform.forward + (Vector3.up * 0.35f)) * 3.5f;
                        __instance.thisController.Move(launchVelocity * Time.deltaTime);
                        return;
                    }

                    // Climbing down past the bottom exit threshold
                    if (direction < 0.0f && playerPos.y <= ladderBottomY + 0.15f)
                    {
                        return;
                    }

                    // In units per second. At 60 fps this is 0.075 per frame.
                    float climbSpeed = 4.50f; // smooth, highly responsive ladder climb speed
                    Vector3 verticalVelocity = Vector3.up * (direction * climbSpeed);
                    __instance.thisController.Move(verticalVelocity * Time.deltaTime);

                    // Freeze fall state to perfectly counteract Unity's gravity
                    __instance.fallValue = 0f;
                    __instance.fallValueUncapped = 0f;
                    __instance.isFallingFromJump = false;
                    __instance.isFallingNoJump = false;
                }
                else
                {
                    // Player is standing on the ladder with no input: freeze gravity fall perfectly in mid-air,
                    // unless the player jumped or is falling
                    if (playerPos.y > ladderBottomY + 0.30f && playerPos.y < ladderTopY + 0.50f && !__instance.isFallingFromJump && !__instance.isFallingNoJump)
                    {
                        __instance.fallValue = 0f;
                        __instance.fallValueUncapped = 0f;
                    }
                }
            }
        }

        [HarmonyPatch("SetHoverTipAndCurrentInteractTrigger")]
        [HarmonyPostfix]
        public static void SetHoverTip_Postfix(PlayerControllerB __instance)
        {
            if (__instance == null || __instance.hoveringOverTrigger == null)
                return;

            if (__instance.hoveringOverTrigger.isLadder)
            {
                __instance.hoveringOverTrigger.twoHandedItemAllowed = true;
                __instance.hoveringOverTrigger.oneHandedItemAllowed = true;

                // Restore interaction prompt text to standard E climb if it says hands full
                if (__instance.cursorTip != null)
                {
                    string txt = __instance.cursorTip.text;
                    // Any empty prompt, or any prompt containing "full", is replaced with the
                    // climb prompt.
                    if (string.IsNullOrEmpty(txt) || txt.Contains("Hands full") || txt.Contains("full"))
                    {
                        __instance.cursorTip.text = "Climb : [E]";
                    }
                }

                // Ensure cursor icon is visible if hovering ladder
                if (__instance.cursorIcon != null && !__instance.cursorIcon.enabled)
                {
                    __instance.cursorIcon.enabled = true;
                    if (__instance.hoveringOverTrigger.hoverIcon != null)
                    {
                        __instance.cursorIcon.sprite = __instance.hoveringOverTrigger.hoverIcon;
                    }
                }
            }
        }

        [HarmonyPatch("Interact_performed")]
        [HarmonyPrefix]
        public static void Interact_performed_Prefix(PlayerControllerB __instance, ref bool __state)
        {
            __state = false;
            if (__instance != null && __instance.hoveringOverTrigger != null && __instance.hoveringOverTrigger.isLadder)
            {
                // Force flags to true
                __instance.hoveringOverTrigger.twoHandedItemAllowed = true;
                __instance.hoveringOverTrigger.oneHandedItemAllowed = true;
                // Stays false only while the original method runs; the postfix sets it back to
                // true afterwards.
                __instance.hoveringOverTrigger.specialCharacterAnimation = false;

                // Temporarily clear the two-handed flag so the interaction checks
                // don't block climbing with a big item
                if (__instance.twoHanded)
                {
                    __state = true;
                    __instance.twoHanded = false;
                }
            }
        }

        [HarmonyPatch("Interact_performed")]
        [HarmonyPostfix]
        public static void Interact_performed_Postfix(PlayerControllerB __instance, bool __state)
        {
            if (__instance != null)
            {
                // Force ladder to use simple exit animation despite having a big item equipped
                if (__instance.hoveringOverTrigger != null && __instance.hoveringOverTrigger.isLadder)
                {
                    // Runs after the original method, so the value set in the prefix is overridden
                    // for every later interaction with this ladder.
                    __instance.hoveringOverTrigger.specialCharacterAnimation = true;
                }

                // Restore original 2-handed state
                if (__state)
                {
                    __instance.twoHanded = true;
                }
            }
        }

        [HarmonyPatch("ClickHoldInteraction")]
        [HarmonyPrefix]
        public static void ClickHoldInteraction_Prefix(PlayerControllerB __instance)
        {
            if (__instance != null && __instance.hoveringOverTrigger != null && __instance.hoveringOverTrigger.isLadder)
            {
                __instance.hoveringOverTrigger.twoHandedItemAllowed = true;
                __instance.hoveringOverTrigger.oneHandedItemAllowed = true;
            }
        }
    }
}
