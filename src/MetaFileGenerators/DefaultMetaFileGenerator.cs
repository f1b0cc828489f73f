/*
 * Writes a Unity .meta file beside each package file, choosing a YAML template by file kind and
 * filling in a GUID from the injected generator. Runtime assemblies also get define constraints,
 * which depend on whether any runtime assembly in the same batch targets .NET Standard 2.1. A
 * .meta file that already exists is left untouched, so its GUID survives reruns.
 */
using NupkgToUpm.CommonLogic.Interfaces;
using NupkgToUpm.CommonLogic.Upm;

using System.IO;
using System.Linq;

namespace NupkgToUpm.CommonLogic.MetaFileGenerators
{
    public class DefaultMetaFileGenerator : IMetaFileGenerator
    {
        /// <summary>
        /// Doubled braces are literal braces under string.Format, and {0} takes the GUID. This
        /// template labels the DLL as a Roslyn analyzer and leaves every platform disabled, the
        /// editor included.
        /// </summary>
        private const string AnalyzerDllPattern = @"fileFormatVersion: 2
guid: {0}
labels:
- RoslynAnalyzer
PluginImporter:
  externalObjects: {{}}
  serializedVersion: 2
  iconMap: {{}}
  executionOrder: {{}}
  defineConstraints: []
  isPreloaded: 0
  isOverridable: 0
  isExplicitlyReferenced: 1
  validateReferences: 0
  platformData:
  - first:
      : Any
    second:
      enabled: 0
      settings:
        Exclude Android: 1
        Exclude Editor: 1
        Exclude Linux64: 1
        Exclude OSXUniversal: 1
        Exclude Win: 1
        Exclude Win64: 1
  - first:
      Android: Android
    second:
      enabled: 0
      settings:
        CPU: ARMv7
  - first:
      Any: 
    second:
      enabled: 0
      settings: {{}}
  - first:
      Editor: Editor
    second:
      enabled: 0
      settings:
        CPU: AnyCPU
        DefaultValueInitialized: true
        OS: AnyOS
  - first:
      Standalone: Linux64
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Standalone: OSXUniversal
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Standalone: Win
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Standalone: Win64
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Windows Store Apps: WindowsStoreApps
    second:
      enabled: 0
      settings:
        CPU: AnyCPU
  userData: 
  assetBundleName: 
  assetBundleVariant: 
";


        /// <summary>
        /// Marks the asset as a folder, with only the GUID to fill in.
        /// </summary>
        private const string FolderMetaPattern = @"fileFormatVersion: 2
guid: {0}
folderAsset: yes
TextScriptImporter:
  externalObjects: {{}}
  userData: 
  assetBundleName: 
  assetBundleVariant: 
";

        /// <summary>
        /// Same importer layout as the analyzer template, but without the label and with only the
        /// Editor platform enabled.
        /// </summary>
        private const string EditorDllPattern = @"fileFormatVersion: 2
guid: {0}
PluginImporter:
  externalObjects: {{}}
  serializedVersion: 2
  iconMap: {{}}
  executionOrder: {{}}
  defineConstraints: []
  isPreloaded: 0
  isOverridable: 0
  isExplicitlyReferenced: 0
  validateReferences: 1

  platformData:

  - first:
      : Any
    second:
      enabled: 0
      settings:
        Exclude Android: 1
        Exclude Editor: 0
        Exclude Linux64: 1
        Exclude OSXUniversal: 1
        Exclude Win: 1
        Exclude Win64: 1
  - first:
      Android: Android
    second:
      enabled: 0
      settings:
        CPU: ARMv7
  - first:
      Any: 
    second:
      enabled: 0
      settings: {{}}
  - first:
      Editor: Editor
    second:
      enabled: 1
      settings:
        CPU: AnyCPU
        DefaultValueInitialized: true
        OS: AnyOS
  - first:
      Standalone: Linux64
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Standalone: OSXUniversal
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Standalone: Win
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Standalone: Win64
    second:
      enabled: 0
      settings:
        CPU: None
  - first:
      Windows Store Apps: WindowsStoreApps
    second:
      enabled: 0
      settings:
        CPU: AnyCPU
  userData: 
  assetBundleName: 
  assetBundleVariant: 
";

        /// <summary>
        /// Fallback for every other file kind, holding just the GUID.
        /// </summary>
        private const string FileMetaPattern = @"fileFormatVersion: 2
guid: {0}
TextScriptImporter:
  externalObjects: {{}}
  userData: 
  assetBundleName: 
  assetBundleVariant: 
";

        /// <summary>
        /// {1} receives the define constraints, either '[]' or a YAML list line. The assembly is
        /// enabled for Any platform and disabled in the Editor entry.
        /// </summary>
        private const string RuntimeDllPattern = @"fileFormatVersion: 2
guid: {0}
PluginImporter:
  externalObjects: {{}}
  serializedVersion: 2
  iconMap: {{}}
  executionOrder: {{}}
  defineConstraints: {1}
  isPreloaded: 0
  isOverridable: 0
  isExplicitlyReferenced: 0
  validateReferences: 1
  platformData:
  - first:
      Any: 
    second:
      enabled: 1
      settings: {{}}
  - first:
      Editor: Editor
    second:
      enabled: 0
      settings:
        DefaultValueInitialized: true
  - first:
      Windows Store Apps: WindowsStoreApps
    second:
      enabled: 0
      settings:
        CPU: AnyCPU
  userData: 
  assetBundleName: 
  assetBundleVariant: 
";

        /// <summary>
        /// Supplies one GUID per file path. With a generator that remembers GUIDs, persisting them
        /// is left to the caller after Generate.
        /// </summary>
        public IGuidGenerator GuidGenerator { get; }
        
        public DefaultMetaFileGenerator(IGuidGenerator guidGenerator)
        {
            GuidGenerator = guidGenerator;
        }

        public void Generate(MetafilesGenerationContext context)
        {
            // Computed once over the whole batch before any file is written, because each runtime
            // assembly's defines depend on its siblings.
            var hasNetStandard21 = context.Files
                .OfType<UpmRuntimeAssemblyFile>()
                .Any(f => f.Target == TargetFramework.NetStandard21);

            foreach (var file in context.Files)
            {
                GenerateForFile(file, hasNetStandard21);
            }
        }

        private void GenerateForFile(UpmFile file, bool hasNetStandard21)
        {
            var metaPath = file.Path + ".meta";
            // Existing .meta files are never rewritten, which keeps the GUIDs they already hold.
            if (File.Exists(metaPath))
            {
                return;
            }
            
            //special for Runtime Assemblies only
            if(file is UpmRuntimeAssemblyFile runtimeAssemblyFile)
            {
                var defines = GetRuntimeAssemblyDefines(runtimeAssemblyFile, hasNetStandard21);

                File.WriteAllText(metaPath, string.Format(RuntimeDllPattern, GuidGenerator.GetGuidForFile(file.Path).ToString("N"), defines));
                return;
            }

            // Anything not matched above, plain files included, gets the text importer template.
            var mainPattern = file switch
            {
                UpmAnalyzerFile => AnalyzerDllPattern,
                UpmEditorAssemblyFile => EditorDllPattern,
                UpmDirectoryAsset => FolderMetaPattern,
                _ => FileMetaPattern,
            };

            File.WriteAllText(metaPath, string.Format(mainPattern, GuidGenerator.GetGuidForFile(file.Path).ToString("N")));
        }

        /// <summary>
        /// An assembly that the helper reports as part of .NET Standard 2.1 is excluded from Unity
        /// 2021.2 and newer, whatever its target. If the batch has no 2.1 build, there are no
        /// constraints. Otherwise the 2.1 build is limited to 2021.2 and newer, and every other
        /// build to older versions. So netstandard2.0 and netstandard2.1 copies of one DLL split by
        /// Unity version.
        /// </summary>
        private string GetRuntimeAssemblyDefines(UpmRuntimeAssemblyFile runtimeAssemblyFile, bool hasNetStandard21)
        {
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(runtimeAssemblyFile.Path);
            if (FrameworkAssembliesHelper.IncludedInNetStandard21(filenameWithoutExtension))
            {
                // The leading newline puts the list item on the line after 'defineConstraints:' in
                // the template.
                return "\n   - !UNITY_2021_2_OR_NEWER";
            }
            if (hasNetStandard21 == false)
            {
                return "[]";
            }

            return runtimeAssemblyFile.Target == TargetFramework.NetStandard21
                ? "\n  - UNITY_2021_2_OR_NEWER"
                : "\n  - !UNITY_2021_2_OR_NEWER";
        }
    }
}
