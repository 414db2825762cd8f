using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common.Client.Helpers
{
    /// <summary>
    /// Helper functions to deal with paths.
    /// </summary>
    internal static class PathHelper
    {
        internal static string NormalizePath(string path)
        {
            // GetFullPath resolves relative paths against the current directory; trimming
            // separators makes "C:\a\" and "C:\a" compare equal.
            return Path.GetFullPath(path)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        internal static bool AreSamePaths(string path1, string path2, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase)
        {
            return string.Equals(NormalizePath(path1), NormalizePath(path2), stringComparison);
        }

        internal static bool IsSubPath(string path, string folderPath, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase)
        {
            var normalizedPath = NormalizePath(path);
            var normalizedFolderPath = NormalizePath(folderPath);
            // A path equal to the folder also counts; otherwise a separator must follow the folder,
            // so a sibling such as "C:\a2" is not inside "C:\a".
            return string.Equals(normalizedPath, normalizedFolderPath, stringComparison)
                   || normalizedPath.StartsWith(normalizedFolderPath + Path.DirectorySeparatorChar, stringComparison);
        }

        internal static bool IsCurrentVersionSubFolder(string path, out string versionFolder)
        {
            versionFolder = null;
            // The lazy group stops at the first "Remote Support\versions", and only backslash
            // separators match. Example: "C:\Apps\Remote Support\versions\current" gives
            // "C:\Apps\Remote Support\versions".
            var regex = new Regex(@"(.+?Remote Support\\versions)\\current$", RegexOptions.IgnoreCase);
            var match = regex.Match(path);
            if(match.Success)
            {
                versionFolder = match.Groups[1].Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries to read the value from the version file to a <see cref="Version"/> object
        /// </summary>
        /// <param name="path">folder path</param>
        /// <param name="version">version in the file, or null if not found or invalid</param>
        /// <returns>true if the version is found and valid, false otherwise</returns>
        internal static bool TryGetVersion(string path, out Version version)
        {
            version = null;
            var versionFilePath = Path.Combine(path, "RemoteSupport-version.txt");
            if(!File.Exists(versionFilePath))
            {
                return false;
            }
            try
            {
                // Trimmed so a trailing newline does not fail the parse. Version.TryParse needs
                // two to four numeric parts, so "5" is rejected. Read errors fall through to
                // false.
                if(Version.TryParse(File.ReadAllText(versionFilePath)
                                        .Trim(), out version))
                {
                    return true;
                }
            }
            catch
            {
                // return false anyway
            }
            return false;
        }

        /// <summary>
        /// Returns the sub-folder of current version folder
        /// </summary>
        /// <param name="rootPath">the root path to look at, does not need to be the current version sub folder</param>
        /// <param name="currentVersionSubFolder">The path to the current version sub folder</param>
        /// <returns>true if the current version sub folder was found false otherwise</returns>
        internal static bool TryGetCurrentVersionSubFolder(string rootPath, out string currentVersionSubFolder)
        {
            currentVersionSubFolder = null;
            // Strips a version segment so a path inside a version folder still leads to the root.
            rootPath = RemoveVersionSubFolder(rootPath);
            // The out value holds this path even when false is returned.
            currentVersionSubFolder = Path.Combine(rootPath, "versions", "current");
            if(!Directory.Exists(currentVersionSubFolder))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the a version specific folder
        /// </summary>
        /// <param name="rootPath">the root path to look at, does not need to be a version specific folder</param>
        /// <param name="version">version</param>
        /// <param name="versionSubFolder">The path to the version specific sub folder</param>
        /// <returns>true if the version specific sub folder was found false otherwise</returns>
        internal static bool TryGetVersionSubFolder(string rootPath, Version version, out string versionSubFolder)
        {
            versionSubFolder = null;
            rootPath = RemoveVersionSubFolder(rootPath);
            var versionsFolder = Path.Combine(rootPath, "versions");
            if(!Directory.Exists(versionsFolder))
            {
                return false;
            }
            foreach(var versionFolder in Directory.EnumerateDirectories(versionsFolder))
            {
                Version currentVersion;
                // Version equality compares every part, so "1.2" does not equal "1.2.0".
                if(TryGetVersion(versionFolder, out currentVersion) && currentVersion == version)
                {
                    versionSubFolder = versionFolder;
                    return true;
                }
            }
            return false;
        }

        internal static string RemoveVersionSubFolder(string path)
        {
            // Replaces every "Remote Support\versions\<name>" with "Remote Support" and keeps what
            // follows. Example: "C:\X\Remote Support\versions\1.2\bin" becomes "C:\X\Remote
            // Support\bin".
            var regex = new Regex(@"(Remote Support)\\versions\\[^\\/]+", RegexOptions.IgnoreCase);
            if(regex.IsMatch(path))
            {
                return regex.Replace(path, "$1");
            }
            return path;
        }

        /// <summary>
        /// Tries to find the latest version directory
        /// </summary>
        /// <param name="rootPath">the root path to look at, does not need to be a version specific folder</param>
        /// <param name="latestVersion">latest version or an invalid <see cref="Version"/> object it fails</param>
        /// <param name="latestVersionFolderPath">latest version folder, or rootPath if it fails</param>
        /// <returns>true if the latest version folder was found, false otherwise</returns>
        internal static bool TryGetLatestVersionAndFolder(string rootPath, out Version latestVersion, out string latestVersionFolderPath)
        {
            // On failure the out values keep the original, unstripped rootPath and version 0.0.
            latestVersionFolderPath = rootPath;
            latestVersion = new Version();
            rootPath = RemoveVersionSubFolder(rootPath);
            var versionsFolder = Path.Combine(rootPath, "versions");
            if(!Directory.Exists(versionsFolder))
            {
                return false;
            }
            var found = false;
            foreach(var subFolder in Directory.EnumerateDirectories(versionsFolder))
            {
                Version version;
                if(TryGetVersion(subFolder, out version))
                {
                    // Strict comparison: a folder at 0.0 is never picked, and on a tie the first
                    // enumerated folder stays.
                    if(version > latestVersion)
                    {
                        latestVersion = version;
                        latestVersionFolderPath = subFolder;
                        found = true;
                    }
                }
            }
            return found;
        }

        internal static bool TryGetLatestVersionFolder(string rootPath, out string latestVersionFolderPath) => TryGetLatestVersionAndFolder(rootPath, out var _, out latestVersionFolderPath);

        internal static bool TryGetLatestVersion(string rootPath, out Version latestVersion) => TryGetLatestVersionAndFolder(rootPath, out latestVersion, out var _);
    }
}
