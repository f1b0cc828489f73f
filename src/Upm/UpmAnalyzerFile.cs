/*
 * Analyzer DLL; its .meta carries the RoslynAnalyzer label.
 */
namespace NupkgToUpm.CommonLogic.Upm
{
    public record UpmAnalyzerFile(string Path) : UpmFile(Path);
}
