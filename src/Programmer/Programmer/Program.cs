/*
 * Converts a scheduled program record to and from a fixed 27-byte frame that starts with 0x3c and
 * ends with 0x3e. The record holds a mode, a type, start and stop timestamps, and on, off and
 * delay times. ConvertProgramToBuffer writes the fields at fixed offsets, and
 * ConvertBuffertoProgram reads the same offsets back. Nothing ties the two layouts together except
 * their matching index increments, so any change to one method must be mirrored in the other.
 */
using System;

namespace Programmer
{
    /// <summary>
    /// Serializable lets the runtime's serializers copy every field of the class, including the
    /// private backing fields below.
    /// </summary>
    [Serializable]
    public class Program
    {
        #region Properties
        /// <summary>
        /// The decoder fills this from byte 1, but the encoder takes its program number from a
        /// separate argument rather than from this field.
        /// </summary>
        public int ProgramNumber;
        private ProgramEnums.ProgramTypes _progType;
        public ProgramEnums.ProgramTypes ProgramType
        {
            get { return _progType; }
            set { _progType = value; }
        }

        private ProgramEnums.Modes _mode;
        public ProgramEnums.Modes Mode
        {
            get 
            { 
                return _mode; 
            }
            set 
            {
                _mode = value; 
            }
        }

        private string _iType;
        /// <summary>
        /// Neither conversion reads or writes this value, so it never appears in the frame.
        /// </summary>
        public string InterruptionType
        {
            get { return _iType; }
            set { _iType = value; }
        }

        private DateTime _startDate;
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        private DateTime _stopDate;
        public DateTime StopDate
        {
            get { return _stopDate; }
            set { _stopDate = value; }
        }

        private int _onTime;
        public int OnTime
        {
            get { return _onTime; }
            set { _onTime = value; }
        }

        private int _offTime;
        public int OffTime
        {
            get { return _offTime; }
            set { _offTime = value; }
        }

        private int _delayTime;
        public int DelayTime
        {
            get { return _delayTime; }
            set { _delayTime = value; }
        }

        /// <summary>
        /// The frame does not carry this field or UnitNumber; the encoder writes 1 for both, and
        /// the decoder sets both to 1.
        /// </summary>
        private int _numberOfUnits;
        public int NumberOfUnits
        {
            get { return _numberOfUnits; }
            set { _numberOfUnits = value; }
        }

        private int _unitNumber;
        public int UnitNumber
        {
            get { return _unitNumber; }
            set { _unitNumber = value; }
        }
        #endregion

        /// <summary>
        /// Byte layout: 0 header, 1 program number, 2 mode, 3 type, 4 unused, 5–10 start year
        /// through second, 11 unused, 12–17 stop year through second, 18–23 on, off and delay times
        /// as MSB/LSB pairs, 24–25 unit bytes, 26 footer. Mode and type are cast to byte, so their
        /// enum values must fit in 0–255 to survive the round trip.
        /// </summary>
        public static byte[] ConvertProgramToBuffer(Program p, int programNumber)
        {
            //27 bytes buffer
            byte[] buffer = new byte[27];
            int index = 0;

            //header
            buffer[index] = 0x3c;
            index++;

            //program number
            buffer[index] = (byte)programNumber;
            index++;

            //mode
            buffer[index] = (byte)p.Mode;
            index++;

            //type
            buffer[index] = (byte)p.ProgramType;
            index++;

            //unused
            buffer[index] = 0x00;
            index++;
            
            //program start year
            buffer[index] = (byte)(p.StartDate.Year - 2000);
            // The year is stored as its offset from 2000, so 2024 is written as 24; the decoder
            // adds 2000 back, which means only years from 2000 to 2255 round-trip.
            index++;
            //program start month 
            buffer[index] = (byte)p.StartDate.Month;
            index++;
            //program start day
            buffer[index] = (byte)p.StartDate.Day;
            index++;
            //program start hour
            buffer[index] = (byte)p.StartDate.Hour;
            index++;
            //program start minute
            buffer[index] = (byte)p.StartDate.Minute;
            index++;
            //program start second
            buffer[index] = (byte)p.StartDate.Second;
            index++;

            //unused
            buffer[index] = 0x00;
            index++;

            //program stop year
            buffer[index] = (byte)(p.StopDate.Year - 2000);
            index++;
            //program stop month 
            buffer[index] = (byte)p.StopDate.Month;
            index++;
            //program stop day
            buffer[index] = (byte)p.StopDate.Day;
            index++;
            //program stop hour
            buffer[index] = (byte)p.StopDate.Hour;
            index++;
            //program stop minute
            buffer[index] = (byte)p.StopDate.Minute;
            index++;
            //program stop second
            buffer[index] = (byte)p.StopDate.Second;
            index++;

            //on time MSB
            buffer[index] = (byte)(p.OnTime / 256);
            // Each time is split big-endian into a high byte and a low byte: 300 becomes 1 and 44.
            // Only values from 0 to 65535 come back unchanged.
            index++;
            //on time LSB
            buffer[index] = (byte)(p.OnTime);
            index++;

            //off time MSB
            buffer[index] = (byte)(p.OffTime / 256);
            index++;
            //off time LSB
            buffer[index] = (byte)(p.OffTime);
            index++;

            //delay time MSB
            buffer[index] = (byte)(p.DelayTime / 256);
            index++;
            //delay time LSB
            buffer[index] = (byte)(p.DelayTime);
            index++;
            
            //unit number
            buffer[index] = 0x01;
            // Both unit bytes are written as the constant 1, whatever NumberOfUnits and UnitNumber
            // hold.
            index++;

            //unit number
            buffer[index] = 0x01;
            index++;

            //footer
            buffer[index] = 0x3e;

            return buffer;
        }

        /// <summary>
        /// Reads fixed offsets up to index 23, so the buffer must be at least 24 bytes long.
        /// Neither the header nor the footer is read.
        /// </summary>
        public static Program ConvertBuffertoProgram(byte[] buffer)
        {
            Program p = new Program();
            int year;
            int month;
            int day;
            int hour;
            int minute;
            int second;
            // Starts at 1 to skip the header byte.
            int index = 1;

            //program number
            p.ProgramNumber = buffer[index];
            index++;

            //program mode
            p.Mode = (ProgramEnums.Modes)buffer[index];
            index++;

            //program type
            p.ProgramType = (ProgramEnums.ProgramTypes)buffer[index];
            index++;

            //unused
            index++;
            
            //program start year
            year = buffer[index] + 2000;
            index++;

            //program start month 
            month = buffer[index];
            index++;

            //program start day
            day = buffer[index];
            index++;

            //program start hour
            hour = buffer[index];
            index++;

            //program start minute
            minute = buffer[index];
            index++;

            //program start second
            second = 0;
            // The stored second is skipped and forced to 0, so decoded times have minute
            // precision. A start time of 10:15:42 comes back as 10:15:00.
            index++;

            // If the bytes do not form a valid date, for example month 0 or day 31 in April, the
            // start falls back to the current local time.
            try
            {
                p.StartDate = new DateTime(year, month, day, hour, minute, second);
            }
            catch (ArgumentOutOfRangeException)
            {
                p.StartDate = DateTime.Now;
            }

            //unused
            index++;
            
            //program stop year
            year = buffer[index] + 2000;
            index++;

            //program stop month 
            month = buffer[index];
            index++;

            //program stop day
            day = buffer[index];
            index++;

            //program stop hour
            hour = buffer[index];
            index++;

            //program stop minute
            minute = buffer[index];
            index++;

            //program stop second
            second = 0;
            index++;

            try
            {
                DateTime stopDateTemp = new DateTime(year, month, day, hour, minute, second);
                // The stop time is never allowed to come before the start. If it does, the stop
                // becomes one minute after the start, so a start of 10:15 gives a stop of 10:16.
                int result = DateTime.Compare(stopDateTemp, p.StartDate);

                if (result < 0)
                    p.StopDate = p.StartDate.AddMinutes(1);
                else
                    p.StopDate = stopDateTemp;
            }
            catch (ArgumentOutOfRangeException)
            {
                // If the stop bytes do not form a valid date, the stop is set 30 years after the
                // start, which is already resolved by this point.
                p.StopDate = p.StartDate.AddYears(30);
            }

            //on time MSB
            int time;
            time = buffer[index];
            time = (time << 8);
            index++;
            //on time LSB
            int timeTemp;
            timeTemp = buffer[index];
            timeTemp = (timeTemp & 0xff);
            // Rebuilds the value from the pair of bytes: MSB 1 shifted left by 8 gives 256, and
            // adding LSB 44 gives 300.
            p.OnTime = time + timeTemp;
            index++;

            //off time MSB
            time = buffer[index];
            time = (time << 8);
            index++;
            //off time LSB
            timeTemp = buffer[index];
            timeTemp = timeTemp & 0xff;
            p.OffTime = time + timeTemp;
            index++;

            //delay time MSB
            time = buffer[index];
            time = (time << 8);
            index++;
            //delay time LSB
            timeTemp = buffer[index];
            timeTemp = timeTemp & 0xff;
            p.DelayTime = time + timeTemp;
            index++;

            // These are fixed at 1, matching the constant unit bytes the encoder writes.
            p.NumberOfUnits = 1;
            p.UnitNumber = 1;
            return p;
        }
    }
}
