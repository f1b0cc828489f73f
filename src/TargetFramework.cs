/*
 * The target frameworks a package can be converted for. Each one names its nuspec dependency
 * group and its lib/ folder; TargetFrameworkHelper reads them.
 */
using NupkgToUpm.CommonLogic.Attributes;

namespace NupkgToUpm.CommonLogic
{
    /// <summary>
    /// Declaration order fixes the numeric values, so all .NET Standard members sort below all .NET
    /// Framework members. NupkgDataTests depends on this when it orders keys and expects
    /// NetStandard20 before NetFramework461.
    /// </summary>
    public enum TargetFramework
    {
        /// <summary>
        /// Unknown is value 0, the default. Parse returns it for names it cannot match, such as
        /// "net6.0", and NupkgData files DLLs from such lib folders under this key.
        /// </summary>
        Unknown,

        /// <summary>
        /// Both names are matched without regard to case. Parse tries group names such as
        /// ".NETStandard1.0" first, then folder names such as "netstandard1.0".
        /// </summary>
        [DependencyGroupName(".NETStandard1.0")]
        [NugetLibFolder("netstandard1.0")]
        NetStandard10,

        [DependencyGroupName(".NETStandard1.1")]
        [NugetLibFolder("netstandard1.1")]
        NetStandard11,

        [DependencyGroupName(".NETStandard1.2")]
        [NugetLibFolder("netstandard1.2")]
        NetStandard12,

        [DependencyGroupName(".NETStandard1.3")]
        [NugetLibFolder("netstandard1.3")]
        NetStandard13,

        [DependencyGroupName(".NETStandard1.4")]
        [NugetLibFolder("netstandard1.4")]
        NetStandard14,

        [DependencyGroupName(".NETStandard1.5")]
        [NugetLibFolder("netstandard1.5")]
        NetStandard15,

        [DependencyGroupName(".NETStandard1.6")]
        [NugetLibFolder("netstandard1.6")]
        NetStandard16,

        [DependencyGroupName(".NETStandard2.0")]
        [NugetLibFolder("netstandard2.0")]
        NetStandard20,

        [DependencyGroupName(".NETStandard2.1")]
        [NugetLibFolder("netstandard2.1")]
        NetStandard21,

        /// <summary>
        /// A dependency group may use the short folder form: the test nuspec's
        /// targetFramework="net461" reaches NetFramework461 through the folder lookup.
        /// </summary>
        [DependencyGroupName(".NETFramework4.5")]
        [NugetLibFolder("net45")]
        NetFramework45,

        [DependencyGroupName(".NETFramework4.5.1")]
        [NugetLibFolder("net451")]
        NetFramework451,

        [DependencyGroupName(".NETFramework4.6")]
        [NugetLibFolder("net46")]
        NetFramework46,

        [DependencyGroupName(".NETFramework4.6.1")]
        [NugetLibFolder("net461")]
        NetFramework461,

        [DependencyGroupName(".NETFramework4.7")]
        [NugetLibFolder("net47")]
        NetFramework47,

        [DependencyGroupName(".NETFramework4.7.1")]
        [NugetLibFolder("net471")]
        NetFramework471,

        [DependencyGroupName(".NETFramework4.7.2")]
        [NugetLibFolder("net472")]
        NetFramework472,

        /// <summary>
        /// Names must stay unique across members, because building the helper's dictionaries throws
        /// on a duplicate key. A member with no attributes is absent from both lookups, and
        /// ToLibFolder returns null for it.
        /// </summary>
        [DependencyGroupName(".NETFramework4.8")]
        [NugetLibFolder("net48")]
        NetFramework48
    }
}
