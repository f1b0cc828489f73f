/*
 * Tests .meta generation for each kind of UpmFile and the GUID store behind it. Each .meta is
 * written beside its file as the path plus ".meta". The tests read these files back and look for
 * key lines, sharing one SavedGuidsGenerator so the expected GUID can be requested again.
 */
using System.Collections.Immutable;
using System.IO;
using NupkgToUpm.CommonLogic.GuidGenerators;
using NupkgToUpm.CommonLogic.MetaFileGenerators;
using NupkgToUpm.CommonLogic.Upm;

namespace NupkgToUpm.CommonLogic.Tests;

public class MetaFileGeneratorTests
{
    /// <summary>
    /// Wraps the files in one context, as the generator expects to see them all together.
    /// </summary>
    private static void Generate(SavedGuidsGenerator guids, params UpmFile[] files) =>
        new DefaultMetaFileGenerator(guids).Generate(new MetafilesGenerationContext(files.ToImmutableArray()));

    private static string Meta(TempDir dir, string name) => File.ReadAllText(dir[name + ".meta"]);

    [Fact]
    public void EachKindOfFileGetsItsMeta()
    {
        using var dir = new TempDir();
        var guids = new SavedGuidsGenerator(dir.Path, dir["guids.txt"]);
        // A .meta that already exists; the last assertion expects it left unchanged as "mine".
        File.WriteAllText(dir["kept.txt.meta"], "mine");

        Generate(guids,
            new UpmDirectoryAsset(dir["Runtime"]),
            new UpmRuntimeAssemblyFile(TargetFramework.NetStandard20, dir["Lib.dll"]),
            new UpmRuntimeAssemblyFile(TargetFramework.NetStandard20, dir["System.Memory.dll"]),
            new UpmAnalyzerFile(dir["Analyzer.dll"]),
            new UpmEditorAssemblyFile(dir["Editor.dll"]),
            new UpmDefaultAsset(dir["package.json"]),
            new UpmDefaultAsset(dir["kept.txt"]));

        Assert.Contains("folderAsset: yes", Meta(dir, "Runtime"));
        // The N format gives 32 hex digits without hyphens, followed by a newline. Asking the same
        // instance again must return the GUID it gave the generator.
        Assert.Contains($"guid: {guids.GetGuidForFile(dir["Lib.dll"]):N}\n", Meta(dir, "Lib.dll"));
        Assert.Contains("defineConstraints: []", Meta(dir, "Lib.dll"));
        // System.Memory.dll has the same framework as Lib.dll, yet only it gets the negated
        // constraint; the file name is the only difference.
        Assert.Contains("- !UNITY_2021_2_OR_NEWER", Meta(dir, "System.Memory.dll"));
        Assert.Contains("- RoslynAnalyzer", Meta(dir, "Analyzer.dll"));
        Assert.Contains("Exclude Editor: 0", Meta(dir, "Editor.dll"));
        Assert.Contains("TextScriptImporter:", Meta(dir, "package.json"));
        Assert.Equal("mine", Meta(dir, "kept.txt"));
    }

    [Fact]
    public void ANetStandard21BuildSplitsTheAssembliesByUnityVersion()
    {
        using var dir = new TempDir();

        Generate(new SavedGuidsGenerator(dir.Path, dir["guids.txt"]),
            new UpmRuntimeAssemblyFile(TargetFramework.NetStandard21, dir["Lib21.dll"]),
            new UpmRuntimeAssemblyFile(TargetFramework.NetStandard20, dir["Lib20.dll"]));

        // When both a netstandard2.1 and a netstandard2.0 build exist, their constraints are
        // opposite, so any Unity version loads exactly one of them.
        Assert.Contains("defineConstraints: \n  - UNITY_2021_2_OR_NEWER\n", Meta(dir, "Lib21.dll"));
        Assert.Contains("defineConstraints: \n  - !UNITY_2021_2_OR_NEWER\n", Meta(dir, "Lib20.dll"));
    }

    [Fact]
    public void SavedGuidsStayTheSameForANewInstance()
    {
        using var dir = new TempDir();
        // SaveAllGuidToFile writes guids.txt, and the second instance loads it, so the same paths
        // get the same GUIDs.
        var first = new SavedGuidsGenerator(dir.Path, dir["guids.txt"]);
        var json = first.GetGuidForFile(dir["package.json"]);
        var dll = first.GetGuidForFile(Path.Combine(dir.Path, "Runtime", "Lib.dll"));
        first.SaveAllGuidToFile();

        var second = new SavedGuidsGenerator(dir.Path, dir["guids.txt"]);

        Assert.Equal(json, second.GetGuidForFile(dir["package.json"]));
        Assert.Equal(dll, second.GetGuidForFile(Path.Combine(dir.Path, "Runtime", "Lib.dll")));
        // Different paths still get different GUIDs.
        Assert.NotEqual(json, dll);
    }
}
