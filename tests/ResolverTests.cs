/*
 * Tests how a framework and its dependencies are chosen. The plain resolver ranks .NET Standard
 * builds above .NET Framework ones, newest first, and offers nothing for netstandard2.1 or
 * Unknown. DependenciesNamesConvertResolver keeps that choice of framework and rewrites or drops
 * the chosen dependencies according to a mapping file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NupkgToUpm.CommonLogic.DependenciesConverters;
using NupkgToUpm.CommonLogic.DependenciesResolvers;
using NupkgToUpm.CommonLogic.Nupkg;

namespace NupkgToUpm.CommonLogic.Tests;

public class ResolverTests
{
    /// <summary>
    /// Only the keys matter for the choice, so each framework gets an empty dependency array.
    /// </summary>
    private static Dictionary<TargetFramework, Dependency[]> Targets(params TargetFramework[] frameworks) =>
        frameworks.ToDictionary(f => f, _ => Array.Empty<Dependency>());

    [Fact]
    public void ChoosesTheNewestNetStandardThenTheNewestNetFramework()
    {
        var resolver = new NetStandard2OrNetFrameworkTargetFrameworkResolver();

        // NetStandard16 wins over both NetStandard13 and NetFramework48.
        Assert.Equal(TargetFramework.NetStandard16, resolver.SelectTargetFramework(
            Targets(TargetFramework.NetFramework48, TargetFramework.NetStandard13, TargetFramework.NetStandard16)));
        Assert.Equal(TargetFramework.NetFramework472, resolver.SelectTargetFramework(
            Targets(TargetFramework.NetFramework45, TargetFramework.NetFramework472)));
        // Neither netstandard2.1 nor Unknown can be chosen, so the result is null.
        Assert.Null(resolver.SelectTargetFramework(Targets(TargetFramework.NetStandard21, TargetFramework.Unknown)));
    }

    [Fact]
    public void SelectsTheDependenciesOfTheChosenFramework()
    {
        using var dir = new TempDir();
        using var data = NupkgData.FromFile(TestPackage.Write(dir));
        var resolver = new NetStandard2OrNetFrameworkTargetFrameworkResolver();

        Assert.Equal(data.Dependencies[TargetFramework.NetStandard20], resolver.SelectDependencies(data));
        // The with expression copies the data with only a netstandard2.1 group; no framework fits,
        // and the result is empty rather than an exception.
        Assert.Empty(resolver.SelectDependencies(data with { Dependencies = Targets(TargetFramework.NetStandard21) }));
    }

    [Fact]
    public void MappingFileRenamesAndDropsDependencies()
    {
        using var dir = new TempDir();
        using var data = NupkgData.FromFile(TestPackage.Write(dir));
        // The mapping lines test several rules. The later of two lines for the same key wins,
        // blank lines are skipped, and ids match regardless of case. A target of "builtin" drops
        // the dependency, and so does an empty target after "->".
        File.WriteAllLines(dir["map.txt"], new[]
        {
            "Newtonsoft.Json@13.0.1 -> replaced@1.0.0",
            "",
            "Newtonsoft.Json@13.0.1 -> com.unity.nuget.newtonsoft-json@3.2.1",
            "system.memory@4.5.4 -> builtin",
            "system.valuetuple@4.5.0 ->",
        });
        var converter = new NameAndVersionDependencyConverter(dir["map.txt"]);
        var resolver = new DependenciesNamesConvertResolver(new NetStandard2OrNetFrameworkTargetFrameworkResolver(),
            converter);

        // Newtonsoft.Json is renamed, and System.Memory disappears through "builtin".
        Assert.Equal(new[] { new Dependency("com.unity.nuget.newtonsoft-json", "3.2.1") }, resolver.SelectDependencies(data));
        // The mapping leaves the framework choice alone.
        Assert.Equal(TargetFramework.NetStandard20, resolver.SelectTargetFramework(data.Dependencies));
        Assert.False(converter.ShouldInclude(new Dependency("system.valuetuple", "4.5.0")));
    }
}
