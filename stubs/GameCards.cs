/*
 * Plain stand-in for the card game that hosts the plug-in (the host program), part one: cards,
 * card traits, card effects, relics, tooltips, sound and localization. Only the types and members
 * that the plug-in uses, patches or reads by reflection, each doing the plain thing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ShinyShoe.Audio;
using ShinyShoe.Loc;

namespace ShinyShoe.Audio {
    public class CoreSoundEffectData(params string[] cueNames) {
        public bool HasCue(string cueName) => cueNames.Contains(cueName);
    }

    public class SoundManager {
        /// <summary>The cues played, in order; there is no sound device here.</summary>
        public readonly List<string> playedCues = new();

        public void PlaySfx(string cueName, CoreSoundEffectData soundData, float delay = 0f) => playedCues.Add(cueName);
    }
}

namespace ShinyShoe.Loc {
    public static class LocalizationExtensions {
        /// <summary>The game's English texts by key.</summary>
        public static readonly Dictionary<string, string> EnglishTerms = new();

        /// <summary>A key without a text answers with the key itself.</summary>
        public static string Localize(this string key) => EnglishTerms.TryGetValue(key, out string text) ? text : key;
    }
}

public enum CardType { Spell, Monster }

public enum RngId { ConsumableEffect }

public static class RandomManager {
    private static readonly Random random = new();

    /// <summary>
    /// The rngId argument is ignored here and every draw comes from one unseeded System.Random
    /// shared by all callers, so results change from one run to the next, unlike the game, where
    /// the RngId picks which of its seeded random streams the draw comes from.
    /// </summary>
    public static int Range(int min, int max, RngId rngId) => random.Next(min, max);
}

public class PropDescription(string description) {
    public readonly string description = description;
}

public class PropDescriptions : Dictionary<string, PropDescription> {
    public static PropDescriptions DisplayNone => new();
}

public enum CardEffectFieldNames { NUMBER_0 }

public enum RelicEffectFieldNames { NUMBER_0, CARD_TYPE_0 }

public static class CardEffectFieldNamesHelper {
    public static string GetFieldName(CardEffectFieldNames fieldName) => fieldName switch {
        CardEffectFieldNames.NUMBER_0 => nameof(CardEffectState.paramInt),
    };
}

public static class RelicEffectFieldNamesHelper {
    public static string GetFieldName(RelicEffectFieldNames fieldName) => fieldName switch {
        RelicEffectFieldNames.NUMBER_0 => nameof(RelicEffectData.paramInt),
        RelicEffectFieldNames.CARD_TYPE_0 => nameof(RelicEffectData.paramCardType),
    };
}

// ---------- cards and traits ----------

public class CardData : UnityEngine.Object {
    public string overrideDescriptionKey;

    public string GetOverrideDescriptionKey() => overrideDescriptionKey;
}

public class CardState {
    public string assetName;
    public CardType cardType;
    public CoreSoundEffectData soundEffectData;
    public readonly List<CardTraitState> traits = new();

    public string GetAssetName() => assetName;
    public CardType GetCardType() => cardType;
    public CoreSoundEffectData GetCoreSoundEffectData() => soundEffectData;
    public bool HasTrait<T>() where T : CardTraitState => traits.OfType<T>().Any();

    public bool TryGetTraitState<T>(out T traitState) where T : CardTraitState {
        traitState = traits.OfType<T>().FirstOrDefault();
        return traitState != null;
    }
}

public class CardTraitState {
    public virtual PropDescriptions CreateEditorInspectorDescriptions() => new();
    public virtual int GetMagicPowerMultiplier() => 1;
    public virtual string GetCardText() => string.Empty;
    public virtual string GetCardTooltipTitle() => string.Empty;
    public virtual string GetCardTooltipText() => string.Empty;
    public virtual void CreateAdditionalTooltips(TooltipContainer tooltipContainer) { }

    protected string LocalizeTraitKey(string key) => key.Localize();
}

public class CardTraitExhaustState : CardTraitState {
    public bool exhausted;

    public bool IsExhausted() => exhausted;
}

public class CardTraitInfusion : CardTraitState { }

public class CardTraitPersistent : CardTraitState { }

public class CardTraitReturnToHandEquipment : CardTraitState { }

/// <summary>The game's own piercing: damage from a card with it ignores defensive statuses.</summary>
public class CardTraitIgnoreArmor : CardTraitState { }

public static class TooltipDesigner {
    public enum TooltipDesignType { Default, Attention }
}

public class TooltipUI {
    public string tooltipId;
    public TooltipDesigner.TooltipDesignType designType;
    public string title;
    public string text;

    public void Set(string title, string text) {
        this.title = title;
        this.text = text;
    }
}

public class TooltipContainer {
    public readonly List<TooltipUI> tooltips = new();

    public TooltipUI InstantiateTooltip(string tooltipId, TooltipDesigner.TooltipDesignType designType) {
        TooltipUI tooltip = new() { tooltipId = tooltipId, designType = designType };
        tooltips.Add(tooltip);
        return tooltip;
    }

    /// <summary>The game's own card traits are supported.</summary>
    public static bool TraitSupportedInTooltips(string traitName) =>
        typeof(CardTraitState).Assembly.GetType(traitName)?.IsSubclassOf(typeof(CardTraitState)) == true;
}

// ---------- card effects ----------

public static class CommonSelectionBehavior {
    public enum SelectionError { None, NOT_EMPTY_OR_UNIT }
}

public class CardEffectState {
    public int paramInt;
    public CharacterTriggerData.Trigger paramTrigger;
    public object appliedVfx;

    public int GetParamInt() => paramInt;
    public object GetAppliedVFX() => appliedVfx;
}

public class CardEffectParams {
    public List<CharacterState> targets = new();
    public CardState playedCard;
    public int selectedRoom;
    public bool finalEffectInSequence;
    public RelicState sourceRelic;
    public CharacterState selfTarget;
    public string appliedVfxId;
}

public abstract class CardEffectBase {
    public virtual bool CanPlayAfterBossDead => true;
    public virtual bool CanApplyInPreviewMode => true;
    public virtual CommonSelectionBehavior.SelectionError FailedEffectErrorMessageKey => CommonSelectionBehavior.SelectionError.None;

    public virtual PropDescriptions CreateEditorInspectorDescriptions() => new();

    public virtual bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers) => true;

    public abstract IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers);

    public virtual int GetEffectApplicationCount(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) => 1;
}

/// <summary>Each target takes the effect's damage.</summary>
public class CardEffectAttackWithUnit : CardEffectBase {
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        foreach (CharacterState target in cardEffectParams.targets)
            yield return coreGameManagers.GetCombatManager().ApplyDamageToTarget(cardEffectState.GetParamInt(), target,
                new CombatManager.ApplyDamageToTargetParameters { playedCard = cardEffectParams.playedCard });
    }
}

/// <summary>Fires the effect's trigger on each target.</summary>
public class CardEffectPlayUnitTrigger : CardEffectBase {
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        foreach (CharacterState target in cardEffectParams.targets)
            target.firedTriggers.Add(cardEffectState.paramTrigger);
        yield break;
    }
}

/// <summary>Spawns one monster into the selected room while it has a free slot.</summary>
public class CardEffectSpawnMonster : CardEffectBase {
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        SaveManager saveManager = coreGameManagers.GetSaveManager();
        RoomState room = coreGameManagers.GetRoomManager().GetRoom(cardEffectParams.selectedRoom);
        if (room.GetNumCharacters(Team.Type.Monsters) >= saveManager.GetNumSpawnPointsPerFloor())
            yield break;
        // The spawn takes a frame, and the room may fill in the meantime.
        yield return null;
        if (room.GetNumCharacters(Team.Type.Monsters) < saveManager.GetNumSpawnPointsPerFloor())
            room.AddCharacter(new CharacterState(Team.Type.Monsters));
    }
}

public static class GameEffectHelper {
    /// <summary>One application plus the extra damage applications the game grants.</summary>
    public static int GetDamageEffectApplicationCount(CardEffectState cardEffectState, ICoreGameManagers coreGameManagers) =>
        1 + coreGameManagers.GetCombatManager().extraDamageApplications;
}

// ---------- relics ----------

public class RelicState { }

public class RelicData { }

public class ScenarioData { }

public class RelicEffectParams { }

public class RelicEffectData {
    public int paramInt;
    public CardType paramCardType;

    public int GetParamInt() => paramInt;
    public CardType GetParamCardType() => paramCardType;
}

public class CardPostDiscardRelicEffectParams {
    public CardState cardState;
}

public interface IRelicEffect { }

public interface ITurnPhaseEndOfBattleRelicEffect {
    void ApplyEffectEndOfBattle(ScenarioData completedScenario, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}

public interface IOnPostDiscardRelicEffect {
    bool TestOnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
    void OnCardDiscarded(CardPostDiscardRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}

public abstract class RelicEffectBase {
    public virtual PropDescriptions CreateEditorInspectorDescriptions() => new();
    public virtual void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData) { }

    /// <summary>Flashes the relic in the room's UI; there is no UI here.</summary>
    protected void NotifyRoomRelicTriggered(ICoreGameManagers coreGameManagers) { }
}
