/*
 * Contract mapping a file path to the GUID in its .meta.
 */
using System;

namespace NupkgToUpm.CommonLogic.Interfaces
{
    public interface IGuidGenerator
    {
        Guid GetGuidForFile(string filePath);
    }
}
