/*
 * Saves a list of SpatialRoi objects to an XML file under one root Rois element and loads them
 * back. Each roi writes and reads its own content through the shared writer or reader. This class
 * only handles the root element, its Count attribute and the position of the reader.
 */
using System.Xml;
using System.Collections.Generic;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
	/// <summary>
	/// Save Rois to xml-file.
	/// </summary>
	public static class RoiIO
	{
		public static void Write(string fileName, List<SpatialRoi> rois)
		{
			var xmlWriterSettings = new XmlWriterSettings
			{
				Indent = true
			};

			// The using block disposes the writer, which closes the file once the document is
			// ended.
			using (XmlWriter writer = XmlWriter.Create(fileName, xmlWriterSettings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("Rois");
				// Read relies on this attribute to know how many rois follow, not on counting
				// child elements.
				writer.WriteAttributeString("Count", rois.Count.ToString());

				foreach (var roi in rois)
				{
					roi.Write(writer);
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		public static List<SpatialRoi> Read(string fileName)
		{
			var rois = new List<SpatialRoi>();

			using (XmlReader reader = XmlReader.Create(fileName))
			{
				reader.IsStartElement();
				do
				{
					if (reader.NodeType == XmlNodeType.EndElement)
					{
						if (reader.Name == "Rois")
							break;
					}

					if (reader.NodeType == XmlNodeType.Element)
					{
						// An empty Rois element holds no rois; continue jumps to reader.Read() in
						// the loop condition, and the list stays empty.
						if (reader.IsEmptyElement)
							continue;

						if (reader.Name == "Rois")
						{
							// GetAttribute returns null when Count is missing, and int.Parse then
							// throws.
							var count = int.Parse(reader.GetAttribute("Count"));

							for (int i = 0; i < count; i++)
							{
								// The reader is advanced one node before each SpatialRoi.Read,
								// which then reads from that position.
								reader.Read();
								var spatialRoi = new SpatialRoi();
								spatialRoi.Read(reader);
								rois.Add(spatialRoi);
							}
						}
					}
				} while (reader.Read());
			}

			return rois;
		}
	}
}
