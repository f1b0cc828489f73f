/*
 * Tests that the assembly factories copy a DLL from a test package into the UPM folder and return
 * each folder they create before the file itself. The runtime factory puts files under Runtime,
 * adding a framework subfolder when SeparateFolderForTargets is set. The editor factory puts files
 * directly under Editor. The configurable factory chooses the side for each path with a predicate.
 */
using System.IO;
using System.Linq;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.Upm;
using NupkgToUpm.CommonLogic.UpmAssemblyFileFactories;

namespace NupkgToUpm.CommonLogic.Tests;

public class AssemblyFileFactoryTests
{
    /// <summary>
    /// Only the first test turns framework subfolders on; the other calls pass default options.
    /// </summary>
    private static readonly UpmAssemblyFileGenerationOptions SeparateFolders = new() { SeparateFolderForTargets = true };

    [Fact]
    public void RuntimeAndEditorFactoriesExtractIntoTheirFolders()
    {
        using var dir = new TempDir();
        using var data = NupkgData.FromFile(TestPackage.Write(dir));
        // The DLL under test is the only one NupkgData lists for netstandard2.0.
        var dll = data.DllFiles[TargetFramework.NetStandard20][0];
        var runtime = Path.Combine(dir["upm"], "Runtime");
        var editor = Path.Combine(dir["upm"], "Editor");

        // Order matters: Runtime, then Runtime/netstandard2.0, then the DLL. Records compare by
        // value, so kind, path and framework must all match.
        Assert.Equal(new UpmFile[]
        {
            new UpmDirectoryAsset(runtime),
            new UpmDirectoryAsset(Path.Combine(runtime, "netstandard2.0")),
            new UpmRuntimeAssemblyFile(TargetFramework.NetStandard20, Path.Combine(runtime, "netstandard2.0", "Sample.Lib.dll")),
        }, new AllRuntimeUpmAssemblyFileFactory(dir["upm"]).CreateFile(TargetFramework.NetStandard20, dll, SeparateFolders));
        // With default options the editor factory adds no framework folder, even though a
        // framework is passed in.
        Assert.Equal(new UpmFile[]
        {
            new UpmDirectoryAsset(editor),
            new UpmEditorAssemblyFile(Path.Combine(editor, "Sample.Lib.dll")),
        }, new AllEditorUpmAssemblyFileFactory(dir["upm"]).CreateFile(TargetFramework.NetStandard20, dll, default));
        // CreateFile also writes the DLL to disk, not just the path it reports.
        Assert.True(File.Exists(Path.Combine(editor, "Sample.Lib.dll")));
    }

    [Fact]
    public void ConfigurableFactorySplitsEditorAssembliesFromRuntimeOnes()
    {
        using var dir = new TempDir();
        using var data = NupkgData.FromFile(TestPackage.Write(dir, TestPackage.Nuspec,
            "lib/netstandard2.0/Sample.Lib.dll", "lib/netstandard2.0/Sample.Lib.Editor.dll"));
        // Only Sample.Lib.Editor.dll ends in ".Editor.dll"; Sample.Lib.dll fails the predicate and
        // goes to Runtime.
        var factory = new ConfigurableUpmAssemblyFileFactory(dir["upm"], path => path.EndsWith(".Editor.dll"));

        var files = data.DllFiles[TargetFramework.NetStandard20]
            .SelectMany(f => factory.CreateFile(TargetFramework.NetStandard20, f, default)).ToArray();

        // Each file brings its own folder entry just before it, and default options add no
        // netstandard2.0 subfolder.
        Assert.Equal(new UpmFile[]
        {
            new UpmDirectoryAsset(Path.Combine(dir["upm"], "Runtime")),
            new UpmRuntimeAssemblyFile(TargetFramework.NetStandard20, Path.Combine(dir["upm"], "Runtime", "Sample.Lib.dll")),
            new UpmDirectoryAsset(Path.Combine(dir["upm"], "Editor")),
            new UpmEditorAssemblyFile(Path.Combine(dir["upm"], "Editor", "Sample.Lib.Editor.dll")),
        }, files);
    }
}
