/*
 * Checks the plug-in start that Host ran once: the load message was logged with no warning, the
 * whistle delay setting exists, json/localization.json is the only json file configured under the
 * plug-in's key, and each class marked with HarmonyPatch owns at least one applied prefix, postfix
 * or transpiler.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Microsoft.Extensions.Configuration.Json;
using TrainworksReloaded.Core;
using Xunit;

namespace MyLittleRebalance.Tests;

public class StartTests {
    public StartTests() => Host.Start();

    [Fact]
    public void AwakeConfiguresTheJsonFilesAndAppliesEveryPatch() {
        Assert.Contains($"Plugin {MyPluginInfo.PLUGIN_GUID} is loaded!", Host.AwakeLog);
        Assert.DoesNotContain("Warning", Host.AwakeLog);
        Assert.NotNull(Plugin.TrainWhistleDelay);

        string[] paths = Railhead.GetBuilder().Configurations[MyPluginInfo.PLUGIN_GUID].Sources
            .Cast<JsonConfigurationSource>().Select(source => source.Path).ToArray();
        Assert.Equal([Path.Combine("json", "localization.json")], paths);

        var patchClasses = typeof(Plugin).Assembly.GetTypes().Where(type => type.GetCustomAttributes<HarmonyPatch>().Any());
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers))
            .Where(patch => patch.owner == MyPluginInfo.PLUGIN_GUID)
            .Select(patch => patch.PatchMethod.DeclaringType).ToHashSet();
        // The number of patch classes is fixed at 14, so adding or removing one means changing
        // this count.
        Assert.Equal(14, patchClasses.Count());
        Assert.All(patchClasses, patchClass => Assert.Contains(patchClass, applied));
    }
}
