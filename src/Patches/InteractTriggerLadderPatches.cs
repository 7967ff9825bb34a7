/*
 * Harmony prefixes make ladder InteractTriggers accept two-handed items, setting the flag before
 * each Interact call and restoring it in Update whenever it has been cleared.
 */
using HarmonyLib;

namespace TwoHandedLadders.Patches;

[HarmonyPatch(typeof(InteractTrigger))]
public static class InteractTriggerLadderPatches
{
    [HarmonyPatch(nameof(InteractTrigger.Interact))]
    [HarmonyPrefix]
    public static void Interact_Prefix(InteractTrigger __instance)
    {
        if (__instance != null && __instance.isLadder)
        {
            __instance.twoHandedItemAllowed = true;
        }
    }

    /// <summary>
    /// This prefix re-asserts the flag before every original Update runs, so a reset elsewhere
    /// lasts at most until the next frame.
    /// </summary>
    [HarmonyPatch("Update")]
    [HarmonyPrefix]
    public static void Update_Prefix(InteractTrigger __instance)
    {
        if (__instance != null && __instance.isLadder && !__instance.twoHandedItemAllowed)
        {
            __instance.twoHandedItemAllowed = true;
        }
    }
}
