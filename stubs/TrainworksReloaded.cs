/*
 * Small working replacement for the Trainworks Reloaded framework, with the members the plug-in
 * calls. Railhead keeps one configuration builder per mod key; AddMergedJsonFile adds json files in
 * the given order (later ones override earlier ones), relative to the configuring plug-in's folder,
 * and Microsoft.Extensions.Configuration.Json reads them. CustomLocalizationTermRegistry.LoadData
 * puts the registered terms and every mod's localization_terms into the game's localization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;
using ShinyShoe.Loc;
using TrainworksReloaded.Core;

namespace TrainworksReloaded.Core {
    public static class Railhead {
        private static readonly Builder builder = new();

        public static Builder GetBuilder() => builder;

        public sealed class Builder {
            private readonly Dictionary<string, IConfigurationBuilder> configurations = new();

            public IReadOnlyDictionary<string, IConfigurationBuilder> Configurations => configurations;

            public Builder Configure(string key, Action<IConfigurationBuilder> action) {
                // Relative paths resolve against the folder of the plug-in whose code configures.
                IConfigurationBuilder configuration = new ConfigurationBuilder()
                    .SetBasePath(Path.GetDirectoryName(action.Method.DeclaringType.Assembly.Location));
                action(configuration);
                configurations[key] = configuration;
                return this;
            }
        }
    }
}

namespace TrainworksReloaded.Core.Extensions {
    public static class ConfigurationBuilderExtensions {
        public static IConfigurationBuilder AddMergedJsonFile(this IConfigurationBuilder builder, IEnumerable<string> paths) {
            foreach (string path in paths)
                builder.AddJsonFile(path, optional: false);
            return builder;
        }
    }
}

namespace TrainworksReloaded.Base.Localization {
    public sealed class LocalizationTerm {
        public string Key { get; set; }
        public string English { get; set; }
    }

    public class CustomLocalizationTermRegistry {
        private readonly Dictionary<string, LocalizationTerm> terms = new();

        public void Register(string key, LocalizationTerm term) => terms[key] = term;

        public void LoadData() {
            foreach (IConfigurationBuilder configuration in Railhead.GetBuilder().Configurations.Values)
                foreach (IConfigurationSection term in configuration.Build().GetSection("localization_terms").GetChildren())
                    Register(term["key"], new LocalizationTerm { Key = term["key"], English = term["texts:english"] });
            foreach (LocalizationTerm term in terms.Values)
                LocalizationExtensions.EnglishTerms[term.Key] = term.English;
        }
    }
}
