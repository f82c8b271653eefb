/*
 * Tests the plug-in's event-driven changes: the Steward card's whistle sound and attack delay, a
 * room modifier crediting its owner for a status it adds, end-of-battle gold interest, equipment
 * returning to hand when its hero is removed, max HP following a status's stacks, and a relic that
 * may send a consumed card to the discard pile. Helpers build the game objects, run coroutines
 * through Host.Run and return tuples or flags that the Facts compare against worked numbers.
 * Several cases switch on PreviewMode in the save manager to show that a preview changes nothing.
 */
using System.Collections.Generic;
using HarmonyLib;
using S3.GameData;
using ShinyShoe.Audio;
using Xunit;

namespace MyLittleRebalance.Tests;

public class EventTests {
    /// <summary>
    /// The asset name the whistle and the delay key on; a card named Torch gets neither.
    /// </summary>
    private const string Steward = "RailforgedChampionConductorStewardAbility";
    private readonly CoreGameManagers managers = new();

    public EventTests() => Host.Start();

    // ---------- Steward's whistle once, attack delayed ----------

    private static List<string> CuesPlayed(CardState card) {
        SoundManager sound = new();
        new CardManager(sound).OnCardPlayedVfx(card);
        return sound.playedCues;
    }

    /// <summary>
    /// Attacks a 10 HP hero with paramInt 3 and records each wait; the callback snapshots the
    /// target's HP at the wait, so -1 means no wait happened and 10 means the wait came before the
    /// damage.
    /// </summary>
    private (string waits, int hpAtWait, int hp) Attack(CardState card) {
        CharacterState target = new(Team.Type.Heroes, 10);
        int hpAtWait = -1;
        List<float> waits = Host.Run(new CardEffectAttackWithUnit().ApplyEffect(new CardEffectState { paramInt = 3 },
            new CardEffectParams { playedCard = card, targets = { target } }, managers, null), _ => hpAtWait = target.hp);
        return (string.Join(",", waits), hpAtWait, target.hp);
    }

    [Fact]
    public void StewardsWhistleSoundsOnceAndItsAttackWaits() {
        SoundManager sound = new();
        CoreSoundEffectData whistle = new("Play", "UnitAbility");
        CardState steward = new() { assetName = Steward, soundEffectData = whistle };

        new CardManager(sound).OnCardPlayedVfx(steward);
        Assert.Equal(["Play"], sound.playedCues);
        // A direct PlaySfx of the same cue is still recorded, so only the card-play path sounds
        // the whistle once.
        sound.PlaySfx("Play", whistle);
        Assert.Equal(["Play", "Play"], sound.playedCues);

        // TrainWhistleDelay is a static config entry shared by the process; 0.25 gives one wait of
        // 0.25 before the 3 damage, so the target has 10 HP at the wait and 7 after it.
        Plugin.TrainWhistleDelay.Value = 0.25f;
        Assert.Equal(("0.25", 10, 7), Attack(steward));
    }

    [Fact]
    public void WhistleFallsBackToUnitAbilityAndSparesOtherCardsAndPreviews() {
        // Steward sound data with no Play cue falls back to the UnitAbility cue.
        Assert.Equal(["UnitAbility"], CuesPlayed(new CardState { assetName = Steward, soundEffectData = new("UnitAbility") }));
        Assert.Equal(["Play"], CuesPlayed(new CardState { assetName = "Torch", soundEffectData = new("Play") }));

        // No wait for a card other than the Steward, nor for the Steward in preview mode, yet both
        // still deal 3 damage.
        Assert.Equal(("", -1, 7), Attack(new CardState { assetName = "Torch" }));
        managers.saveManager.PreviewMode = true;
        Assert.Equal(("", -1, 7), Attack(new CardState { assetName = Steward }));
    }

    // ---------- status bonus credits its owner ----------

    private (CharacterState source, bool fromRoomModifier) Trigger(RoomStateAddStatusEffectOnStatusApplied bonus, CharacterState unit, int trackingIdOffset = 0) {
        // Reads the modifier's private tracking id by field name; the offset lets a test send a
        // trigger whose id does not match.
        int trackingId = Traverse.Create(bonus).Field<int>("thisInstTrackingId").Value + trackingIdOffset;
        Host.Run(bonus.ApplyCharacterTriggerModification(CharacterTriggerData.Trigger.StatusEffectApplied, unit,
            new CharacterState.FireTriggersData { paramString = "regen", paramInt = 3, paramInt2 = trackingId }, managers));
        // GetValueOrDefault yields (null, false) when no source was recorded for regen.
        return unit.statusEffectSources.GetValueOrDefault("regen");
    }

    [Fact]
    public void StatusBonusCreditsTheModifiersOwner() {
        CharacterState owner = new(Team.Type.Monsters), unit = new(Team.Type.Monsters);
        RoomStateAddStatusEffectOnStatusApplied bonus = new();
        bonus.OnRoomModifierAttachedToOwner(owner);

        // The unit's regen is credited to the owner and flagged as coming from a room modifier.
        Assert.Equal((owner, true), Trigger(bonus, unit));
        Assert.Equal(3, unit.GetStatusEffectStacks("regen"));
    }

    [Fact]
    public void StatusBonusIgnoresOtherTrackingIdsAndLeavesUnattachedToTheGame() {
        CharacterState owner = new(Team.Type.Monsters), unit = new(Team.Type.Monsters), other = new(Team.Type.Monsters);
        RoomStateAddStatusEffectOnStatusApplied bonus = new();
        bonus.OnRoomModifierAttachedToOwner(owner);

        // An offset of 1000 makes the tracking id foreign, so no regen is added.
        Trigger(bonus, unit, 1000);
        Assert.Equal(0, unit.GetStatusEffectStacks("regen"));

        // A modifier never attached to an owner still grants the 3 stacks but records no source.
        Assert.Equal((null, false), Trigger(new RoomStateAddStatusEffectOnStatusApplied(), other));
        Assert.Equal(3, other.GetStatusEffectStacks("regen"));
    }

    // ---------- gold interest at the end of battle ----------

    [Fact]
    public void GoldInterestRoundsDown() {
        RelicEffectGainGoldPercentEndOfBattle relic = new();
        // paramInt 10 is the interest in percent.
        relic.Initialize(new RelicState(), new RelicData(), new RelicEffectData { paramInt = 10 });
        int After(int gold) {
            managers.saveManager.gold = gold;
            relic.ApplyEffectEndOfBattle(new ScenarioData(), new RelicEffectParams(), managers);
            return managers.saveManager.gold;
        }

        // 250 gains 25 to reach 275; 9 would gain 0.9, which rounds down to 0.
        Assert.Equal(275, After(250));
        Assert.Equal(9, After(9));
    }

    // ---------- equipment returns when an enemy dies ----------

    private CharacterState RemoveHeroCarrying(params CardState[] equipment) {
        CharacterState hero = new(Team.Type.Heroes);
        // The hero needs a room so that removing it can empty that room's characters.
        new RoomState(0, 4).AddCharacter(hero);
        hero.equipment.AddRange(equipment);
        Host.Run(new HeroManager(managers.cardManager, managers.saveManager).RemoveCharacter(hero));
        return hero;
    }

    [Fact]
    public void ReturnToHandEquipmentComesBackWhenItsHeroIsRemoved() {
        CardState returning = new() { traits = { new CardTraitReturnToHandEquipment() } };

        CharacterState hero = RemoveHeroCarrying(returning, new CardState());

        // Only the card with the return trait reaches the hand; the plain card does not.
        Assert.Equal([returning], managers.cardManager.hand);
        Assert.Empty(hero.room.characters);
        Assert.False(hero.allowDestroyedAccess);
    }

    [Fact]
    public void PreviewRemovalReturnsNoEquipment() {
        managers.saveManager.PreviewMode = true;

        RemoveHeroCarrying(new CardState { traits = { new CardTraitReturnToHandEquipment() } });

        Assert.Empty(managers.cardManager.hand);
    }

    // ---------- max HP per status stack ----------

    private (RoomStateSelfMaxHpPerStatusEffectStack modifier, CharacterState owner) MaxHpModifier() {
        CharacterState owner = new(Team.Type.Monsters, 20);
        RoomStateSelfMaxHpPerStatusEffectStack modifier = new();
        // The owner starts at 20 max HP and gains 2 per stack of rage.
        modifier.Initialize(new RoomModifierData { paramInt = 2, paramStatusEffects = [new StatusEffectStackData { statusId = "rage" }] }, managers.saveManager);
        modifier.OnRoomModifierAttachedToOwner(owner);
        return (modifier, owner);
    }

    private int MaxHpAfter(RoomStateSelfMaxHpPerStatusEffectStack modifier, CharacterState owner, CharacterState unit, string statusId, int stacks) {
        // Sets the stacks directly, then fires the stack-change trigger the modifier reacts to.
        unit.statusEffectStacks[statusId] = stacks;
        Host.Run(modifier.ApplyCharacterTriggerModification(CharacterTriggerData.Trigger.StatusEffectStackLevelChanged, unit,
            new CharacterState.FireTriggersData { paramString = statusId }, managers));
        return owner.maxHP;
    }

    [Fact]
    public void MaxHpFollowsTheStatusStacksThroughOneUpgrade() {
        var (modifier, owner) = MaxHpModifier();

        // 20 + 2×3 = 26, then 20 + 2×5 = 30, then 20 + 2×1 = 22: the bonus is recomputed from the
        // base each time and kept in a single card upgrade.
        Assert.Equal(26, MaxHpAfter(modifier, owner, owner, "rage", 3));
        Assert.Equal(30, MaxHpAfter(modifier, owner, owner, "rage", 5));
        Assert.Equal(22, MaxHpAfter(modifier, owner, owner, "rage", 1));
        Assert.Single(owner.GetAppliedCardUpgrades());
    }

    [Fact]
    public void MaxHpIgnoresOtherStatusesAndUnits() {
        var (modifier, owner) = MaxHpModifier();

        // A different status, or rage on another unit, leaves the owner at 20.
        Assert.Equal(20, MaxHpAfter(modifier, owner, owner, "armor", 3));
        Assert.Equal(20, MaxHpAfter(modifier, owner, new CharacterState(Team.Type.Monsters), "rage", 3));
    }

    // ---------- consumed card may return to discard ----------

    private bool Returns(int chance, CardState card, bool inExhaustPile = true) {
        RelicEffectDiscardAfterConsume relic = new();
        // paramInt is the return chance in percent and paramCardType the only card type that may
        // return.
        relic.Initialize(new RelicState(), new RelicData(), new RelicEffectData { paramInt = chance, paramCardType = CardType.Spell });
        if (inExhaustPile)
            managers.cardManager.pileExhaust.Add(card);
        CardPostDiscardRelicEffectParams discarded = new() { cardState = card };
        // TestOnCardDiscarded gates the return; OnCardDiscarded runs only after it passes.
        if (!relic.TestOnCardDiscarded(discarded, managers))
            return false;
        relic.OnCardDiscarded(discarded, managers);
        return true;
    }

    private static CardState Consumed(CardType cardType, params CardTraitState[] traits) {
        // exhausted = true is what marks the card as consumed.
        CardState card = new() { cardType = cardType, traits = { new CardTraitExhaustState { exhausted = true } } };
        card.traits.AddRange(traits);
        return card;
    }

    [Fact]
    public void ConsumedSpellReturnsToTheDiscardPile() {
        CardState spell = Consumed(CardType.Spell);

        Assert.True(Returns(100, spell));

        Assert.Equal([spell], managers.cardManager.pileDiscard);
        Assert.Empty(managers.cardManager.pileExhaust);
        // The card moves from the exhaust pile to the discard pile, and its exhaust state is
        // reset.
        Assert.True(spell.TryGetTraitState(out CardTraitExhaustState exhaust) && !exhaust.IsExhausted());
    }

    [Fact]
    public void ConsumedCardReturnsOnlyByChanceTypeAndTraits() {
        // A chance of 0 never returns and 150 always does; a monster card, an Infusion or
        // Persistent trait, a card missing from the exhaust pile, or an exhaust state that is not
        // exhausted all block the return.
        Assert.False(Returns(0, Consumed(CardType.Spell)));
        Assert.True(Returns(150, Consumed(CardType.Spell)));
        Assert.False(Returns(100, Consumed(CardType.Monster)));
        Assert.False(Returns(100, Consumed(CardType.Spell, new CardTraitInfusion())));
        Assert.False(Returns(100, Consumed(CardType.Spell, new CardTraitPersistent())));
        Assert.False(Returns(100, Consumed(CardType.Spell), inExhaustPile: false));
        Assert.False(Returns(100, new CardState { cardType = CardType.Spell, traits = { new CardTraitExhaustState() } }));
    }
}
