/*
 * A file or folder written into the UPM package; its kind decides the .meta file it gets.
 */
namespace NupkgToUpm.CommonLogic.Upm
{
    public abstract record UpmFile(string Path);
}
