/*
 * When a hero is removed outside preview mode, runs the removal coroutine first. It then passes
 * each of the hero's equipment cards that carry the return-to-hand equipment trait through
 * CardManager's CheckStandByConditions, one at a time, with a null first argument.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace MyLittleRebalance;

/// <summary>
/// When a unit is removed, run the Stand By check for each of its equipment
/// cards that carry the return-to-hand trait.
/// </summary>
[HarmonyPatch(typeof(HeroManager), nameof(HeroManager.RemoveCharacter))]
internal static class ReturnEquipmentOnEnemyDeathPatch {
    /// <summary>
    /// The method is private, so it is resolved once by reflection and cached.
    /// </summary>
    private static readonly MethodInfo CheckStandByConditions = AccessTools.Method(typeof(CardManager), "CheckStandByConditions");

    private static void Postfix(ref IEnumerator __result, CharacterState removeCharacter, CardManager ___cardManager,
        SaveManager ___saveManager) {
        // Leave preview-mode removals alone.
        if (___saveManager.PreviewMode) return;
        // Wraps the original coroutine so the checks run only after the removal finishes.
        __result = Run(__result, removeCharacter, ___cardManager);
    }

    private static IEnumerator Run(IEnumerator original, CharacterState character, CardManager cardManager) {
        // Yielding the inner enumerator lets Unity run it fully before continuing.
        yield return original;

        List<CardState> returning = character.GetEquipment().Where(card => card.HasTrait<CardTraitReturnToHandEquipment>()).ToList();
        if (returning.Count == 0) yield break;

        // The destroyed character stays accessible while its equipment is returned.
        character.SetAllowDestroyedAccess(true);
        foreach (CardState card in returning)
            // The null first argument fills the method's first parameter; each check is yielded in
            // turn.
            yield return (IEnumerator)CheckStandByConditions.Invoke(cardManager, [null, card]);
        character.SetAllowDestroyedAccess(false);
    }
}
