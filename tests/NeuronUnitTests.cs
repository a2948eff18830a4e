/*
 * Round-trips a fully populated NeuronUnit through its two HDF5 record layouts and through its XML
 * form. The scalar measures are compared as one array, and the tags, ROI, unmixing, STA and peak
 * data are compared separately. MakeUnit gives every test the same unit, and Measures flattens its
 * scalar fields so that a single assertion compares them all. The XML test also checks that
 * changing the peak threshold after reading changes which peaks count as spike times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class NeuronUnitTests
    {
        private static NeuronUnit MakeUnit()
        {
            var unit = new NeuronUnit(4, new SpatialRoi(new[] { new Point2(2, 3), new Point2(3, 3) }), new Dictionary<int, double[]> { [35] = new[] { 0.5, -0.25 }, [36] = new[] { 1.0 / 3, 2 } })
            {
                // IsoINN is NaN so that the round trips must carry it. The arrays from Measures
                // compare their doubles with Equals, under which NaN equals NaN.
                SensorID = 35, Row = 4, Column = 3, NoiseStd = 1.5, SDScore = 0.1, AmplitudeSD = 0.7, RSTD = 0.05, IsoINN = double.NaN, IsoIBg = 3.25,
                Separability = 8, SNR = 12.5, Skewness = -2.5, Kurtosis = 9, IcaIterations = 17, IcaConverged = true, Tags = new List<string> { "good", "axon" },
            };
            unit.STA.Set(new Dictionary<int, double[]> { [35] = new[] { -1.0, 4 }, [36] = new[] { 2.0, -3 } }, 2000, 3000, 50);
            // The three peaks have amplitudes -9, -2 and -8, and only the middle one is flagged
            // false. With the threshold read back as -8, only times 100 and 900 are spikes.
            unit.Peaks.Set(new List<SourcePeak> { new SourcePeak(100, -9, new[] { 1.0, 2 }, true), new SourcePeak(700, -2, new[] { 3.0, 4 }, false), new SourcePeak(900, -8, new[] { 5.0, 6 }, true) }, 10, false);
            unit.SourceSignal.Set(new double[100], 10);
            return unit;
        }

        /// <summary>
        /// Holds only the scalar fields, in a fixed order, so a mismatch in any of them fails one
        /// Assert.Equal. Tags, ROI and arrays are compared by the tests themselves.
        /// </summary>
        private static object[] Measures(NeuronUnit u)
        {
            return new object[] { u.RoiIndex, u.SensorID, u.Row, u.Column, u.NoiseStd, u.SDScore, u.AmplitudeSD, u.RSTD, u.IsoINN, u.IsoIBg, u.Separability, u.SNR, u.Skewness, u.Kurtosis, u.IcaIterations, u.IcaConverged };
        }

        [Fact]
        public void UnitSurvivesItsHdf5RecordsWithAndWithoutTags()
        {
            var unit = MakeUnit();
            string file = Path.Combine(Path.GetTempPath(), "neuronunit_" + Guid.NewGuid().ToString("N") + ".cmtr");
            var toolID = new Identifier("Sorter", Guid.NewGuid(), "Spike Sorter", Guid.NewGuid());
            using (var writer = new Writer())
            {
                writer.Create(file);
                var group = writer.AddSourceGroup(toolID, new DataSourceMeta(1, 0, 1000));
                // The same unit goes into two datasets of one group, one in the layout without
                // tags and one in the layout with them. Each dataset passes the matching flag to
                // ToArray.
                writer.WriteCustomDataset(group, new Identifier("Units", Guid.NewGuid(), "Units", Guid.NewGuid()), 1, NeuronUnit.GetH5DataType(), new ulong[] { 1 }, unit.ToArray(1, false));
                writer.WriteCustomDataset(group, new Identifier("Unit Info", Guid.NewGuid(), "Unit Info", Guid.NewGuid()), 1, NeuronUnit.GetH5DataTypeWithTags(), new ulong[] { 1 }, unit.ToArray(1, true));
            }
            var reader = new Reader();
            try
            {
                reader.Open(file);
                var datasets = reader.File.CustomData[toolID.InstanceID].Datasets.ToList();
                // Starts with a tag of its own, because reading the record without tags must leave
                // it as it is.
                var withoutTags = new NeuronUnit { Tags = new List<string> { "kept" } };
                withoutTags.ToObject(datasets.Single(d => d.Name == "Units").ReadByteArray().Data, 1, false);
                var withTags = new NeuronUnit();
                withTags.ToObject(datasets.Single(d => d.Name == "Unit Info").ReadByteArray().Data, 1, true);

                Assert.Equal(Measures(unit), Measures(withoutTags));
                Assert.Equal(new[] { "kept" }, withoutTags.Tags);
                Assert.Equal(Measures(unit), Measures(withTags));
                Assert.Equal(unit.Tags, withTags.Tags);
                // Closes the datasets here, before the reader is closed in the finally block.
                datasets.ForEach(d => d.Close());
            }
            finally
            {
                // Runs whether or not an assertion failed, so a failing test still deletes its
                // temporary file.
                reader.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void UnitsSurviveTheirXmlFormAndThresholdSetsTheSpikes()
        {
            var units = new[] { MakeUnit(), MakeUnit() };
            // The second unit has no tags, so the XML must carry an empty tag list as well.
            units[1].Tags.Clear();
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("SortedUnits");
                for (int i = 0; i < units.Length; i++)
                {
                    // Write is asynchronous, and waiting on each call keeps the two units in order
                    // inside the single SortedUnits element.
                    units[i].Write(writer, i).Wait();
                }
                writer.WriteEndElement();
            }

            var read = new List<NeuronUnit>();
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                // As the XML import does: each Read finds the next unit from where the last one ended.
                read.Add(new NeuronUnit());
                read[0].Read(reader);
                read.Add(new NeuronUnit());
                read[1].Read(reader);
            }

            for (int i = 0; i < units.Length; i++)
            {
                Assert.Equal(units[i].ID, read[i].ID);
                Assert.Equal(Measures(units[i]), Measures(read[i]));
                Assert.Equal(units[i].Tags, read[i].Tags);
                Assert.Equal(units[i].Roi, read[i].Roi);
                Assert.Equal(units[i].Unmixing[36], read[i].Unmixing[36]);
                Assert.Equal(new[] { 35, 36 }, read[i].STA.GetKeys());
                Assert.Equal(new long[] { 2000, 3000, 50, 10 }, new[] { read[i].STA.PreInterval, read[i].STA.PostInterval, read[i].STA.Tick, read[i].SourceSignal.Tick });
                // At the stored threshold the -2 peak at 700 is left out, so two of the three
                // peaks are spike times.
                Assert.Equal(new long[] { 100, 900 }, read[i].Time);
                Assert.Equal(3, read[i].Peaks.Count);
            }

            // Moving the threshold above the excluded peak's amplitude makes it a spike too.
            Assert.Equal(-8, read[0].Peaks.Threshold);
            // At -1 the -2 peak also lies at or below the threshold, so all three times become
            // spikes.
            read[0].Peaks.Threshold = -1;
            Assert.Equal(new long[] { 100, 700, 900 }, read[0].Time);
            // Checked on the unit built by MakeUnit, not on the one read back.
            Assert.Equal(20, units[0].Peaks.CutoutWidth);
        }
    }
}
