/*
 * Lets a card effect give one room more monster slots than the floor default, and makes spawning
 * and teleport targeting honor that. RoomMonsterSlots holds reflection accessors into RoomState,
 * SpawnPointGroup and RoomManager. SetMonsterSlots appends spawn points and their UI objects to a
 * room's monster group, sets the group's count override, then refreshes the temporary copy and
 * positions. The card effect calls it for the selected non-pyre room. Two transpilers route the
 * per-floor slot count through SlotsForRoom, which returns the room's own count whenever a room is
 * given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using TrainworksReloaded.Core;
using TrainworksReloaded.Core.Extensions;

namespace MyLittleRebalance;

// Per-room monster slot counts: rooms can grow their own spawn point group, and
// readers of the per-floor count are redirected to the room's own count.

internal static class RoomMonsterSlots {
    private static readonly AccessTools.FieldRef<RoomState, SpawnPointGroup> MonsterGroup =
        AccessTools.FieldRefAccess<RoomState, SpawnPointGroup>("monsterSpawnPointGroup");
    private static readonly AccessTools.FieldRef<RoomState, RoomState.SpawnPlacement> Placement =
        AccessTools.FieldRefAccess<RoomState, RoomState.SpawnPlacement>("spawnPlacement");
    private static readonly AccessTools.FieldRef<RoomState, float> SpawnY =
        AccessTools.FieldRefAccess<RoomState, float>("roomSpawnPointY");
    private static readonly AccessTools.FieldRef<RoomState, float> SpawnZ =
        AccessTools.FieldRefAccess<RoomState, float>("roomSpawnPointZ");

    private static readonly AccessTools.FieldRef<SpawnPointGroup, List<SpawnPoint>> PrimaryPoints =
        AccessTools.FieldRefAccess<SpawnPointGroup, List<SpawnPoint>>("_primarySpawnPoints");
    private static readonly AccessTools.FieldRef<SpawnPointGroup, List<SpawnPointUI>> PointUIs =
        AccessTools.FieldRefAccess<SpawnPointGroup, List<SpawnPointUI>>("spawnPointUIs");
    private static readonly AccessTools.FieldRef<SpawnPointGroup, int?> NumOverride =
        AccessTools.FieldRefAccess<SpawnPointGroup, int?>("numSpawnPointsOverride");
    private static readonly MethodInfo CopyTemporaryPoints = AccessTools.Method(typeof(SpawnPointGroup), "DeepCopyTemporarySpawnPointsList");
    private static readonly AccessTools.FieldRef<RoomManager, SpawnPointUI> SpawnPointUIPrefab =
        AccessTools.FieldRefAccess<RoomManager, SpawnPointUI>("spawnPointUIPrefab");

    /// <summary>
    /// A null room keeps the per-floor value; otherwise the room's monster group count wins. With 4
    /// floor slots and a room grown to 5, the result is 5.
    /// </summary>
    internal static int SlotsForRoom(int global, RoomState room)
        => room == null ? global : MonsterGroup(room).NumSpawnPoints;

    internal static void SetMonsterSlots(RoomState room, RoomManager roomManager, int count) {
        SpawnPointGroup group = MonsterGroup(room);
        if (group.NumSpawnPoints >= count) return; // grows only

        List<SpawnPoint> points = PrimaryPoints(group);
        List<SpawnPointUI> uis = PointUIs(group);
        SpawnPointUI prefab = SpawnPointUIPrefab(roomManager);

        // New points start at the current list length, so growing from 4 to 6 adds indexes 4 and
        // 5. Each uses the new total and the room's placement and spawn coordinates.
        for (int i = points.Count; i < count; i++) {
            var spawnPoint = new SpawnPoint(Team.Type.Monsters, Placement(room), count, i, SpawnY(room), SpawnZ(room));
            spawnPoint.SetRoomOwner(room, i);
            // Each added point gets its own UI object, instantiated from the room manager's prefab
            // under the room's transform.
            SpawnPointUI ui = UnityEngine.Object.Instantiate(prefab, room.transform);
            ui.SetParentRoom(room);
            ui.SetParentSpawnPoint(spawnPoint);
            points.Add(spawnPoint);
            uis.Add(ui);
        }

        // The override is set only after the lists hold the new points. The temporary list is then
        // recopied and monster positions are recomputed.
        NumOverride(group) = count;
        CopyTemporaryPoints.Invoke(group, null);
        room.UpdateSpawnPointPositions(Team.Type.Monsters, -1, false, true);
    }
}

// ---------- authoring ----------

public sealed class CardEffectSetRoomMonsterSpawnPoints : CardEffectBase {
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override PropDescriptions CreateEditorInspectorDescriptions() {
        PropDescriptions result = new();
        string countPropName = CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.NUMBER_0);
        result[countPropName] = new PropDescription("Unit slots");
        return result;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers) {
        // The selected room index must name an existing room that is not the pyre room;
        // ApplyEffect repeats this check.
        RoomState room = coreGameManagers.GetRoomManager().GetRoom(cardEffectParams.selectedRoom);
        return room != null && !room.GetIsPyreRoom();
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        ICoreGameManagers coreGameManagers, ISystemManagers sysManagers) {
        RoomManager roomManager = coreGameManagers.GetRoomManager();
        RoomState room = roomManager.GetRoom(cardEffectParams.selectedRoom);
        if (room != null && !room.GetIsPyreRoom())
            RoomMonsterSlots.SetMonsterSlots(room, roomManager, cardEffectState.GetParamInt());
        yield break;
    }
}

// ---------- unit slots ----------

// Spawning counts the slots of the room it spawns into.

[HarmonyPatch]
internal static class SpawnMonsterSlotsPatch {
    /// <summary>
    /// ApplyEffect is an iterator, so the body that reads the slot count runs in its enumerator's
    /// MoveNext.
    /// </summary>
    private static MethodBase TargetMethod() =>
        AccessTools.EnumeratorMoveNext(AccessTools.Method(typeof(CardEffectSpawnMonster), nameof(CardEffectSpawnMonster.ApplyEffect)));

    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original) {
        // The enumerator keeps the room in a RoomState field whose name starts with <room>. Single
        // throws unless there is exactly one such field.
        FieldInfo roomField = original.DeclaringType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
            .Single(f => f.FieldType == typeof(RoomState) && f.Name.StartsWith("<room>"));
        MethodInfo getCount = AccessTools.Method(typeof(SaveManager), nameof(SaveManager.GetNumSpawnPointsPerFloor));
        MethodInfo slotsForRoom = AccessTools.Method(typeof(RoomMonsterSlots), nameof(RoomMonsterSlots.SlotsForRoom));

        int replaced = 0;
        foreach (CodeInstruction instruction in instructions) {
            yield return instruction;
            // The original call stays and its result is left on the stack. Then this.room is
            // pushed, and SlotsForRoom(global, room) replaces the result.
            if (instruction.Calls(getCount)) {
                yield return new CodeInstruction(OpCodes.Ldarg_0);
                yield return new CodeInstruction(OpCodes.Ldfld, roomField);
                yield return new CodeInstruction(OpCodes.Call, slotsForRoom);
                replaced++;
            }
        }

        // Two call sites are expected; any other count is only logged, and the patch still
        // applies.
        if (replaced != 2) Plugin.Logger.LogWarning($"CardEffectSpawnMonster: expected 2 slot counts to patch, found {replaced}.");
    }
}

// Teleport validation counts the slots of the room involved.

[HarmonyPatch(typeof(TeleportAreaTargetValidator), nameof(TeleportAreaTargetValidator.AddForMultipleMonsterTargets))]
internal static class TeleportSlotsPatch {
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
        MethodInfo getCount = AccessTools.Method(typeof(CombatManager), nameof(CombatManager.NumSpawnPointsPerFloor));
        MethodInfo slotsForRoom = AccessTools.Method(typeof(RoomMonsterSlots), nameof(RoomMonsterSlots.SlotsForRoom));

        foreach (CodeInstruction instruction in instructions) {
            yield return instruction;
            if (instruction.Calls(getCount)) {
                // Argument slot 2 is passed as the room for SlotsForRoom. Every call is wrapped,
                // and the number of wrapped calls is not checked.
                yield return new CodeInstruction(OpCodes.Ldarg_2);
                yield return new CodeInstruction(OpCodes.Call, slotsForRoom);
            }
        }
    }
}
