/*
 * Attribute that only holds the folder name string passed to its constructor.
 */
using System;

namespace NupkgToUpm.CommonLogic.Attributes
{
    class NugetLibFolderAttribute : Attribute
    {
        public string FolderName { get; }

        public NugetLibFolderAttribute(string folderName)
        {
            FolderName = folderName;
        }
    }
}
