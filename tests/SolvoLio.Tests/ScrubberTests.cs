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
            foreach (string name in new[] { "TEP50 Programmer.lnk", "ESProg Setup.url", "Interrupter Programmer.lnk", "notes.txt" })
                File.WriteAllText(Path.Combine(desktop, name), "");
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Tep50Scrubber.dll") + "\"")
            {
                RedirectStandardOutput = true,
                WorkingDirectory = home
            };
            start.Environment["HOME"] = home;

            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Assert.Equal(0, process.ExitCode);
                Assert.EndsWith("Clean up of old installations complete.", output.Trim());
            }
            Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(desktop).Select(Path.GetFileName));
            Directory.Delete(home, true);
        }
    }
}
