/*
 * Reads a NuGet package, which is a zip archive, turns its .nuspec metadata into read-only
 * properties, and keeps the archive open so that library files for a chosen target framework can
 * be copied out later. FromFile opens the zip, takes the first entry whose name ends in .nuspec,
 * loads it as XML and builds the instance, which then owns the archive. ExtractLibToFolder reads
 * from that same archive, so it has to be called before Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Xml;
using System.Linq;
using System.IO;

namespace NupkgToUpm.CommonLogic
{
    public class NupkgData : IDisposable
    {
        /// <summary>
        /// Held open from FromFile until Dispose, and every extraction reads from it.
        /// </summary>
        private ZipArchive Archive;
        
        public string Id { get; }
        public string Version { get; }
        public string Title { get; }
        public string Authors { get; }
        public string Owner { get; }
        public string Description { get; }
        public string ReleaseNotes { get; }
        public bool DevelopmentDependency { get; }
        public string[] Tags { get; }
        public RepositoryInfo Repository { get; }
        public Dictionary<TargetFramework, Dependency[]> Dependencies { get; }

        private NupkgData(
            string id,
            string version,
            string title,
            string authors,
            string owner,
            string description,
            string releaseNotes,
            bool developmentDependency,
            string[] tags,
            RepositoryInfo repository,
            Dictionary<TargetFramework, Dependency[]> dependencies,
            ZipArchive archive)
        {
            Id = id;
            Version = version;
            Title = title;
            Authors = authors;
            Owner = owner;
            Description = description;
            DevelopmentDependency = developmentDependency;
            Tags = tags;
            Repository = repository;
            Dependencies = dependencies;
            ReleaseNotes = releaseNotes;
            Archive = archive;
        }

        public static NupkgData FromFile(string nupkgPath)
        {
            
            // Opened outside the try, so a failed open leaves nothing to clean up; any later
            // failure is caught below, the archive is disposed and the error rethrown.
            var nupkg = ZipFile.OpenRead(nupkgPath);
            
            try
            {
                if(!TryGetNuSpec(nupkg, out var nuspecFile))
                {
                    throw new InvalidOperationException("Can't find nuspec file in " + nupkgPath);
                }

                var doc = new XmlDocument();
                // With Namespaces off, the plain XPath paths below match elements whatever xmlns
                // the nuspec declares; a null XmlResolver stops external resources from being
                // resolved.
                using (var fs = new XmlTextReader(nuspecFile.Open()){ Namespaces = false, XmlResolver = null })
                {
                    doc.Load(fs);

                    var id = doc.SelectSingleNode("/package/metadata/id")?.InnerText;
                    var title = doc.SelectSingleNode("/package/metadata/title")?.InnerText;
                    var authors = doc.SelectSingleNode("/package/metadata/authors")?.InnerText;
                    var owner = doc.SelectSingleNode("/package/metadata/owner")?.InnerText;
                    var version = doc.SelectSingleNode("/package/metadata/version")?.InnerText;
                    var description = doc.SelectSingleNode("/package/metadata/description")?.InnerText;
                    var releaseNotes = doc.SelectSingleNode("/package/metadata/releaseNotes")?.InnerText;
                    var devDepText = doc.SelectSingleNode("/package/metadata/developmentDependency")?.InnerText;
                    // bool.TryParse ignores case, so "true" or "True" gives true, while a missing,
                    // empty or "yes" value gives false.
                    var developmentDependency = !string.IsNullOrEmpty(devDepText) && bool.TryParse(devDepText, out var eq) && eq;
                    // "a, b c" splits into "a", "b" and "c"; a nuspec with no tags element leaves
                    // Tags null.
                    var tags = doc.SelectSingleNode("/package/metadata/tags")?.InnerText.Split(new []{',', ' '}, StringSplitOptions.RemoveEmptyEntries);

                    var dependencies = new Dictionary<TargetFramework, Dependency[]>();
                    // Dependency elements listed with no group count as a group with no targetFramework.
                    var dependenciesNode = doc.SelectSingleNode("/package/metadata/dependencies")?.SelectNodes("group|self::*[dependency]");

                    // The null check covers a nuspec with no dependencies element, which leaves
                    // the dictionary empty.
                    for (var i = 0; dependenciesNode != null && i < dependenciesNode.Count; i++)
                    {
                        var currentNode = dependenciesNode[i];
                        var dependenciesOfCurrentGroup = currentNode.SelectNodes("dependency");
                        var targetFrameworkName = currentNode.Attributes["targetFramework"]?.Value;
                        // A group with no targetFramework is filed under NotSupported for now; a
                        // group whose named framework fails to parse is skipped by the next check,
                        // so it can't be mistaken for that unnamed group.
                        var targetFramework = targetFrameworkName == null ? TargetFramework.NotSupported : TargetFrameworkHelper.Parse(targetFrameworkName);
                        if(targetFramework == TargetFramework.NotSupported && targetFrameworkName != null)
                            continue;

                        var deps = new Dependency[dependenciesOfCurrentGroup.Count];

                        for (var j = 0; j < dependenciesOfCurrentGroup.Count; j++)
                        {
                            var child = dependenciesOfCurrentGroup[j];
                            // Ids and versions are lowercased, and a missing version becomes an
                            // empty string; a dependency with no id attribute throws here, and the
                            // catch disposes the archive.
                            deps[j] = new Dependency(child.Attributes["id"].Value.ToLower(), child.Attributes["version"]?.Value.ToLower() ?? "");
                        }

                        // If two groups parse to the same framework, the later one replaces the
                        // earlier.
                        dependencies[targetFramework] = deps;
                    }

                    // The group with no targetFramework serves every framework that has no group of its own.
                    if (dependencies.Remove(TargetFramework.NotSupported, out var anyFramework))
                        foreach (TargetFramework framework in Enum.GetValues(typeof(TargetFramework)))
                            if (framework != TargetFramework.NotSupported)
                                dependencies.TryAdd(framework, anyFramework);
                
                    // Repository is always null when built here.
                    return new NupkgData(id, version, title, authors, owner, description, releaseNotes, developmentDependency, tags, repository: null, dependencies, nupkg);
                }
            }
            catch
            {
                nupkg.Dispose();
                throw;
            }
        }

        private static bool TryGetNuSpec(ZipArchive nupkg, out ZipArchiveEntry nuspec)
        {
            // Matches anywhere in the zip, and the suffix test is case-sensitive.
            nuspec = nupkg.Entries.FirstOrDefault(ze => ze.FullName.EndsWith(".nuspec"));
            return nuspec != null;
        }

        public void ExtractLibToFolder(TargetFramework targetFramework, string outputFolder)
        {
            // The trailing slash added below makes a folder named "x" match only "lib/x/..." and
            // not "lib/x2/...".
            var libPath = "lib/" + TargetFrameworkHelper.ToLibFolder(targetFramework);
            foreach (var rootFile in Archive.Entries)
            {
                // An empty Name marks a directory entry; files in subfolders are flattened into
                // outputFolder by name, so a later file with the same name overwrites an earlier
                // one.
                if(rootFile.FullName.StartsWith(libPath + "/") && rootFile.Name != "")
                    rootFile.ExtractToFile(Path.Combine(outputFolder, rootFile.Name), true);
            }
        }

        public void Dispose()
        {
            // After this, ExtractLibToFolder can no longer read entries.
            Archive.Dispose();
        }
    }
}
