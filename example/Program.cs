// Converts a .nupkg into a UPM package folder with the library's own classes:
//   dotnet run --project example -- <package.nupkg> <outputFolder> [mapping file]
using System;
using System.IO;
using NupkgToUpm.CommonLogic;
using NupkgToUpm.CommonLogic.DependenciesConverters;
using NupkgToUpm.CommonLogic.DependenciesResolvers;
using NupkgToUpm.CommonLogic.GuidGenerators;
using NupkgToUpm.CommonLogic.MetaFileGenerators;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.UpmAssemblyFileFactories;

// Fewer than two arguments prints the usage line and exits with 1; ExampleTests checks this code.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: <package.nupkg> <outputFolder> [mapping file]");
    return 1;
}

var outputFolder = args[1];
// The using declaration keeps the opened package alive until the program returns.
using var data = NupkgData.FromFile(args[0]);
// Storing guids.txt inside the output folder lets a later run into the same folder reuse the GUIDs
// from this run.
var guids = new SavedGuidsGenerator(outputFolder, Path.Combine(outputFolder, "guids.txt"));
// The third argument, a mapping file, is optional.
var generator = new UpmGenerator(
    outputFolder,
    new DependenciesNamesConvertResolver(
        new NetStandard2OrNetFrameworkTargetFrameworkResolver(),
        new NameAndVersionDependencyConverter(args.Length > 2 ? args[2] : "")),
    new DefaultMetaFileGenerator(guids),
    new AllRuntimeUpmAssemblyFileFactory(outputFolder));

generator.CreateFrom(data, new NugetToUpmOptions());
// Saving runs after CreateFrom so that every GUID handed out while the .meta files were written is
// stored.
guids.SaveAllGuidToFile();
return 0;
