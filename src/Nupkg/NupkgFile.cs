/*
 * Wraps a package zip entry with its file type and copies it into a folder, creating any missing
 * parent folders first.
 */
using System.IO;
using System.IO.Compression;

namespace NupkgToUpm.CommonLogic.Nupkg;

public record NupkgFile(
    NupkgFileType FileType,
    ZipArchiveEntry ArchiveEntry
)
{
    private ZipArchiveEntry ArchiveEntry { get; } = ArchiveEntry;

    public string Path
    {
        get => ArchiveEntry.FullName;
    }


    public string ExtractTo(string path)
    {
        //Create Dir if not exist
        CreateDirectoryIfNotExist(path);

        // Only the entry's file name is kept, so archive subfolders are dropped, and an existing
        // file is overwritten.
        var result = System.IO.Path.Combine(path, ArchiveEntry.Name);
        ArchiveEntry.ExtractToFile(result, true);
       
        return result;
    }

    private void CreateDirectoryIfNotExist(string path)
    {
        // Recursion stops at an existing folder, or at the root, where GetDirectoryName yields
        // null.
        if (string.IsNullOrEmpty(path) || Directory.Exists(path))
        {
            return;
        }

        CreateDirectoryIfNotExist(System.IO.Path.GetDirectoryName(path));
        Directory.CreateDirectory(path);
    }
}
