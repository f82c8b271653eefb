/*
 * Exercises the plug-in's card effects against the game's managers: each test builds rooms through
 * AddRoom, sets fields on the shared CoreGameManagers, checks TestEffect, then drives ApplyEffect
 * through Host.Run so nested coroutines finish before the assertions. The cases cover feeding a
 * unit from its room, filling the Dragon's Hoard for pyre damage, growing a room's monster slots,
 * and counting a unit trigger like damage. xUnit builds a new instance for each Fact, so each test
 * gets fresh managers.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace MyLittleRebalance.Tests;

public class CardEffectTests {
    /// <summary>
    /// Rebuilt for every test, so room lists, turn counts and hoard values never carry over from
    /// one test to the next.
    /// </summary>
    private readonly CoreGameManagers managers = new();

    /// <summary>
    /// Touching Host runs its static constructor, which calls Plugin.Awake once for the whole
    /// process; the call itself does nothing.
    /// </summary>
    public CardEffectTests() => Host.Start();

    /// <summary>
    /// Rooms are numbered by their place in the list, so successive calls give rooms 0, 1, 2 in
    /// order; the tests later expect an ungrown room to report 4 spawn points.
    /// </summary>
    private RoomState AddRoom(params CharacterState[] characters) {
        RoomState room = new(managers.roomManager.rooms.Count, 4);
        managers.roomManager.rooms.Add(room);
        foreach (CharacterState character in characters)
            room.AddCharacter(character);
        return room;
    }

    // ---------- feed a unit from its room ----------

    [Fact]
    public void FeederEatsTheFoodUnitsOfItsRoom() {
        CharacterState feeder = new(Team.Type.Monsters), snack = new(Team.Type.Monsters) { isFood = true },
            morsel = new(Team.Type.Monsters) { isFood = true };
        // An empty room first puts the feeder's room at index 1, so the selectedRoom assertion
        // shows the effect picked the feeder's own room rather than room 0.
        AddRoom();
        RoomState room = AddRoom(feeder, snack, morsel);
        // Feeding needs a turn under way; the next test shows TestEffect refusing before turnCount
        // is set.
        managers.combatManager.turnCount = 1;
        CardEffectParams targetFeeder = new() { targets = { feeder } };
        CardEffectFeedWithTargetUnit effect = new();

        Assert.True(effect.TestEffect(new CardEffectState(), targetFeeder, managers));
        Host.Run(effect.ApplyEffect(new CardEffectState(), targetFeeder, managers, null));

        Assert.Equal(1, managers.roomManager.GetRoomUI().selectedRoom);
        // Both food units leave the room and die, and only the feeder remains.
        Assert.Equal([feeder], room.characters);
        Assert.False(snack.IsAlive || morsel.IsAlive);
    }

    [Fact]
    public void FeedingNeedsATurnALiveNonFoodTargetAndFood() {
        CharacterState feeder = new(Team.Type.Monsters), snack = new(Team.Type.Monsters) { isFood = true },
            hungry = new(Team.Type.Monsters);
        AddRoom(feeder, snack);
        AddRoom(hungry, new CharacterState(Team.Type.Monsters));
        CardEffectFeedWithTargetUnit effect = new();
        // Wraps any number of targets in fresh CardEffectParams; the spread copies the array into
        // the targets list.
        bool Test(params CharacterState[] targets) => effect.TestEffect(new CardEffectState(), new CardEffectParams { targets = [.. targets] }, managers);

        // turnCount is still unset here, so even a valid feeder with food in its room is refused.
        Assert.False(Test(feeder));
        managers.combatManager.turnCount = 1;
        Assert.True(Test(feeder));
        // No target, a food unit as target, or a unit whose roommate is not food are all refused.
        Assert.False(Test());
        Assert.False(Test(snack));
        Assert.False(Test(hungry));
    }

    // ---------- fill the Dragon's Hoard for pyre damage ----------

    private CharacterState HoardSetup(int cap, int amount) {
        // The pyre heart has 30 HP and sits in room 1; towerHP mirrors it so the effect sees a
        // living tower.
        CharacterState heart = new(Team.Type.Monsters, 30);
        AddRoom();
        AddRoom().pyreHeart = heart;
        managers.playerManager.towerHP = heart.hp;
        managers.saveManager.dragonsHoardCap = cap;
        managers.saveManager.dragonsHoardAmount = amount;
        return heart;
    }

    [Fact]
    public void FillingTheHoardDamagesThePyrePerHoardGained() {
        // Worked numbers: the hoard holds 7 of 10, so 3 can be gained; at 2 damage per point
        // gained that is 6, so 30 - 6 = 24, and the hoard ends full at 10.
        CharacterState heart = HoardSetup(10, 7);
        CardEffectFillDragonsHoardForPyreHealth effect = new();

        Assert.True(effect.TestEffect(new CardEffectState(), new CardEffectParams(), managers));
        Host.Run(effect.ApplyEffect(new CardEffectState { paramInt = 2 }, new CardEffectParams(), managers, null));

        Assert.Equal(24, heart.hp);
        Assert.Equal(10, managers.saveManager.dragonsHoardAmount);
    }

    [Fact]
    public void HoardFillSkipsFullHoardZeroParameterPreviewAndDeadTower() {
        CharacterState heart = HoardSetup(10, 10);
        CardEffectFillDragonsHoardForPyreHealth effect = new();
        void Apply(int perGained) => Host.Run(effect.ApplyEffect(new CardEffectState { paramInt = perGained }, new CardEffectParams(), managers, null));

        // The hoard is already at its cap of 10, so nothing is gained and the pyre keeps 30 HP.
        Apply(2);
        Assert.Equal((30, 10), (heart.hp, managers.saveManager.dragonsHoardAmount));

        managers.saveManager.dragonsHoardAmount = 4;
        // With paramInt 0 the hoard still fills from 4 to 10, but no damage reaches the pyre.
        Apply(0);
        Assert.Equal((30, 10), (heart.hp, managers.saveManager.dragonsHoardAmount));

        managers.saveManager.dragonsHoardAmount = 4;
        // In preview mode neither the pyre nor the hoard changes.
        managers.saveManager.PreviewMode = true;
        Apply(2);
        Assert.Equal((30, 4), (heart.hp, managers.saveManager.dragonsHoardAmount));

        // A dead tower makes TestEffect refuse the effect outright.
        managers.playerManager.towerHP = 0;
        Assert.False(effect.TestEffect(new CardEffectState(), new CardEffectParams(), managers));
    }

    // ---------- more monster slots in one room ----------

    private void Grow(int roomIndex, int slots) {
        CardEffectSetRoomMonsterSpawnPoints effect = new();
        // paramInt is the number of slots wanted and selectedRoom the room index.
        Host.Run(effect.ApplyEffect(new CardEffectState { paramInt = slots }, new CardEffectParams { selectedRoom = roomIndex }, managers, null));
    }

    /// <summary>
    /// Reads the private field monsterSpawnPointGroup by name through Traverse, so renaming that
    /// field breaks these tests only at run time.
    /// </summary>
    private static SpawnPointGroup Group(RoomState room) => Traverse.Create(room).Field<SpawnPointGroup>("monsterSpawnPointGroup").Value;

    private void Spawn(int roomIndex, int times) {
        for (int i = 0; i < times; i++)
            Host.Run(new CardEffectSpawnMonster().ApplyEffect(new CardEffectState(), new CardEffectParams { selectedRoom = roomIndex }, managers, null));
    }

    [Fact]
    public void GrownRoomSpawnsAndTeleportsByItsOwnSlots() {
        RoomState grown = AddRoom(), other = AddRoom();
        Assert.True(new CardEffectSetRoomMonsterSpawnPoints().TestEffect(new CardEffectState(), new CardEffectParams { selectedRoom = 0 }, managers));
        Grow(0, 6);

        SpawnPointGroup group = Group(grown);
        Assert.Equal(6, group.NumSpawnPoints);
        List<SpawnPointUI> uis = Traverse.Create(group).Field<List<SpawnPointUI>>("spawnPointUIs").Value;
        // Each of the 6 UIs has its own spawn point, and all of them belong to the grown room.
        Assert.Equal(6, uis.Select(ui => ui.parentSpawnPoint).Distinct().Count());
        Assert.All(uis, ui => Assert.Same(grown, ui.parentRoom));

        Spawn(0, 4);
        Spawn(1, 4);
        TeleportAreaTargetValidator teleport = new();
        // Both rooms hold 4 monsters; only the grown room, with 6 slots, is accepted for 2 more.
        teleport.AddForMultipleMonsterTargets(managers.combatManager, grown, 2);
        teleport.AddForMultipleMonsterTargets(managers.combatManager, other, 2);
        Assert.Equal([grown], teleport.validRooms);

        // Spawns stop at each room's cap: 4 + 3 is held at 6 in the grown room, and 4 + 1 is held
        // at 4 in the other.
        Spawn(0, 3);
        Spawn(1, 1);
        Assert.Equal(6, grown.GetNumCharacters(Team.Type.Monsters));
        Assert.Equal(4, other.GetNumCharacters(Team.Type.Monsters));
    }

    [Fact]
    public void SlotsRefusePyreRoomAndMissingRoomAndNeverShrink() {
        RoomState room = AddRoom(), pyreRoom = AddRoom();
        pyreRoom.pyreHeart = new CharacterState(Team.Type.Monsters);
        CardEffectSetRoomMonsterSpawnPoints effect = new();
        bool Test(int roomIndex) => effect.TestEffect(new CardEffectState(), new CardEffectParams { selectedRoom = roomIndex }, managers);

        // Room 1 holds the pyre heart and index 2 does not exist, so TestEffect refuses both.
        Assert.False(Test(1));
        Assert.False(Test(2));
        // Applying the effect straight to the pyre room still leaves its 4 slots, so the guard
        // holds even without TestEffect.
        Grow(1, 6);
        Assert.Equal(4, Group(pyreRoom).NumSpawnPoints);

        Grow(0, 6);
        // A smaller request after growing to 6 keeps 6, so the slot count only rises.
        Grow(0, 5);
        Assert.Equal(6, Group(room).NumSpawnPoints);
    }

    // ---------- unit trigger counted like damage ----------

    [Fact]
    public void UnitTriggerFiresAndCountsLikeDamage() {
        CharacterState first = new(Team.Type.Monsters), second = new(Team.Type.Monsters);
        CardEffectState state = new() { paramTrigger = CharacterTriggerData.Trigger.PostCombat };
        CardEffectParams targets = new() { targets = { first, second } };
        // The per-application variant counts 1 + 2 = 3 applications, while the plain
        // CardEffectPlayUnitTrigger stays at 1.
        managers.combatManager.extraDamageApplications = 2;
        CardEffectPlayUnitTriggerPerApplication effect = new();

        Host.Run(effect.ApplyEffect(state, targets, managers, null));

        // Each target fires PostCombat exactly once, even though the application count reports 3.
        Assert.All([first, second], target => Assert.Equal([CharacterTriggerData.Trigger.PostCombat], target.firedTriggers));
        Assert.Equal(3, effect.GetEffectApplicationCount(state, targets, managers, null));
        Assert.Equal(1, new CardEffectPlayUnitTrigger().GetEffectApplicationCount(state, targets, managers, null));
    }
}
