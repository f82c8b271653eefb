/*
 * When StatusEffectManager starts, makes the fixedattack status visible with its stack count, by
 * writing its fields through reflection.
 */
using HarmonyLib;
using S3.GameData;

namespace MyLittleRebalance;

// Show the fixedattack status with its stack count and the default room modifier icon.

/// <summary>
/// Show the Fixed Attack status: no longer hidden, with a stack count and
/// the default room modifier icon.
/// </summary>
[HarmonyPatch(typeof(StatusEffectManager), "Start")]
internal static class UnhideFixedAttackPatch {
    private static void Postfix(StatusEffectManager __instance, StatusEffectsDisplayData ___displayData) {
        // Runs after Start so the status data is loaded; the result is not null-checked, so a
        // missing "fixedattack" id throws here.
        StatusEffectData data = __instance.GetStatusEffectDataById("fixedattack", true);
        // The fields are private, so they are written by reflection; the field names must match
        // the game's.
        AccessTools.Field(typeof(StatusEffectData), "hidden").SetValue(data, false);
        AccessTools.Field(typeof(StatusEffectData), "showStackCount").SetValue(data, true);
        // The icon is the default room modifier icon, read from the display data field captured
        // from the manager.
        AccessTools.Field(typeof(StatusEffectData), "icon").SetValue(data,
            AccessTools.Field(typeof(StatusEffectsDisplayData), "defaultRoomModifierIcon").GetValue(___displayData));
    }
}
