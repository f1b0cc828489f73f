/*
 * Places every assembly or doc file under a Runtime subfolder of the configured base location.
 * Each one becomes a UpmRuntimeAssemblyFile that keeps the target framework it was extracted for.
 */
using System.IO;
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.Upm;

namespace NupkgToUpm.CommonLogic.UpmAssemblyFileFactories
{
    public class AllRuntimeUpmAssemblyFileFactory : UpmAssemblyAndDocFileFactoryBase
    {
        private readonly string _baseDllLocation;
        
        protected override string GetBaseDir(NupkgFile nupkgFile)
        {
            return Path.Combine(_baseDllLocation, "Runtime");
        }

        public AllRuntimeUpmAssemblyFileFactory(string baseDllLocation)
        {
            _baseDllLocation = baseDllLocation;
        }

        /// <summary>
        /// Unlike the editor variant, the framework travels with the created file.
        /// </summary>
        protected override UpmFile CreateFile(TargetFramework targetFramework, NupkgFile nupkgFile, string finalPath)
        {
            return new UpmRuntimeAssemblyFile(targetFramework, finalPath);
        }
    }
}
