/*
 * Picks one target framework from a package's per-framework dependency lists and returns that
 * framework's dependencies. It prefers the newest .NET Standard version listed and falls back to
 * .NET Framework.
 */
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Nupkg;

using System;
using System.Collections.Generic;

namespace NupkgToUpm.CommonLogic.DependenciesResolvers
{
    public class NetStandard2OrNetFrameworkTargetFrameworkResolver : IDependenciesResolver
    {
        public IEnumerable<Dependency> SelectDependencies(NupkgData nupkgData)
        {
            // Uses this class's own preference order. When no listed framework qualifies, the
            // result is an empty array rather than null.
            var target = SelectTargetFramework(nupkgData.Dependencies);

            return target.HasValue ? nupkgData.Dependencies[target.Value] : Array.Empty<Dependency>();
        }

        /// <summary>
        /// Walks a fixed priority list and returns the first key present: .NET Standard 2.0 down to
        /// 1.0, then .NET Framework 4.8 down to 4.5. For example, keys NetFramework461 and
        /// NetStandard13 give NetStandard13, because any listed .NET Standard entry outranks every
        /// .NET Framework one. Frameworks outside this list, such as NetStandard21, are never
        /// returned, however new they are.
        /// </summary>
        public TargetFramework? SelectTargetFramework(Dictionary<TargetFramework, Dependency[]> possibleTargets)
        {
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard20))
            {
                return TargetFramework.NetStandard20;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard16))
            {
                return TargetFramework.NetStandard16;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard15))
            {
                return TargetFramework.NetStandard15;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard14))
            {
                return TargetFramework.NetStandard14;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard13))
            {
                return TargetFramework.NetStandard13;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard12))
            {
                return TargetFramework.NetStandard12;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard11))
            {
                return TargetFramework.NetStandard11;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetStandard10))
            {
                return TargetFramework.NetStandard10;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework48))
            {
                return TargetFramework.NetFramework48;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework472))
            {
                return TargetFramework.NetFramework472;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework471))
            {
                return TargetFramework.NetFramework471;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework47))
            {
                return TargetFramework.NetFramework47;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework461))
            {
                return TargetFramework.NetFramework461;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework46))
            {
                return TargetFramework.NetFramework46;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework451))
            {
                return TargetFramework.NetFramework451;
            }
            if (possibleTargets.ContainsKey(TargetFramework.NetFramework45))
            {
                return TargetFramework.NetFramework45;
            }

            // Reached on an empty dictionary or on one holding only unlisted frameworks;
            // SelectDependencies then yields no dependencies.
            return null;
        }
    }
}
