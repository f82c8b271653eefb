/*
 * Makes status-bonus room modifiers credit their own owner as the source of the extra status they
 * add. When any room modifier attaches to a character, the first patch records the owner of each
 * RoomStateAddStatusEffectOnStatusApplied in a weak table keyed by the modifier. The second patch
 * replaces that modifier's trigger handling with a coroutine. For StatusEffectApplied triggers
 * tagged with this modifier's tracking id, the coroutine adds the triggering status and stack
 * count to the affected character, with the recorded owner as source.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using HarmonyLib;

namespace MyLittleRebalance;

// Remember the owner each status bonus modifier was attached to.

/// <summary>Remembers the character each RoomStateAddStatusEffectOnStatusApplied is attached to.</summary>
[HarmonyPatch(typeof(RoomStateModifierBase), nameof(RoomStateModifierBase.OnRoomModifierAttachedToOwner))]
internal static class RememberStatusBonusOwnerPatch {
    /// <summary>
    /// Weak keys let entries disappear along with their modifiers, so the table keeps no modifier
    /// alive.
    /// </summary>
    internal static readonly ConditionalWeakTable<RoomStateAddStatusEffectOnStatusApplied, CharacterState> Owners = new();

    private static void Postfix(RoomStateModifierBase __instance, CharacterState ownerCharacterState) {
        if (__instance is not RoomStateAddStatusEffectOnStatusApplied bonus) return;
        // Removed first because Add throws on an existing key; reattaching replaces the recorded
        // owner.
        Owners.Remove(bonus);
        Owners.Add(bonus, ownerCharacterState);
    }
}

// Apply the bonus status with the modifier's own owner as its source.
// Modifiers without a recorded owner keep the vanilla path.

/// <summary>
/// Replaces RoomStateAddStatusEffectOnStatusApplied's trigger handling:
/// when a status tracked by this modifier is applied, the bonus status is
/// added with the modifier's owner as its source and flagged as coming
/// from a room modifier.
/// </summary>
[HarmonyPatch(typeof(RoomStateAddStatusEffectOnStatusApplied), nameof(RoomStateAddStatusEffectOnStatusApplied.ApplyCharacterTriggerModification))]
internal static class StatusBonusDualismPatch {
    private static bool Prefix(RoomStateAddStatusEffectOnStatusApplied __instance, ref IEnumerator __result,
        int ___thisInstTrackingId, CharacterState.AddStatusEffectParams ___addStatusEffectParams,
        CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter, CharacterState.FireTriggersData fireTriggersData) {

        if (!RememberStatusBonusOwnerPatch.Owners.TryGetValue(__instance, out CharacterState owner))
            // A modifier that never got attached: leave it to the game.
            return true;

        // The original is skipped entirely, so the game's own handling does not also add the
        // status.
        __result = Apply(owner, ___thisInstTrackingId, ___addStatusEffectParams, trigger, affectedCharacter, fireTriggersData);
        return false;
    }

    private static IEnumerator Apply(CharacterState owner, int trackingId,
        CharacterState.AddStatusEffectParams addStatusEffectParams,
        CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter, CharacterState.FireTriggersData fireTriggersData) {

        // Only reacts to applications tagged with this modifier's tracking id, so other modifiers'
        // triggers are ignored.
        if (trigger == CharacterTriggerData.Trigger.StatusEffectApplied && fireTriggersData != null &&
            fireTriggersData.paramInt2 == trackingId) {
            // This mutates the shared params instance held by the modifier, not a copy.
            addStatusEffectParams.fromRoomModifier = true;
            affectedCharacter.AddStatusEffect(fireTriggersData.paramString, fireTriggersData.paramInt, addStatusEffectParams,
                owner, true, false, true, false, false);
        }

        yield break;
    }
}
