/*
 * Saves the default connection settings (protocol, hostname and IP address) to an indented XML
 * file and loads them back. The constructor sets the defaults: "Localhost", the loopback address
 * and named pipes. Write emits one root element with a Version attribute and one child element per
 * setting, stored as text. Read checks for that root, then scans its children by name and
 * overwrites each property it finds, parsing the text back into the enum and IPAddress.
 */
using System;
using System.Net;
using System.Xml;

namespace Branelor.CMOS.SpikeSorterClient
{
    internal class ApplicationSettings
    {
        public ApplicationSettings()
        {
            DefaultHostname = "Localhost";
            DefaultIPAddress = IPAddress.Loopback;
            DefaultConnectionProtocol = enConnectionProtocol.NamedPipes;
        }

        public enum enConnectionProtocol
        {
            NamedPipes,
            TCP
        }

        public string DefaultHostname {get;set;}
        public IPAddress DefaultIPAddress { get; set; }
        public enConnectionProtocol DefaultConnectionProtocol {get;set;}

        private const int writeVersion = 1;
        /// <summary>
        /// Root element name, shared by Write and by the check at the start of Read.
        /// </summary>
        private string name = "ApplicationSettings";

        public bool Write(string fileName)
        {
            // An empty file name returns false without creating a file.
            if (fileName.Length == 0)
                return false;

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartElement(name);
                writer.WriteAttributeString("Version", writeVersion.ToString());
                writer.WriteElementString("DefaultConnectionProtocol", this.DefaultConnectionProtocol.ToString());
                writer.WriteElementString("DefaultHostname", DefaultHostname);
                // IPAddress.ToString gives the textual form that IPAddress.Parse in Read accepts.
                writer.WriteElementString("DefaultIPAddress", DefaultIPAddress.ToString());
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            return true;
        }

        public bool Read(string fileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {

                reader.Read();

                // IsStartElement moves the reader past the XML declaration and whitespace to the
                // root element, so the name check sees the root.
                reader.IsStartElement();
                if (this.name == reader.Name)
                {
                    string value = reader.GetAttribute("Version");
                    if (value != null)
                        int.Parse(value);
                }
                else
                    throw new System.FieldAccessException("Cannot read " + this.name);
                bool readCombinedVariable = false;
                while (reader.Read())
                {
                    // Only the root's end element stops the loop; end tags of child elements are
                    // passed over.
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.Name == this.name) break;
                    }
                    else if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                    {
// ReSharper disable once StringLiteralTypo
                        if ("DefaultConnectionProtocol" == reader.Name)
                        {
                            // Enum.Parse is case-sensitive here and throws on a name other than
                            // NamedPipes or TCP.
                            DefaultConnectionProtocol = (enConnectionProtocol)Enum.Parse(typeof(enConnectionProtocol), reader.ReadString());
                            readCombinedVariable = true;
                        }
                        else if ("DefaultHostname" == reader.Name)
                        {
                            DefaultHostname = reader.ReadString();
                            readCombinedVariable = true;
                        }
                        else if ("DefaultIPAddress" == reader.Name)
                        {
                            DefaultIPAddress = IPAddress.Parse(reader.ReadString());
                            readCombinedVariable = true;
                        }
                    }
                }
                // True if at least one of the three settings was found; false means every property
                // kept its previous value.
                return readCombinedVariable;
            }
        }
    }
}
