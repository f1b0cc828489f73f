/*
 * End-to-end tests of UpmGenerator.CreateFrom on the default test package, with no dependency
 * mapping, random GUIDs and the runtime factory. They read package.json back with System.Text.Json
 * and list every file written to check the folder layout, the .meta files and the option
 * overrides.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using NupkgToUpm.CommonLogic.DependenciesResolvers;
using NupkgToUpm.CommonLogic.GuidGenerators;
using NupkgToUpm.CommonLogic.MetaFileGenerators;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.UpmAssemblyFileFactories;

namespace NupkgToUpm.CommonLogic.Tests;

public class UpmGeneratorTests
{
    /// <summary>
    /// Random GUIDs change on every run, so no test compares them.
    /// </summary>
    private static UpmGenerator Generator(string upmPath) => new(upmPath,
        new NetStandard2OrNetFrameworkTargetFrameworkResolver(),
        new DefaultMetaFileGenerator(new RandomGuidGenerator()),
        new AllRuntimeUpmAssemblyFileFactory(upmPath));

    [Fact]
    public void CreateFromWritesTheUpmPackage()
    {
        using var dir = new TempDir();
        using var data = NupkgData.FromFile(TestPackage.Write(dir));
        var upm = dir["upm"];

        // The Version override replaces the package's 1.2.3, and the release notes are appended to
        // the description.
        Generator(upm).CreateFrom(data, new NugetToUpmOptions { Version = "2.0.0", CopyReleaseNotesToDescription = true });

        var json = JsonDocument.Parse(File.ReadAllText(Path.Combine(upm, "package.json"))).RootElement;
        // The name is the package id, lowercased.
        Assert.Equal("sample.lib", json.GetProperty("name").GetString());
        Assert.Equal("Sample Library", json.GetProperty("displayName").GetString());
        Assert.Equal("2.0.0", json.GetProperty("version").GetString());
        // The description is followed by a blank line, a "Release Notes:" line and then the notes.
        Assert.Equal("Says \"hi\"\nfrom C:\\temp\n\nRelease Notes:\nFixed it.", json.GetProperty("description").GetString());
        Assert.Equal("Ann, Bob", json.GetProperty("author").GetProperty("name").GetString());
        Assert.Equal(new[] { "json", "parser", "fast" }, json.GetProperty("keywords").EnumerateArray().Select(k => k.GetString()));
        // These come from the chosen netstandard2.0 group; with no converter, System.Memory stays.
        Assert.Equal(new[] { "newtonsoft.json=13.0.1", "system.memory=4.5.4" },
            json.GetProperty("dependencies").EnumerateObject().Select(p => p.Name + "=" + p.Value.GetString()));

        // Paths are changed to forward slashes and sorted ordinally, so every platform gives the
        // same order. Ordinal order puts uppercase names before "package.json".
        var written = Directory.GetFiles(upm, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(upm, f).Replace('\\', '/')).OrderBy(f => f, System.StringComparer.Ordinal);
        // Neither the net461 nor the net6.0 DLL is written, and the VB analyzer is absent. Every
        // file and folder has its .meta, and the analyzer lands under Editor/RoslynAnalyzers.
        Assert.Equal(new[]
        {
            "Editor.meta", "Editor/RoslynAnalyzers.meta", "Editor/RoslynAnalyzers/Sample.Analyzer.dll",
            "Editor/RoslynAnalyzers/Sample.Analyzer.dll.meta", "LICENSE.txt", "LICENSE.txt.meta",
            "Runtime.meta", "Runtime/netstandard2.0.meta", "Runtime/netstandard2.0/Sample.Lib.dll",
            "Runtime/netstandard2.0/Sample.Lib.dll.meta", "Runtime/netstandard2.0/Sample.Lib.xml",
            "Runtime/netstandard2.0/Sample.Lib.xml.meta", "Runtime/netstandard2.1.meta",
            "Runtime/netstandard2.1/Sample.Lib.dll", "Runtime/netstandard2.1/Sample.Lib.dll.meta",
            "package.json", "package.json.meta",
        }, written);
        // The netstandard2.0 build is chosen over the net461 one, and the netstandard2.1 build
        // stands beside it for newer Unity versions.
        Assert.Equal("lib/netstandard2.0/Sample.Lib.dll", File.ReadAllText(Path.Combine(upm, "Runtime/netstandard2.0/Sample.Lib.dll")));
        // The netstandard2.1 .meta carries UNITY_2021_2_OR_NEWER.
        Assert.Contains("- UNITY_2021_2_OR_NEWER", File.ReadAllText(Path.Combine(upm, "Runtime/netstandard2.1/Sample.Lib.dll.meta")));
    }

    [Fact]
    public void PackageJsonOnlyWritesNoOtherFile()
    {
        using var dir = new TempDir();
        using var data = NupkgData.FromFile(TestPackage.Write(dir));
        var upm = dir["upm"];

        // The Id override "Com.Sample" comes out lowercased as com.sample.
        Generator(upm).CreateFrom(data, new NugetToUpmOptions { PackageJsonOnly = true, Id = "Com.Sample" });

        // Only top-level entries are listed, so this also shows that no Runtime or Editor folder
        // was created.
        Assert.Equal(new[] { "package.json", "package.json.meta" }, Directory.GetFileSystemEntries(upm).Select(Path.GetFileName).Order());
        // The expected text includes a space after the colon, so package.json must be written in
        // that indented form.
        Assert.Contains("\"name\": \"com.sample\"", File.ReadAllText(Path.Combine(upm, "package.json")));
    }
}
