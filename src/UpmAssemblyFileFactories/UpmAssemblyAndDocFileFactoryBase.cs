/*
 * Builds the destination folders for a package's file, creating any that are missing, then
 * extracts the package into the deepest folder and wraps the result as an asset. Subclasses supply
 * the base folder and the final asset type. Because the results are iterators, nothing is created
 * or extracted until the caller enumerates them. Newly created folder assets come out before the
 * file asset.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.Upm;

namespace NupkgToUpm.CommonLogic.UpmAssemblyFileFactories;

public abstract class UpmAssemblyAndDocFileFactoryBase : IUpmAssemblyAndDocFileFactory
{
    protected abstract string GetBaseDir(NupkgFile nupkgFile);

    protected abstract UpmFile CreateFile(
        TargetFramework targetFramework,
        NupkgFile nupkgFile,
        string finalPath
    );

    protected IEnumerable<UpmFile> ExtractFile(
        TargetFramework targetFramework,
        NupkgFile nupkgFile,
        bool frameworkSubdir
    )
    {
        var baseDirectories = CreateBaseDirectories(
            targetFramework,
            nupkgFile,
            frameworkSubdir
        );
        // After the loop this holds the last folder yielded. That is the framework subfolder when
        // frameworkSubdir is true, otherwise the base folder. At least one folder is always
        // yielded, so the null initializer never reaches ExtractTo.
        string baseFolder = null!;
        foreach (var folder in baseDirectories)
        {
            baseFolder = folder;
            // Only folders that did not exist beforehand produce a directory asset.
            if (CreateDirIfNeed(folder, out var newDir))
            {
                yield return newDir;
            }
        }
        string finalPath = nupkgFile.ExtractTo(baseFolder);

        yield return CreateFile(targetFramework, nupkgFile, finalPath);
    }

    public IEnumerable<UpmFile> CreateFile(
        TargetFramework targetFramework,
        NupkgFile nupkgFile,
        UpmAssemblyFileGenerationOptions options
    )
    {
        return ExtractFile(
            targetFramework,
            nupkgFile,
            options.SeparateFolderForTargets
        );
    }

    private IEnumerable<string> CreateBaseDirectories(
        TargetFramework targetFramework,
        NupkgFile nupkgFile,
        bool frameworkSubdir
    )
    {
        // The base folder comes first, so it is created before its subfolder. For example, base X
        // yields X, then X joined with the framework's lib folder name.
        yield return GetBaseDir(nupkgFile);
        // if frameworkSubdir is true, add subdirectory with name of framework
        if (frameworkSubdir)
        {
            string frameworkPath = Path.Combine(
                GetBaseDir(nupkgFile),
                targetFramework.ToLibFolder()
            );
            yield return frameworkPath;
        }
    }

    private static bool CreateDirIfNeed(
        string path,
        [NotNullWhen(true)] out UpmDirectoryAsset? upmDirectory
    )
    {
        if (Directory.Exists(path))
        {
            upmDirectory = null;
            return false;
        }
        Directory.CreateDirectory(path);
        upmDirectory = new UpmDirectoryAsset(path);
        return true;
    }
}
