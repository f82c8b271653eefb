/*
 * Plays the Steward ability card's sound cue early and holds back its attack. When the card's
 * played VFX runs, the first prefix plays its Play or UnitAbility cue at once and records that cue
 * and sound data in shared static fields. The PlaySfx prefix then swallows the next call matching
 * both and clears the record, so the cue sounds only once. The attack postfix wraps the attack
 * coroutine so it first waits the configured delay, except in preview mode.
 */
using System.Collections;
using HarmonyLib;
using ShinyShoe.Audio;
using TrainworksReloaded.Core.Extensions;
using UnityEngine;

namespace MyLittleRebalance;

// Play the Steward's cue as soon as its card is played and skip the next identical
// play request, then hold its attack back by the configured delay.

/// <summary>
/// Keep the Steward's Train Whistle cue from playing twice.
///
/// When the card is played, its "Play" cue (or, failing that, its
/// "UnitAbility" cue) is played here first, and then armed so that the
/// next PlaySfx of the same cue and data is swallowed once.
/// </summary>
[HarmonyPatch(typeof(CardManager), "OnCardPlayedVfx")]
internal static class TrainWhistleFirstPatch {
    /// <summary>Cue and data whose next PlaySfx is swallowed. Any other cue or data passes through.</summary>
    internal static string? blownCue;
    /// <summary>
    /// Matched by reference equality, so only the exact same data object is swallowed.
    /// </summary>
    internal static CoreSoundEffectData? blown;

    private static void Prefix(CardState playCard, SoundManager ___soundManager) {
        CoreSoundEffectData? data = playCard.GetCoreSoundEffectData();
        // Any other card, or one without sound data, keeps the game's normal sound handling.
        if (playCard.GetAssetName() != "RailforgedChampionConductorStewardAbility" || data == null) return;

        // Play takes precedence over UnitAbility; with neither cue nothing is played or armed.
        string? cue = data.HasCue("Play") ? "Play" : data.HasCue("UnitAbility") ? "UnitAbility" : null;
        if (cue == null) return;

        // Cleared before playing so the PlaySfx prefix lets this patch's own call through; the
        // record is set only afterwards.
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
internal static class TrainWhistleOncePatch {
    private static bool Prefix(string cueName, CoreSoundEffectData soundData) {
        // A null data never matches, so an unarmed state (blown null) passes every call.
        if (soundData == null || soundData != TrainWhistleFirstPatch.blown || cueName != TrainWhistleFirstPatch.blownCue)
            return true;

        // One-shot: clearing the record lets later plays of the same cue sound normally.
        TrainWhistleFirstPatch.blown = null;
        return false;
    }
}

[HarmonyPatch(typeof(CardEffectAttackWithUnit), nameof(CardEffectAttackWithUnit.ApplyEffect))]
internal static class TrainWhistleDelayPatch {
    private static void Postfix(ref IEnumerator __result, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers) {
        if (cardEffectParams.playedCard?.GetAssetName() != "RailforgedChampionConductorStewardAbility") return;
        if (coreGameManagers.GetSaveManager().PreviewMode) return;
        __result = Run(__result);
    }

    private static IEnumerator Run(IEnumerator original) {
        yield return CoreUtil.WaitForSecondsOrBreak(Plugin.TrainWhistleDelay.Value);
        yield return original;
    }
}
