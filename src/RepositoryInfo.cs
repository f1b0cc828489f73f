/*
 * Immutable record of a repository's type, address and revision, compared by value.
 */
using System;

namespace NupkgToUpm.CommonLogic {
	public record RepositoryInfo(string Type, string Url, string Revision);
}
