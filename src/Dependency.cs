/*
 * Holds a package dependency as an immutable id and version pair whose equality and hash ignore
 * letter case, so it works as a set or dictionary key.
 */
using System;

namespace NupkgToUpm.CommonLogic {
	public readonly struct Dependency : IEquatable<Dependency> {

		public string Id { get; }
		public string Version { get; }

		public Dependency(string id, string version) {
			Id = id;
			Version = version;
		}

		public override bool Equals(object obj) {
			if(obj is Dependency other) {
				return Equals(other);
			}

			return false;
		}

		public bool Equals(Dependency other) {
			return other.Id.Equals(Id, StringComparison.OrdinalIgnoreCase) && other.Version.Equals(Version, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode() {
			int hashCode = -612338121;
			// Hashes with the ordinal case-insensitive comparer, matching Equals, so "Foo"/"1.0"
			// and "FOO"/"1.0" hash alike.
			hashCode = hashCode * -1521134295 + (Id == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Id));
			hashCode = hashCode * -1521134295 + (Version == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Version));
			return hashCode;
		}
	}
}
