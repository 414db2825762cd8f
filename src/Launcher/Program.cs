/*
 * Main points the working folder at the launcher's own folder and looks there for a
 * "versions\current" folder, after PathHelper strips any version subfolder from the path. If none
 * exists, it falls back to the highest-versioned subfolder of "versions". LaunchClientInFolder
 * starts RemoteSupport.exe from the folder found, passing the launcher's arguments re-quoted.
 * ShowError reports failures on the console and in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Common.Client.Helpers;

namespace Launcher
{
    class Program
    {
        static void Main(string[] args)
        {
            var launcherFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Relative paths in this process now resolve from the launcher's folder, however it
            // was started.
            Directory.SetCurrentDirectory(launcherFolder);
            Console.WriteLine("Try starting Remote Support in current directory");
            string currentVersionSubFolder;
            if(PathHelper.TryGetCurrentVersionSubFolder(launcherFolder, out currentVersionSubFolder))
            {
                LaunchClientInFolder(currentVersionSubFolder, args);
                return;
            }
            Console.WriteLine("Try starting Remote Support in latest version directory");
            string latestVersionFolder;
            // Subfolders without a parsable version file are skipped, so this fails when no
            // subfolder has one.
            if(PathHelper.TryGetLatestVersionFolder(launcherFolder, out latestVersionFolder))
            {
                LaunchClientInFolder(latestVersionFolder, args);
                return;
            }
            ShowError("No Remote Support version folder found");
        }

        private static void LaunchClientInFolder(string folderPath, string[] args)
        {
            Console.WriteLine($"Launching Remote support in {folderPath}...");
            try
            {
                const string exeFileName = "RemoteSupport.exe";
                var filePath = Path.Combine(folderPath, exeFileName);
                // The full path starts the copy in folderPath, which is also its working folder.
                var remoteSupportStartInfo = new ProcessStartInfo
                {
                    WorkingDirectory = folderPath,
                    FileName = filePath,
                    Arguments = string.Join(" ", Array.ConvertAll(args, QuoteArgument)),
                    UseShellExecute = true
                };
                Console.WriteLine($"Starting {filePath}");
                // WaitForInputIdle throws InvalidOperationException when the started process has
                // no graphical interface or has exited; the handler below ignores that case
                // without an error box.
                Process.Start(remoteSupportStartInfo).WaitForInputIdle();
            }
            catch(InvalidOperationException)
            {
            }
            catch(Exception exception)
            {
                ShowError(exception.Message);
            }
        }

        // Quotes an argument so that one with spaces reaches the client whole: a quote is escaped,
        // and backslashes are doubled where they stand before a quote or the closing quote.
        private static string QuoteArgument(string argument)
        {
            // For example, a\"b becomes "a\\\"b", and c:\dir\ becomes "c:\dir\\", so the trailing
            // backslash does not escape the closing quote.
            var escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
            return "\"" + Regex.Replace(escaped, @"(\\+)$", "$1$1") + "\"";
        }

        private static void ShowError(string errorMessage)
        {
            var text = "An error occurred while starting Remote Support: " + errorMessage;
            Console.WriteLine(text);
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
