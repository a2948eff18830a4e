/*
 * Writes HDF5 files with the writer and checks them through the reader. The first test covers
 * identifiers, source metadata, typed group attributes, a compound settings dataset with
 * attributes and block metadata, a spike metadata dataset, and an event dataset grown while events
 * are appended. The second test links a result file to a raw file's acquisition group and checks
 * that linking a raw file to itself keeps its real group. Every file goes to the temp directory
 * under a unique name and is deleted in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class Hdf5Tests
    {
        /// <summary>
        /// The name comes after the GUID, so the extension stays at the end, for example
        /// "_results.cmtr".
        /// </summary>
        private static string TempFile(string name)
        {
            return Path.Combine(Path.GetTempPath(), "hdf5tests_" + Guid.NewGuid().ToString("N") + "_" + name);
        }

        [Fact]
        public void ResultFileRoundTripsGroupsAttributesSettingsAndEvents()
        {
            string file = TempFile("results.cmtr");
            var toolID = new Identifier("Tool", Guid.NewGuid(), "My Tool", Guid.NewGuid());
            var settingsID = new Identifier("Settings", Guid.NewGuid(), "My Settings", Guid.NewGuid());
            var eventMeta = new Dictionary<int, InfoEvent> { [7] = new InfoEvent { EventID = 7 }, [9] = new InfoEvent { EventID = 9 } };
            // With inclusive bounds, Frame(1, 2, 2, 4) is 2 wide and 3 high, which matches the 2 x
            // 3 SensorID array.
            var block = new DataBlockMeta { Tick = 50, From = 100, To = 900, Region = new Frame(1, 2, 2, 4), SensorID = new[,] { { 1, 2, 3 }, { 4, 5, 6 } } };

            using (var writer = new Writer())
            {
                writer.Create(file);
                // These three values are read back below as Version, From and To.
                var group = writer.AddSourceGroup(toolID, new DataSourceMeta(3, 1000, 5000));
                // One attribute is stored as a long and one as an int. The casts when reading back
                // would fail if either type changed.
                group.Attributes.Add("Roi.From", 11L);
                group.Attributes.Add("Count", 4);
                writer.AddGroup(group, new Identifier("Sub", Guid.NewGuid(), "Unit 1", Guid.NewGuid()));

                // A settings row as SettingsBase.ToArray writes it: a char* (as Int64), an int32 and a double.
                var row = new List<byte>();
                // Field order and sizes are 8 + 4 + 8 = 20 bytes without padding, at offsets 0, 8
                // and 12, as the reads below expect.
                row.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi("Butterworth").ToInt64()));
                row.AddRange(BitConverter.GetBytes(42));
                row.AddRange(BitConverter.GetBytes(2.5));
                var type = new List<Tuple<string, enRawDataType>>
                {
                    Tuple.Create("Family", enRawDataType.String), Tuple.Create("Order", enRawDataType.Int32), Tuple.Create("Cutoff", enRawDataType.Double),
                };
                // The 2 comes back as the dataset's Version attribute, and the dims { 1 } make the
                // dataset one row.
                var settings = writer.WriteCustomDataset(group, settingsID, 2, type, new ulong[] { 1 }, row.ToArray());
                writer.SetAttribute(settings, enRawDataType.Int64, "Tick", 50);
                writer.SetAttribute(settings, enRawDataType.Double, "Threshold", 4.5);
                writer.SetAttribute(settings, enRawDataType.String, "Unit", "V");
                // Block metadata goes onto the same settings dataset and is read back from it with
                // DataBlockMeta.Read.
                block.Write(settings);

                group.WriteMetaDataset(new Dictionary<int, InfoSpike> { [3] = new InfoSpike { ID = 3, Label = "Unit 3", PreInterval = 1000, PostInterval = 2000, Tick = 50, Unit = new Unit(enUnit.Microvolt, -9) } });

                // 250 events are appended in chunks of 100 to a dataset created with room for 100.
                var events = new DataIOEvent(eventMeta);
                events.Create(group, "Events");
                for (int i = 0; i < 250; i++)
                {
                    // ID 9 goes to every i divisible by 3 and ID 7 to the rest, with time stamp
                    // 1000 * i and the info value i.
                    events.Append(new DataEvent<uint>(i % 3 == 0 ? 9 : 7, 1000L * i, 5, new uint[] { (uint)i }));
                }
                events.Close();
            }

            var reader = new Reader();
            try
            {
                reader.Open(file);
                Assert.Equal(BaseH5IO.TypeIDFile, reader.File.FileID.TypeID);
                var group = reader.File.CustomData[toolID.InstanceID];
                var id = new Identifier();
                id.Read(group);
                Assert.Equal(new[] { "Tool", "My Tool" }, new[] { id.Type, id.Instance });
                Assert.Equal(toolID.TypeID, id.TypeID);
                // The type id is stored as an attribute holding the GUID's string form.
                Assert.Equal(toolID.TypeID.ToString(), (string)group.Attributes["ID.TypeID"].Value);
                var meta = new DataSourceMeta();
                meta.Read(group);
                Assert.Equal(new long[] { 3, 1000, 5000 }, new long[] { meta.Version, meta.From, meta.To });
                Assert.Equal(11L, (long)group.Attributes["Roi.From"].Value);
                Assert.Equal(4, (int)group.Attributes["Count"].Value);
                Assert.False(group.Attributes.Exists("Missing"));
                Assert.Equal("Unit 1", group.Groups.Single().Name);

                var settings = group.Datasets.Single(d => d.Name == "My Settings");
                // 20 = 8 + 4 + 8, so the compound type has no padding between its fields.
                Assert.Equal(20, settings.DataType.Size);
                Assert.Equal(new[] { 8, 4, 8 }, settings.DataType.CompoundTypes.Select(m => m.Size));
                Assert.Equal(2, (int)settings.Attributes["Version"].Value);
                Assert.Equal(50L, (long)settings.Attributes["Tick"].Value);
                Assert.Equal(4.5, (double)settings.Attributes["Threshold"].Value);
                Assert.Equal("V", (string)settings.Attributes["Unit"].Value);
                var data = settings.ReadByteArray().Data;
                // The stored address still points at the unmanaged copy made while writing, since
                // this read happens in the same process.
                Assert.Equal("Butterworth", Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(data, 0))));
                Assert.Equal(42, BitConverter.ToInt32(data, 8));
                Assert.Equal(2.5, BitConverter.ToDouble(data, 12));
                var readBlock = new DataBlockMeta();
                readBlock.Read(settings);
                Assert.Equal(new long[] { 50, 100, 900 }, new[] { readBlock.Tick, readBlock.From, readBlock.To });
                Assert.Equal(block.Region.ToString(), readBlock.Region.ToString());
                // Assert.Equal compares the two 2 x 3 arrays element by element.
                Assert.Equal(block.SensorID, readBlock.SensorID);
                settings.Close();

                // Finds the spike metadata dataset by its type id attribute rather than by name.
                var spikeMeta = group.Datasets.Single(d => d.Attributes["ID.TypeID"].Value.Equals(BaseH5IO.TypeIDSpikeEntityMeta.ToString())).ReadSpikeMetaDataset()[3];
                Assert.Equal(new object[] { "Unit 3", 1000L, 2000L, 50L, enUnit.Microvolt, -9 }, new object[] { spikeMeta.Label, spikeMeta.PreInterval, spikeMeta.PostInterval, spikeMeta.Tick, spikeMeta.Unit.Type, spikeMeta.Unit.Exponent });

                var eventSet = group.Datasets.Single(d => d.Name == "Events");
                // The dataset grew to hold all 250 appended events.
                Assert.Equal(new ulong[] { 250 }, eventSet.FileSpace.Dims);
                var stream = new DataIOEvent(eventMeta);
                stream.Open(eventSet);
                Assert.Equal(BaseH5IO.TypeIDEventEntityData, stream.ID.TypeID);
                var read = stream.ReadEvents<uint>();
                // The multiples of 3 from 0 to 249 number 249 / 3 + 1 = 84, which leaves 250 - 84
                // = 166 events for ID 7.
                Assert.Equal(84, read[9].Count);
                Assert.Equal(166, read[7].Count);
                var last = read[9].Last();
                // The last event with ID 9 is i = 249, so its time stamp is 249000 and its info is
                // 249.
                Assert.Equal(new long[] { 249000, 5, 249 }, new long[] { last.TimeStamp, last.Duration, last.Info[0] });
            }
            finally
            {
                // Runs even when an assertion fails, so the reader is closed before the file is
                // deleted.
                reader.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void AcquisitionLinkResolvesToRawFileAndRawFileKeepsItsOwn()
        {
            string raw = TempFile("raw.cmcr");
            string result = TempFile("result.cmtr");
            // Uses the acquisition name as the instance name, so the group is found by that name
            // in both files.
            var acquisitionID = new Identifier("Acquisition", Guid.NewGuid(), Hdf5File.AcquisitionName, Guid.NewGuid());
            try
            {
                using (var writer = new Writer())
                {
                    writer.Create(raw);
                    writer.AddGroup(writer.Root, acquisitionID);
                }
                using (var writer = new Writer())
                {
                    writer.Create(result);
                }
                // This static form is given both paths and links the result file to the raw file's
                // acquisition.
                Writer.AddLinkToExternalAcquisition(result, raw);

                // Linking a raw data file to itself keeps its own recording group.
                using (var writer = new Writer())
                {
                    writer.Open(raw);
                    // This instance form is given only its own path and acts on the raw file that
                    // is open.
                    writer.AddLinkToExternalAcquisition(raw);
                }

                using (var reader = new Reader())
                {
                    reader.Open(result);
                    Assert.Equal(Path.GetFullPath(raw), reader.File.Root.GetExternalLinkTarget(Hdf5File.AcquisitionName));
                    var linked = new Identifier();
                    // Opening the name through the Groups indexer follows the link and reads the
                    // raw file's identifier.
                    linked.Read(reader.File.Root.Groups[Hdf5File.AcquisitionName]);
                    Assert.Equal(acquisitionID.InstanceID, linked.InstanceID);
                    // Enumerating Groups lists only real groups, so the linked name does not show
                    // up in the result file.
                    Assert.Empty(reader.File.Root.Groups.Where(g => g.Name == Hdf5File.AcquisitionName));
                }
                using (var reader = new Reader())
                {
                    reader.Open(raw);
                    // The raw file keeps no external link and still holds exactly one real
                    // acquisition group.
                    Assert.Null(reader.File.Root.GetExternalLinkTarget(Hdf5File.AcquisitionName));
                    Assert.Single(reader.File.Root.Groups.Where(g => g.Name == Hdf5File.AcquisitionName));
                }
            }
            finally
            {
                File.Delete(raw);
                File.Delete(result);
            }
        }
    }
}
