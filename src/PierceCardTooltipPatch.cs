/*
 * Before custom localization data loads, registers English card tooltip text for the
 * conductor_pierce status under its CardTooltipText key.
 */
using TrainworksReloaded.Base.Localization;
using TrainworksReloaded.Core.Extensions;
using HarmonyLib;

namespace MyLittleRebalance;

/// <summary>
/// Replace Pierce's card tooltip text with a plain description of what a
/// stack does.
/// </summary>
[HarmonyPatch(typeof(CustomLocalizationTermRegistry), nameof(CustomLocalizationTermRegistry.LoadData))]
internal static class PierceCardTooltipPatch {
    /// <summary>
    /// Prefix so the term is registered before the game loads its own data.
    /// </summary>
    private static void Prefix(CustomLocalizationTermRegistry __instance) {
        __instance.Register("StatusEffect_conductor_pierce_CardTooltipText", new LocalizationTerm {
            Key = "StatusEffect_conductor_pierce_CardTooltipText",
            English = "Attacks also hit one unit behind the attacked unit per stack."
        });
    }
}
