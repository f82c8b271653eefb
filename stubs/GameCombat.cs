/*
 * Plain stand-in for the card game that hosts the plug-in (the host program), part two: the
 * managers, characters, rooms and their spawn points, statuses and room modifiers. Only the types
 * and members that the plug-in uses, patches or reads by reflection, each doing the plain thing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using S3.GameData;
using ShinyShoe.Audio;
using UnityEngine;

namespace S3.GameData {
    public class StatusEffectStackData {
        public string statusId;
        public int count;
    }

    public class StatusEffectData(string statusId, bool hidden, bool showStackCount) {
        private readonly string statusId = statusId;
        private bool hidden = hidden;
        private bool showStackCount = showStackCount;
        private Sprite icon;

        public string GetStatusId() => statusId;
        public bool IsHidden() => hidden;
        public bool ShowStackCount() => showStackCount;
        public Sprite GetIcon() => icon;
    }
}

public static class Team {
    public enum Type { None, Heroes, Monsters }
}

public interface ISystemManagers { }

public interface ICoreGameManagers {
    SaveManager GetSaveManager();
    CombatManager GetCombatManager();
    RoomManager GetRoomManager();
    PlayerManager GetPlayerManager();
    StatusEffectManager GetStatusEffectManager();
    CardManager GetCardManager();
}

/// <summary>The managers of one run, as the game hands them to effects.</summary>
public sealed class CoreGameManagers : ICoreGameManagers {
    public readonly SaveManager saveManager = new();
    public readonly RoomManager roomManager = new();
    public readonly PlayerManager playerManager = new();
    public readonly CardManager cardManager = new(new SoundManager());
    public readonly StatusEffectManager statusEffectManager = new(new StatusEffectsDisplayData(null));
    public readonly CombatManager combatManager;

    public CoreGameManagers() => combatManager = new CombatManager(saveManager);

    public SaveManager GetSaveManager() => saveManager;
    public CombatManager GetCombatManager() => combatManager;
    public RoomManager GetRoomManager() => roomManager;
    public PlayerManager GetPlayerManager() => playerManager;
    public StatusEffectManager GetStatusEffectManager() => statusEffectManager;
    public CardManager GetCardManager() => cardManager;
}

public static class CoreUtil {
    public static IEnumerator WaitForSecondsOrBreak(float seconds) {
        yield return new WaitForSeconds(seconds);
    }
}

// ---------- managers ----------

public class SaveManager {
    public bool PreviewMode { get; set; }
    public int gold;
    public int dragonsHoardAmount;
    public int dragonsHoardCap;
    public int numSpawnPointsPerFloor = 4;

    public int GetGold() => gold;
    public void AdjustGold(int amount) => gold += amount;
    public int GetDragonsHoardAmount() => dragonsHoardAmount;
    public int GetDragonsHoardCap() => dragonsHoardCap;
    public int GetNumSpawnPointsPerFloor() => numSpawnPointsPerFloor;

    public IEnumerator AdjustDragonsHoard(int amount, ICoreGameManagers coreGameManagers) {
        dragonsHoardAmount += amount;
        yield break;
    }
}

public class PlayerManager {
    public int towerHP;

    public int GetTowerHP() => towerHP;
}

public class CombatManager(SaveManager saveManager) {
    public class ApplyDamageToTargetParameters {
        public CardState playedCard;
        public bool finalEffectInSequence;
        public RelicState relicState;
        public CharacterState selfTarget;
        public object appliedVfx;
        public string appliedVfxId;
    }

    public int turnCount;
    public int extraDamageApplications;

    public int GetTurnCount() => turnCount;
    public int NumSpawnPointsPerFloor() => saveManager.GetNumSpawnPointsPerFloor();

    /// <summary>
    /// In this stub the damage comes straight off hp, so hp can drop below zero, and damageParams
    /// is ignored. No defensive status, trigger or death handling runs here, unlike the game, where
    /// a hit first goes through the target's defensive statuses such as armor.
    /// </summary>
    public IEnumerator ApplyDamageToTarget(int damage, CharacterState target, ApplyDamageToTargetParameters damageParams) {
        target.hp -= damage;
        yield break;
    }
}

public class CardManager(SoundManager soundManager) {
    private SoundManager soundManager = soundManager;
    public List<CardState> hand = new();
    public List<CardState> pileDiscard = new();
    public List<CardState> pileExhaust = new();

    /// <summary>Plays the card's Play cue, else its UnitAbility cue.</summary>
    public void OnCardPlayedVfx(CardState playCard) {
        CoreSoundEffectData soundData = playCard.GetCoreSoundEffectData();
        string cueName = soundData?.HasCue("Play") == true ? "Play" : "UnitAbility";
        if (soundData?.HasCue(cueName) == true)
            soundManager.PlaySfx(cueName, soundData);
    }

    public bool IsCardInExhaustPile(CardState card) => pileExhaust.Contains(card);

    public void RestoreExhaustedOrEatenCard(CardState card) {
        pileExhaust.Remove(card);
        if (card.TryGetTraitState(out CardTraitExhaustState exhaust))
            exhaust.exhausted = false;
    }

    /// <summary>A Stand By equipment card goes back into the hand, once.</summary>
    private IEnumerator CheckStandByConditions(CharacterState equippedCharacter, CardState card) {
        if (!hand.Contains(card))
            hand.Add(card);
        yield break;
    }
}

public class HeroManager(CardManager cardManager, SaveManager saveManager) {
    private CardManager cardManager = cardManager;
    private SaveManager saveManager = saveManager;

    public IEnumerator RemoveCharacter(CharacterState removeCharacter) {
        removeCharacter.GetCurrentRoom(true)?.RemoveCharacter(removeCharacter);
        removeCharacter.IsDestroyed = true;
        yield break;
    }
}

// ---------- characters ----------

public class CharacterTriggerData {
    public enum Trigger { PostCombat, StatusEffectApplied, StatusEffectStackLevelChanged }
}

public class CardUpgradeState {
    private string cardUpgradeDataId;
    private bool isUnique;
    private int additionalHP;

    public void Setup() {
        cardUpgradeDataId = string.Empty;
        isUnique = false;
        additionalHP = 0;
    }

    public string GetCardUpgradeDataId() => cardUpgradeDataId;
    public void SetCardUpgradeDataId(string id) => cardUpgradeDataId = id;
    public void SetIsUnique(bool unique) => isUnique = unique;
    public int GetAdditionalHP() => additionalHP;
    public void SetAdditionalHP(int hp) => additionalHP = hp;
}

public class CharacterState(Team.Type team, int hp = 10) {
    public class AddStatusEffectParams {
        public bool fromRoomModifier;
    }

    public class FireTriggersData {
        public int paramInt;
        public int paramInt2;
        public string paramString;
    }

    public int hp = hp;
    public int maxHP = hp;
    public bool isFood;
    public bool allowDestroyedAccess;
    public RoomState room;
    public readonly Dictionary<string, int> statusEffectStacks = new();
    public readonly Dictionary<string, (CharacterState source, bool fromRoomModifier)> statusEffectSources = new();
    public readonly List<CardState> equipment = new();
    public readonly List<CardUpgradeState> appliedUpgrades = new();
    public readonly List<CharacterTriggerData.Trigger> firedTriggers = new();

    public bool IsDestroyed { get; set; }
    public bool IsAlive => hp > 0 && !IsDestroyed;
    public bool IsDeadAndUnrevivable => !IsAlive;

    public Team.Type GetTeamType() => team;
    public RoomState GetCurrentRoom(bool allowDestroyed) => room;
    public List<CardState> GetEquipment() => equipment;
    public void SetAllowDestroyedAccess(bool allow) => allowDestroyedAccess = allow;
    public bool HasStatusEffect(string statusId) => GetStatusEffectStacks(statusId) > 0;
    public int GetStatusEffectStacks(string statusId) => statusEffectStacks.GetValueOrDefault(statusId);

    public void AddStatusEffect(string statusId, int numStacks, AddStatusEffectParams addStatusEffectParams,
        CharacterState sourceCharacter = null, bool allowModification = true, bool fromHiddenTrait = false,
        bool fireTriggers = true, bool fromRelic = false, bool fromUpgrade = false) {
        statusEffectStacks[statusId] = GetStatusEffectStacks(statusId) + numStacks;
        statusEffectSources[statusId] = (sourceCharacter, addStatusEffectParams.fromRoomModifier);
    }

    public List<CardUpgradeState> GetAppliedCardUpgrades() => appliedUpgrades;

    public IEnumerator ApplyCardUpgrade(CardUpgradeState upgrade) {
        appliedUpgrades.Add(upgrade);
        yield break;
    }

    public IEnumerator BuffMaxHP(int amount, bool healToMax, CardState sourceCard, bool fromUpgrade) {
        maxHP += amount;
        hp += amount;
        yield break;
    }

    public IEnumerator DebuffMaxHP(int amount, int minimumMaxHP, bool fromUpgrade) {
        maxHP = Math.Max(minimumMaxHP, maxHP - amount);
        hp = Math.Min(hp, maxHP);
        yield break;
    }
}

public static class CombatFeederRules {
    public static bool GetIsFoodUnit(CharacterState character) => character.isFood;

    public static bool GetAnyFoodUnits(List<CharacterState> characters) => characters.Any(GetIsFoodUnit);

    /// <summary>The feeder eats each food unit: it dies and leaves its room.</summary>
    public static IEnumerator RunFoodRules(SaveManager saveManager, CombatManager combatManager, StatusEffectManager statusEffectManager,
        List<CharacterState> characters, List<CharacterState> foodCandidates, int numFeedings, CardState sourceCard,
        CharacterState feeder, Team.Type team) {
        foreach (CharacterState food in foodCandidates.Where(GetIsFoodUnit).ToList()) {
            food.hp = 0;
            food.room.RemoveCharacter(food);
        }
        yield break;
    }
}

// ---------- statuses ----------

public class StatusEffectsDisplayData(Sprite defaultRoomModifierIcon) {
    private Sprite defaultRoomModifierIcon = defaultRoomModifierIcon;
}

public class StatusEffectManager(StatusEffectsDisplayData displayData, params StatusEffectData[] statusEffects) {
    private StatusEffectsDisplayData displayData = displayData;
    private readonly Dictionary<string, StatusEffectData> statusEffectsById = new();

    public void Start() {
        foreach (StatusEffectData data in statusEffects)
            statusEffectsById[data.GetStatusId()] = data;
    }

    public StatusEffectData GetStatusEffectDataById(string statusId, bool allowMissing = false) =>
        statusEffectsById.GetValueOrDefault(statusId);
}

public static class DamageHelper {
    public static bool IsPiercingDamage(CardState sourceDamageCard) => sourceDamageCard?.HasTrait<CardTraitIgnoreArmor>() == true;
}

public class StatusEffectState {
    public class InputTriggerParams {
        public CharacterState attacked;
        public CardState damageSourceCard;
    }

    /// <summary>Whether the status acts on this hit.</summary>
    public virtual bool TestTrigger(InputTriggerParams inputTriggerParams) => true;

    /// <summary>A defensive status acts on a hit unless its damage pierces.</summary>
    protected static bool ActsAgainst(InputTriggerParams inputTriggerParams) => !DamageHelper.IsPiercingDamage(inputTriggerParams.damageSourceCard);
}

// The defensive statuses each declare TestTrigger, sharing one check.
public class StatusEffectArmorState : StatusEffectState {
    public override bool TestTrigger(InputTriggerParams inputTriggerParams) => ActsAgainst(inputTriggerParams);
}

public class StatusEffectSpellShieldState : StatusEffectState {
    public override bool TestTrigger(InputTriggerParams inputTriggerParams) => ActsAgainst(inputTriggerParams);
}

public class StatusEffectDamageShieldState : StatusEffectState {
    public override bool TestTrigger(InputTriggerParams inputTriggerParams) => ActsAgainst(inputTriggerParams);
}

public class StatusEffectDamageReductionState : StatusEffectState {
    public override bool TestTrigger(InputTriggerParams inputTriggerParams) => ActsAgainst(inputTriggerParams);
}

public class StatusEffectSpellWeaknessState : StatusEffectState {
    public override bool TestTrigger(InputTriggerParams inputTriggerParams) => ActsAgainst(inputTriggerParams);
}

public class StatusEffectTitanskinState : StatusEffectState {
    public override bool TestTrigger(InputTriggerParams inputTriggerParams) => ActsAgainst(inputTriggerParams);
}

// ---------- rooms ----------

public class SpawnPoint {
    private readonly int index;
    public float x;
    public RoomState roomOwner;

    public SpawnPoint(Team.Type team, RoomState.SpawnPlacement placement, int numSpawnPoints, int index, float y, float z) {
        this.index = index;
        SetPosition(numSpawnPoints);
    }

    /// <summary>Points spread evenly around the room's middle.</summary>
    public void SetPosition(int numSpawnPoints) => x = index - (numSpawnPoints - 1) / 2f;
    public void SetRoomOwner(RoomState room, int roomIndex) => roomOwner = room;
}

public class SpawnPointUI : MonoBehaviour {
    public RoomState parentRoom;
    public SpawnPoint parentSpawnPoint;

    public void SetParentRoom(RoomState room) => parentRoom = room;
    public void SetParentSpawnPoint(SpawnPoint spawnPoint) => parentSpawnPoint = spawnPoint;
}

public class SpawnPointGroup {
    private List<SpawnPoint> _primarySpawnPoints = new();
    private List<SpawnPoint> temporarySpawnPoints = new();
    private List<SpawnPointUI> spawnPointUIs = new();
    private int? numSpawnPointsOverride;

    public int NumSpawnPoints => numSpawnPointsOverride ?? _primarySpawnPoints.Count;

    public void AddSpawnPoint(SpawnPoint spawnPoint, SpawnPointUI ui) {
        _primarySpawnPoints.Add(spawnPoint);
        spawnPointUIs.Add(ui);
        DeepCopyTemporarySpawnPointsList();
    }

    public void UpdatePositions() => _primarySpawnPoints.ForEach(point => point.SetPosition(NumSpawnPoints));

    private void DeepCopyTemporarySpawnPointsList() => temporarySpawnPoints = new List<SpawnPoint>(_primarySpawnPoints);
}

public class RoomState : MonoBehaviour {
    public enum SpawnPlacement { Centered }

    private readonly int roomIndex;
    private SpawnPointGroup monsterSpawnPointGroup = new();
    private SpawnPlacement spawnPlacement;
    private float roomSpawnPointY;
    private float roomSpawnPointZ;
    public CharacterState pyreHeart;
    public readonly List<CharacterState> characters = new();

    /// <summary>
    /// This stub builds rooms and their SpawnPointUI objects with new and a constructor that takes
    /// arguments. In Unity, a MonoBehaviour comes from AddComponent on a GameObject, which never
    /// calls a constructor with arguments, and one made with new has no GameObject.
    /// </summary>
    public RoomState(int roomIndex, int numMonsterSpawnPoints) {
        this.roomIndex = roomIndex;
        for (int i = 0; i < numMonsterSpawnPoints; i++) {
            SpawnPoint spawnPoint = new(Team.Type.Monsters, spawnPlacement, numMonsterSpawnPoints, i, roomSpawnPointY, roomSpawnPointZ);
            spawnPoint.SetRoomOwner(this, i);
            SpawnPointUI ui = new() { transform = { parent = transform } };
            ui.SetParentRoom(this);
            ui.SetParentSpawnPoint(spawnPoint);
            monsterSpawnPointGroup.AddSpawnPoint(spawnPoint, ui);
        }
    }

    public int GetRoomIndex() => roomIndex;
    /// <summary>The pyre room is the one that holds the pyre heart.</summary>
    public bool GetIsPyreRoom() => pyreHeart != null;
    public CharacterState GetPyreHeart() => pyreHeart;
    public int GetNumCharacters(Team.Type team) => characters.Count(character => character.GetTeamType() == team);

    public void AddCharactersToList(List<CharacterState> list, Team.Type team, bool includeDead, bool includeUntouchable) =>
        list.AddRange(characters.Where(character => character.GetTeamType() == team));

    public void AddCharacter(CharacterState character) {
        characters.Add(character);
        character.room = this;
    }

    public void RemoveCharacter(CharacterState character) => characters.Remove(character);

    public void UpdateSpawnPointPositions(Team.Type team, int skipIndex, bool animate, bool instant) {
        if (team == Team.Type.Monsters)
            monsterSpawnPointGroup.UpdatePositions();
    }
}

public class RoomUI {
    public int selectedRoom = -1;

    public IEnumerator SetSelectedRoom(int roomIndex, bool instant) {
        selectedRoom = roomIndex;
        yield break;
    }
}

public class RoomManager {
    public readonly List<RoomState> rooms = new();
    private readonly RoomUI roomUI = new();
    private SpawnPointUI spawnPointUIPrefab = new();

    public RoomState GetRoom(int roomIndex) => roomIndex >= 0 && roomIndex < rooms.Count ? rooms[roomIndex] : null;
    public RoomState GetPyreRoom() => rooms.FirstOrDefault(room => room.GetIsPyreRoom());
    public RoomUI GetRoomUI() => roomUI;
}

/// <summary>Collects the rooms that units can be teleported into.</summary>
public class TeleportAreaTargetValidator {
    public readonly List<RoomState> validRooms = new();

    public void AddForMultipleMonsterTargets(CombatManager combatManager, RoomState room, int numTargets) {
        if (room.GetNumCharacters(Team.Type.Monsters) + numTargets <= combatManager.NumSpawnPointsPerFloor())
            validRooms.Add(room);
    }
}

// ---------- room modifiers ----------

public class RoomModifierData {
    public int paramInt;
    public StatusEffectStackData[] paramStatusEffects = [];

    public int GetParamInt() => paramInt;
    public StatusEffectStackData[] GetParamStatusEffects() => paramStatusEffects;
}

public interface IRoomStateModifier { }

public interface IRoomStateOnCharacterTriggerModifier {
    IEnumerator ApplyCharacterTriggerModification(CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter,
        CharacterState.FireTriggersData fireTriggersData, ICoreGameManagers coreGameManagers);
}

public interface ILocalizationParamInt { }

public interface ILocalizationParameterContext { }

public abstract class RoomStateModifierBase {
    private RoomModifierData roomModifierData;

    public virtual void Initialize(RoomModifierData roomModifierData, SaveManager saveManager) => this.roomModifierData = roomModifierData;
    public virtual void OnRoomModifierAttachedToOwner(CharacterState ownerCharacterState) { }
    public int GetParamInt() => roomModifierData.GetParamInt();
}

/// <summary>Adds the applied status again when an application is tagged with this modifier's tracking id.</summary>
public class RoomStateAddStatusEffectOnStatusApplied : RoomStateModifierBase, IRoomStateOnCharacterTriggerModifier {
    private static int lastTrackingId;
    private readonly int thisInstTrackingId = ++lastTrackingId;
    private readonly CharacterState.AddStatusEffectParams addStatusEffectParams = new();

    public IEnumerator ApplyCharacterTriggerModification(CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter,
        CharacterState.FireTriggersData fireTriggersData, ICoreGameManagers coreGameManagers) {
        if (trigger == CharacterTriggerData.Trigger.StatusEffectApplied && fireTriggersData?.paramInt2 == thisInstTrackingId)
            affectedCharacter.AddStatusEffect(fireTriggersData.paramString, fireTriggersData.paramInt, addStatusEffectParams);
        yield break;
    }
}
