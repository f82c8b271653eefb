/*
 * Adds a card effect that makes the targeted unit eat from its own room. The first target becomes
 * the feeder unless it is dead, untouchable or itself food. The effect lists the monster units in
 * that unit's room. If any of them is food, it selects that room and runs the feeding rules with
 * the room's units, using the target as feeder. TestEffect repeats these checks, so the card can't
 * be played on turn 0, without a live non-food target, or when the room holds no food.
 */
using System.Collections;
using System.Collections.Generic;
using TrainworksReloaded.Core;
using TrainworksReloaded.Core.Extensions;

namespace MyLittleRebalance;

// Run the feeding rules in the targeted unit's room, with that unit as the feeder.

public sealed class CardEffectFeedWithTargetUnit : CardEffectBase {
    public override PropDescriptions CreateEditorInspectorDescriptions() => new();
    public override CommonSelectionBehavior.SelectionError FailedEffectErrorMessageKey => CommonSelectionBehavior.SelectionError.NOT_EMPTY_OR_UNIT;

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers) {
        CombatManager combatManager = coreGameManagers.GetCombatManager();
        if (combatManager == null || combatManager.GetTurnCount() == 0) return false;

        CharacterState feeder = Feeder(cardEffectParams);
        if (feeder == null) return false;

        List<CharacterState> roomUnits = new();
        feeder.GetCurrentRoom(false).AddCharactersToList(roomUnits, Team.Type.Monsters, false, true);
        return CombatFeederRules.GetAnyFoodUnits(roomUnits);
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        CharacterState feeder = Feeder(cardEffectParams);
        if (feeder == null) yield break;

        RoomState targetRoom = feeder.GetCurrentRoom(false);
        List<CharacterState> roomUnits = new();
        targetRoom.AddCharactersToList(roomUnits, Team.Type.Monsters, false, true);
        if (!CombatFeederRules.GetAnyFoodUnits(roomUnits)) yield break;

        yield return coreGameManagers.GetRoomManager().GetRoomUI().SetSelectedRoom(targetRoom.GetRoomIndex(), false);
        yield return CombatFeederRules.RunFoodRules(coreGameManagers.GetSaveManager(), coreGameManagers.GetCombatManager(),
            coreGameManagers.GetStatusEffectManager(), roomUnits, roomUnits, 1, null, feeder, Team.Type.Monsters);
    }

    private static CharacterState Feeder(CardEffectParams cardEffectParams) {
        // With no targets there is no feeder, so both the test and the apply stop.
        if (cardEffectParams.targets.Count == 0) return null;

        CharacterState target = cardEffectParams.targets[0];
        // A food unit can't be the feeder, so a target that is itself food fails the test.
        if (!target.IsAlive || target.HasStatusEffect("untouchable") || CombatFeederRules.GetIsFoodUnit(target)) return null;
        return target;
    }
}
