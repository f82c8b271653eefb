/*
 * Blanks the override description of the card named Irontongue. Also adds a relic effect that pays
 * interest: it reads its percent from the integer parameter once on initialize and adds that share
 * of current gold when a battle ends.
 */
using HarmonyLib;

namespace MyLittleRebalance;

// Irontongue loses its override description.

/// <summary>
/// Blank out the override description key of the Irontongue card.
/// </summary>
[HarmonyPatch(typeof(CardData), nameof(CardData.GetOverrideDescriptionKey))]
internal static class IrontongueDescriptionPatch {
    private static void Postfix(CardData __instance, ref string __result) {
        // Matches the asset name, so other cards keep their override description key.
        if (__instance.name == "Irontongue")
            // An empty key makes the card fall back to its regular description.
            __result = string.Empty;
    }
}

// Gain a percentage of the current gold at the end of each battle.

public sealed class RelicEffectGainGoldPercentEndOfBattle : RelicEffectBase, ITurnPhaseEndOfBattleRelicEffect, IRelicEffect {
    private int percent;

    public override PropDescriptions CreateEditorInspectorDescriptions() {
        PropDescriptions result = new();
        string goldPropName = RelicEffectFieldNamesHelper.GetFieldName(RelicEffectFieldNames.NUMBER_0);
        result[goldPropName] = new PropDescription("Gold Percent");
        return result;
    }

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData) {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        percent = relicEffectData.GetParamInt();
    }

    public void ApplyEffectEndOfBattle(ScenarioData completedScenario, RelicEffectParams relicEffectParams,
        ICoreGameManagers coreGameManagers) {
        SaveManager saveManager = coreGameManagers.GetSaveManager();
        // Integer division rounds down: 250 gold at 10 percent gives 25, while 9 gold at 10
        // percent gives 0 and nothing is added.
        int gold = saveManager.GetGold() * percent / 100;
        if (gold > 0)
            saveManager.AdjustGold(gold);
    }
}
