/*
 * Holds the peak-detection parameters of the spike sorter and converts them to and from a flat
 * byte buffer, a list of named HDF5 field types, a field-by-field copy and value equality. ToArray
 * writes the fields in a fixed order and ToObject reads them back in that same order while
 * advancing an offset, so those two and GetH5DataType must change together. SettingsUpsampling is
 * an immutable value that only its two factories can build, so an instance without upsampling
 * always carries Tick 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeSorter.Settings
{
	// 3.	Peak Detection
	[Serializable]
	public class SettingsPeakDetection : SettingsBase
	{
		#region Constructor

		/// <summary>
		/// Sets version 1 and a fresh Guid for the identifier, then gives every setting a default
		/// so a new instance is complete before any deserialization or copy.
		/// </summary>
		public SettingsPeakDetection(string name)
		{
			Version = 1;
			ID = new Identifier(Type, TypeID, name, Guid.NewGuid());

			Upsampling = SettingsUpsampling.CreateNone();
			PeakDetectionThreshold = (decimal) 3.0;
			PeakDetectionAmplitudeClustering = enAmplitudeClustering.ExponentialGMM;
			PeakDetectionClusterMergeThreshold = (decimal) 0.05;
			PeakDetectionCutoutWidth = Branelor.Tools.Convert.Time("500 µs");
		}

		public enum enAmplitudeClustering
		{
			ExponentialGMM
		}

		#endregion
		
		#region Serialization interface

		public static string Type = "SettingsPeakDetection";
		public static Guid TypeID = Guid.Parse("3533ADED-B369-4529-836D-9629EB1A27A8");

		/// <summary>
		/// The buffer is 4 bytes for the upsampling flag followed by five 8-byte fields, 44 bytes
		/// in all; the decimal settings are narrowed to double on the way out.
		/// </summary>
		public override byte[] ToArray()
		{
			var byteArray = new List<byte>();

			// The bool becomes 0 or 1 as an Int32, which matches the 4-byte read in ToObject.
			byteArray.AddRange(BitConverter.GetBytes(Convert.ToInt32(Upsampling.Upsample)));
			byteArray.AddRange(BitConverter.GetBytes(Upsampling.Tick));
			byteArray.AddRange(BitConverter.GetBytes((double)PeakDetectionThreshold));
			byteArray.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(PeakDetectionAmplitudeClustering.ToString()).ToInt64()));
			byteArray.AddRange(BitConverter.GetBytes((double)PeakDetectionClusterMergeThreshold));
			byteArray.AddRange(BitConverter.GetBytes(PeakDetectionCutoutWidth));
			
			return byteArray.ToArray();
		}

		public override void ToObject(byte[] buffer, int version)
		{
			int offset = 0;
			ToObject(buffer, version, ref offset);
		}

		/// <summary>
		/// Reads the fields in exactly the order ToArray wrote them and advances offset past each
		/// one, so a caller can decode this block inside a larger buffer and carry on at the
		/// returned offset; a buffer that is too short makes BitConverter throw.
		/// </summary>
		public void ToObject(byte[] buffer, int version, ref int offset)
		{
			var upsample = Convert.ToBoolean(BitConverter.ToInt32(buffer, offset));
			offset += 4;
			// The tick is read even when upsampling is off so the offset stays aligned; CreateNone
			// then discards it, so a stored flag of 0 always yields Tick 0 whatever tick was
			// stored.
			var upsampleTick = BitConverter.ToInt64(buffer, offset);
			offset += 8;
			if(upsample)
				Upsampling = SettingsUpsampling.CreateForTick(upsampleTick);
			else
				Upsampling = SettingsUpsampling.CreateNone();
			
			// The value round-trips through double, so a decimal with more precision than a double
			// can hold comes back rounded.
			PeakDetectionThreshold = (decimal) BitConverter.ToDouble(buffer, offset);
			offset += 8;
			PeakDetectionAmplitudeClustering = (enAmplitudeClustering)Enum.Parse(typeof(enAmplitudeClustering), Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset))));
			offset += 8;
			PeakDetectionClusterMergeThreshold = (decimal) BitConverter.ToDouble(buffer, offset);
			offset += 8;
			PeakDetectionCutoutWidth = BitConverter.ToInt64(buffer, offset);
			offset += 8;
		}

		public override List<Tuple<string, enRawDataType>> GetH5DataType()
		{
			return new List<Tuple<string, enRawDataType>>
			{
				new Tuple<string, enRawDataType>("Upsampling", enRawDataType.UINT32),
				new Tuple<string, enRawDataType>("UpsamplingTick", enRawDataType.UINT64),

				new Tuple<string, enRawDataType>("PeakDetectionThreshold", enRawDataType.DOUBLE),
				new Tuple<string, enRawDataType>("PeakDetectionAmplitudeClustering", enRawDataType.STRING),
				new Tuple<string, enRawDataType>("PeakDetectionClusterMergeThreshold", enRawDataType.DOUBLE),
				new Tuple<string, enRawDataType>("PeakDetectionCutoutWidth", enRawDataType.UINT64),
			};
		}

		/// <summary>
		/// Acts only when the source is another SettingsPeakDetection; any other type leaves this
		/// object untouched and raises no notification. Sharing the Upsampling reference is enough
		/// because SettingsUpsampling has no setters.
		/// </summary>
		public override void Copy(SettingsBase copyFrom)
		{
			if (copyFrom is SettingsPeakDetection settings)
			{
				Upsampling = settings.Upsampling;
				PeakDetectionThreshold = settings.PeakDetectionThreshold;
				PeakDetectionAmplitudeClustering = settings.PeakDetectionAmplitudeClustering;
				PeakDetectionClusterMergeThreshold = settings.PeakDetectionClusterMergeThreshold;
				PeakDetectionCutoutWidth = settings.PeakDetectionCutoutWidth;

				NotifyReset();
			}
		}

		#endregion
		
		#region Settings

		public SettingsUpsampling Upsampling { get; set; }

		public decimal PeakDetectionThreshold { get; set; }
		public enAmplitudeClustering PeakDetectionAmplitudeClustering { get; set; }
		
		public decimal PeakDetectionClusterMergeThreshold { get; set; }
		
		/// <summary>
		/// The temporal width of the spike cutout [µs].
		/// </summary>
		public long PeakDetectionCutoutWidth { get; set; }

		#endregion
		
		#region Equality comparers

		/// <summary>
		/// Compares the five settings by value; ID and Version take no part, so two instances with
		/// different names still compare equal when their settings match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SettingsPeakDetection settings)) return false;
			
			return Upsampling.Equals(settings.Upsampling) && PeakDetectionThreshold == settings.PeakDetectionThreshold && PeakDetectionAmplitudeClustering == settings.PeakDetectionAmplitudeClustering && PeakDetectionClusterMergeThreshold == settings.PeakDetectionClusterMergeThreshold && PeakDetectionCutoutWidth == settings.PeakDetectionCutoutWidth;
		}

		/// <summary>
		/// Folds in the same five fields that Equals compares, so equal instances produce equal
		/// hashes.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 865820650;
			hashCode = hashCode * -1521134295 + Upsampling.GetHashCode();
			hashCode = hashCode * -1521134295 + PeakDetectionThreshold.GetHashCode();
			hashCode = hashCode * -1521134295 + PeakDetectionAmplitudeClustering.GetHashCode();
			hashCode = hashCode * -1521134295 + PeakDetectionClusterMergeThreshold.GetHashCode();
			hashCode = hashCode * -1521134295 + PeakDetectionCutoutWidth.GetHashCode();
			return hashCode;
		}

		#endregion
	}

	/// <summary>
	/// Upsampling settings that cannot be changed.
	/// </summary>
	[Serializable]
	public class SettingsUpsampling
	{
		public bool Upsample { get; }
		public long Tick { get; }

		/// <summary>
		/// Private, so instances come only from CreateNone and CreateForTick; because CreateNone
		/// fixes Tick at 0, GetHashCode, which includes Tick, stays consistent with Equals, which
		/// ignores Tick when Upsample is false.
		/// </summary>
		private SettingsUpsampling(bool upsample, long tick)
		{
			Upsample = upsample;
			Tick = tick;
		}

		public static SettingsUpsampling CreateNone()
		{
			return new SettingsUpsampling(false, 0);
		}

		public static SettingsUpsampling CreateForTick(long tick)
		{
			return new SettingsUpsampling(true, tick);
		}

		/// <summary>
		/// The Tick 0 guard avoids dividing by zero. Examples: Tick 50 gives "20 kHz"; Tick 64
		/// gives 1000 % 64 = 40, then 1000000 % 64 = 0, so "15625 Hz"; Tick 3 divides neither and
		/// falls through to a fractional rate near 333333.33 Hz.
		/// </summary>
		public override string ToString()
		{
			if (Upsample == false || Tick == 0) return "None";

			if (1000 % Tick == 0) { var sampleRateKhz = 1000 / Tick; return sampleRateKhz + " kHz"; }
			if (1000000 % Tick == 0) { var sampleRate = 1000000 / Tick; return sampleRate + " Hz"; }
			
			var nearestSampleRate = 1000000 / (double) Tick;
			return nearestSampleRate + " Hz";
		}
		
		#region Equality members

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact type check, so an instance of a subclass never equals a SettingsUpsampling.
			if (obj.GetType() != typeof(SettingsUpsampling)) return false;
			return Equals((SettingsUpsampling) obj);
		}

		protected bool Equals(SettingsUpsampling other)
		{
			// Tick matters only when upsampling is on, so any two values without upsampling
			// compare equal.
			return Upsample == other.Upsample && (Upsample == false || Tick == other.Tick);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (Upsample.GetHashCode() * 397) ^ Tick.GetHashCode();
			}
		}

		#endregion
	}
}
