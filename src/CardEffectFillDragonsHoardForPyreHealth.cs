/*
 * Adds a card effect that tops the Dragon's Hoard up to its cap and damages the pyre for the
 * amount gained. The effect computes the missing hoard amount and multiplies it by the card's
 * integer parameter. It applies that damage to the pyre heart through the combat manager, then
 * adds the gain to the hoard. It is playable only while the tower has HP, and it does nothing in
 * preview mode.
 */
using System.Collections;
using TrainworksReloaded.Core;
using TrainworksReloaded.Core.Extensions;

namespace MyLittleRebalance;

// Fill the Dragon's Hoard, dealing X damage to the pyre per Dragon's Hoard gained.

public sealed class CardEffectFillDragonsHoardForPyreHealth : CardEffectBase {
    public override bool CanPlayAfterBossDead => true;

    public override PropDescriptions CreateEditorInspectorDescriptions() {
        PropDescriptions result = new();
        string damagePropName = CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.NUMBER_0);
        result[damagePropName] = new PropDescription("Pyre damage per Dragon's Hoard gained");
        return result;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers) {
        return coreGameManagers.GetPlayerManager().GetTowerHP() > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        SaveManager saveManager = coreGameManagers.GetSaveManager();
        if (saveManager.PreviewMode) yield break;

        // The gain is the gap to the cap: a cap of 10 and an amount of 7 give 3. A full or
        // overfilled hoard ends the effect before any damage.
        int gained = saveManager.GetDragonsHoardCap() - saveManager.GetDragonsHoardAmount();
        if (gained <= 0) yield break;

        int perGained = cardEffectState.GetParamInt();
        // With 3 gained and a parameter of 2 the pyre takes 6. A zero or negative parameter skips
        // the damage, but the hoard is still filled.
        int damage = gained * perGained;

        CharacterState pyreHeart = coreGameManagers.GetRoomManager().GetPyreRoom()?.GetPyreHeart();
        if (damage > 0 && pyreHeart != null)
            yield return coreGameManagers.GetCombatManager().ApplyDamageToTarget(damage, pyreHeart,
                new CombatManager.ApplyDamageToTargetParameters {
                    playedCard = cardEffectParams.playedCard,
                    finalEffectInSequence = cardEffectParams.finalEffectInSequence,
                    relicState = cardEffectParams.sourceRelic,
                    selfTarget = cardEffectParams.selfTarget,
                    appliedVfx = cardEffectState.GetAppliedVFX(),
                    appliedVfxId = cardEffectParams.appliedVfxId
                });

        yield return saveManager.AdjustDragonsHoard(gained, coreGameManagers);
    }
}
