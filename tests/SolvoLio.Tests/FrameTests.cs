/*
 * Checks the byte frames for a single program and for the global settings: each is built from an
 * object, checked at fixed offsets and converted back. The edge tests change single bytes to show
 * how the reader handles a date that is not valid, a stop before the start and an out-of-range
 * offset.
 */
using System;
using Programmer;
using Xunit;

namespace SolvoLio.Tests
{
    // Read Unit and Update Unit: the program and global frames sent over the serial port.
    public class FrameTests
    {
        /// <summary>
        /// The 15 seconds show that the frame keeps the start only to the minute.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2025, 3, 7, 8, 30, 15);

        [Fact]
        public void ProgramFrameRoundTrips()
        {
            var program = new Program { Mode = ProgramEnums.Modes.Interruption, ProgramType = ProgramEnums.ProgramTypes.StartStop,
                                        StartDate = Start, StopDate = new DateTime(2026, 4, 8, 9, 45, 0), OnTime = 300, OffTime = 30 };

            byte[] buffer = Program.ConvertProgramToBuffer(program, 2);

            Assert.Equal(27, buffer.Length);
            Assert.Equal(0x3C, buffer[0]);
            Assert.Equal(0x3E, buffer[26]);
            // OnTime 300 is 0x012C, stored high byte first in bytes 18 and 19.
            Assert.Equal(0x01, buffer[18]);
            Assert.Equal(0x2C, buffer[19]);
            Program back = Program.ConvertBuffertoProgram(buffer);
            Assert.Equal(2, back.ProgramNumber);
            Assert.Equal(ProgramEnums.Modes.Interruption, back.Mode);
            Assert.Equal(ProgramEnums.ProgramTypes.StartStop, back.ProgramType);
            Assert.Equal(new DateTime(2025, 3, 7, 8, 30, 0), back.StartDate);
            Assert.Equal(program.StopDate, back.StopDate);
            Assert.Equal(300, back.OnTime);
            Assert.Equal(30, back.OffTime);
        }

        [Fact]
        public void ProgramFrameStartThatIsNoDateFallsBackToNow()
        {
            byte[] buffer = Program.ConvertProgramToBuffer(new Program { StartDate = Start, StopDate = Start.AddYears(30) }, 1);
            // A month of zero means the start is not a valid date.
            buffer[6] = 0; // start month

            DateTime before = DateTime.Now;
            Program back = Program.ConvertBuffertoProgram(buffer);

            // A start that cannot be read becomes the current time, so the test can only check
            // that it falls between the times taken before and after the call.
            Assert.InRange(back.StartDate, before, DateTime.Now);
        }

        [Fact]
        public void ProgramFrameStopFallsBackFromTheStart()
        {
            DateTime start = new DateTime(2025, 3, 7, 8, 30, 0);
            byte[] earlier = Program.ConvertProgramToBuffer(new Program { StartDate = start, StopDate = start.AddDays(-1) }, 1);
            byte[] noDate = Program.ConvertProgramToBuffer(new Program { StartDate = start, StopDate = start.AddDays(1) }, 1);
            noDate[13] = 0; // stop month

            // A stop earlier than the start reads as one minute after the start.
            Assert.Equal(start.AddMinutes(1), Program.ConvertBuffertoProgram(earlier).StopDate);
            // A stop that is not a valid date reads as thirty years after the start.
            Assert.Equal(start.AddYears(30), Program.ConvertBuffertoProgram(noDate).StopDate);
        }

        [Fact]
        public void GlobalFrameRoundTripsANegativeOffset()
        {
            var programs = new Programs { OutputMode = ProgramsEnum.OutputMode.LowOn, Synchronize = ProgramsEnum.Synchronize.OffOn, GmtOffSet = -3 };

            byte[] buffer = Programs.ConvertToBuffer(programs);

            Assert.Equal(8, buffer.Length);
            // An offset of -3 is stored as 0x83, which is 0x80 plus 3.
            Assert.Equal(0x83, buffer[6]);
            Programs back = Programs.ConvertToPrograms(buffer);
            Assert.Equal(ProgramsEnum.OutputMode.LowOn, back.OutputMode);
            Assert.Equal(ProgramsEnum.Synchronize.OffOn, back.Synchronize);
            Assert.Equal(-3, back.GmtOffSet);
        }

        [Fact]
        public void GlobalFrameOffsetOutOfRangeReadsAsZero()
        {
            byte[] buffer = Programs.ConvertToBuffer(new Programs { GmtOffSet = 5 });
            // Byte 6 holds the offset, and a value of 13 is outside the range the reader accepts,
            // so it reads as 0.
            buffer[6] = 13;

            Assert.Equal(0, Programs.ConvertToPrograms(buffer).GmtOffSet);
        }
    }
}
