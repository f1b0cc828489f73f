/*
 * Init-only option flags for generating assembly files, compared field by field.
 */
namespace NupkgToUpm.CommonLogic {
	public record struct UpmAssemblyFileGenerationOptions {
		public bool SeparateFolderForTargets { get; init; }
	}
}
