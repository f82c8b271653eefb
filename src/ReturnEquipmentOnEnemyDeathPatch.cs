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

[HarmonyPatch(typeof(HeroManager), nameof(HeroManager.RemoveCharacter))]
internal static class ReturnEquipmentOnEnemyDeathPatch {
    private static readonly MethodInfo CheckStandByConditions = AccessTools.Method(typeof(CardManager), "CheckStandByConditions");

    private static void Postfix(ref IEnumerator __result, CharacterState removeCharacter, CardManager ___cardManager,
        SaveManager ___saveManager) {
        if (___saveManager.PreviewMode) return;
        __result = Run(__result, removeCharacter, ___cardManager);
    }

    private static IEnumerator Run(IEnumerator original, CharacterState character, CardManager cardManager) {
        yield return original;

        List<CardState> returning = character.GetEquipment().Where(card => card.HasTrait<CardTraitReturnToHandEquipment>()).ToList();
        if (returning.Count == 0) yield break;

        // The destroyed character stays accessible while its equipment is returned.
        character.SetAllowDestroyedAccess(true);
        foreach (CardState card in returning)
            yield return CheckStandByConditions.Invoke(cardManager, [null, card]);
        character.SetAllowDestroyedAccess(false);
    }
}
