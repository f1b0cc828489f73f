/*
 * Editor assembly; its .meta sets Exclude Editor to 0.
 */
namespace NupkgToUpm.CommonLogic.Upm
{
    public record UpmEditorAssemblyFile(string Path) : UpmFile(Path);
}
