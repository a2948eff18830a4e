/*
 * Writes sorted units to two files and reads them back. Per-unit data and the Tick, Duration and
 * Count attributes go into an XML file at fileName. Each unit's STA, upsampled source signal and
 * cutouts go into a MATLAB file at fileName plus "_units.mat". Import reads the XML first, then
 * finds each matrix by the name GetBaseName builds, so matrix names must match exactly between the
 * two methods.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MathNet.Numerics.Data.Matlab;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
    public static class UnitXmlMatlabIO
    {
        /// Writes the sorted units to Files.
        /// <param name="fileName">Name of the file.</param>
        /// <param name="sortedUnits">The sorted units.</param>
        /// <param name="tick">The tick.</param>
        /// <param name="duration">The duration.</param>
        public static async Task Export(string fileName, List<Branelor.CMOS.Base.NeuronUnit> sortedUnits, long tick, long duration)
        {
            // xml settings allow easy export
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("UnitExport");
                writer.WriteStartElement("SortedUnits");
                // Import reads these three attributes back and uses Count to know how many units
                // to read.
                writer.WriteAttributeString("Tick", tick.ToString());
                writer.WriteAttributeString("Duration", duration.ToString());
                writer.WriteAttributeString("Count", sortedUnits.Count.ToString());

                for (int i = 0; i < sortedUnits.Count; i++)
                {
                    // Units are written in list order, and each gets its position as an index.
                    await sortedUnits[i].Write(writer, i);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // matlab part
            List<MatlabMatrix> matrices = new List<MatlabMatrix>();
            foreach (var neuronUnit in sortedUnits)
            {
                var baseName = GetBaseName(neuronUnit);
                foreach (var kvp in await neuronUnit.STA.GetAsync())
                {
                    var staName = baseName + "_STA_" + kvp.Key.ToString();
                    // One matrix is written per STA key, named with that key; Import reads its
                    // first column back.
                    matrices.Add(MathNet.Numerics.Data.Matlab.MatlabWriter.Pack(DenseMatrix.OfColumnArrays(kvp.Value), staName));
                }
                var sourceSignal = await neuronUnit.SourceSignal.GetAsync();
                if (sourceSignal != null)
                {
                    matrices.Add(MathNet.Numerics.Data.Matlab.MatlabWriter.Pack(DenseMatrix.OfColumnArrays(sourceSignal), baseName + "_upsampled"));
                }
                // Only peaks that have a cutout are packed, one column each.
                var list = (from x in await neuronUnit.Peaks.GetWithCutoutAsync() where x.Cutout != null select x.Cutout).ToList();
                if (list.Count > 0)
                {
                    matrices.Add(MathNet.Numerics.Data.Matlab.MatlabWriter.Pack(DenseMatrix.OfColumnArrays(list), baseName + "_cutouts"));
                }
            }

            var Name = fileName + "_units.mat";
            // Any earlier MATLAB file of the same name is deleted before the new one is stored.
            if (File.Exists(Name))
            {
                File.Delete(Name);
            }
            MathNet.Numerics.Data.Matlab.MatlabWriter.Store(Name, matrices);
        }

        private static string GetBaseName(Branelor.CMOS.Base.NeuronUnit neuronUnit)
        {
            // MATLAB variable names allow only letters, digits and underscores, so hyphens are
            // removed from the ID. A unit with sensor 3 and ROI 0 gives "unit_3_0_" followed by 32
            // hex digits.
            return "unit_" + neuronUnit.SensorID.ToString() + "_" + neuronUnit.RoiIndex.ToString() + "_" + neuronUnit.ID.ToString().Replace("-", "");
        }

        public static void Import(string fileName, out List<Branelor.CMOS.Base.NeuronUnit> sortedUnits, out long tick, out long duration)
        {
            // These stay -1 if no SortedUnits element is found.
            tick = -1;
            duration = -1;
            sortedUnits = new List<Branelor.CMOS.Base.NeuronUnit>();
            using (XmlReader reader = XmlReader.Create(fileName))
            {
                reader.Read();
                reader.IsStartElement();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "SortedUnits")
                    {
                        break;
                    }

                    // Reads exactly Count units one after another, so each NeuronUnit.Read call
                    // must consume one unit's XML.
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement && reader.Name == "SortedUnits")
                    {
                        int unitCount = int.Parse(reader.GetAttribute("Count"));
                        tick = long.Parse(reader.GetAttribute("Tick"));
                        duration = long.Parse(reader.GetAttribute("Duration"));
                        for (int i = 0; i < unitCount; i++)
                        {
                            Branelor.CMOS.Base.NeuronUnit temp = new Branelor.CMOS.Base.NeuronUnit();
                            temp.Read(reader);
                            sortedUnits.Add(temp);
                        }
                    }
                }
            }

            // matlab part
            var matlabList = MatlabReader.List(fileName + "_units.mat");
            foreach (var neuronUnit in sortedUnits)
            {
                var baseName = GetBaseName(neuronUnit);
                // STA keys come from the unit read from XML; each key picks its matrix by name.
                var keys = neuronUnit.STA.GetKeys().ToList();
                Dictionary<int, double[]> matlabSTA = new Dictionary<int, double[]>();
                foreach (var key in keys)
                {
                    var staName = baseName + "_STA_" + key.ToString();
                    var matrix = matlabList.Find(m => m.Name == staName);
                    if (matrix == null)
                    {
                        System.Console.WriteLine("!!");
                    }
                    var temp = MatlabReader.Unpack<double>(matrix);
                    matlabSTA.Add(key, temp.Column(0).ToArray());
                }
                // Only the STA values are replaced; the intervals and tick read from XML are kept.
                neuronUnit.STA.Set(matlabSTA, neuronUnit.STA.PreInterval, neuronUnit.STA.PostInterval, neuronUnit.STA.Tick);
                var upsampledName = baseName + "_upsampled";
                var upsampledMatrix = matlabList.Find(m => m.Name == upsampledName);
                if (upsampledMatrix != null)
                {
                    var temp = MatlabReader.Unpack<double>(upsampledMatrix);
                    neuronUnit.SourceSignal.Set(temp.Column(0).ToArray(), neuronUnit.SourceSignal.Tick);
                }
                var cutoutName = baseName + "_cutouts";
                var cutoutMatrix = matlabList.Find(m => m.Name == cutoutName);
                if (cutoutMatrix != null)
                {
                    var temp = MatlabReader.Unpack<double>(cutoutMatrix);
                    // Cutouts are restored only when the column count equals the peak count, that
                    // is, only when every peak had a cutout at export. Column i is then given to
                    // peak i in the order the peaks are listed.
                    if (temp.ColumnCount == neuronUnit.Peaks.Count)
                    {
                        var peaks = neuronUnit.Peaks.GetWithoutCutout().ToList();
                        neuronUnit.Peaks.Clear();
                        for (int i = 0; i < temp.ColumnCount; i++)
                        {
                            peaks[i].Cutout = temp.Column(i).AsArray();
                        }
                        neuronUnit.Peaks.Set(peaks, neuronUnit.Peaks.Tick, false);
                    }
                }
            }
        }
    }
}
