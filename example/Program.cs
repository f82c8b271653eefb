// Starts the plug-in the way the host does: BepInEx creates the Plugin and calls Awake (its log
// lines go to the console), then Trainworks Reloaded loads its data. Prints one term from json/.
using System;
using MyLittleRebalance;
using ShinyShoe.Loc;
using TrainworksReloaded.Base.Localization;

new Plugin().Awake();
new CustomLocalizationTermRegistry().LoadData();
Console.WriteLine($"CardTraitLesserMagicPower_CardText: {"CardTraitLesserMagicPower_CardText".Localize()}");
