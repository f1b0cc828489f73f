/*
 * Reads a NuGet package archive into one immutable snapshot of its manifest metadata and contents.
 * FromFile opens the zip and finds the first .nuspec entry, then loads it with namespace handling
 * turned off so the unprefixed XPath queries match. Separate static readers pull out the required
 * id and version, the optional fields, the tags, the dependency groups and the repository element.
 * Another pass over the zip entries sorts library, documentation, analyzer and license files with
 * path regexes, and per-framework builders are frozen into immutable dictionaries. The archive
 * stays open inside the record, because the file entries point into it, and Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace NupkgToUpm.CommonLogic.Nupkg
{
    /// <summary>
    ///     Provides access to the data that is stored inside of a NuPkg file.
    /// </summary>
    public record NupkgData
        : IDisposable
    {
        // ReSharper disable StringLiteralTypo
        private static readonly Regex DllPathRegex =
            new Regex("^lib/(.+)/.+\\.dll$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Uses the same folder capture as the DLL pattern but matches .xml files, so the
        /// documentation files are keyed by framework in the same way as the libraries.
        /// </summary>
        private static readonly Regex DocumentationPathRegex =
            new Regex("^lib/(.+)/.+\\.xml$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Matches "analyzers/dotnet/Foo.dll" and "analyzers/dotnet/cs/Foo.dll"; "[^/]+" forbids
        /// any further folder, so "analyzers/dotnet/vb/Foo.dll" is not taken.
        /// </summary>
        private static readonly Regex AnalyzerPathRegex =
            new Regex("^analyzers/dotnet/(cs/)?[^/]+\\.dll$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Applied to the entry's bare file name, so a file in any folder can match; "LICENSE.txt"
        /// and "license.md" match, while a name with no extension such as "LICENSE" does not.
        /// </summary>
        private static readonly Regex LicenseRegex =
            new Regex("^license\\..+$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        // ReSharper restore StringLiteralTypo

        /// <inheritdoc />
        public NupkgData(
            string Id,
            string Version,
            string Title,
            string Authors,
            string Owner,
            string Description,
            string ReleaseNotes,
            bool DevelopmentDependency,
            string[] Tags,
            RepositoryInfo Repository,
            Dictionary<TargetFramework, Dependency[]> Dependencies,
            ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> DllFiles,
            ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> DocFiles,
            ImmutableArray<NupkgFile> Analyzers,
            NupkgFile LicenseFile,
            ZipArchive Archive
        )
        {
            this.Id = Id;
            this.Version = Version;
            this.Title = Title;
            this.Authors = Authors;
            this.Owner = Owner;
            this.Description = Description;
            this.ReleaseNotes = ReleaseNotes;
            this.DevelopmentDependency = DevelopmentDependency;
            this.Tags = Tags;
            this.Repository = Repository;
            this.Dependencies = Dependencies;
            this.DllFiles = DllFiles;
            this.DocFiles = DocFiles;
            this.Analyzers = Analyzers;
            this.LicenseFile = LicenseFile;
            // The archive is kept open here rather than copied, because every NupkgFile holds a
            // ZipArchiveEntry that reads from it.
            this.Archive = Archive;
        }


        /// <summary>
        ///     It's the package id. Usually used in code that consumes the package.
        /// </summary>
        public string Id { get; init; }

        /// <summary>
        ///    It's the package version.
        /// </summary>
        public string Version { get; init; }

        /// <summary>
        ///   Title is a human-friendly package name. Usually it's matching the package id.
        /// </summary>
        public string Title { get; init; }

        /// <summary>
        ///    Authors is a comma separated list of authors.
        /// </summary>
        public string Authors { get; init; }

        /// <summary>
        ///    Owner is usually matching the Authors. Should be used to identify the
        ///    organization that created the package.
        /// </summary>
        public string Owner { get; init; }

        /// <summary>
        ///    Description is a human-friendly package description.
        /// </summary>
        public string Description { get; init; }

        /// <summary>
        ///    Release notes is a text describing the changes in the current version of the package.
        /// </summary>
        public string ReleaseNotes { get; init; }

        /// <summary>
        ///    DevelopmentDependency is a flag that indicates if the package is a development dependency.
        /// </summary>
        public bool DevelopmentDependency { get; init; }

        /// <summary>
        ///    Tags is a list of tags that describes the package.
        /// </summary>
        public string[] Tags { get; init; }

        /// <summary>
        ///    Repository is a information about the repository where the package is hosted.
        /// </summary>
        public RepositoryInfo Repository { get; init; }

        /// <summary>
        ///    Dependencies
        /// </summary>
        public Dictionary<TargetFramework, Dependency[]> Dependencies { get; init; }

        /// <summary>
        ///    DLL files
        /// </summary>
        public ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> DllFiles { get; init; }

        /// <summary>
        ///     XML documentation files
        /// </summary>
        public ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> DocFiles { get; init; }

        /// <summary>
        ///     Analyzer files
        /// </summary>
        public ImmutableArray<NupkgFile> Analyzers { get; init; }

        /// <summary>
        ///     Information about the license file, if any.
        /// </summary>
        public NupkgFile LicenseFile { get; init; }
        
        /// <summary>
        ///     Zip archive that holds NuPkg file. 
        /// </summary>
        private ZipArchive Archive { get; }
        

        /// <summary>
        ///     Opens a NuPkg file and reads its content
        /// </summary>
        /// <param name="nupkgPath">Path to NuPkg file</param>
        /// <returns>Data that was read from NuPkg file.</returns>
        /// <exception cref="InvalidOperationException">Can't read basic information from the NuSpec file.</exception>
        public static NupkgData FromFile(string nupkgPath)
        {
            // The archive is not wrapped in a using, because ownership passes to the returned
            // record and its Dispose method; only a failed read disposes it here.
            var archive = ZipFile.OpenRead(nupkgPath);

            try
            {
                // Only the first entry whose full path ends with ".nuspec" is used, in archive order.
                if (!TryGetNuSpec(archive, out var nuspec))
                {
                    throw new InvalidOperationException("Can't find nuspec file in " + nupkgPath);
                }

                var document = new XmlDocument();
                // Namespaces are off so that elements under the nuspec default namespace still match
                // plain paths such as "/package/metadata/id". A null resolver stops external resources
                // from being fetched. The using disposes the entry stream after Load.
                using var textReader = new XmlTextReader(nuspec!.Open()) { Namespaces = false, XmlResolver = null };
                document.Load(textReader);

                // This call throws InvalidOperationException when the id or version element is
                // missing, so nothing below runs for such a package.
                GetMainPackageInfo(document, out var idValue, out var titleValue, out var authorsValue,
                    out var ownerValue, out var versionValue, out var descriptionValue, out var releaseNotesValue);

                var developmentDependencyValue = GetDevelopmentDependency(document);
                var tagsValue = GetTags(document);
                var dependenciesValue = GetDependencies(document);
                var repositoryInfoValue = GetRepositoryInfo(document);

                // Get content files
                GetDllFiles(archive, out var dllFilesValue, out var docFilesValue, out var analyzersValue);

                // The result is null when no entry name matches LicenseRegex.
                var licenseValue = GetLicenseFile(archive);

                return new NupkgData(idValue, versionValue, titleValue, authorsValue, ownerValue, descriptionValue,
                    releaseNotesValue, developmentDependencyValue, tagsValue, repositoryInfoValue, dependenciesValue,
                    dllFilesValue, docFilesValue, analyzersValue, licenseValue, archive);
            }
            catch
            {
                // A package that can't be read leaves no archive open behind it.
                archive.Dispose();
                throw;
            }
        }


        /// <summary>
        /// Builds the dependency list for each framework from the group children of the
        /// dependencies element, or from the dependency children it lists directly. A package with no dependencies element gives an empty dictionary,
        /// not null.
        /// </summary>
        private static Dictionary<TargetFramework, Dependency[]> GetDependencies(XmlDocument document)
        {
            var dependenciesValue = new Dictionary<TargetFramework, Dependency[]>();
            var dependenciesNode = document.SelectSingleNode("/package/metadata/dependencies");
            if (dependenciesNode == null)
            {
                return dependenciesValue;
            }

            // The group elements are read, and the dependencies element itself when it lists
            // dependency elements directly; those count as one group with no targetFramework.
            var dependencyGroups = dependenciesNode.SelectNodes("group|self::*[dependency]")!;
            for (var i = 0; i < dependencyGroups.Count; i++)
            {
                var dependencyNodes = dependencyGroups[i]!.SelectNodes("dependency")!;
                var targetFramework = dependencyGroups[i]!.Attributes!["targetFramework"]?.Value;
                var framework = targetFramework == null ? TargetFramework.Unknown : TargetFrameworkHelper.Parse(targetFramework);
                // Groups whose framework string TargetFrameworkHelper cannot map are dropped
                // entirely, with no entry in the result. A group with no targetFramework is kept
                // under Unknown until all groups are read.
                if (framework == TargetFramework.Unknown && targetFramework != null)
                {
                    continue;
                }

                // The array has one slot per dependency element; comments and other nodes are
                // not selected.
                var dependencies = new Dependency[dependencyNodes.Count];
                for (var j = 0; j < dependencyNodes.Count; j++)
                {
                    // The id and version are lower-cased, so "Newtonsoft.Json" with
                    // "[13.0.1-Beta]" becomes "newtonsoft.json" with "[13.0.1-beta]". The version
                    // is optional and is "" when missing.
                    dependencies[j] = new Dependency(
                        dependencyNodes[j]!.Attributes!["id"]!.Value.ToLower(),
                        dependencyNodes[j]!.Attributes!["version"]?.Value.ToLower() ?? ""
                    );
                }

                // This uses indexer assignment, so a later group that maps to the same framework
                // replaces an earlier one.
                dependenciesValue[framework] = dependencies;
            }

            // The group with no targetFramework serves every framework that has no group of its own.
            if (dependenciesValue.Remove(TargetFramework.Unknown, out var anyFramework))
            {
                foreach (var framework in Enum.GetValues<TargetFramework>().Where(f => f != TargetFramework.Unknown))
                {
                    dependenciesValue.TryAdd(framework, anyFramework);
                }
            }

            return dependenciesValue;
        }

        /// <summary>
        /// Sorts every zip entry into analyzers, DLLs or XML docs in a single pass, keeping the
        /// DLLs and docs in mutable per-framework builders until the end.
        /// </summary>
        private static void GetDllFiles(
            ZipArchive zipArchive, out
            ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> dllFiles,
            out ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> docFiles,
            out ImmutableArray<NupkgFile> analyzers
        )
        {
            var dllFilesBuilder = new Dictionary<TargetFramework, ImmutableArray<NupkgFile>.Builder>();
            var docFilesBuilder = new Dictionary<TargetFramework, ImmutableArray<NupkgFile>.Builder>();
            var analyzersBuilder = ImmutableArray.CreateBuilder<NupkgFile>();

            foreach (var entry in zipArchive.Entries)
            {
                // No continue follows, because analyzer paths start with "analyzers/" and can
                // never match the "lib/" patterns below.
                if (AnalyzerPathRegex.IsMatch(entry.FullName))
                {
                    analyzersBuilder.Add(new NupkgFile(NupkgFileType.Analyzer, entry));
                }

                // A DLL match skips the documentation check. The two patterns differ only in
                // extension, so an entry never lands in both.
                if (TryGetFileDefinition(entry, dllFilesBuilder, DllPathRegex, NupkgFileType.Dll)) continue;
                TryGetFileDefinition(entry, docFilesBuilder, DocumentationPathRegex, NupkgFileType.XmlDocumentation);
            }

            // The builders are frozen only after all entries have been seen, so each framework's
            // array holds the entries in archive order.
            dllFiles = ToImmutableDict(dllFilesBuilder);
            docFiles = ToImmutableDict(docFilesBuilder);
            analyzers = analyzersBuilder.ToImmutable();
        }

        private static NupkgFile GetLicenseFile(ZipArchive zipArchive)
        {
            // Matching is done on Name, not FullName, and FirstOrDefault keeps only the earliest
            // match in archive order.
            var licenseFileEntry = zipArchive.Entries.FirstOrDefault(e => LicenseRegex.IsMatch(e.Name));
            return licenseFileEntry == null ? null : new NupkgFile(NupkgFileType.License, licenseFileEntry);
        }

        /// <summary>
        /// Returns null when the tags element is absent, and an empty array when it holds only
        /// separators.
        /// </summary>
        private static string[] GetTags(XmlDocument document)
        {
            // Tag definition could use both comma separated and space separated values.
            const char separator1 = ',';
            const char separator2 = ' ';

            var tagsString = document.SelectSingleNode("/package/metadata/tags")?.InnerText;

            // RemoveEmptyEntries drops the empty pieces that appear between adjacent separators:
            // "json, parser  fast" gives ["json", "parser", "fast"]. Tabs and newlines are not
            // separators.
            return tagsString?.Split(new[] { separator1, separator2 }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Returns true only when the element exists, is non-empty, and parses as the boolean true.
        /// </summary>
        private static bool GetDevelopmentDependency(XmlDocument document)
        {
            var developmentDependencyString =
                document.SelectSingleNode("/package/metadata/developmentDependency")?.InnerText;
            // bool.TryParse ignores case and surrounding whitespace, so " True " gives true. "1",
            // "yes" and a missing element all give false.
            return !string.IsNullOrEmpty(developmentDependencyString) &&
                   bool.TryParse(developmentDependencyString, out var developmentDependencyValue) &&
                   developmentDependencyValue;
        }

        /// <summary>
        /// The id and version are required and throw when their elements are absent. Title,
        /// authors, owner, description and release notes come back null when missing. An empty
        /// element such as an empty id yields "" and passes the check.
        /// </summary>
        private static void GetMainPackageInfo(XmlDocument document, out string id, out string title,
            out string authors, out string owner, out string version, out string description, out string releaseNotes)
        {
            id = document.SelectSingleNode("/package/metadata/id")?.InnerText
                 ?? throw new InvalidOperationException("Can't get package id!");

            title = document.SelectSingleNode("/package/metadata/title")?.InnerText;
            authors = document.SelectSingleNode("/package/metadata/authors")?.InnerText;
            owner = document.SelectSingleNode("/package/metadata/owner")?.InnerText;

            version = document.SelectSingleNode("/package/metadata/version")?.InnerText
                      ?? throw new InvalidOperationException("Can't get package version!");

            description = document.SelectSingleNode("/package/metadata/description")?.InnerText;
            releaseNotes = document.SelectSingleNode("/package/metadata/releaseNotes")?.InnerText;
        }

        /// <summary>
        /// Returns null when the repository element is missing, or when it lacks a type or url
        /// attribute. The commit attribute is optional and may be null.
        /// </summary>
        private static RepositoryInfo GetRepositoryInfo(XmlDocument document)
        {
            // Without a leading slash the path is evaluated from the document node, so it reaches
            // the same root package element as the absolute paths above.
            var repositoryDefinition = document.SelectSingleNode("package/metadata/repository");
            if (repositoryDefinition == null)
            {
                return null;
            }

            var repositoryType = repositoryDefinition.Attributes?["type"]?.Value;
            var repositoryUrl = repositoryDefinition.Attributes?["url"]?.InnerText;
            var repositoryCommit = repositoryDefinition.Attributes?["commit"]?.InnerText;

            if (repositoryType == null || repositoryUrl == null)
            {
                return null;
            }

            return new RepositoryInfo(repositoryType, repositoryUrl, repositoryCommit);
        }

        /// <summary>
        /// Reports success only when an entry was found, so the caller can throw with the package
        /// path.
        /// </summary>
        private static bool TryGetNuSpec(ZipArchive nupkg, out ZipArchiveEntry nuspec)
        {
            nuspec = nupkg.Entries.FirstOrDefault(ze => ze.FullName.EndsWith(".nuspec"));
            return nuspec != null;
        }

        /// <summary>
        /// Adds the entry to the builder for its framework when the regex matches, and returns
        /// false otherwise so the caller can try the next pattern.
        /// </summary>
        internal static bool TryGetFileDefinition(
            ZipArchiveEntry archiveEntry,
            Dictionary<TargetFramework, ImmutableArray<NupkgFile>.Builder> dict,
            Regex regex,
            NupkgFileType fileType
        )
        {
            var match = regex.Match(archiveEntry.FullName);
            if (!match.Success)
            {
                return false;
            }

            var nupkgFile = new NupkgFile(fileType, archiveEntry);

            // Group 1 is the folder text captured by the patterns above; converting it to a
            // TargetFramework is left to TargetFrameworkHelper.
            var targetFramework = TargetFrameworkHelper.ParseFromFolderName(match.Groups[1].Value);

            // A builder is created the first time a framework is seen. Later entries for the same
            // framework append to it.
            if (dict.TryGetValue(targetFramework, out var builder))
            {
                builder.Add(nupkgFile);
            }
            else
            {
                builder = ImmutableArray.CreateBuilder<NupkgFile>();
                builder.Add(nupkgFile);
                dict[targetFramework] = builder;
            }

            return true;
        }

        /// <summary>
        /// Freezes each per-framework builder into an ImmutableArray. Keys come from a Dictionary
        /// and are already unique, so the immutable builder's Add cannot meet a duplicate.
        /// </summary>
        internal static ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> ToImmutableDict(
            Dictionary<TargetFramework, ImmutableArray<NupkgFile>.Builder> builder
        )
        {
            var immutableDictBuilder = ImmutableDictionary.CreateBuilder<TargetFramework, ImmutableArray<NupkgFile>>();

            foreach (var pair in builder)
            {
                immutableDictBuilder.Add(pair.Key, pair.Value.ToImmutable());
            }

            return immutableDictBuilder.ToImmutable();
        }

        /// <summary>
        ///     Splits the data into its parts.
        /// </summary>
        public void Deconstruct(
            out string Id,
            out string Version,
            out string Title,
            out string Authors,
            out string Owner,
            out string Description,
            out string ReleaseNotes,
            out bool DevelopmentDependency,
            out string[] Tags,
            out RepositoryInfo Repository,
            out Dictionary<TargetFramework, Dependency[]> Dependencies,
            out ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> DllFiles,
            out ImmutableDictionary<TargetFramework, ImmutableArray<NupkgFile>> DocFiles,
            out ImmutableArray<NupkgFile> Analyzers,
            out NupkgFile LicenseFile,
            out ZipArchive Archive
        )
        {
            // The archive handed out here is the same live instance the record owns. Disposing the
            // record closes it for any caller holding it.
            Id = this.Id;
            Version = this.Version;
            Title = this.Title;
            Authors = this.Authors;
            Owner = this.Owner;
            Description = this.Description;
            ReleaseNotes = this.ReleaseNotes;
            DevelopmentDependency = this.DevelopmentDependency;
            Tags = this.Tags;
            Repository = this.Repository;
            Dependencies = this.Dependencies;
            DllFiles = this.DllFiles;
            DocFiles = this.DocFiles;
            Analyzers = this.Analyzers;
            LicenseFile = this.LicenseFile;
            Archive = this.Archive;
        }

        /// <inheritdoc />
        public void Dispose()
            => Archive.Dispose();
    }
}
