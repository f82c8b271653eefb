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

[HarmonyPatch(typeof(CardManager), "OnCardPlayedVfx")]
internal static class TrainWhistleFirstPatch {
    internal static string? blownCue;
    internal static CoreSoundEffectData? blown;

    private static void Prefix(CardState playCard, SoundManager ___soundManager) {
        CoreSoundEffectData? data = playCard.GetCoreSoundEffectData();
        if (playCard.GetAssetName() != "RailforgedChampionConductorStewardAbility" || data == null) return;

        string cue = data.HasCue("Play") ? "Play" : data.HasCue("UnitAbility") ? "UnitAbility" : null!;
        if (cue == null) return;

        // Cleared before playing so the PlaySfx prefix lets this patch's own call through; the
        // record is set only afterwards.
        blown = null;
        ___soundManager.PlaySfx(cue, data);
        blownCue = cue;
        blown = data;
    }
}

[HarmonyPatch(typeof(SoundManager), "PlaySfx", typeof(string), typeof(CoreSoundEffectData), typeof(float))]
internal static class TrainWhistleOncePatch {
    private static bool Prefix(string cueName, CoreSoundEffectData soundData) {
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
