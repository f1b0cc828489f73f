/*
 * Dependency converter that hands each conversion to a caller-supplied function and filters
 * nothing out.
 */
using NupkgToUpm.CommonLogic.Interfaces;

using System;

namespace NupkgToUpm.CommonLogic.DependenciesConverters
{
    public class FuncDependencyConverter : IDependencyConverter
    {
        public Func<Dependency, Dependency> Func;


        public FuncDependencyConverter(Func<Dependency, Dependency> func)
        {
            Func = func;
        }

        public Dependency Convert(Dependency dependency)
        {
            return Func.Invoke(dependency);
        }

        /// <summary>
        /// Always true, so only the function decides what a wrapping resolver receives.
        /// </summary>
        public bool ShouldInclude(Dependency dependency)
        {
            return true;
        }
    }
}
