/*
 * Builds a Unity package folder from parsed NuGet package data. CreateFrom creates the target
 * directory and writes package.json first. Unless only the manifest is requested, it then extracts
 * the assemblies and docs for one selected framework, any Roslyn analyzers and the license file,
 * collecting a UpmFile for each written file or created folder. The dependency resolver chooses
 * the target framework and the listed dependencies, and the factory decides where each assembly or
 * doc lands and what kind it is. The collected list goes to the meta file generator in one batch
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Nupkg;
using NupkgToUpm.CommonLogic.Upm;

namespace NupkgToUpm.CommonLogic
{
    public class UpmGenerator
    {
        public readonly string UpmPath;
        public readonly IDependenciesResolver DependenciesResolver;
        public readonly IMetaFileGenerator MetaFileGenerator;
        public readonly IUpmAssemblyAndDocFileFactory AssemblyFileFactory;

        public UpmGenerator(
            string upmPath, 
            IDependenciesResolver dependenciesResolver, 
            IMetaFileGenerator metaFileGenerator,
            IUpmAssemblyAndDocFileFactory assemblyFileFactory)
        {
            UpmPath = upmPath;
            DependenciesResolver = dependenciesResolver ?? throw new ArgumentNullException(nameof(dependenciesResolver));
            MetaFileGenerator = metaFileGenerator ?? throw new ArgumentNullException(nameof(metaFileGenerator));
            AssemblyFileFactory = assemblyFileFactory ?? throw new ArgumentNullException(nameof(assemblyFileFactory));
        }

        public void CreateFrom(NupkgData nupkgData, NugetToUpmOptions nugetToUpmOptions)
        {
            var files = ImmutableArray.CreateBuilder<UpmFile>();
            // The folder must exist before package.json is written into it.
            Directory.CreateDirectory(UpmPath);

            files.Add(CreateUpmPackageJsonFromNupkgData(nupkgData, nugetToUpmOptions));

            if (!nugetToUpmOptions.PackageJsonOnly)
            {
                // ExtractAssemblies and ExtractAnalyzers are lazy iterators, so AddRange
                // enumerates them here and the files are written at this point and in this order.
                files.AddRange(ExtractAssemblies(nupkgData));
                files.AddRange(ExtractAnalyzers(nupkgData));
                
                if (nupkgData.LicenseFile != null)
                    files.Add(new UpmDefaultAsset(nupkgData.LicenseFile.ExtractTo(UpmPath)));
            }

            MetaFileGenerator.Generate(new MetafilesGenerationContext(files.ToImmutableArray()));
        }

        private IEnumerable<UpmFile> ExtractAssemblies(NupkgData nupkgData)
        {
            // The resolver picks one framework from the package's dependency groups. Null means
            // none fits, and then no assemblies or docs are extracted.
            var targetFramework = DependenciesResolver.SelectTargetFramework(nupkgData.Dependencies);

            if (targetFramework == null)
            {
                yield break;
            }

            // The flag is set only when the package has netstandard2.1 DLLs, and it is handed to
            // the factory with every file.
            var options = new UpmAssemblyFileGenerationOptions
            {
                SeparateFolderForTargets = nupkgData.DllFiles.ContainsKey(TargetFramework.NetStandard21)
            };

            // Example: if netstandard2.0 is selected and netstandard2.1 DLLs exist, the
            // netstandard2.1 files are emitted first and the netstandard2.0 ones after them. If
            // netstandard2.1 is itself the selection, it is emitted once only.
            if (options.SeparateFolderForTargets && targetFramework != TargetFramework.NetStandard21)
            {
                foreach (var upmFile in ExtractAssembliesForTargetFramework(TargetFramework.NetStandard21, nupkgData,  options))
                {
                    yield return upmFile;
                }
            }

            foreach (var upmFile in ExtractAssembliesForTargetFramework(targetFramework.Value, nupkgData, options))
            {
                yield return upmFile;
            }
        }

        private IEnumerable<UpmFile> ExtractAssembliesForTargetFramework(
            TargetFramework targetFramework,
            NupkgData nupkgData,
            UpmAssemblyFileGenerationOptions options)
        {

            // A framework with no DLLs, or no docs, is skipped for that kind. Each source file may
            // yield several UpmFiles from the factory.
            if (nupkgData.DllFiles.TryGetValue(targetFramework, out var nupkgDlls))
            {
                foreach (var nupkgDll in nupkgDlls)
                {
                    foreach (var upmFile in AssemblyFileFactory.CreateFile(targetFramework, nupkgDll, options))
                    {
                        yield return upmFile;
                    }
                }
            }

            if (nupkgData.DocFiles.TryGetValue(targetFramework, out var nupkgDocs))
            {
                foreach (var nupkgDoc in nupkgDocs)
                {
                    foreach (var upmFile in AssemblyFileFactory.CreateFile(targetFramework, nupkgDoc, options))
                    {
                        yield return upmFile;
                    }
                }
            }
        }
        

        private IEnumerable<UpmFile> ExtractAnalyzers(NupkgData nupkgData)
        {
            // With no analyzers, neither the Editor folder nor the RoslynAnalyzers folder is
            // created.
            if (!nupkgData.Analyzers.Any())
                yield break;
            
            var editorPath = Path.Combine(UpmPath, "Editor");

            // The Editor folder is reported as an asset only when this call creates it. A folder
            // that already exists is not added again.
            if (!Directory.Exists(editorPath))
            {
                Directory.CreateDirectory(editorPath);
                yield return new UpmDirectoryAsset(editorPath);
            }
            
            var analyzersTargetFolder = Path.Combine(editorPath, "RoslynAnalyzers");
            
            // CreateDirectory does nothing if the folder already exists, but the folder is still
            // yielded as an asset.
            Directory.CreateDirectory(analyzersTargetFolder);
            yield return new UpmDirectoryAsset(analyzersTargetFolder);
            
            foreach (var analyzer in nupkgData.Analyzers)
            {
                var extractedAnalyzerFile = analyzer.ExtractTo(analyzersTargetFolder);
                yield return new UpmAnalyzerFile(extractedAnalyzerFile);
            }

        }

        private UpmFile CreateUpmPackageJsonFromNupkgData(NupkgData nupkgData, NugetToUpmOptions nugetToUpmOptions)
        {
            // The manifest is assembled as text, one field per line. Each field line ends with a
            // comma because the dependencies block is always written last, without one.
            var contentBuilder = new StringBuilder();
            
            contentBuilder.AppendLine("{");
            // Option values override package values. The id is lower-cased by NupkgIdToUpmId.
            contentBuilder.AppendLine("  \"name\": \"" + NupkgIdToUpmId(nugetToUpmOptions.Id ?? nupkgData.Id) + "\",");
            // The display name falls back from the option title to the package title, and to the
            // package id when the title is null or empty.
            contentBuilder.AppendLine("  \"displayName\": \"" + EscapeJson(nugetToUpmOptions.Title ?? (string.IsNullOrEmpty(nupkgData.Title) ?  nupkgData.Id : nupkgData.Title)  )  + "\",");
            contentBuilder.AppendLine("  \"version\": \"" + (nugetToUpmOptions.Version ?? nupkgData.Version) + "\",");
            // The same minimum Unity version is written for every generated package.
            contentBuilder.AppendLine("  \"unity\": \"2018.1\",");
            
            AddDescription(nupkgData, nugetToUpmOptions, contentBuilder);
            AddAuthor(nupkgData, contentBuilder);
            AddKeywords(nupkgData, contentBuilder);
            AddDependencies(nupkgData, contentBuilder);

            contentBuilder.AppendLine("}");

            string packageJsonPath = Path.Combine(UpmPath, "package.json");
            File.WriteAllText(packageJsonPath, contentBuilder.ToString());

            return new UpmDefaultAsset(packageJsonPath);
        }

        private void AddAuthor(NupkgData nupkgData, StringBuilder contentBuilder)
        {
            if (!string.IsNullOrEmpty(nupkgData.Authors))
            {
                // Appends explicit \n rather than using AppendLine, and ends with a comma because
                // the dependencies block always follows.
                contentBuilder.Append("  \"author\": {\n" +
                                     $"    \"name\": \"{EscapeJson(nupkgData.Authors)}\"\n" +
                                     "  },\n");
            }
        }

        private static void AddKeywords(NupkgData nupkgData, StringBuilder contentBuilder)
        {
            if (nupkgData.Tags != null && nupkgData.Tags.Length > 0)
            {
                // Example: tags a and b become  "keywords": [ "a","b" ],
                contentBuilder.AppendLine($"  \"keywords\": [ {string.Join(",", nupkgData.Tags.Select(str => $"\"{EscapeJson(str)}\""))} ],");
            }
        }

        private void AddDependencies(NupkgData nupkgData, StringBuilder contentBuilder)
        {
            contentBuilder.AppendLine("  \"dependencies\": {");

            // Entries are joined with ",\n" so the last one has no trailing comma. With no
            // dependencies, an empty line is written between the braces.
            contentBuilder.AppendLine(string.Join(",\n", DependenciesResolver.SelectDependencies(nupkgData)
                .Select(d => $"    \"{NupkgIdToUpmId(d.Id)}\" : \"{d.Version}\"")));

            contentBuilder.AppendLine("  }");
        }

 

        private static void AddDescription(NupkgData nupkgData, NugetToUpmOptions nugetToUpmOptions, StringBuilder contentBuilder)
        {
            // The option description replaces the package description.
            var description = nugetToUpmOptions.Description ?? nupkgData.Description;


            // += on a null string yields only the appended text, so with this option enabled the
            // description is never null afterwards.
            if (nugetToUpmOptions.CopyReleaseNotesToDescription)
            {
                description += "\n\nRelease Notes:\n" + nupkgData.ReleaseNotes;
            }

            // The field is left out only when both descriptions are null and release notes are not
            // copied.
            if (description == null)
                return;

            description = EscapeJson(description);
            
            contentBuilder.AppendLine("  \"description\": \"" + description + "\",");
        }

        /// <summary>
        /// Example: My.Package becomes my.package.
        /// </summary>
        private static string NupkgIdToUpmId(string id) => id.ToLower();

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added for quotes and newlines are not
        /// doubled again. Carriage returns are dropped, so "\r\n" ends up as \n, and a"b becomes
        /// a\"b.
        /// </summary>
        private static string EscapeJson(string value) =>
            value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "");
    }
}
