/*
 * Holds the unit-wide settings and the program list. It saves and loads them as XML through
 * XmlSerializer, and it packs the settings into an eight-byte frame and back. The byte form
 * carries only OutputMode, Synchronize and GmtOffSet, so ConvertToPrograms returns an empty
 * program list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Programmer
{
    [Serializable]
    public class Programs
    {
        /// <summary>
        /// Set by the constructor, so it stays in place when a deserialized file has no UnitType
        /// attribute.
        /// </summary>
        [XmlAttribute]
        public string UnitType = "ENV50";

        [XmlAttribute]
        public ProgramsEnum.OutputMode OutputMode;

        [XmlAttribute]
        public ProgramsEnum.Synchronize Synchronize;

        [XmlAttribute]
        public Int32 GmtOffSet;
        public List<Program> Program;

        public Programs()
        { }


        /// <summary>
        /// Uses none of the instance's state and returns a new object. A deserialization failure is
        /// swallowed and gives null, but a missing file throws from the FileStream constructor
        /// because that is outside the try.
        /// </summary>
        public Programs DeserializePrograms(String fileName)
        {
            Programs programs = null;
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Programs));
                    // Call the Deserialize method and cast to the object type.
                    programs = (Programs)serializer.Deserialize(fs);
                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception /*ex2*/)
                {

                }
                finally
                {
                    fs.Close();
                }
            }
            return programs;
        }
        /// <summary>
        /// Returns -1 when the file cannot be written or serialization fails, and 0 otherwise.
        /// </summary>
        public Int32 SerializePrograms(string fileName, Programs programs)
        {
            Int32 result = 0;
            try
            {
                // The delete is needed because OpenOrCreate does not truncate, so shorter XML
                // written over a longer old file would leave its trailing bytes behind.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(Programs));
                        serializer.Serialize(fs, programs);
                    }
                    catch (Exception /*ex3*/)
                    {
                        // A serialization error is reported through the return value instead of
                        // escaping the method.
                        result = -1;
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
            }
            catch (IOException /*ex*/)
            {
                result = -1;
            }
            catch (UnauthorizedAccessException)
            {
                result = -1;
            }
            return result;
        }



        /// <summary>
        /// Fixed bytes sit at 0 to 3 and at 7, with OutputMode at 4 and Synchronize at 5. The GMT
        /// offset goes at 6 in sign-and-magnitude form: the magnitude fills the low seven bits and
        /// 0x80 marks a negative value, so -5 becomes 0x85 and +3 stays 0x03.
        /// </summary>
        public static byte[] ConvertToBuffer(Programs p)
        {
            byte[] b = new byte[8];

            b[0] = 0x3C;
            b[1] = 0x00;
            b[2] = 0x10;
            b[3] = 0x00;
            b[4] = (byte)p.OutputMode;
            b[5] = (byte)p.Synchronize;
            SByte s = (SByte)Math.Abs(p.GmtOffSet);
            if (p.GmtOffSet < 0)
                s = (SByte)(s | 0x80);
            b[6] = (byte)s;
            b[7] = 0x3E;
            return b;
        }

        public static Programs ConvertToPrograms(byte[] buffer)
        {
            Programs p = new Programs();
            p.OutputMode = (ProgramsEnum.OutputMode)buffer[4];
            p.Synchronize = (ProgramsEnum.Synchronize)buffer[5];
            Int32 j = buffer[6];
            // Reverses the sign-and-magnitude form: bytes 0x81 through 140 have the top bit
            // cleared and are negated, so 0x85 gives -5. Bytes 13 through 0x80 become 0, and 0
            // through 12 pass through unchanged.
            if (j >= 0x81 && j <= 140)
            {
                j = j & 0x7F;
                j = j * -1;
            }
            else if (j > 12 && j < 0x81)
            {
                j = 0;
            }
            p.GmtOffSet = j;

            // The frame carries no programs, so the list starts empty rather than null.
            p.Program = new List<Program>();
            return p;
        }
    }

    public class ProgramsEnum
    {
        public enum OutputMode
        {
            LowOff = 0,
            LowOn = 1
        }

        public enum Synchronize
        {
            OnOff = 0,
            OffOn = 1
        }
    }
}
