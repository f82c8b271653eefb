/*
 * Plain stand-in for BepInEx, the mod loader that hosts the plug-in: the plug-in base class with
 * its Logger, Info and Config, the plug-in attributes, a config file that binds entries, and a log
 * source that writes its lines to the console.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string dependencyGuid, BepInDependency.DependencyFlags flags) : Attribute {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; } = dependencyGuid;
        public DependencyFlags Flags { get; } = flags;
    }

    public sealed class PluginInfo {
        /// <summary>The plug-in's own dll.</summary>
        public string Location { get; init; }
    }

    /// <summary>What the loader hands every plug-in it creates.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour {
        protected BaseUnityPlugin() {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; } = new();
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration {
    public sealed class ConfigFile {
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => new() { Value = defaultValue };
    }

    public sealed class ConfigEntry<T> {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource(string sourceName) {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}
