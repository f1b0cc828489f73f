/*
 * Plain file such as package.json; its .meta uses TextScriptImporter.
 */
namespace NupkgToUpm.CommonLogic.Upm
{
    public record UpmDefaultAsset(string Path) : UpmFile(Path);
}
