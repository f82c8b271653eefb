using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TrainworksReloaded.Base.Localization;

namespace MyLittleRebalance;

/// <summary>
/// Blank out the override description key of the Irontongue card.
/// </summary>
[HarmonyPatch(typeof(CardData), "GetOverrideDescriptionKey")]
internal static class IrontongueDescriptionPatch
{
    private static void Postfix(CardData __instance, ref string __result)
    {
        // Matches the asset name, so other cards keep their override description key.
        if (__instance.name == "Irontongue")
        {
            // An empty key makes the card fall back to its regular description.
            __result = string.Empty;
        }
    }
}

/// <summary>
/// When a unit is removed, run the Stand By check for each of its equipment
/// cards that carry the return-to-hand trait.
/// </summary>
[HarmonyPatch(typeof(HeroManager), "RemoveCharacter")]
internal static class ReturnEquipmentOnEnemyDeathPatch
{
    /// <summary>
    /// The method is private, so it is resolved once by reflection and cached.
    /// </summary>
    private static readonly MethodInfo CheckStandByConditions = AccessTools.Method(typeof(CardManager), "CheckStandByConditions");

    private static void Postfix(ref IEnumerator __result, CharacterState removeCharacter, CardManager ___cardManager, SaveManager ___saveManager)
    {
        // Leave preview-mode removals alone.
        if (___saveManager.PreviewMode)
        {
            return;
        }
        // Wraps the original coroutine so the checks run only after the removal finishes.
        __result = Run(__result, removeCharacter, ___cardManager);
    }

    private static IEnumerator Run(IEnumerator original, CharacterState character, CardManager cardManager)
    {
        // Yielding the inner enumerator lets Unity run it fully before continuing.
        yield return original;

        List<CardState> attached = character.GetEquipment().Where(card => card.HasTrait<CardTraitReturnToHandEquipment>()).ToList();
        if (attached.Count == 0)
        {
            yield break;
        }

        // Destroyed-character access is enabled so the removed unit's equipment can be read; it is
        // turned off again afterwards.
        character.SetAllowDestroyedAccess(true);
        foreach (CardState card in attached)
        {
            // The null first argument fills the method's first parameter; each check is yielded in
            // turn.
            yield return (IEnumerator)CheckStandByConditions.Invoke(cardManager, new object[] { null, card });
        }
        character.SetAllowDestroyedAccess(false);
    }
}

/// <summary>
/// Replace Pierce's card tooltip text with a plain description of what a
/// stack does.
/// </summary>
[HarmonyPatch(typeof(CustomLocalizationTermRegistry), "LoadData")]
internal static class PierceCardTooltipPatch
{
    private const string PierceCardTooltipKey = "StatusEffect_conductor_pierce_CardTooltipText";
    private const string PierceCardTooltipText = "Attacks also hit one unit behind the attacked unit per stack.";

    /// <summary>
    /// Prefix so the term is registered before the game loads its own data.
    /// </summary>
    private static void Prefix(CustomLocalizationTermRegistry __instance)
    {
        __instance.Register(PierceCardTooltipKey, new LocalizationTerm
        {
            Key = PierceCardTooltipKey,
            English = PierceCardTooltipText,
        });
    }
}
