using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Microsoft.Extensions.Configuration;
using TrainworksReloaded.Core;
using TrainworksReloaded.Core.Extensions;

namespace MyLittleRebalance;

/// <summary>
/// Loader plugin: registers the mod's JSON content with TrainworksReloaded
/// and applies the Harmony patches.
/// </summary>
[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInDependency("TrainworksReloaded.Plugin", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("Conductor", BepInDependency.DependencyFlags.HardDependency)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Placeholder so logging works before Awake runs; Awake replaces it with the BepInEx-provided
    /// logger.
    /// </summary>
    internal static ManualLogSource Logger = new(MyPluginInfo.PLUGIN_GUID);

    /// <summary>Seconds the Steward's attack waits after its Train Whistle; bound in Awake.</summary>
    public static ConfigEntry<float> TrainWhistleDelay;

    public void Awake()
    {
        Logger = base.Logger;
        TrainWhistleDelay = Config.Bind("Conductor Steward", "TrainWhistleDelay", 0.5f,
            "Seconds the Steward's attack waits after its Train Whistle sounds.");
        // Include every JSON file the mod ships as asset definitions.
        string pluginDirectory = Path.GetDirectoryName(Info.Location);
        // Throws if the json folder is missing. Ordinal sorting keeps the merge order independent
        // of culture and file system enumeration, so later files override earlier ones
        // consistently.
        List<string> assetFiles = Directory.GetFiles(Path.Combine(pluginDirectory, "json"), "*.json", SearchOption.AllDirectories)
            // Relative paths, in a stable ordinal order.
            .Select(path => Path.GetRelativePath(pluginDirectory, path))
            .OrderBy(path => path, StringComparer.Ordinal)
            .ToList();

        // Content is registered before patching, under the plugin GUID as the configuration key.
        Railhead.GetBuilder().Configure(MyPluginInfo.PLUGIN_GUID, configuration =>
        {
            // Paths are relative to the plugin directory.
            configuration.AddMergedJsonFile(assetFiles);
        });
        // PatchAll picks up every HarmonyPatch class in this assembly; a class needs no explicit
        // registration.
        new Harmony(MyPluginInfo.PLUGIN_GUID).PatchAll();
        Logger.LogInfo($"Plugin {MyPluginInfo.PLUGIN_GUID} is loaded!");
    }
}

/// <summary>Identifiers for the <see cref="Plugin">plugin</see>.</summary>
public static class MyPluginInfo
{
    /// <summary>
    /// Used as both the Harmony ID and the Railhead key, so changing it changes which patches and
    /// content belong together.
    /// </summary>
    public const string PLUGIN_GUID = "ValviVio.MyLittleRebalance";
    public const string PLUGIN_NAME = "MyLittleRebalance";
    public const string PLUGIN_VERSION = "0.2.0";
}
