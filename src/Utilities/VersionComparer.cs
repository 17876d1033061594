using System;
using System.Collections.Generic;

namespace CloudConnector.Utilities {
    public static class VersionComparer {

        /// <summary>
        /// Compares the version numbers.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="versionToCompare">The version to compare.</param>
        public static int CompareVersionNumbers(string version, string versionToCompare) {
            var versionParts = new List<int>();
            var versionToCompareParts = new List<int>();

            var versionStrings = version.Split(new[] { '.' });
            var versionToCompareStrings = versionToCompare.Split('.');

            foreach (var s in versionStrings) {
                versionParts.Add(Int32.Parse(s));
            }

            foreach (var s in versionToCompareStrings) {
                versionToCompareParts.Add(Int32.Parse(s));
            }
            // A missing part counts as 0, so "1.9" is compared as "1.9.0.0".
            while (versionParts.Count < versionToCompareParts.Count) {
                versionParts.Add(0);
            }
            while (versionToCompareParts.Count < versionParts.Count) {
                versionToCompareParts.Add(0);
            }
            // Check parts after each other.
            for (var i = 0; i < versionParts.Count; i++) {
                if (versionToCompareParts[i] > versionParts[i]) {
                    return 1;
                }
                if (versionToCompareParts[i] < versionParts[i]) {
                    return -1;
                }
            }
            /* parts are the same */
            return 0;
        }
    }
}
