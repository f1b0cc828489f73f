/*
 * Contract for choosing the framework a package is converted for and its dependencies; null means
 * none fits.
 */
using NupkgToUpm.CommonLogic.Nupkg;

using System.Collections.Generic;

namespace NupkgToUpm.CommonLogic.Interfaces
{
    public interface IDependenciesResolver
    {
        IEnumerable<Dependency> SelectDependencies(NupkgData nupkgData);

        TargetFramework? SelectTargetFramework(Dictionary<TargetFramework, Dependency[]> possibleTargets);
    }
}
