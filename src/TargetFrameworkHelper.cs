/*
 * Maps target frameworks to and from the names a package uses for them, as the attributes on
 * each TargetFramework member give them.
 */
using NupkgToUpm.CommonLogic.Attributes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace NupkgToUpm.CommonLogic
{
    public static class TargetFrameworkHelper
    {
        private static readonly Dictionary<string, TargetFramework> ByGroupName =
            ByAttribute<DependencyGroupNameAttribute>(a => a.GroupName);

        private static readonly Dictionary<string, TargetFramework> ByLibFolder =
            ByAttribute<NugetLibFolderAttribute>(a => a.FolderName);

        /// <summary>
        /// Maps a dependency group's targetFramework, such as ".NETStandard2.0" or "net45".
        /// </summary>
        public static TargetFramework Parse(string targetFramework)
        {
            return ByGroupName.TryGetValue(targetFramework, out var result) ? result : ParseFromFolderName(targetFramework);
        }

        /// <summary>
        /// Maps the name of a lib/ folder, such as "netstandard2.0" or "net461".
        /// </summary>
        public static TargetFramework ParseFromFolderName(string folderName)
        {
            return ByLibFolder.TryGetValue(folderName, out var result) ? result : TargetFramework.Unknown;
        }

        public static string ToLibFolder(this TargetFramework targetFramework)
        {
            return typeof(TargetFramework).GetField(targetFramework.ToString())
                ?.GetCustomAttribute<NugetLibFolderAttribute>()?.FolderName;
        }

        private static Dictionary<string, TargetFramework> ByAttribute<TAttribute>(Func<TAttribute, string> name)
            where TAttribute : Attribute
        {
            return typeof(TargetFramework).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsDefined(typeof(TAttribute)))
                .ToDictionary(f => name(f.GetCustomAttribute<TAttribute>()), f => (TargetFramework)f.GetValue(null),
                    StringComparer.OrdinalIgnoreCase);
        }
    }
}
