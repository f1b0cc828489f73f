/*
 * Wraps another resolver and runs its chosen dependencies through a converter, while leaving
 * target framework selection to the wrapped resolver.
 */
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Nupkg;

using System;
using System.Collections.Generic;
using System.Linq;

namespace NupkgToUpm.CommonLogic.DependenciesResolvers
{
    public class DependenciesNamesConvertResolver : IDependenciesResolver
    {
        private IDependenciesResolver BaseResolver { get; }
        private IDependencyConverter DependenciesConverter { get; }

        public DependenciesNamesConvertResolver(IDependenciesResolver baseResolver, IDependencyConverter dependencyConverter)
        {
            // Both collaborators are required, so a null throws at construction rather than on
            // first use.
            BaseResolver = baseResolver ?? throw new ArgumentNullException(nameof(baseResolver));
            DependenciesConverter = dependencyConverter ?? throw new ArgumentNullException(nameof(dependencyConverter));
        }

        public IEnumerable<Dependency> SelectDependencies(NupkgData nupkgData)
        {
            // Filtering runs before conversion because Convert returns dropped entries unchanged.
            // Distinct then merges results that several old dependencies were rewritten into,
            // going by Dependency's own equality.
            return BaseResolver.SelectDependencies(nupkgData)
                .Where(DependenciesConverter.ShouldInclude)
                .Select(DependenciesConverter.Convert)
                .Distinct();
        }

        public TargetFramework? SelectTargetFramework(Dictionary<TargetFramework, Dependency[]> possibleTargets)
        {
            return BaseResolver.SelectTargetFramework(possibleTargets);
        }
    }
}
