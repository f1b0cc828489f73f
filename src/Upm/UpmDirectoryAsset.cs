/*
 * Folder in the package; its .meta says folderAsset: yes.
 */
namespace NupkgToUpm.CommonLogic.Upm
{
    public record UpmDirectoryAsset(string Path) : UpmFile(Path);
}
