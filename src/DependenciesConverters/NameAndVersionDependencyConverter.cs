/*
 * Applies a text file of old-to-new dependency rewrites. A mapped dependency is replaced, a
 * dependency mapped to nothing is filtered out, and anything unmapped passes through.
 * ShouldInclude belongs before Convert, since Convert returns dropped entries unchanged.
 */
using NupkgToUpm.CommonLogic.Attributes;
using NupkgToUpm.CommonLogic.Interfaces;

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NupkgToUpm.CommonLogic.DependenciesConverters
{
    public class NameAndVersionDependencyConverter : IDependencyConverter
    {
        private Dictionary<Dependency, Dependency?> Map { get; }

        public NameAndVersionDependencyConverter(string mappingFileLocation)
        {
            Map = CreateMap(mappingFileLocation);
        }

        public Dependency Convert(Dependency dependency)
        {
            return Map.TryGetValue(dependency, out var dependencyResult) && dependencyResult.HasValue ? dependencyResult.Value : dependency;
        }

        /// <summary>
        /// False only when the dependency is in the map with no replacement.
        /// </summary>
        public bool ShouldInclude(Dependency dependency)
        {
            return !Map.TryGetValue(dependency, out var dependencyResult) || dependencyResult.HasValue;
        }

        private static Dictionary<Dependency, Dependency?> CreateMap(string filename)
        {
            if (!File.Exists(filename))
            {
                return new Dictionary<Dependency, Dependency?>();
            }
            
            // Blank lines are passed over, a line with no new version drops the dependency, and a
            // later line for the same old dependency replaces an earlier one.
            return File.ReadAllLines(filename)
                .Select(l => l.Split(new[] { "=", " ", "->" }, System.StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length > 0)
                .GroupBy(p => CreateDependencyFromString(p[0]) is { } d ? d : throw new System.InvalidOperationException("Row Should contains old version"))
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? CreateDependencyFromString(g.Last()[1]) : null);
        }

        private static Dependency? CreateDependencyFromString(string nameAndVersion)
        {
            nameAndVersion = nameAndVersion.Trim();
            var parts = nameAndVersion.Split(new[] { '@', ':' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                return null;
            }


            return new Dependency(parts[0].Trim().ToLower(), parts[1]);
        }
    }
}
