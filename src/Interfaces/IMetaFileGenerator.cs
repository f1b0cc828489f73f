/*
 * Contract for writing the .meta files for generated package files.
 */
using NupkgToUpm.CommonLogic.Upm;

namespace NupkgToUpm.CommonLogic.Interfaces
{
    public interface IMetaFileGenerator
    {
        void Generate(MetafilesGenerationContext context);
    }
}
