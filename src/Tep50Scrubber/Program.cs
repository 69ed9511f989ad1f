/*
 * Removes leftover shortcuts and Start Menu folders for two programs from the desktops, Start
 * Menu, program folders and recent-items folder of both the current user and all users, then
 * prints a completion message. Each step works out its own path from a system folder or
 * environment variable, checks that the target exists, and deletes it. The steps share only the
 * reused path variables. Almost every step sits in its own try block with an empty catch, so a
 * missing folder or a refused deletion skips just that step and the run continues.
 */
using System;
using System.Linq;
using System.IO;

namespace Tep50Scrubber
{
    class Program
    {
        /// <summary>
        /// Returns normally even when deletions fail, because each step catches its own exceptions.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("Attempting to clean up old installations...");
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // GetFiles lists only the top-level files, so shortcuts in desktop subfolders are
            // never seen. If the folder is absent, the empty array makes the loop a no-op.
            FileInfo[] files = Directory.Exists(desktopPath) ? new DirectoryInfo(desktopPath).GetFiles() : new FileInfo[0];
            foreach (FileInfo file in files)
            {
                // A try around each file means one locked or protected shortcut only skips itself.
                // The remaining files are still checked.
                try
                {
                    // Only shortcuts are matched, by a case-insensitive test on the file name: "tep"
                    // at its start, the other two names anywhere in it.
                    if ((file.Extension.ToLower() != ".lnk") || ((!file.Name.ToLower().Contains("esprog")) && (!file.Name.ToLower().StartsWith("tep")) && (!file.Name.ToLower().Contains("interrupter programmer"))))
                        continue;
                    // The file may have vanished between listing and deletion, so it is checked
                    // again first.
                    if (File.Exists(file.FullName))
                        File.Delete(file.FullName);
                }
                catch (Exception)
                {
                }
            }

            // The same filter is applied to the all-users desktop. A failure here, such as denied
            // access, is swallowed for that file alone.
            desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            files = Directory.Exists(desktopPath) ? new DirectoryInfo(desktopPath).GetFiles() : new FileInfo[0];
            foreach (FileInfo file in files)
            {
                try
                {
                    if ((file.Extension.ToLower() != ".lnk") || ((!file.Name.ToLower().Contains("esprog")) && (!file.Name.ToLower().StartsWith("tep")) && (!file.Name.ToLower().Contains("interrupter programmer"))))
                        continue;
                    if (File.Exists(file.FullName))
                        File.Delete(file.FullName);
                }
                catch (Exception)
                {
                }
            }

            string programsPath = "";
            // programType 0 and 1 pick the two folder names. Each pass tries the per-user Programs
            // folder and then the all-users one, in separate try blocks, so a failure in the first
            // does not skip the second.
            for (int programType = 0; programType < 2; programType++)
            {
                string programName = programType == 0 ? "Interrupter Programmer" : "TEP50 Programmer";
                programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                try
                {
                    string shortcutPath = Path.Combine(programsPath, programName);
                    // The folder is deleted with the links it still holds.
                    if (Directory.Exists(shortcutPath))
                        Directory.Delete(shortcutPath, true);
                }
                catch (Exception)
                {
                }

                programsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
                try
                {
                    string shortcutPath = Path.Combine(programsPath, programName);
                    if (Directory.Exists(shortcutPath))
                        Directory.Delete(shortcutPath, true);
                }
                catch (Exception)
                {
                }
            }

            // Unlike the blocks above, one try covers every location for a given link name. The
            // first exception therefore skips all the remaining locations for that name, and the
            // loop moves on to the next name.
            for (int programType = 0; programType < 2; programType++)
            {
                try
                {
                    programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    string programName = programType == 0 ? "Interrupter Programmer.lnk" : "TEP50 Programmer.lnk";
                    // The three-part Combine yields Programs\<subfolder>\<name>.lnk. The next pair
                    // of lines tries the same name directly under Programs.
                    string shortcutPath = Path.Combine(programsPath, "Contoso Instruments", programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                    shortcutPath = Path.Combine(programsPath, programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);

                    programsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
                    shortcutPath = Path.Combine(programsPath, "Contoso Instruments", programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                    shortcutPath = Path.Combine(programsPath, programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);

                    // The same subfolder and direct pair is repeated for Program Files, Program
                    // Files (x86), Start Menu and Recent.
                    programsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    shortcutPath = Path.Combine(programsPath, "Contoso Instruments", programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                    shortcutPath = Path.Combine(programsPath, programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);

                    programsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    shortcutPath = Path.Combine(programsPath, "Contoso Instruments", programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                    shortcutPath = Path.Combine(programsPath, programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);

                    programsPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                    shortcutPath = Path.Combine(programsPath, "Contoso Instruments", programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                    // Combine keeps the embedded backslash, giving
                    // StartMenu\Programs\<subfolder>\<name>.lnk. This covers the nested layout as
                    // well as the two flatter ones around it.
                    shortcutPath = Path.Combine(programsPath, @"Programs\Contoso Instruments", programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                    shortcutPath = Path.Combine(programsPath, programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);

                    // Shortcuts with these exact names are also removed from the recent-items
                    // folder.
                    programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                    shortcutPath = Path.Combine(programsPath, "Contoso Instruments", programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                    shortcutPath = Path.Combine(programsPath, programName);
                    if (File.Exists(shortcutPath))
                        File.Delete(shortcutPath);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // These paths are on the system drive. The link name used here differs from the
                // names used in the loops above.
                string shortcutPath = Environment.GetEnvironmentVariable("SystemDrive") + @"\Documents and Settings\All Users\Start Menu\Programs\Contoso Instruments\TEP interrupter programmer.lnk";
                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);
            }
            catch (Exception)
            {
            }
            try
            {
                string shortcutPath = Environment.GetEnvironmentVariable("SystemDrive") + @"\Documents and Settings\All Users\Start Menu\Programs\TEP interrupter programmer.lnk";
                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);
            }
            catch (Exception)
            {
            }

            try
            {
                // Environment.UserName is inserted to build the per-user profile path under
                // Documents and Settings. This differs from the all-users path tried just above.
                string shortcutPath = Environment.GetEnvironmentVariable("SystemDrive") + @"\Documents and Settings\" + Environment.UserName + @"\Start Menu\Programs\Contoso Instruments\TEP interrupter programmer.lnk";
                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);
            }
            catch (Exception)
            {
            }

            try
            {
                string shortcutPath = Environment.GetEnvironmentVariable("SystemDrive") + @"\Documents and Settings\" + Environment.UserName + @"\Start Menu\Programs\TEP interrupter programmer.lnk";
                if (File.Exists(shortcutPath))
                    File.Delete(shortcutPath);
            }
            catch
            {
                // This is the only catch that reports anything. Every earlier failure passes
                // silently.
                Console.WriteLine("Error in deleting start menu instance.");
            }

            // Printed whatever happened above, so it does not confirm that anything was actually
            // deleted.
            Console.WriteLine("Clean up of old installations complete.");
        }
    }
}
