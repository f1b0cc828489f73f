/*
 * Knows which assemblies are themselves part of .NET Standard 2.1, the profile of Unity 2021.2 and
 * newer: the reference assemblies in ref/netstandard2.1 of NETStandard.Library.Ref 2.1.0.
 */
using System;
using System.Collections.Generic;

namespace NupkgToUpm.CommonLogic
{
    /// <summary>
    /// Stateless lookup over one read-only set, so it needs no setup before a call.
    /// </summary>
    public static class FrameworkAssembliesHelper
    {
        /// <summary>
        /// OrdinalIgnoreCase makes lookups ignore letter case but not culture, so "system.memory"
        /// matches "System.Memory". Names such as System.Memory, System.Buffers, System.ValueTuple
        /// and System.Numerics.Vectors are in the set even though they also ship as separate NuGet
        /// packages for older frameworks. Any DLL with one of these names counts as part of .NET
        /// Standard 2.1. The facade names mscorlib, netstandard and System are members too.
        /// </summary>
        private static readonly HashSet<string> NetStandard21Assemblies = new(StringComparer.OrdinalIgnoreCase)
        {
            "Microsoft.Win32.Primitives", "System.AppContext", "System.Buffers",
            "System.Collections.Concurrent", "System.Collections.NonGeneric",
            "System.Collections.Specialized", "System.Collections", "System.ComponentModel.Composition",
            "System.ComponentModel.EventBasedAsync", "System.ComponentModel.Primitives",
            "System.ComponentModel.TypeConverter", "System.ComponentModel", "System.Console", "System.Core",
            "System.Data.Common", "System.Data", "System.Diagnostics.Contracts", "System.Diagnostics.Debug",
            "System.Diagnostics.FileVersionInfo", "System.Diagnostics.Process",
            "System.Diagnostics.StackTrace", "System.Diagnostics.TextWriterTraceListener",
            "System.Diagnostics.Tools", "System.Diagnostics.TraceSource", "System.Diagnostics.Tracing",
            "System.Drawing.Primitives", "System.Drawing", "System.Dynamic.Runtime",
            "System.Globalization.Calendars", "System.Globalization.Extensions", "System.Globalization",
            "System.IO.Compression.FileSystem", "System.IO.Compression.ZipFile", "System.IO.Compression",
            "System.IO.FileSystem.DriveInfo", "System.IO.FileSystem.Primitives",
            "System.IO.FileSystem.Watcher", "System.IO.FileSystem", "System.IO.IsolatedStorage",
            "System.IO.MemoryMappedFiles", "System.IO.Pipes", "System.IO.UnmanagedMemoryStream", "System.IO",
            "System.Linq.Expressions", "System.Linq.Parallel", "System.Linq.Queryable", "System.Linq",
            "System.Memory", "System.Net.Http", "System.Net.NameResolution", "System.Net.NetworkInformation",
            "System.Net.Ping", "System.Net.Primitives", "System.Net.Requests", "System.Net.Security",
            "System.Net.Sockets", "System.Net.WebHeaderCollection", "System.Net.WebSockets.Client",
            "System.Net.WebSockets", "System.Net", "System.Numerics.Vectors", "System.Numerics",
            "System.ObjectModel", "System.Reflection.DispatchProxy", "System.Reflection.Emit.ILGeneration",
            "System.Reflection.Emit.Lightweight", "System.Reflection.Emit", "System.Reflection.Extensions",
            "System.Reflection.Primitives", "System.Reflection", "System.Resources.Reader",
            "System.Resources.ResourceManager", "System.Resources.Writer",
            "System.Runtime.CompilerServices.VisualC", "System.Runtime.Extensions", "System.Runtime.Handles",
            "System.Runtime.InteropServices.RuntimeInformation", "System.Runtime.InteropServices",
            "System.Runtime.Numerics", "System.Runtime.Serialization.Formatters",
            "System.Runtime.Serialization.Json", "System.Runtime.Serialization.Primitives",
            "System.Runtime.Serialization.Xml", "System.Runtime.Serialization", "System.Runtime",
            "System.Security.Claims", "System.Security.Cryptography.Algorithms",
            "System.Security.Cryptography.Csp", "System.Security.Cryptography.Encoding",
            "System.Security.Cryptography.Primitives", "System.Security.Cryptography.X509Certificates",
            "System.Security.Principal", "System.Security.SecureString", "System.ServiceModel.Web",
            "System.Text.Encoding.Extensions", "System.Text.Encoding", "System.Text.RegularExpressions",
            "System.Threading.Overlapped", "System.Threading.Tasks.Extensions",
            "System.Threading.Tasks.Parallel", "System.Threading.Tasks", "System.Threading.Thread",
            "System.Threading.ThreadPool", "System.Threading.Timer", "System.Threading",
            "System.Transactions", "System.ValueTuple", "System.Web", "System.Windows", "System.Xml.Linq",
            "System.Xml.ReaderWriter", "System.Xml.Serialization", "System.Xml.XDocument",
            "System.Xml.XPath.XDocument", "System.Xml.XPath", "System.Xml.XmlDocument",
            "System.Xml.XmlSerializer", "System.Xml", "System", "mscorlib", "netstandard"
        };

        /// <param name="assemblyName">File name of the assembly, without extension.</param>
        public static bool IncludedInNetStandard21(string assemblyName)
        {
            // Matching is whole-name only. "System.Memory" gives true, but "System.Memory.dll"
            // gives false because the caller must strip the extension. "System.Text" and
            // "System.Text.Json" also give false, because neither is in the set and prefixes never
            // match.
            return NetStandard21Assemblies.Contains(assemblyName);
        }
    }
}
