/*
 * What the user overrides in the generated package.json; a null string keeps the package's own value.
 */
namespace NupkgToUpm.CommonLogic
{
    public record NugetToUpmOptions
    {
        public string Id { get; init; }
        public string Title { get; init; }
        public string Version { get; init; }
        public string Description { get; init; }
        public bool CopyReleaseNotesToDescription { get; init; }
        public bool PackageJsonOnly { get; init; }
    }
}
