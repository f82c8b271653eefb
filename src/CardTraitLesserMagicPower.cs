/*
 * Card trait that reports a Magic Power multiplier of two and hides itself from the editor
 * inspector. It supplies localized card text and a tooltip built from the Strong Magic Power
 * template, and adds a Magic Power tooltip.
 */
using ShinyShoe.Loc;
using TrainworksReloaded.Base.Localization;

namespace MyLittleRebalance;

/// <summary>
/// Lesser Magic Power: multiplies Magic Power by two, and reuses the
/// Strong Magic Power tooltip text with that multiplier.
/// </summary>
public sealed class CardTraitLesserMagicPower : CardTraitState
{
    /// <summary>
    /// Shared by GetMagicPowerMultiplier and the tooltip text, so one change updates both.
    /// </summary>
    private const int MagicPowerMultiplier = 2;

    public override PropDescriptions CreateEditorInspectorDescriptions() => PropDescriptions.DisplayNone;

    public override int GetMagicPowerMultiplier() => MagicPowerMultiplier;

    public override string GetCardText() => LocalizeTraitKey("CardTraitLesserMagicPower_CardText");

    public override string GetCardTooltipTitle() => LocalizeTraitKey("CardTraitLesserMagicPower_TooltipTitle");

    /// <summary>
    /// The template's placeholder is filled with MagicPowerMultiplier, so it reads 2.
    /// </summary>
    public override string GetCardTooltipText() => string.Format(LocalizationExtensions.Localize("CardTraitStrongMagicPower_TooltipText"), MagicPowerMultiplier);

    public override void CreateAdditionalTooltips(TooltipContainer tooltipContainer)
    {
        // When InstantiateTooltip returns null, ?. skips Set and no extra tooltip gets text.
        tooltipContainer.InstantiateTooltip("CardTraitMagicPower", TooltipDesigner.TooltipDesignType.Attention)?
            .Set(LocalizeTraitKey("CardTraitMagicPower_TooltipTitle"), LocalizationExtensions.Localize("CardTraitMagicPower_TooltipText"));
    }
}
