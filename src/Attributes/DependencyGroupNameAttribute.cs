/*
 * Attribute that only holds the group name string passed to its constructor.
 */
using System;

namespace NupkgToUpm.CommonLogic.Attributes
{
    class DependencyGroupNameAttribute : Attribute
    {
        public string GroupName { get; }

        public DependencyGroupNameAttribute(string groupName)
        {
            GroupName = groupName;
        }
    }
}
