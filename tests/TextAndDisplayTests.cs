/*
 * Tests text and display changes: the Lesser Magic Power trait's texts and tooltip, Irontongue's
 * dropped override description, the pierce status tooltip text, the fixed attack status shown with
 * its stack count and icon, and a trait that pierces defenses only on enemy units. Localization
 * tests seed or clear LocalizationExtensions.EnglishTerms, a static dictionary shared by all
 * tests, then call LoadData to merge the plug-in's localization_terms into it.
 */
using S3.GameData;
using ShinyShoe.Loc;
using TrainworksReloaded.Base.Localization;
using UnityEngine;
using Xunit;

namespace MyLittleRebalance.Tests;

public class TextAndDisplayTests {
    public TextAndDisplayTests() => Host.Start();

    [Fact]
    public void LesserMagicPowerDoublesAndBorrowsTheGamesTexts() {
        // The trait borrows these game terms, so the test supplies them before LoadData.
        LocalizationExtensions.EnglishTerms["CardTraitStrongMagicPower_TooltipText"] = "Magic Power is multiplied by {0}.";
        LocalizationExtensions.EnglishTerms["CardTraitMagicPower_TooltipTitle"] = "Magic Power";
        LocalizationExtensions.EnglishTerms["CardTraitMagicPower_TooltipText"] = "Spells deal more damage.";
        new CustomLocalizationTermRegistry().LoadData();
        CardTraitLesserMagicPower trait = new();
        TooltipContainer tooltips = new();

        trait.CreateAdditionalTooltips(tooltips);

        Assert.Equal(2, trait.GetMagicPowerMultiplier());
        Assert.Equal("Lesser Magic Power", trait.GetCardText());
        Assert.Equal("Lesser Magic Power", trait.GetCardTooltipTitle());
        // The {0} placeholder of the game's text is filled with the multiplier 2.
        Assert.Equal("Magic Power is multiplied by 2.", trait.GetCardTooltipText());
        TooltipUI tooltip = Assert.Single(tooltips.tooltips);
        Assert.Equal(("CardTraitMagicPower", TooltipDesigner.TooltipDesignType.Attention, "Magic Power", "Spells deal more damage."),
            (tooltip.tooltipId, tooltip.designType, tooltip.title, tooltip.text));
    }

    [Fact]
    public void OnlyIrontongueLosesItsOverrideDescription() {
        // Irontongue's override key becomes empty, while other cards keep theirs.
        Assert.Equal("", new CardData { name = "Irontongue", overrideDescriptionKey = "Irontongue_Override" }.GetOverrideDescriptionKey());
        Assert.Equal("Torch_Override", new CardData { name = "Torch", overrideDescriptionKey = "Torch_Override" }.GetOverrideDescriptionKey());
    }

    [Fact]
    public void LoadDataGivesPierceItsCardTooltipText() {
        const string key = "StatusEffect_conductor_pierce_CardTooltipText";
        // Removing the key first shows that LoadData supplies the text, not an earlier test.
        LocalizationExtensions.EnglishTerms.Remove(key);

        new CustomLocalizationTermRegistry().LoadData();

        Assert.Equal("Attacks also hit one unit behind the attacked unit per stack.", key.Localize());
    }

    [Fact]
    public void FixedAttackIsShownWithStackCountAndIcon() {
        Sprite icon = new();
        StatusEffectData fixedAttack = new("fixedattack", true, false), armor = new("armor", false, true);
        StatusEffectManager manager = new(new StatusEffectsDisplayData(icon), fixedAttack, armor);

        // After Start, fixedattack is visible, shows its stack count and takes the display data's
        // icon, while armor gets no icon.
        manager.Start();

        Assert.False(fixedAttack.IsHidden());
        Assert.True(fixedAttack.ShowStackCount());
        Assert.Same(icon, fixedAttack.GetIcon());
        Assert.Null(armor.GetIcon());
    }

    [Fact]
    public void TraitPiercesDefensesOfEnemyUnitsOnly() {
        CharacterState hero = new(Team.Type.Heroes), monster = new(Team.Type.Monsters);
        CardState enemyPiercing = new() { traits = { new CardTraitIgnoreArmorEnemies() } }, plain = new(),
            piercing = new() { traits = { new CardTraitIgnoreArmor() } };
        StatusEffectState[] defenses = [new StatusEffectArmorState(), new StatusEffectSpellShieldState(), new StatusEffectDamageShieldState(),
            new StatusEffectDamageReductionState(), new StatusEffectSpellWeaknessState(), new StatusEffectTitanskinState()];
        // TestTrigger returns true when the defense applies to the hit.
        bool Defends(StatusEffectState defense, CharacterState attacked, CardState card) =>
            defense.TestTrigger(new StatusEffectState.InputTriggerParams { attacked = attacked, damageSourceCard = card });

        // The enemy-only trait bypasses all six defenses on heroes but not on monsters; a plain
        // card is defended, and the full piercing trait bypasses them on monsters too.
        Assert.All(defenses, defense => {
            Assert.False(Defends(defense, hero, enemyPiercing));
            Assert.True(Defends(defense, monster, enemyPiercing));
            Assert.True(Defends(defense, hero, plain));
            Assert.False(Defends(defense, monster, piercing));
        });
        Assert.True(TooltipContainer.TraitSupportedInTooltips(nameof(CardTraitIgnoreArmorEnemies)));
        new CustomLocalizationTermRegistry().LoadData();
        Assert.Equal("Pierces enemy defenses", new CardTraitIgnoreArmorEnemies().GetCardText());
    }
}
