/*
 * Adds a card trait that lets a card's damage ignore defensive statuses on enemy units only, and a
 * relic effect that can return consumed cards to the discard pile. Before the TestTrigger of the
 * armor, spell shield, damage shield, damage reduction, spell weakness and titanskin states, the
 * attacked character is saved in a shared static. The IsPiercingDamage postfix then turns a
 * non-piercing result into piercing when that character is on the Heroes team and the source card
 * has the trait. A tooltip postfix lets the trait show in tooltips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TrainworksReloaded.Core;
using TrainworksReloaded.Core.Extensions;

namespace MyLittleRebalance;

// Cards with this trait pierce the defenses of enemy units only.

public sealed class CardTraitIgnoreArmorEnemies : CardTraitState {
    public override PropDescriptions CreateEditorInspectorDescriptions() => PropDescriptions.DisplayNone;

    public override string GetCardText() {
        return LocalizeTraitKey("CardTraitIgnoreArmorEnemies_CardText");
    }
}

[HarmonyPatch(typeof(DamageHelper), nameof(DamageHelper.IsPiercingDamage))]
internal static class PiercingEnemiesOnlyPatch {
    private static void Postfix(CardState sourceDamageCard, ref bool __result) {
        // Results that are already piercing are left alone; only a false result can flip to true.
        if (!__result && PiercingEnemiesOnlyTargetPatch.Attacked?.GetTeamType() == Team.Type.Heroes
                      && sourceDamageCard?.HasTrait<CardTraitIgnoreArmorEnemies>() == true)
            __result = true;
    }
}

[HarmonyPatch]
internal static class PiercingEnemiesOnlyTargetPatch {
    /// <summary>
    /// Holds the attacked character from the most recent patched TestTrigger call.
    /// </summary>
    internal static CharacterState Attacked;

    private static IEnumerable<MethodBase> TargetMethods() =>
        new[] {
                typeof(StatusEffectArmorState), typeof(StatusEffectSpellShieldState), typeof(StatusEffectDamageShieldState),
                typeof(StatusEffectDamageReductionState), typeof(StatusEffectSpellWeaknessState), typeof(StatusEffectTitanskinState)
            }
            .Select(t => AccessTools.DeclaredMethod(t, nameof(StatusEffectState.TestTrigger)));

    private static void Prefix(StatusEffectState.InputTriggerParams inputTriggerParams) {
        Attacked = inputTriggerParams.attacked;
    }
}

[HarmonyPatch(typeof(TooltipContainer), nameof(TooltipContainer.TraitSupportedInTooltips))]
internal static class PiercingEnemiesOnlyTooltipPatch {
    private static void Postfix(string traitName, ref bool __result) {
        __result |= traitName == nameof(CardTraitIgnoreArmorEnemies);
    }
}

// A consumed card of the chosen type may be restored and placed into the discard pile.

public sealed class RelicEffectDiscardAfterConsume : RelicEffectBase, IOnPostDiscardRelicEffect, IRelicEffect {
    private int percentageChance;
    private CardType cardType;

    private static readonly AccessTools.FieldRef<CardManager, List<CardState>> DiscardPile =
        AccessTools.FieldRefAccess<CardManager, List<CardState>>("pileDiscard");

    public override PropDescriptions CreateEditorInspectorDescriptions() {
        PropDescriptions result = new();
        string chancePropName = RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.NUMBER_0);
        result[chancePropName] = new PropDescription("% Chance");
        string cardTypePropName = RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.CARD_TYPE_0);
        result[cardTypePropName] = new PropDescription("Card Type");
        return result;
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData) {
        base.Initialize(relicState, relicData, relicEffectData);
        // The chance is clamped, so 150 acts as 100 and a negative value acts as 0.
        percentageChance = Math.Clamp(relicEffectData.GetParamInt(), 0, 100);
        cardType = relicEffectData.GetParamCardType();
    }

    public bool TestOnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers) {
        CardState card = relicEffectParams.cardState;
        // Only a card of the chosen type qualifies, and it must be in the exhaust pile with its
        // exhaust trait reporting it exhausted. Infused and persistent cards never qualify.
        if (card.GetCardType() != cardType || !coreGameManagers.GetCardManager().IsCardInExhaustPile(card))
            return false;
        if (!card.TryGetTraitState(out CardTraitExhaustState exhaust) || !exhaust.IsExhausted())
            return false;
        if (card.HasTrait<CardTraitInfusion>() || card.HasTrait<CardTraitPersistent>())
            return false;
        // A roll below the chance passes, so a chance of 0 never returns a card.
        return RandomManager.Range(0, 100, RngId.ConsumableEffect) < percentageChance;
    }

    public void OnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers) {
        NotifyRoomRelicTriggered(coreGameManagers);
        CardManager cardManager = coreGameManagers.GetCardManager();
        // The card is restored from its consumed state first, then appended directly to the
        // discard list.
        cardManager.RestoreExhaustedOrEatenCard(relicEffectParams.cardState);
        DiscardPile(cardManager).Add(relicEffectParams.cardState);
    }
}
