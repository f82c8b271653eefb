using HarmonyLib;

namespace MyLittleRebalance;

/// <summary>
/// Show the Fixed Attack status: no longer hidden, with a stack count and
/// the default room modifier icon.
/// </summary>
[HarmonyPatch(typeof(StatusEffectManager), "Start")]
internal static class UnhideFixedAttackPatch
{
    private static void Postfix(StatusEffectManager __instance, StatusEffectsDisplayData ___displayData)
    {
        // Runs after Start so the status data is loaded; the result is not null-checked, so a
        // missing "fixedattack" id throws here.
        StatusEffectData fixedattack = __instance.GetStatusEffectDataById("fixedattack", true);
        // The fields are private, so they are written by reflection; the field names must match
        // the game's.
        AccessTools.Field(typeof(StatusEffectData), "hidden").SetValue(fixedattack, false);
        AccessTools.Field(typeof(StatusEffectData), "showStackCount").SetValue(fixedattack, true);
        // The icon is taken from the display data, so the default room modifier icon is shared
        // with other statuses.
        AccessTools.Field(typeof(StatusEffectData), "icon").SetValue(fixedattack, AccessTools.Field(typeof(StatusEffectsDisplayData), "defaultRoomModifierIcon").GetValue(___displayData));
    }
}
