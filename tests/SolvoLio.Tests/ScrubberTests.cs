/*
 * Runs the built scrubber as a child process against a throwaway home folder, then checks its exit
 * code, its last console line, which desktop files survive and that the old menu folder is gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace SolvoLio.Tests
{
    // Tep50Scrubber run as the built program, with HOME pointing at a desktop made here.
    public class ScrubberTests
    {
        [Fact]
        public void RemovesMatchingDesktopFilesAndReportsCompletion()
        {
            string home = Directory.CreateTempSubdirectory().FullName;
            string desktop = Directory.CreateDirectory(Path.Combine(home, "Desktop")).FullName;
            // Steps.lnk stays because "tep" must open the name, and TEP50 notes.txt stays because
            // only .lnk files are matched; the other three are removed.
            foreach (string name in new[] { "TEP50 Programmer.lnk", "ESProg Setup.lnk", "Interrupter Programmer.lnk", "Steps.lnk", "TEP50 notes.txt" })
                File.WriteAllText(Path.Combine(desktop, name), "");
            // Here the program menu folders are empty paths, so the old program's folder is looked for in the working folder.
            string menu = Directory.CreateDirectory(Path.Combine(home, "Interrupter Programmer")).FullName;
            File.WriteAllText(Path.Combine(menu, "Interrupter Programmer.lnk"), "");
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Tep50Scrubber.dll") + "\"")
            {
                RedirectStandardOutput = true,
                WorkingDirectory = home
            };
            start.Environment["HOME"] = home;

            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Assert.Equal(0, process.ExitCode);
                Assert.EndsWith("Clean up of old installations complete.", output.Trim());
            }
            // Names are sorted so the check does not depend on the order the file system lists
            // them.
            Assert.Equal(new[] { "Steps.lnk", "TEP50 notes.txt" }, Directory.GetFiles(desktop).Select(Path.GetFileName).OrderBy(name => name));
            Assert.False(Directory.Exists(menu));
            Directory.Delete(home, true);
        }
    }
}
