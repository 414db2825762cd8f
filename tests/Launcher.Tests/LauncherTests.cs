/*
 * Runs the built Launcher.exe from a fresh temporary install folder and checks which subfolder of
 * its "versions" folder it starts, and what it prints on failure. Each test lays out version
 * folders holding copies of RemoteSupport.exe and optional RemoteSupport-version.txt files, then
 * starts the launcher with its output redirected. A started client prints its own folder and its
 * bracketed arguments, which the tests match exactly. Error cases read output only up to the line
 * beginning with ErrorPrefix and then end the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Launcher.Tests
{
    public class LauncherTests
    {
        private const string ErrorPrefix = "An error occurred while starting Remote Support: ";

        /// <summary>
        /// The random middle segment gives each test instance its own install folder, because xUnit
        /// creates a new instance for every test.
        /// </summary>
        private readonly string installFolder =
            Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Remote Support");

        public LauncherTests()
        {
            Directory.CreateDirectory(installFolder);
            // The launcher runs from installFolder, and the tests expect it to look for the
            // "versions" folder there.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Launcher.exe"),
                      Path.Combine(installFolder, "Launcher.exe"));
        }

        /// <summary>
        /// With withClient false the folder has no client executable; with a null versionText it
        /// has no version file.
        /// </summary>
        private string AddVersionFolder(string name, string versionText, bool withClient = true)
        {
            var folder = Path.Combine(installFolder, "versions", name);
            Directory.CreateDirectory(folder);
            if(withClient)
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteSupport.exe"),
                          Path.Combine(folder, "RemoteSupport.exe"));
            }
            if(versionText != null)
            {
                File.WriteAllText(Path.Combine(folder, "RemoteSupport-version.txt"), versionText);
            }
            return folder;
        }

        private Process StartLauncher(string arguments)
        {
            // UseShellExecute must be false for RedirectStandardOutput to work.
            return Process.Start(new ProcessStartInfo(Path.Combine(installFolder, "Launcher.exe"), arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
        }

        // The client writes to the launcher's console, so the output ends when both have exited.
        // A launcher still running after 30 s waits at an error MessageBox and is ended.
        private string RunLauncher(string arguments)
        {
            using(var launcher = StartLauncher(arguments))
            {
                if(!launcher.WaitForExit(30000))
                {
                    launcher.Kill();
                }
                return launcher.StandardOutput.ReadToEnd();
            }
        }

        // The error MessageBox waits for a click, so the process is ended once the error line is read.
        private string ReadErrorLine()
        {
            using(var launcher = StartLauncher(""))
            {
                try
                {
                    string line;
                    // Skips the launcher's other lines and returns null if output ends before any
                    // error line appears.
                    while((line = launcher.StandardOutput.ReadLine()) != null && !line.StartsWith(ErrorPrefix))
                    {
                    }
                    return line;
                }
                finally
                {
                    // Ends a launcher still waiting at its error MessageBox.
                    if(!launcher.HasExited)
                    {
                        launcher.Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Must match the client's format exactly, with each argument already in brackets.
        /// </summary>
        private static string ClientLine(string folder, string arguments) =>
            $"RemoteSupport running in {folder} with arguments: {arguments}";

        [Fact]
        public void CurrentFolderStartsBeforeHigherVersion()
        {
            // "current" has no version file, yet the test expects it to win over 9.0.
            var current = AddVersionFolder("current", null);
            AddVersionFolder("9.0", "9.0");

            // The quoted "y z" must reach the client as one argument, shown as [y z].
            var output = RunLauncher("--user a \"y z\"");

            Assert.Contains(ClientLine(current, "[--user] [a] [y z]"), output);
            // Separators are normalised so the check works with either slash.
            Assert.DoesNotContain("versions/9.0", output.Replace('\\', '/'));
        }

        [Fact]
        public void HighestVersionStartsWithoutCurrentFolder()
        {
            AddVersionFolder("1.0", "1.0");
            // 2.10 must beat 2.9, so versions compare by number (10 > 9), not as text; the
            // unversioned folder and "9.x" must be skipped.
            var latest = AddVersionFolder("2.10", "2.10");
            AddVersionFolder("2.9", "2.9");
            AddVersionFolder("unversioned", null);
            AddVersionFolder("invalid", "9.x");

            var output = RunLauncher("b");

            Assert.Contains(ClientLine(latest, "[b]"), output);
            // Only one client may start.
            Assert.Single(output.Split('\n'), line => line.StartsWith("RemoteSupport running"));
        }

        [Fact]
        public void MissingVersionsFolderShowsError()
        {
            Assert.Equal(ErrorPrefix + "No Remote Support version folder found", ReadErrorLine());
        }

        [Fact]
        public void MissingClientShowsStartFailure()
        {
            // The folder exists but has no client, so starting it fails. The message must carry
            // details and must differ from the not-found error.
            AddVersionFolder("current", null, withClient: false);

            var line = ReadErrorLine();

            Assert.StartsWith(ErrorPrefix, line);
            Assert.NotEqual(ErrorPrefix, line);
            Assert.DoesNotContain("No Remote Support version folder found", line);
        }
    }
}
