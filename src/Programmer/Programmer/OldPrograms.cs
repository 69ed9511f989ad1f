/*
 * Reads a settings file in the older XML layout and turns it into the current Programs model.
 * DeserializeOldPrograms walks the DOM by hand rather than going through XmlSerializer. The
 * unit-wide settings come from the root element's attributes, and one Program is built from each
 * of the first four child nodes. Any lookup or parse failure makes the whole call return null
 * instead of a partly filled result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace Programmer
{
    /// <summary>
    /// Mirrors the older root element as XmlSerializer fields; the static reader below fills a
    /// Programs object rather than an instance of this class.
    /// </summary>
    [Serializable]
    public class OldPrograms
    {
        [XmlAttribute]
        public string unit_type;

        [XmlAttribute]
        public ProgramsEnum.OutputMode OutputMode;

        [XmlAttribute]
        public ProgramsEnum.Synchronize Synchronize;

        [XmlAttribute]
        public Int32 GmtOffSet;
        public List<OldProgram> OldProgram;


        public static Programs DeserializeOldPrograms(string fileName)
        {
            Programs programs = new Programs();

            try
            {
                XmlDocument doc = new XmlDocument();
                using (XmlTextReader reader = new XmlTextReader(fileName))
                {
                    // With no resolver, the reader does not fetch external DTDs or entities named
                    // in the file.
                    reader.XmlResolver = null;
                    doc.Load(reader);
                    reader.Close();
                }

                System.Xml.XmlNode programsNode = doc.DocumentElement;

                if (programsNode != null)
                {

                    // A missing attribute makes the indexer give null, so reading Value throws and
                    // the catch below turns the result into null.
                    programs.UnitType = programsNode.Attributes["unit_type"].Value;
                    
                    //--------OutputMode----------------
                    String sOutputMode = programsNode.Attributes["OutputMode"].Value;
                    // Only the exact text "LowOn" selects LowOn; any other value, including
                    // different casing, becomes LowOff.
                    programs.OutputMode = (sOutputMode == "LowOn" ? ProgramsEnum.OutputMode.LowOn : ProgramsEnum.OutputMode.LowOff);
    
                    //--------Synchronize----------------
                    String sSynchronize = programsNode.Attributes["Synchronize"].Value;
                    // Only the exact text "OffOn" selects OffOn; anything else becomes OnOff.
                    programs.Synchronize = (sSynchronize == "OffOn" ? ProgramsEnum.Synchronize.OffOn : ProgramsEnum.Synchronize.OnOff);

                    // The attribute is spelled "GmtOffset" here, unlike the field, and must hold a
                    // whole number or parsing throws.
                    programs.GmtOffSet = Int32.Parse(programsNode.Attributes["GmtOffset"].Value);


                    System.Xml.XmlNodeList nlPrograms;
                    // ChildNodes holds every node kind, so the first four children must be the
                    // program elements; a comment node has no attributes and makes the lookup
                    // below throw.
                    nlPrograms = programsNode.ChildNodes;

                    programs.Program = new List<Program>();
                    // Exactly four programs are read, from child indexes 0 to 3. A file with fewer
                    // children throws and yields null, and extra children are ignored.
                    for (int i = 1; i < 5; i++)
                    {
                        Program program = new Program();
                        program.ProgramNumber = Int32.Parse(nlPrograms[i - 1].Attributes["nr"].Value);
                        String sProgramType = nlPrograms[i - 1].Attributes["type"].Value;
                        // Any type text other than Continuous, AlwaysOff or Daily, including an
                        // empty one, becomes StartStop.
                        program.ProgramType = (sProgramType == "Continuous" ?
                            ProgramEnums.ProgramTypes.Continuous : 
                            (sProgramType == "AlwaysOff" ? 
                            ProgramEnums.ProgramTypes.AlwaysOff : 
                            (sProgramType == "Daily" ? ProgramEnums.ProgramTypes.Daily : ProgramEnums.ProgramTypes.StartStop)));
                        // The older layout's mode attribute is not read, so every converted
                        // program gets Interruption.
                        program.Mode = ProgramEnums.Modes.Interruption;
                        System.Xml.XmlNode programNode = nlPrograms[i - 1];
                        // Dates are stored as OLE Automation day numbers, where the integer part
                        // counts days and the fraction is the time of day, so 1.5 is noon on the
                        // day after the base date. The point is the decimal separator whatever
                        // the machine's culture.
                        program.StartDate = DateTime.FromOADate(Double.Parse(programNode["StartDateTime"].InnerText, CultureInfo.InvariantCulture));
                        program.StopDate = DateTime.FromOADate(Double.Parse(programNode["StopDateTime"].InnerText, CultureInfo.InvariantCulture));
                        // OnTime and OffTime are parsed as whole numbers with the current culture,
                        // unlike the dates above.
                        program.OnTime = Int32.Parse(programNode["OnTime"].InnerText);
                        program.OffTime = Int32.Parse(programNode["OffTime"].InnerText);
                        programs.Program.Add(program);
                    }

                }
            }
            catch(Exception /*ex*/)
            {
                // A failure at any point discards the partly built object, so callers get null
                // rather than a model that is missing some programs.
                programs = null;
            }
            return programs;
        }
    }

    public class ProgramEnums
    {
        public enum ProgramTypes
        {
            Continuous = 0x10,
            Daily = 0x11,
            StartStop = 0x12,
            AlwaysOff = 0x13
        }

        public enum Modes
        {
            Interruption = 0,
            Interference = 1
        }
    }

    /// <summary>
    /// Per-program element for XmlSerializer: nr, type and mode map to attributes, and the times
    /// and unit count map to child elements.
    /// </summary>
    [Serializable]
    public class OldProgram
    {
        [XmlAttribute]
        public Int32 nr;

        [XmlAttribute]
        public String type;

        [XmlAttribute]
        public String mode;

        decimal startDate;

        
        [XmlElement]
        public Decimal StartDate
        {
            get { return this.startDate; }
            set { this.startDate = value; }
        }
        
        decimal stopDate;
        
        [XmlElement]
        public Decimal StopDate
        {
            get { return this.stopDate; }
            set { this.stopDate = value; }
        }
        
        decimal onTime;

        [XmlElement]
        public Decimal OnTime
        {
            get { return this.onTime; }
            set { this.onTime = value; }
        }

        decimal offTime;

        [XmlElement]
        public Decimal OffTime
        {
            get { return this.offTime; }
            set { this.offTime = value; }
        }

        decimal delayTime;

        [XmlElement]

        public Decimal DelayTime
        {
            get { return this.delayTime; }
            set { this.delayTime = value; }
        }

        Int32 nrOfUnits;

        [XmlElement]
        public Int32 NrOfUnits
        {
            get { return this.nrOfUnits; }
            set { this.nrOfUnits = value; }
        }


    }
}
