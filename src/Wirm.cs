/*
 * Adds a room modifier that raises its owner's max HP by a set amount per stack of one status. The
 * modifier takes the status id from its first status parameter and stores its owner on attach. On
 * each stack change of that status on the owner, it reconciles max HP through a unique card
 * upgrade whose additional HP records the bonus already granted. A second card effect plays a unit
 * trigger but counts applications like damage, delegating to one shared CardEffectPlayUnitTrigger.
 */
using System.Collections;
using System.Linq;
using HarmonyLib;
using S3.GameData;
using TrainworksReloaded.Core;
using TrainworksReloaded.Core.Extensions;

namespace MyLittleRebalance;

// +X max HP per stack of the chosen status effect.

public sealed class RoomStateSelfMaxHpPerStatusEffectStack : RoomStateModifierBase, IRoomStateOnCharacterTriggerModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext {
    private const string UpgradeId = "RoomStateSelfMaxHpPerStatusEffectStackUpgrade";

    private CharacterState owner;
    private string statusId = string.Empty;

    public override void Initialize(RoomModifierData roomModifierData, SaveManager saveManager) {
        base.Initialize(roomModifierData, saveManager);
        StatusEffectStackData[] parameters = roomModifierData.GetParamStatusEffects();
        if (parameters.Length > 0)
            statusId = parameters[0].statusId;
    }

    public override void OnRoomModifierAttachedToOwner(CharacterState ownerCharacterState) {
        owner = ownerCharacterState;
    }

    public IEnumerator ApplyCharacterTriggerModification(CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter,
        CharacterState.FireTriggersData fireTriggersData, ICoreGameManagers coreGameManagers) {
        if (owner == null || affectedCharacter != owner || trigger != CharacterTriggerData.Trigger.StatusEffectStackLevelChanged
            || fireTriggersData?.paramString != statusId || owner.IsDestroyed || owner.IsDeadAndUnrevivable)
            yield break;

        // The upgrade is found by its data id, so repeat triggers reuse one upgrade instead of
        // adding new ones; it is created and applied on the first change.
        var upgrade = owner.GetAppliedCardUpgrades().FirstOrDefault(u => u.GetCardUpgradeDataId() == UpgradeId);
        if (upgrade == null) {
            upgrade = new CardUpgradeState();
            upgrade.Setup();
            upgrade.SetCardUpgradeDataId(UpgradeId);
            upgrade.SetIsUnique(true);
            yield return owner.ApplyCardUpgrade(upgrade);
        }

        // With a parameter of 2, going from 3 to 5 stacks makes the target 10 against a recorded
        // 6, so max HP is buffed by 4. Dropping to 1 stack after that debuffs by 8.
        int target = owner.GetStatusEffectStacks(statusId) * GetParamInt();
        int delta = target - upgrade.GetAdditionalHP();
        if (delta > 0)
            yield return owner.BuffMaxHP(delta, false, null, true);
        else if (delta < 0)
            yield return owner.DebuffMaxHP(-delta, 1, false);
        upgrade.SetAdditionalHP(target);
    }
}

// Plays a unit trigger, counting its applications like a damage effect does.

public sealed class CardEffectPlayUnitTriggerPerApplication : CardEffectBase {
    private static readonly CardEffectPlayUnitTrigger Inner = new();

    public override PropDescriptions CreateEditorInspectorDescriptions() => Inner.CreateEditorInspectorDescriptions();
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        return Inner.ApplyEffect(cardEffectState, cardEffectParams, coreGameManagers, sysManagers);
    }

    public override int GetEffectApplicationCount(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        return GameEffectHelper.GetDamageEffectApplicationCount(cardEffectState, coreGameManagers);
    }
}
