using System.Collections;
using HarmonyLib;
using ShinyShoe.Audio;

namespace MyLittleRebalance;

/// <summary>
/// Keep the Steward's Train Whistle cue from playing twice.
///
/// When the card is played, its "Play" cue (or, failing that, its
/// "UnitAbility" cue) is played here first, and then armed so that the
/// next PlaySfx of the same cue and data is swallowed once.
/// </summary>
[HarmonyPatch(typeof(CardManager), "OnCardPlayedVfx")]
internal static class TrainWhistleFirstPatch
{
    /// <summary>Cue and data whose next PlaySfx is swallowed. Any other cue or data passes through.</summary>
    internal static string blownCue;
    /// <summary>
    /// Matched by reference equality, so only the exact same data object is swallowed.
    /// </summary>
    internal static CoreSoundEffectData blown;

    private static void Prefix(CardState playCard, SoundManager ___soundManager)
    {
        CoreSoundEffectData data = playCard.GetCoreSoundEffectData();
        // Any other card, or one without sound data, keeps the game's normal sound handling.
        if (playCard.GetAssetName() != "RailforgedChampionConductorStewardAbility" || data == null)
        {
            return;
        }
        // Play takes precedence over UnitAbility; with neither cue nothing is played or armed.
        string cue = data.HasCue("Play") ? "Play" : data.HasCue("UnitAbility") ? "UnitAbility" : null;
        if (cue == null)
        {
            return;
        }
        // Disarm, play the cue once, then arm so the repeat is swallowed.
        blown = null;
        ___soundManager.PlaySfx(cue, data, 0f);
        // The cue name is set before the data, and arming only counts once blown is non-null.
        blownCue = cue;
        blown = data;
    }
}

/// <summary>
/// Second half of the Train Whistle fix.
/// </summary>
[HarmonyPatch(typeof(SoundManager), "PlaySfx", typeof(string), typeof(CoreSoundEffectData), typeof(float))]
internal static class TrainWhistleOncePatch
{
    private static bool Prefix(string cueName, CoreSoundEffectData soundData)
    {
        // A null data never matches, so an unarmed state (blown null) passes every call.
        if (soundData == null || soundData != TrainWhistleFirstPatch.blown || cueName != TrainWhistleFirstPatch.blownCue)
        {
            return true;
        }
        // Swallow this play of the armed cue and disarm.
        TrainWhistleFirstPatch.blown = null;
        return false;
    }
}

/// <summary>Remembers the character each RoomStateAddStatusEffectOnStatusApplied is attached to.</summary>
[HarmonyPatch(typeof(RoomStateModifierBase), "OnRoomModifierAttachedToOwner")]
internal static class RememberStatusBonusOwnerPatch
{
    /// <summary>
    /// Weak keys let a modifier and its owner entry be collected together, with no cleanup needed.
    /// </summary>
    internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<RoomStateAddStatusEffectOnStatusApplied, CharacterState> Owners = new();

    private static void Postfix(RoomStateModifierBase __instance, CharacterState ownerCharacterState)
    {
        if (__instance is RoomStateAddStatusEffectOnStatusApplied room)
        {
            // Add throws on a duplicate key, so any earlier owner is removed first; reattaching
            // replaces it.
            Owners.Remove(room);
            Owners.Add(room, ownerCharacterState);
        }
    }
}

/// <summary>
/// Replaces RoomStateAddStatusEffectOnStatusApplied's trigger handling:
/// when a status tracked by this modifier is applied, the bonus status is
/// added with the modifier's owner as its source and flagged as coming
/// from a room modifier.
/// </summary>
[HarmonyPatch(typeof(RoomStateAddStatusEffectOnStatusApplied), "ApplyCharacterTriggerModification")]
internal static class StatusBonusDualismPatch
{
    private static bool Prefix(RoomStateAddStatusEffectOnStatusApplied __instance, ref IEnumerator __result, int ___thisInstTrackingId, CharacterState.AddStatusEffectParams ___addStatusEffectParams, CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter, CharacterState.FireTriggersData fireTriggersData)
    {
        if (!RememberStatusBonusOwnerPatch.Owners.TryGetValue(__instance, out CharacterState owner))
        {
            // A modifier that never got attached: leave it to the game.
            return true;
        }
        // The original is skipped entirely, so the game's own handling does not also add the
        // status.
        __result = Apply(owner, ___thisInstTrackingId, ___addStatusEffectParams, trigger, affectedCharacter, fireTriggersData);
        return false;
    }

    private static IEnumerator Apply(CharacterState owner, int trackingId, CharacterState.AddStatusEffectParams addStatusEffectParams, CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter, CharacterState.FireTriggersData fireTriggersData)
    {
        // Only reacts to applications tagged with this modifier's tracking id, so other modifiers'
        // triggers are ignored.
        if (trigger == CharacterTriggerData.Trigger.StatusEffectApplied && fireTriggersData != null && fireTriggersData.paramInt2 == trackingId)
        {
            // This mutates the shared params instance held by the modifier, not a copy.
            addStatusEffectParams.fromRoomModifier = true;
            affectedCharacter.AddStatusEffect(fireTriggersData.paramString, fireTriggersData.paramInt, addStatusEffectParams, owner, true, false, true, false, false);
        }
        yield break;
    }
}
