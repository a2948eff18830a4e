using System;
using System.Xml;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Provides settings for the application
    /// </summary>
    public class SettingsApp
    {
        /// <summary>
        /// Name of the root element. Read rejects any file whose first element has a different
        /// name.
        /// </summary>
        const string name = "ApplicationSettings";

        /// <summary>
        /// Version number for this settings class implementation
        /// </summary>
        public int Version { get; protected set; }

        /// <summary>
        /// The file path for the default raw data folder
        /// </summary>
        public string DefaultRawDataFolder { get; set; }

        /// <summary>
        /// The file path for the default result folder
        /// </summary>
        public string DefaultResultFolder { get; set; }

        /// <summary>
        /// The file path for the default export folder
        /// </summary>
        /// <remarks>
        /// This is the export folder used by all tools generating an export file
        /// </remarks>
        public string DefaultExportFolder { get; set; }

        /// <summary>
        /// If <b>true</b> StreamInput tool will search to path 
        /// tree recursively for files matching the input name.
        /// </summary>
        public bool SearchInputPathRecursively { get; set; }

        /// <summary>
        /// Sets if the readers automatically corrects the sensor
        /// offset.
        /// </summary>
        /// <remarks>
        /// To use this, have to set the scaling level in the 
        /// reader to the highest level.
        /// </remarks>
        public bool ReaderCorrectsSensorOffsets { get; set; }

        /// <summary>
        /// The default constructor
        /// </summary>
        public SettingsApp()
        {
            // Version written to the file. Read checks only that the stored value parses as an
            // integer and does not assign it back to this property.
            Version = 3;
            DefaultRawDataFolder = "";
            DefaultResultFolder = "";
            DefaultExportFolder = "";
            // Defaults that stay in place for any element missing from the file, because Read only
            // overwrites the settings it finds.
            SearchInputPathRecursively = true;
            ReaderCorrectsSensorOffsets = false;
        }

        /// <summary>
        /// Writes the settings to a XML file
        /// </summary>
        /// <param name="fileName">The file path to the file</param>
        /// <returns>Returns if the process was successful</returns>
        public bool Write(string fileName)
        {
            // An empty name returns false without creating a file. A null name throws here.
            if (fileName.Length == 0)
            {
                return false;
            }

            var writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            writerSettings.IndentChars = "    ";
            using (XmlWriter writer = XmlWriter.Create(fileName, writerSettings))
            {
                writer.WriteStartElement(name);

                // Adding the version number.
                // Can be used for compatibility check on reading a file and read specific nodes.
                writer.WriteAttributeString("Version", Version.ToString());

                // Adding settings
                writer.WriteElementString("DefaultRawDataFolder", DefaultRawDataFolder);
                writer.WriteElementString("DefaultResultFolder", DefaultResultFolder);
                writer.WriteElementString("DefaultExportFolder", DefaultExportFolder);

                // bool.ToString writes "True" or "False"; Boolean.Parse in Read accepts these
                // regardless of case.
                writer.WriteElementString("SearchInputPathRecursively", 
                    SearchInputPathRecursively.ToString());

                writer.WriteElementString("ReaderCorrectsSensorOffsets",
                    ReaderCorrectsSensorOffsets.ToString());
                
                writer.WriteEndElement(); // name
                writer.Flush();
                writer.Close();
            }

            return true;
        }

        /// <summary>
        /// Reads the file and updates the file name and folders.
        /// </summary>
        /// <param name="fileName">The file path to the file</param>
        /// <returns>Returns if the process was successful</returns>
        public bool Read(string fileName)
        {
            var readerSettings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
            {
                // Only the first node is checked. An XML declaration or a comment before the root
                // makes the name test fail and throws.
                reader.Read();
                reader.IsStartElement();
                if (name == reader.Name)
                {
                    // The version number has to be a valid integer.
                    var s = reader.GetAttribute("Version");
                    if (s != null)
                    {
                        // Throws FormatException when the Version attribute is not an integer; a
                        // missing attribute is accepted.
                        int.Parse(s);
                    }
                }
                else
                {
                    throw new FieldAccessException("Cannot read ApplicationSettings");
                }

                while (reader.Read())
                {
                    // Reading stops at the root's end tag, so anything after it is ignored.
                    if (reader.NodeType == XmlNodeType.EndElement 
                        && reader.Name == name)
                        break;

                    // read elements of object
                    if (reader.NodeType == XmlNodeType.Element 
                        && !reader.IsEmptyElement)
                    {
                        if ("DefaultRawDataFolder" == reader.Name)
                        {
                            DefaultRawDataFolder = reader.ReadString();
                        }
                        else if ("DefaultResultFolder" == reader.Name)
                        {
                            DefaultResultFolder = reader.ReadString();
                        }
                        else if ("DefaultExportFolder" == reader.Name)
                        {
                            DefaultExportFolder = reader.ReadString();
                        }
                        else if ("SearchInputPathRecursively" == reader.Name)
                        {
                            // Any text other than true or false throws FormatException and ends
                            // the read, leaving the settings read so far already changed.
                            SearchInputPathRecursively = Boolean.Parse(reader.ReadString());
                        }
                        else if ("ReaderCorrectsSensorOffsets" == reader.Name)
                        {
                            ReaderCorrectsSensorOffsets = Boolean.Parse(reader.ReadString());
                        }
                    }
                }
            }
            // Failures surface as exceptions; this method never returns false.
            return true;
        }
    }
}
