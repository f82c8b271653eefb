/*
 * When StatusEffectManager starts, makes the fixedattack status visible with its stack count, by
 * writing its fields through reflection.
 */
using HarmonyLib;
using S3.GameData;

namespace MyLittleRebalance;

// Show the fixedattack status with its stack count and the default room modifier icon.

[HarmonyPatch(typeof(StatusEffectManager), "Start")]
internal static class UnhideFixedAttackPatch {
    private static void Postfix(StatusEffectManager __instance, StatusEffectsDisplayData ___displayData) {
        StatusEffectData data = __instance.GetStatusEffectDataById("fixedattack");
        AccessTools.Field(typeof(StatusEffectData), "hidden").SetValue(data, false);
        AccessTools.Field(typeof(StatusEffectData), "showStackCount").SetValue(data, true);
        // The icon is the default room modifier icon, read from the display data field captured
        // from the manager.
        AccessTools.Field(typeof(StatusEffectData), "icon").SetValue(data,
            AccessTools.Field(typeof(StatusEffectsDisplayData), "defaultRoomModifierIcon").GetValue(___displayData));
    }
}
