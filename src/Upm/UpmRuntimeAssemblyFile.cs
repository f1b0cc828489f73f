/*
 * Runtime DLL with its framework, which decides its .meta define constraints.
 */
namespace NupkgToUpm.CommonLogic.Upm
{
    public record UpmRuntimeAssemblyFile(TargetFramework Target, string Path) : UpmFile(Path);
}
