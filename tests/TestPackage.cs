/*
 * Builds the fixtures the tests share. TempDir gives each test its own folder and composes paths
 * inside it. TestPackage zips the sample nuspec and entries into sample.nupkg, so a test can read
 * an extracted file and see which package entry it came from.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace NupkgToUpm.CommonLogic.Tests;

/// <summary>A temporary folder, deleted with everything in it on Dispose.</summary>
internal sealed class TempDir : IDisposable
{
    /// <summary>
    /// Each instance creates a new, uniquely named folder under the system temp path, prefixed
    /// nupkg2upm-.
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("nupkg2upm-").FullName;

    /// <summary>
    /// The indexer only combines paths and creates nothing, so dir["upm"] can name a folder that
    /// does not exist yet.
    /// </summary>
    public string this[string relative] => System.IO.Path.Combine(Path, relative);

    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>Writes tiny .nupkg zips: a nuspec, then each entry with its own path as content.</summary>
internal static class TestPackage
{
    /// <summary>
    /// The raw literal strips the closing quotes' indentation from every line, so "from C:\temp"
    /// starts at column 0, as NupkgDataTests expects. The padded boolean, the mixed tag separators
    /// and the empty net6.0 group are each checked by a test.
    /// </summary>
    public const string Nuspec = """
        <?xml version="1.0" encoding="utf-8"?>
        <package xmlns="http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd">
          <metadata>
            <id>Sample.Lib</id>
            <version>1.2.3</version>
            <title>Sample Library</title>
            <authors>Ann, Bob</authors>
            <description>Says "hi"
        from C:\temp</description>
            <releaseNotes>Fixed it.</releaseNotes>
            <developmentDependency> True </developmentDependency>
            <tags>json, parser  fast</tags>
            <repository type="git" url="https://example.invalid/sample.git" commit="abc123" />
            <dependencies>
              <group targetFramework=".NETStandard2.0">
                <dependency id="Newtonsoft.Json" version="13.0.1" />
                <dependency id="System.Memory" version="4.5.4" />
              </group>
              <group targetFramework="net461">
                <dependency id="System.ValueTuple" version="4.5.0" />
              </group>
              <group targetFramework="net6.0" />
            </dependencies>
          </metadata>
        </package>
        """;

    /// <summary>
    /// Default entries: DLLs for three convertible frameworks and for net6.0, a doc file, a C# and
    /// a VB analyzer, and a license.
    /// </summary>
    public static readonly string[] Entries =
    {
        "lib/netstandard2.0/Sample.Lib.dll",
        "lib/netstandard2.0/Sample.Lib.xml",
        "lib/net461/Sample.Lib.dll",
        "lib/netstandard2.1/Sample.Lib.dll",
        "lib/net6.0/Sample.Lib.dll",
        "analyzers/dotnet/cs/Sample.Analyzer.dll",
        "analyzers/dotnet/vb/Sample.VbAnalyzer.dll",
        "LICENSE.txt",
    };

    /// <summary>
    /// The file is always named sample.nupkg, so each TempDir holds one package. Create mode needs
    /// a new file, so a second Write into the same folder would fail.
    /// </summary>
    public static string Write(TempDir dir, string nuspec = Nuspec, params string[] entries)
    {
        var path = dir["sample.nupkg"];
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // The nuspec goes in first under a fixed name, whatever id it declares.
        Add(zip, "Sample.Lib.nuspec", nuspec);
        // An empty entry list selects Entries, so a test that wants different content must pass at
        // least one entry.
        foreach (var entry in entries.Length == 0 ? Entries : entries)
        {
            Add(zip, entry, entry);
        }
        return path;
    }

    private static void Add(ZipArchive zip, string name, string content)
    {
        // Disposing the writer closes the entry before the next CreateEntry, because a zip in
        // Create mode allows only one open entry at a time.
        using var writer = new StreamWriter(zip.CreateEntry(name).Open());
        writer.Write(content);
    }
}
