/*
 * Returns a fresh random GUID per call and ignores the path, so GUIDs differ between runs.
 */
using NupkgToUpm.CommonLogic.Interfaces;

using System;

namespace NupkgToUpm.CommonLogic.GuidGenerators
{
    public class RandomGuidGenerator : IGuidGenerator
    {
        public Guid GetGuidForFile(string filePath)
        {
            return Guid.NewGuid();
        }
    }
}
