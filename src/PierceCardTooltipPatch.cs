/*
 * Before custom localization data loads, registers English card tooltip text for the
 * conductor_pierce status under its CardTooltipText key.
 */
using TrainworksReloaded.Base.Localization;
using TrainworksReloaded.Core.Extensions;
using HarmonyLib;

namespace MyLittleRebalance;

[HarmonyPatch(typeof(CustomLocalizationTermRegistry), nameof(CustomLocalizationTermRegistry.LoadData))]
internal static class PierceCardTooltipPatch {
    private static void Prefix(CustomLocalizationTermRegistry __instance) {
        __instance.Register("StatusEffect_conductor_pierce_CardTooltipText", new LocalizationTerm {
            Key = "StatusEffect_conductor_pierce_CardTooltipText",
            English = "Attacks also hit one unit behind the attacked unit per stack."
        });
    }
}
