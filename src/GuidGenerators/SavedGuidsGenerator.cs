/*
 * Keeps file GUIDs stable across runs with a path-to-GUID map loaded from a text file. Stored
 * paths are relative and are joined onto the base path on load. An unknown path gets a new GUID
 * that is remembered, and SaveAllGuidToFile must be called afterwards to write the whole map back.
 */
using NupkgToUpm.CommonLogic.Interfaces;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NupkgToUpm.CommonLogic.GuidGenerators
{
    public class SavedGuidsGenerator : IGuidGenerator
    {
        private class CustomEqualityComparer<T> : IEqualityComparer<T>
        {
            private Func<T, T, bool> _equalityFunc;

            public CustomEqualityComparer(Func<T, T, bool> equalityFunc)
            {
                _equalityFunc = equalityFunc;
            }

            public bool Equals(T x, T y)
            { 
                return _equalityFunc.Invoke(x, y);
            }

            /// <summary>
            /// Every item hashes alike, so Distinct compares each pair through the supplied
            /// function alone.
            /// </summary>
            public int GetHashCode(T obj)
            {
                return 0;
            }
        }

        private Dictionary<string, Guid> SavedGuids { get; }
        private string FileWithGuids { get; }
        private string BasePath { get; }

        public SavedGuidsGenerator(string basePath, string guidsFile)
        {
            BasePath = basePath;
            FileWithGuids = guidsFile;
            if (!File.Exists(guidsFile))
            {
                SavedGuids = new Dictionary<string, Guid>();
                return;
            }

            // Rows whose GUID does not parse are dropped. For a repeated path, Distinct keeps the
            // first row.
            SavedGuids = File.ReadAllText(guidsFile)
                            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(s => s.Split(new[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries))
                            .Select(p => {
                                var isValid = Guid.TryParse(p[1], out var guid);
                                // Both slash kinds become the platform separator, so keys match
                                // paths built with Path.Combine.
                                return (p[0].Replace('\\',Path.DirectorySeparatorChar).Replace('/',Path.DirectorySeparatorChar), isValid, guid);
                            })
                            .Where(t => t.isValid)
                            .Distinct(new CustomEqualityComparer<(string, bool, Guid)>((x,y) => x.Item1 == y.Item1))
                            .ToDictionary(t => Path.Combine(BasePath, t.Item1), t => t.Item3);
        }

        public Guid GetGuidForFile(string filePath)
        {
            // Lookup is an exact string match, so callers must pass paths in the same
            // base-path-joined form.
            if (SavedGuids.TryGetValue(filePath, out var guid))
            {
                return guid;
            }
            return SavedGuids[filePath] = Guid.NewGuid();
        }

        public void SaveAllGuidToFile()
        {
            // Strips the base path and its separator from each key. BasePath '/pkg' is 4
            // characters plus 1, so '/pkg/a.dll' is written as 'a.dll'. The N format writes 32 hex
            // digits without hyphens, which the next load parses back.
            var basePathLen = BasePath.Length;
            if(!BasePath.EndsWith("\\") && !BasePath.EndsWith("/"))
            {
                basePathLen++; //for slash
            }

            File.WriteAllText(FileWithGuids, string.Join("\n", SavedGuids.Select(p => string.Format("{0} = {1:N}", p.Key.Remove(0,basePathLen), p.Value))));
        }
    }
}
