/*
 * Splits package files between Editor and Runtime with a predicate supplied by the caller, applied
 * to the file's path inside the package. Paths that match go under Editor as
 * UpmEditorAssemblyFile. All others go under Runtime as UpmRuntimeAssemblyFile, together with
 * their target framework.
 */
using System;
using System.IO;
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.Upm;

namespace NupkgToUpm.CommonLogic.UpmAssemblyFileFactories
{
    public class ConfigurableUpmAssemblyFileFactory : UpmAssemblyAndDocFileFactoryBase
    {
        private readonly string _baseDllLocation;
        /// <summary>
        /// Called in GetBaseDir and again in CreateFile for the same path, so it must return the
        /// same answer both times, or a file's folder and its kind will disagree.
        /// </summary>
        private readonly Func<string, bool> _isEditorAssembly;
        
        public ConfigurableUpmAssemblyFileFactory(
            string baseDllLocation, 
            Func<string, bool> isEditorAssembly)
        {
            _baseDllLocation = baseDllLocation;
            _isEditorAssembly = isEditorAssembly;
        }

        protected override string GetBaseDir(NupkgFile nupkgFile)
        {
            return _isEditorAssembly(nupkgFile.Path) ? 
                Path.Combine(_baseDllLocation, "Editor") : 
                Path.Combine(_baseDllLocation, "Runtime");
        }

        protected override UpmFile CreateFile(
            TargetFramework targetFramework, 
            NupkgFile nupkgFile, 
            string finalPath)
        {
            return _isEditorAssembly(nupkgFile.Path) ? 
                new UpmEditorAssemblyFile(finalPath) : 
                new UpmRuntimeAssemblyFile(targetFramework, finalPath);
        }
    }
}
