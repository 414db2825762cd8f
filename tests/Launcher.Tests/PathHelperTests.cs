/*
 * Checks three PathHelper helpers: reading a folder's version file, removing the versions
 * subfolder from a path, and testing whether a path lies inside a folder.
 */
using System;
using System.IO;
using Common.Client.Helpers;
using Xunit;

namespace Launcher.Tests
{
    public class PathHelperTests
    {
        /// <summary>
        /// No file yields false and null. Trailing whitespace is dropped. A single number such as
        /// "5" is rejected.
        /// </summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData("1.2.3\r\n", "1.2.3")]
        [InlineData("5", null)]
        public void TryGetVersionReadsTheVersionFile(string fileText, string expected)
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            if(fileText != null)
            {
                File.WriteAllText(Path.Combine(folder, "RemoteSupport-version.txt"), fileText);
            }

            Version version;
            Assert.Equal(expected != null, PathHelper.TryGetVersion(folder, out version));
            Assert.Equal(expected, version?.ToString());
        }

        [Fact]
        public void RemoveVersionSubFolderKeepsWhatFollows()
        {
            Assert.Equal(@"C:\X\Remote Support\bin",
                         PathHelper.RemoveVersionSubFolder(@"C:\X\Remote Support\versions\1.2\bin"));
        }

        [Fact]
        public void IsSubPathNeedsASeparatorAfterTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "Remote Support");

            Assert.True(PathHelper.IsSubPath(Path.Combine(folder, "versions"), folder));
            // "Remote Support 2" starts with the folder's text but is a sibling, so a match needs
            // a separator after the folder.
            Assert.False(PathHelper.IsSubPath(folder + " 2", folder));
        }
    }
}
