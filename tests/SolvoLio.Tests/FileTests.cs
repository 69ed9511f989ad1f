/*
 * Tests saving and loading program settings, each test in its own temporary folder. A Programs
 * object with four daily programs is written with SerializePrograms and read back with
 * DeserializePrograms. OldFile builds older XML files, which OldPrograms.DeserializeOldPrograms
 * reads. Failures show up as return values, not exceptions: -1 for a save into a missing folder,
 * and null for a foreign root element or a three-program older file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Programmer;
using Xunit;

namespace SolvoLio.Tests
{
    // File Open and Save: .mmx files and the older .xml files.
    public class FileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh temporary folder,
        /// and Dispose then deletes it with all its contents.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void MmxFileRoundTrips()
        {
            var programs = new Programs { OutputMode = ProgramsEnum.OutputMode.LowOn, Synchronize = ProgramsEnum.Synchronize.OnOff, GmtOffSet = -5,
                                          Program = new List<Program>() };
            for (int i = 1; i <= 4; i++)
                programs.Program.Add(new Program { ProgramNumber = i, ProgramType = ProgramEnums.ProgramTypes.Daily, OnTime = 10 * i, OffTime = 5,
                                                   StartDate = new DateTime(2025, 1, i, 6, 0, 0), StopDate = new DateTime(2025, 1, i, 18, 0, 0) });
            string file = Path.Combine(_folder, "settings.mmx");

            // SerializePrograms returns 0 on success, and the missing-folder test expects -1.
            Assert.Equal(0, programs.SerializePrograms(file, programs));
            Programs back = programs.DeserializePrograms(file);

            Assert.Equal(ProgramsEnum.OutputMode.LowOn, back.OutputMode);
            Assert.Equal(ProgramsEnum.Synchronize.OnOff, back.Synchronize);
            Assert.Equal(-5, back.GmtOffSet);
            // Programs come back in the order they were added.
            Assert.Equal(new[] { 1, 2, 3, 4 }, back.Program.Select(p => p.ProgramNumber));
            Assert.Equal(new[] { 10, 20, 30, 40 }, back.Program.Select(p => p.OnTime));
            // Start and stop dates must come back exactly, with their 6:00 and 18:00 times.
            Assert.Equal(programs.Program.Select(p => p.StartDate), back.Program.Select(p => p.StartDate));
            Assert.Equal(programs.Program.Select(p => p.StopDate), back.Program.Select(p => p.StopDate));
            Assert.All(back.Program, p => Assert.Equal(ProgramEnums.ProgramTypes.Daily, p.ProgramType));
        }

        [Fact]
        public void SaveIntoMissingFolderFails()
        {
            var programs = new Programs { Program = new List<Program>() };

            Assert.Equal(-1, programs.SerializePrograms(Path.Combine(_folder, "missing", "settings.mmx"), programs));
        }

        [Fact]
        public void FileThatIsNoProgramsDocumentGivesNull()
        {
            string file = Path.Combine(_folder, "other.mmx");
            File.WriteAllText(file, "<Other />");

            // A file whose root is not a Programs document reads as null instead of throwing.
            Assert.Null(new Programs().DeserializePrograms(file));
        }

        [Fact]
        public void OlderXmlFileIsRead()
        {
            // The file holds four programs, one of each type, with OnTime 10, 20, 30 and 40.
            Programs programs = OldPrograms.DeserializeOldPrograms(OldFile("Continuous", "Daily", "StartStop", "AlwaysOff"));

            Assert.Equal("TEP50", programs.UnitType);
            Assert.Equal(ProgramsEnum.OutputMode.LowOn, programs.OutputMode);
            Assert.Equal(ProgramsEnum.Synchronize.OffOn, programs.Synchronize);
            Assert.Equal(-4, programs.GmtOffSet);
            Assert.Equal(new[] { ProgramEnums.ProgramTypes.Continuous, ProgramEnums.ProgramTypes.Daily,
                                 ProgramEnums.ProgramTypes.StartStop, ProgramEnums.ProgramTypes.AlwaysOff },
                         programs.Program.Select(p => p.ProgramType));
            Assert.Equal(new[] { 10, 20, 30, 40 }, programs.Program.Select(p => p.OnTime));
            Program first = programs.Program[0];
            Assert.Equal(1, first.ProgramNumber);
            // The older file says mode Once, yet the program is expected to read with Mode
            // Interruption.
            Assert.Equal(ProgramEnums.Modes.Interruption, first.Mode);
            // The day values 45658.25 and 45658.75 are expected to read as 6:00 and 18:00 on 1
            // January 2025, a quarter and three quarters into the day.
            Assert.Equal(new DateTime(2025, 1, 1, 6, 0, 0), first.StartDate);
            Assert.Equal(new DateTime(2025, 1, 1, 18, 0, 0), first.StopDate);
            Assert.Equal(5, first.OffTime);
        }

        [Fact]
        public void OlderXmlFileIsReadWhereTheCultureWritesDecimalCommas()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German formatting uses a decimal comma, so this checks that the dot in 45658.25 is
            // not read under the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Programs programs = OldPrograms.DeserializeOldPrograms(OldFile("Continuous", "Daily", "StartStop", "AlwaysOff"));

                Assert.Equal(new DateTime(2025, 1, 1, 6, 0, 0), programs.Program[0].StartDate);
            }
            finally
            {
                // Restores the thread's culture so that later tests on this thread do not run
                // under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void OlderXmlFileWithThreeProgramsGivesNull()
        {
            // The whole file is rejected when it has three programs, while the four-program file
            // above is read.
            Assert.Null(OldPrograms.DeserializeOldPrograms(OldFile("Continuous", "Daily", "StartStop")));
        }

        private string OldFile(params string[] types)
        {
            // The root attributes carry the unit type, output mode, synchronize setting and offset
            // that OlderXmlFileIsRead checks.
            var xml = new StringBuilder("<Programs unit_type=\"TEP50\" OutputMode=\"LowOn\" Synchronize=\"OffOn\" GmtOffset=\"-4\">");
            // Numbers start at 1 and OnTime is ten times the number, so types[0] becomes program 1
            // with OnTime 10.
            for (int i = 1; i <= types.Length; i++)
                xml.Append("<Program nr=\"" + i + "\" type=\"" + types[i - 1] + "\" mode=\"Once\"><StartDateTime>45658.25</StartDateTime>" +
                           "<StopDateTime>45658.75</StopDateTime><OnTime>" + (10 * i) + "</OnTime><OffTime>5</OffTime></Program>");
            xml.Append("</Programs>");
            // Every call writes the same old.xml, so a second call in one test would overwrite the
            // first file.
            string file = Path.Combine(_folder, "old.xml");
            File.WriteAllText(file, xml.ToString());
            return file;
        }
    }
}
