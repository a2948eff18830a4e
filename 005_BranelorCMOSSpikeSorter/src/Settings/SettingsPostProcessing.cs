/*
 * Holds the noise-rejection and redundancy-removal thresholds and maps them to a byte buffer, HDF5
 * field descriptors, a copy operation and value equality. The layout is at version 2: ToArray
 * always writes the min-peaks enable flag, while ToObject skips that field for version 1 buffers,
 * which lack it. The write order in ToArray, the read order in ToObject and the list in
 * GetH5DataType line up field by field, and the version guard is what keeps version 1 buffers
 * readable.
 */
using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeSorter.Settings
{
	// 6.   Post processing
	[Serializable]
	public class SettingsPostProcessing : SettingsBase
    {
		#region Constructor

		/// <summary>
		/// Version 2 marks the layout that includes the enable flag; the defaults below make a
		/// fresh instance usable without deserialization.
		/// </summary>
		public SettingsPostProcessing(string name)
		{
			Version = 2;
			ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
			
			NoiseRejectionMaxRSTD = (decimal) 0.5;
			NoiseRejectionMinAbsoluteSkewness = (decimal) 0.1;
			NoiseRejectionMinPeaksPerSecond = 1;
			// This value also remains in place after reading a version 1 buffer, since ToObject
			// then never assigns the flag.
			NoiseRejectionEnableMinPeaksCriterion = true;
			
			RedundancyRemovalMaxDistance = 16;
			RedundancyRemovalFractionCoincidentSpikes = (decimal) 0.5;
			RedundancyRemovalAverageWaveformSimilarity = (decimal) 0.5;
			RedundancyRemovalMaxSpikeShift = 500;
			RedundancyRemovalJitter = 1000;
		}

		#endregion
		
		#region Serialization interface

		public static string Type = "SettingsPostProcessing";
		public static Guid TypeID = Guid.Parse("F20B653E-25FB-4F7A-AE8A-F35044F46720");

		/// <summary>
		/// The buffer is 8 + 8 + 4 + 4 bytes of noise-rejection fields, then 4 + 8 + 8 + 8 + 8
		/// bytes of redundancy-removal fields, 60 bytes in all, with decimals stored as doubles.
		/// </summary>
		public override byte[] ToArray()
		{
			var byteArray = new List<byte>();

			byteArray.AddRange(BitConverter.GetBytes((double)NoiseRejectionMaxRSTD));
			byteArray.AddRange(BitConverter.GetBytes((double)NoiseRejectionMinAbsoluteSkewness));
			byteArray.AddRange(BitConverter.GetBytes(NoiseRejectionMinPeaksPerSecond));
			// Stored as an Int32 of 0 or 1 so ToObject can read it back with ToInt32 and
			// Convert.ToBoolean, where any nonzero value gives true.
			byteArray.AddRange(BitConverter.GetBytes(Convert.ToInt32(NoiseRejectionEnableMinPeaksCriterion)));
			
			byteArray.AddRange(BitConverter.GetBytes(RedundancyRemovalMaxDistance));
			byteArray.AddRange(BitConverter.GetBytes((double)RedundancyRemovalFractionCoincidentSpikes));
			byteArray.AddRange(BitConverter.GetBytes((double)RedundancyRemovalAverageWaveformSimilarity));
			byteArray.AddRange(BitConverter.GetBytes(RedundancyRemovalMaxSpikeShift));
			byteArray.AddRange(BitConverter.GetBytes(RedundancyRemovalJitter));
			
			return byteArray.ToArray();
		}

		public override void ToObject(byte[] buffer, int version)
		{
			int offset = 0;
			ToObject(buffer, version, ref offset);
		}

		/// <summary>
		/// Reads in ToArray's order and advances offset, so several settings blocks can be decoded
		/// one after another from a single buffer.
		/// </summary>
		public void ToObject(byte[] buffer, int version, ref int offset)
		{
			NoiseRejectionMaxRSTD = (decimal) BitConverter.ToDouble(buffer, offset);
			offset += 8;
			NoiseRejectionMinAbsoluteSkewness = (decimal) BitConverter.ToDouble(buffer, offset);
			offset += 8;
			NoiseRejectionMinPeaksPerSecond = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			// A version 1 buffer has no flag, and reading one anyway would shift every later field
			// by 4 bytes. For example, RedundancyRemovalMaxDistance sits at offset 20 in a 56-byte
			// version 1 buffer but at offset 24 in a version 2 buffer.
			if (version > 1)
			{
				NoiseRejectionEnableMinPeaksCriterion = Convert.ToBoolean(BitConverter.ToInt32(buffer, offset));
				offset += 4;
			}
			
			RedundancyRemovalMaxDistance = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			RedundancyRemovalFractionCoincidentSpikes = (decimal) BitConverter.ToDouble(buffer, offset);
			offset += 8;
			RedundancyRemovalAverageWaveformSimilarity = (decimal) BitConverter.ToDouble(buffer, offset);
			offset += 8;
			RedundancyRemovalMaxSpikeShift = BitConverter.ToInt64(buffer, offset);
			offset += 8;
			RedundancyRemovalJitter = BitConverter.ToInt64(buffer, offset);
			offset += 8;
		}

		/// <summary>
		/// Lists the fields in the same order as ToArray; these names become the HDF5 member names.
		/// </summary>
		public override List<Tuple<string, enRawDataType>> GetH5DataType()
		{	
			return new List<Tuple<string, enRawDataType>>
			{
				new Tuple<string, enRawDataType>("NoiseRejectionMaxRSTD", enRawDataType.DOUBLE),
				new Tuple<string, enRawDataType>("NoiseRejectionMinAbsoluteSkewness", enRawDataType.DOUBLE),
				new Tuple<string, enRawDataType>("NoiseRejectionMinPeaksPerSecond", enRawDataType.UINT32),
				new Tuple<string, enRawDataType>("NoiseRejectionEnableMinPeaksCriterion", enRawDataType.UINT32),
				new Tuple<string, enRawDataType>("RedundancyRemovalMaxDistance", enRawDataType.UINT32),
				new Tuple<string, enRawDataType>("RedundancyRemovalFractionCoincidentSpikes", enRawDataType.DOUBLE),
				new Tuple<string, enRawDataType>("RedundancyRemovalAverageWaveformSimilarity", enRawDataType.DOUBLE),
				new Tuple<string, enRawDataType>("RedundancyRemovalMaxSpikeShift", enRawDataType.UINT64),
				new Tuple<string, enRawDataType>("RedundancyRemovalJitter", enRawDataType.UINT64),
			};
		}

		/// <summary>
		/// Acts only on another SettingsPostProcessing, copies all nine fields and then calls
		/// NotifyReset once; any other type is ignored.
		/// </summary>
		public override void Copy(SettingsBase copyFrom)
		{
			if (copyFrom is SettingsPostProcessing settings)
			{
				NoiseRejectionMaxRSTD = settings.NoiseRejectionMaxRSTD;
				NoiseRejectionMinAbsoluteSkewness = settings.NoiseRejectionMinAbsoluteSkewness;
				NoiseRejectionMinPeaksPerSecond = settings.NoiseRejectionMinPeaksPerSecond;
				NoiseRejectionEnableMinPeaksCriterion = settings.NoiseRejectionEnableMinPeaksCriterion;
				RedundancyRemovalMaxDistance = settings.RedundancyRemovalMaxDistance;
				RedundancyRemovalFractionCoincidentSpikes = settings.RedundancyRemovalFractionCoincidentSpikes;
				RedundancyRemovalAverageWaveformSimilarity = settings.RedundancyRemovalAverageWaveformSimilarity;
				RedundancyRemovalMaxSpikeShift = settings.RedundancyRemovalMaxSpikeShift;
				RedundancyRemovalJitter = settings.RedundancyRemovalJitter;

				NotifyReset();
			}
		}
		
		#endregion
		
		#region Settings
		
		public decimal NoiseRejectionMaxRSTD { get; set; }
		public decimal NoiseRejectionMinAbsoluteSkewness { get; set; }
		public int NoiseRejectionMinPeaksPerSecond { get; set; }
		public bool NoiseRejectionEnableMinPeaksCriterion { get; set; }

		public int RedundancyRemovalMaxDistance { get; set; }
		public decimal RedundancyRemovalFractionCoincidentSpikes { get; set; }
		public decimal RedundancyRemovalAverageWaveformSimilarity { get; set; }
		public long RedundancyRemovalMaxSpikeShift { get; set; }
		public long RedundancyRemovalJitter { get; set; }

		#endregion
		
		#region Equality comparers

		/// <summary>
		/// Equality covers all nine settings and ignores ID and Version; decimals compare by value,
		/// so 0.5m equals 0.50m.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SettingsPostProcessing settings)) return false;

			return NoiseRejectionMaxRSTD == settings.NoiseRejectionMaxRSTD && NoiseRejectionMinAbsoluteSkewness == settings.NoiseRejectionMinAbsoluteSkewness && NoiseRejectionMinPeaksPerSecond == settings.NoiseRejectionMinPeaksPerSecond && NoiseRejectionEnableMinPeaksCriterion == settings.NoiseRejectionEnableMinPeaksCriterion && RedundancyRemovalMaxDistance == settings.RedundancyRemovalMaxDistance && RedundancyRemovalFractionCoincidentSpikes == settings.RedundancyRemovalFractionCoincidentSpikes && RedundancyRemovalAverageWaveformSimilarity == settings.RedundancyRemovalAverageWaveformSimilarity && RedundancyRemovalMaxSpikeShift == settings.RedundancyRemovalMaxSpikeShift && RedundancyRemovalJitter == settings.RedundancyRemovalJitter;
		}

		/// <summary>
		/// Hashes the same nine fields that Equals compares, in declaration order.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 1854291355;
			hashCode = hashCode * -1521134295 + NoiseRejectionMaxRSTD.GetHashCode();
			hashCode = hashCode * -1521134295 + NoiseRejectionMinAbsoluteSkewness.GetHashCode();
			hashCode = hashCode * -1521134295 + NoiseRejectionMinPeaksPerSecond.GetHashCode();
			hashCode = hashCode * -1521134295 + NoiseRejectionEnableMinPeaksCriterion.GetHashCode();
			hashCode = hashCode * -1521134295 + RedundancyRemovalMaxDistance.GetHashCode();
			hashCode = hashCode * -1521134295 + RedundancyRemovalFractionCoincidentSpikes.GetHashCode();
			hashCode = hashCode * -1521134295 + RedundancyRemovalAverageWaveformSimilarity.GetHashCode();
			hashCode = hashCode * -1521134295 + RedundancyRemovalMaxSpikeShift.GetHashCode();
			hashCode = hashCode * -1521134295 + RedundancyRemovalJitter.GetHashCode();
			return hashCode;
		}
		#endregion
	}
}
