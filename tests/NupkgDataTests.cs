/*
 * Tests NupkgData.FromFile on zips built by TestPackage, plus TargetFrameworkHelper.Parse. It
 * covers nuspec metadata, dependency groups keyed by framework with lowercased ids, and files
 * sorted into DLLs, docs, analyzers and license. It also covers the fallback for dependencies
 * without a framework and the error when the id is missing.
 */
using System;
using System.Linq;
using NupkgToUpm.CommonLogic.Nupkg;

namespace NupkgToUpm.CommonLogic.Tests;

public class NupkgDataTests
{
    [Fact]
    public void FromFileReadsMetadataDependenciesAndFiles()
    {
        using var dir = new TempDir();
        using var data = NupkgData.FromFile(TestPackage.Write(dir));

        // Tuple equality checks the four plain fields in one assertion.
        Assert.Equal(("Sample.Lib", "1.2.3", "Sample Library", "Ann, Bob"), (data.Id, data.Version, data.Title, data.Authors));
        // Quotes, the backslash and the line break of the nuspec text come through unchanged.
        Assert.Equal("Says \"hi\"\nfrom C:\\temp", data.Description);
        // The nuspec value " True " has spaces around it and still reads as true.
        Assert.True(data.DevelopmentDependency);
        // "json, parser  fast" is split on the comma and on the double space, and empty pieces are
        // dropped.
        Assert.Equal(new[] { "json", "parser", "fast" }, data.Tags);
        Assert.Equal(new RepositoryInfo("git", "https://example.invalid/sample.git", "abc123"), data.Repository);

        // net6.0 is no framework the library converts for, so its group is dropped.
        Assert.Equal(new[] { TargetFramework.NetStandard20, TargetFramework.NetFramework461 }, data.Dependencies.Keys.OrderBy(k => k));
        // Ids are lowercased, versions are kept, and the nuspec order stays.
        Assert.Equal(new[] { new Dependency("newtonsoft.json", "13.0.1"), new Dependency("system.memory", "4.5.4") },
            data.Dependencies[TargetFramework.NetStandard20]);

        Assert.Equal(new[] { "lib/netstandard2.0/Sample.Lib.dll" }, data.DllFiles[TargetFramework.NetStandard20].Select(f => f.Path));
        Assert.Equal(new[] { "lib/net461/Sample.Lib.dll" }, data.DllFiles[TargetFramework.NetFramework461].Select(f => f.Path));
        // The net6.0 DLL is kept under Unknown, while the net6.0 dependency group is dropped.
        Assert.Equal(new[] { "lib/net6.0/Sample.Lib.dll" }, data.DllFiles[TargetFramework.Unknown].Select(f => f.Path));
        Assert.Equal(NupkgFileType.XmlDocumentation, Assert.Single(data.DocFiles[TargetFramework.NetStandard20]).FileType);
        // Only the C# analyzer appears here; the one under dotnet/vb is left out.
        Assert.Equal("analyzers/dotnet/cs/Sample.Analyzer.dll", Assert.Single(data.Analyzers).Path);
        Assert.Equal(("LICENSE.txt", NupkgFileType.License), (data.LicenseFile.Path, data.LicenseFile.FileType));
    }

    /// <summary>
    /// In the first case a flat list without groups serves every framework. In the second, an
    /// untargeted group serves frameworks that have no group of their own, and net461's empty group
    /// gives 0.
    /// </summary>
    [Theory]
    [InlineData("<dependency id=\"A\" version=\"1.0.0\" />", 1)]
    [InlineData("<group><dependency id=\"A\" version=\"1.0.0\" /></group><group targetFramework=\"net461\" />", 0)]
    public void DependenciesWithNoFrameworkServeEveryFrameworkWithoutAGroup(string dependencies, int net461Count)
    {
        using var dir = new TempDir();
        var nuspec = $"<package><metadata><id>P</id><version>1.0.0</version><dependencies>{dependencies}</dependencies></metadata></package>";
        using var data = NupkgData.FromFile(TestPackage.Write(dir, nuspec, "LICENSE.txt"));

        Assert.Equal(new[] { new Dependency("a", "1.0.0") }, data.Dependencies[TargetFramework.NetStandard20]);
        Assert.Equal(net461Count, data.Dependencies[TargetFramework.NetFramework461].Length);
        // Unknown never receives the fallback dependencies.
        Assert.False(data.Dependencies.ContainsKey(TargetFramework.Unknown));
    }

    [Fact]
    public void FromFileRejectsANuspecWithoutId()
    {
        using var dir = new TempDir();
        // Passing LICENSE.txt keeps the default entries out of this zip.
        var path = TestPackage.Write(dir, "<package><metadata><version>1.0.0</version></metadata></package>", "LICENSE.txt");

        var error = Assert.Throws<InvalidOperationException>(() => NupkgData.FromFile(path));
        Assert.Equal("Can't get package id!", error.Message);
    }

    /// <summary>
    /// Group names ignore case, "net45" is found through the folder names, and "net6.0" maps to
    /// Unknown.
    /// </summary>
    [Theory]
    [InlineData(".netframework4.6.1", TargetFramework.NetFramework461)]
    [InlineData("net45", TargetFramework.NetFramework45)]
    [InlineData("net6.0", TargetFramework.Unknown)]
    public void DependencyGroupFrameworksParse(string name, TargetFramework expected)
    {
        Assert.Equal(expected, TargetFrameworkHelper.Parse(name));
    }
}
