/*
 * Kinds of file sorted out of a .nupkg archive.
 */
namespace NupkgToUpm.CommonLogic.Nupkg
{
    public enum NupkgFileType
    {
        Dll,
        XmlDocumentation,
        Analyzer,
        License
    }
}
