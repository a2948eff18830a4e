/*
 * Stores five computing parameters for the sorter, covering threads, PCA batch duration, a
 * remote-sorting switch, a file-cache duration and an in-memory byte size. It converts them to and
 * from a 32-byte buffer and also provides HDF5 field types, copying and value equality. ToArray,
 * ToObject and GetH5DataType share one field order and must change together.
 */
using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeSorter.Settings
{
	// 8.   Sorter Computing
	public class SettingsSorterComputing : SettingsBase
	{
		#region Constructor

		public SettingsSorterComputing(string name)
		{
			Version = 1;
			ID = new Identifier(Type, TypeID, name, Guid.NewGuid());

			// Integer division, so 8 processors give 4 threads and a single processor gives 0.
			MaxNumberSortingThreads = Environment.ProcessorCount / 2;
			MaxPCABatchDuration = Branelor.Tools.Convert.Time("20 s");
			EnableRemoteSorting = false;
			MinDurationForFileCache = Branelor.Tools.Convert.Time("1 min");
			// This value is one more than int.MaxValue, which is why it needs a long literal.
			MaxBytesInMemoryCache = 2147483648L; // 2 GigaBytes
		}
		
		#endregion
		
		#region Serialization interface

		public static string Type = "SettingsSorterComputing";
		public static Guid TypeID = Guid.Parse("713A9202-87E1-4BFE-BA80-B909A000AAE5");

		/// <summary>
		/// Writes 4 + 8 + 4 + 8 + 8 = 32 bytes; the bool goes out as an Int32 of 0 or 1.
		/// </summary>
		public override byte[] ToArray()
		{
			var byteArray = new List<byte>();

			byteArray.AddRange(BitConverter.GetBytes(MaxNumberSortingThreads));
			byteArray.AddRange(BitConverter.GetBytes(MaxPCABatchDuration));
			byteArray.AddRange(BitConverter.GetBytes(Convert.ToInt32(EnableRemoteSorting)));
			byteArray.AddRange(BitConverter.GetBytes(MinDurationForFileCache));
			byteArray.AddRange(BitConverter.GetBytes(MaxBytesInMemoryCache));
	
			return byteArray.ToArray();
		}

		public override void ToObject(byte[] buffer, int version)
		{
			int offset = 0;
			ToObject(buffer, version, ref offset);
		}

		/// <summary>
		/// Mirrors ToArray's order, leaving offset 32 bytes past where it started so a caller can
		/// continue with the next block.
		/// </summary>
		public void ToObject(byte[] buffer, int version, ref int offset)
		{
			MaxNumberSortingThreads = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			MaxPCABatchDuration = BitConverter.ToInt64(buffer, offset);
			offset += 8;
			EnableRemoteSorting = Convert.ToBoolean(BitConverter.ToInt32(buffer, offset));
			offset += 4;
			MinDurationForFileCache = BitConverter.ToInt64(buffer, offset);
			offset += 8;
			MaxBytesInMemoryCache = BitConverter.ToInt64(buffer, offset);
			offset += 8;
		}

		public override List<Tuple<string, enRawDataType>> GetH5DataType()
		{
			return new List<Tuple<string, enRawDataType>>
			{
				new Tuple<string, enRawDataType>("MaxNumberSortingThreads", enRawDataType.UINT32),
				new Tuple<string, enRawDataType>("MaxPCABatchDuration", enRawDataType.UINT64),
				new Tuple<string, enRawDataType>("EnableRemoteSorting", enRawDataType.UINT32),
				new Tuple<string, enRawDataType>("MinDurationForFileCache", enRawDataType.UINT64),
				new Tuple<string, enRawDataType>("MaxBytesInMemoryCache", enRawDataType.UINT64)
			};
		}

		/// <summary>
		/// Does nothing for any other settings type; after all five fields are copied, NotifyReset
		/// runs once.
		/// </summary>
		public override void Copy(SettingsBase copyFrom)
		{
			if (copyFrom is SettingsSorterComputing settings)
			{
				MaxNumberSortingThreads = settings.MaxNumberSortingThreads;
				MaxPCABatchDuration = settings.MaxPCABatchDuration;
				EnableRemoteSorting = settings.EnableRemoteSorting;
				MinDurationForFileCache = settings.MinDurationForFileCache;
				MaxBytesInMemoryCache = settings.MaxBytesInMemoryCache;

				NotifyReset();
			}
		}

		#endregion
		
		#region Sorter Computing Settings

		public int MaxNumberSortingThreads { get; set; }
		public long MaxPCABatchDuration { get; set; }
		public bool EnableRemoteSorting { get; set; }
		public long MinDurationForFileCache { get; set; }
		public long MaxBytesInMemoryCache { get; set; }

		#endregion
		
		#region Equality comparers

		/// <summary>
		/// The exact GetType check means a subclass instance never compares equal; the private
		/// overload then compares all five fields by value.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != typeof(SettingsSorterComputing)) return false;
			return Equals((SettingsSorterComputing) obj);
		}

		private bool Equals(SettingsSorterComputing other)
		{
			return MaxNumberSortingThreads == other.MaxNumberSortingThreads && MaxPCABatchDuration == other.MaxPCABatchDuration && EnableRemoteSorting == other.EnableRemoteSorting && MinDurationForFileCache == other.MinDurationForFileCache && MaxBytesInMemoryCache == other.MaxBytesInMemoryCache;
		}

		/// <summary>
		/// Starts from the thread count and folds in each field with a multiply by 397 and an XOR;
		/// unchecked lets the multiplication wrap instead of throwing in a checked build.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = MaxNumberSortingThreads;
				hashCode = (hashCode * 397) ^ MaxPCABatchDuration.GetHashCode();
				hashCode = (hashCode * 397) ^ EnableRemoteSorting.GetHashCode();
				hashCode = (hashCode * 397) ^ MinDurationForFileCache.GetHashCode();
				hashCode = (hashCode * 397) ^ MaxBytesInMemoryCache.GetHashCode();
				return hashCode;
			}
		}

		#endregion
	}
}
