/*
 * Places every assembly or doc file under an Editor subfolder of the configured base location and
 * wraps each one as a UpmEditorAssemblyFile. The folder does not depend on the target framework or
 * on which package file it is.
 */
using System.IO;
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.Upm;

namespace NupkgToUpm.CommonLogic.UpmAssemblyFileFactories
{
    public class AllEditorUpmAssemblyFileFactory : UpmAssemblyAndDocFileFactoryBase, IUpmAssemblyAndDocFileFactory
    {
        private readonly string _baseDllLocation;
        
        protected override string GetBaseDir(NupkgFile nupkgFile)
        {
            return Path.Combine(_baseDllLocation, "Editor");
        }

        public AllEditorUpmAssemblyFileFactory(string baseDllLocation)
        {
            _baseDllLocation = baseDllLocation;
        }

        /// <summary>
        /// The target framework is not passed on, so files made here carry no framework
        /// information.
        /// </summary>
        protected override UpmFile CreateFile(TargetFramework targetFramework, NupkgFile nupkgFile, string finalPath)
        {
            return new UpmEditorAssemblyFile(finalPath);
        }
    }
}
