/*
 * Gives the .meta generator all written files at once, so builds can be compared.
 */
using System.Collections.Immutable;

namespace NupkgToUpm.CommonLogic.Upm
{
    public record MetafilesGenerationContext(ImmutableArray<UpmFile> Files);
}
