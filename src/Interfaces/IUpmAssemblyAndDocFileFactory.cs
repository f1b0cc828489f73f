/*
 * Contract for placing one package file into the UPM folder for a framework, returning every
 * folder and file entry it creates.
 */
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.Upm;

using System.Collections.Generic;

namespace NupkgToUpm.CommonLogic.Interfaces
{
    public interface IUpmAssemblyAndDocFileFactory
    {
        IEnumerable<UpmFile> CreateFile(
            TargetFramework targetFramework,
            NupkgFile nupkgFile,
            UpmAssemblyFileGenerationOptions options);
    }
}
