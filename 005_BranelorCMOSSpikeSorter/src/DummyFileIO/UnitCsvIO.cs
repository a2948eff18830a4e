/*
 * Writes spike-sorting units to CSV through a StreamWriter in one of four layouts chosen by
 * enExportData: one aggregate row per unit, spike timestamps, spike cutouts, or the source signal.
 * Each public Export writes one header line from CreateHeader and then the data rows from
 * ExportInternal. The single-unit and list overloads use different column layouts, so a header and
 * its rows must come from overloads of the same kind. The settings-based Export picks all units or
 * only the selected ones. All numbers are formatted through DoubleToString, and every column is
 * joined with the static separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter.ResultsView;
using Branelor.CMOS.SpikeSorter.Settings;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
	public static class UnitCsvIO
	{
		public static async Task Export(StreamWriter writer, AnalysisUnitCollection unitCollection, SettingsSpikeSorterCollection settings, long duration)
		{
			var units = new List<AnalysisUnit>();
			// If Export is neither All nor Selected, units stays empty and neither the header nor
			// any row is written.
			if (settings.SpikeSorter.Export == SettingsToolBase.enExport.All)
			{
				units = unitCollection.GetAllUnits();
			}
			else if (settings.SpikeSorter.Export == SettingsToolBase.enExport.Selected)
			{
				units = unitCollection.View.Where(x => x.Selected).ToList();
			}

			// Two or more units use the list layouts, with one column per unit for timestamps and
			// source and a unit index column for cutouts. Exactly one unit uses the single-unit
			// layouts.
			if (units.Count > 1)
			{
				var header = CreateHeader(units, settings.SpikeSorter.ExportData);
				await writer.WriteLineAsync(header);
				await ExportInternal(writer, units, settings.SpikeSorter.ExportData, duration);
			}
			else if (units.Count == 1)
			{
				var header = CreateHeader(units[0], settings.SpikeSorter.ExportData);
				await writer.WriteLineAsync(header);
				await ExportInternal(writer, units[0], settings.SpikeSorter.ExportData, duration);
			}
		}

		public static async Task Export(StreamWriter writer, AnalysisUnit unit, SettingsSpikeSorter.enExportData type, long duration)
		{
			var header = CreateHeader(unit, type);
			await writer.WriteLineAsync(header);
			await ExportInternal(writer, unit, type, duration);
		}

		public static async Task Export(StreamWriter writer, List<AnalysisUnit> units, SettingsSpikeSorter.enExportData type, long duration)
		{
			var header = CreateHeader(units, type);
			await writer.WriteLineAsync(header);
			await ExportInternal(writer, units, type, duration);
		}

		/// <summary>
		/// The header order must match what ExportInternal writes for the same type. An unknown
		/// type throws before anything is written.
		/// </summary>
		private static string CreateHeader(AnalysisUnit unit, SettingsSpikeSorter.enExportData type)
		{
			switch (type)
			{
				case SettingsSpikeSorter.enExportData.Aggregate:
					return CreateAggregateHeader(unit);

				case SettingsSpikeSorter.enExportData.Timestamps:
					return CreateTimestampsHeader(unit);

				case SettingsSpikeSorter.enExportData.Cutouts:
					return CreateCutoutsHeader(unit);

				case SettingsSpikeSorter.enExportData.Source:
					return CreateSourceHeader(unit);

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		private static string CreateHeader(List<AnalysisUnit> units, SettingsSpikeSorter.enExportData type)
		{
			switch (type)
			{
				case SettingsSpikeSorter.enExportData.Aggregate:
					return CreateAggregateHeader(units);

				case SettingsSpikeSorter.enExportData.Timestamps:
					return CreateTimestampsHeader(units);

				case SettingsSpikeSorter.enExportData.Cutouts:
					return CreateCutoutsHeader(units);

				case SettingsSpikeSorter.enExportData.Source:
					return CreateSourceHeader(units);

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>
		/// These columns follow the order in which ExportAggregate writes its values, so changing
		/// one requires changing the other. The unit's tags are sorted here to line up with the
		/// sorted tag list that ExportInternal passes.
		/// </summary>
		private static string CreateAggregateHeader(AnalysisUnit unit)
		{
			var sb = new StringBuilder();
			sb.Append($"UnitID" + separator);
			sb.Append($"SensorID" + separator);
			sb.Append($"Row" + separator);
			sb.Append($"Column" + separator);
			sb.Append($"RoiID" + separator);
			sb.Append($"SDScore" + separator);
			sb.Append($"AmplitudeSD" + separator);
			sb.Append($"RSTD" + separator);
			sb.Append($"Separability" + separator);
			sb.Append($"IsoINN" + separator);
			sb.Append($"IsoIBg" + separator);
			sb.Append($"NoiseStd" + separator);
			sb.Append($"SNR" + separator);
			sb.Append($"Skewness" + separator);
			sb.Append($"Kurtosis" + separator);
			sb.Append($"IcaConverged" + separator);
			sb.Append($"IcaIterations" + separator);
			sb.Append($"Spike Count" + separator);
			sb.Append($"Spike Rate [Hz]");

			//add tags as seperate columns
			foreach (var element in unit.Unit.Tags.OrderBy(x => x))
			{
				// A separator inside a tag name is replaced by "_" so that the tag cannot split
				// into two columns.
				var newElement = element.Replace(separator, "_");
				sb.Append($"{separator}Tag {newElement}");
			}

			return sb.ToString();
		}

		private static string CreateTimestampsHeader(AnalysisUnit unit)
		{
			var sb = new StringBuilder();
			sb.Append($"{"Timestamp [µs]"}");
			return sb.ToString();
		}

		private static string CreateCutoutsHeader(AnalysisUnit unit)
		{
			var sb = new StringBuilder();
			sb.Append($"Timestamp [µs]");
			// The sample times are centred on the peak. For example, CutoutWidth 30 and Tick 10
			// give -10 as the first time, and NumSamples 3 then gives columns for -10, 0 and 10.
			var minTimestamp = -(unit.Unit.Peaks.CutoutWidth - unit.Unit.Peaks.Tick) / 2;
			for (int i = 0; i < unit.Unit.Peaks.NumSamples; i++)
			{
				sb.Append($"{separator}{Branelor.Tools.Convert.Time(minTimestamp + i * unit.Unit.Peaks.Tick)}");
			}
			return sb.ToString();
		}

		private static string CreateSourceHeader(AnalysisUnit unit)
		{
			var sb = new StringBuilder();
			sb.Append($"Timestamp [µs]");
			sb.Append($"{separator}Amplitude [A.U.]");
			return sb.ToString();
		}

		private static string CreateAggregateHeader(List<AnalysisUnit> units)
		{
			var sb = new StringBuilder();
			sb.Append($"UnitID" + separator);
			sb.Append($"SensorID" + separator);
			sb.Append($"Row" + separator);
			sb.Append($"Column" + separator);
			sb.Append($"RoiID" + separator);
			sb.Append($"SDScore" + separator);
			sb.Append($"AmplitudeSD" + separator);
			sb.Append($"RSTD" + separator);
			sb.Append($"Separability" + separator);
			sb.Append($"IsoINN" + separator);
			sb.Append($"IsoIBg" + separator);
			sb.Append($"NoiseStd" + separator);
			sb.Append($"SNR" + separator);
			sb.Append($"Skewness" + separator);
			sb.Append($"Kurtosis" + separator);
			sb.Append($"IcaConverged" + separator);
			sb.Append($"IcaIterations" + separator);
			sb.Append($"Spike Count" + separator);
			sb.Append($"Spike Rate [Hz]");

			//add tags as seperate columns
			var allTags = GetAllTags(units);
			foreach (var element in allTags)
			{
				var newElement = element.Replace(separator, "_");
				sb.Append($"{separator}Tag {newElement}");
			}
			return sb.ToString();
		}

		private static string CreateTimestampsHeader(List<AnalysisUnit> units)
		{
			var sb = new StringBuilder();
			// Columns are ordered by Index, the same order ExportTimestamps uses for its cells.
			foreach (var unit in units.OrderBy(x => x.Index))
			{
				// Separators only between the column names, as in the data rows.
				sb.Append($"{(sb.Length > 0 ? separator : "")}Unit {unit.Index} Timestamp [µs]");
			}
			return sb.ToString();
		}

		private static string CreateCutoutsHeader(List<AnalysisUnit> units)
		{
			var sb = new StringBuilder();
			sb.Append($"Unit Index{separator}Timestamp [µs]");
			// The sample columns come from the first unit's Peaks alone, so the list must not be
			// empty.
			var minTimestamp = -(units[0].Unit.Peaks.CutoutWidth - units[0].Unit.Peaks.Tick) / 2;
			for (int i = 0; i < units[0].Unit.Peaks.NumSamples; i++)
			{
				sb.Append($"{separator}{Branelor.Tools.Convert.Time(minTimestamp + i * units[0].Unit.Peaks.Tick)}");
			}
			return sb.ToString();
		}

		private static string CreateSourceHeader(List<AnalysisUnit> units)
		{
			var sb = new StringBuilder();
			sb.Append($"Timestamp [µs]");
			// Ordered by Index to match GetSourceInRange, which returns the sources in that order.
			foreach (var unit in units.OrderBy(x => x.Index))
			{
				sb.Append($"{separator}Unit {unit.Index} Amplitude [A.U.]");
			}
			return sb.ToString();
		}

		#region Write

		private static async Task ExportInternal(StreamWriter writer, AnalysisUnit unit, SettingsSpikeSorter.enExportData type, long duration)
		{
			switch (type)
			{
				case SettingsSpikeSorter.enExportData.Aggregate:
					// A single unit gets only its own tags, sorted as in
					// CreateAggregateHeader(unit).
					await ExportAggregate(writer, unit, unit.Unit.Tags.OrderBy(x => x).ToList(), duration);
					break;

				case SettingsSpikeSorter.enExportData.Timestamps:
					await ExportTimestamps(writer, unit);
					break;

				case SettingsSpikeSorter.enExportData.Cutouts:
					await ExportCutouts(writer, unit);
					break;

				case SettingsSpikeSorter.enExportData.Source:
					await ExportSource(writer, unit);
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		private static async Task ExportInternal(StreamWriter writer, List<AnalysisUnit> units, SettingsSpikeSorter.enExportData type, long duration)
		{
			switch (type)
			{
				case SettingsSpikeSorter.enExportData.Aggregate:
					var allTags = GetAllTags(units);
					// Rows are written in Index order, and each row is padded to the shared tag
					// list.
					foreach (var unit in units.OrderBy(x => x.Index))
					{
						await ExportAggregate(writer, unit, allTags, duration);
					}
					break;

				case SettingsSpikeSorter.enExportData.Timestamps:
					await ExportTimestamps(writer, units);
					break;

				case SettingsSpikeSorter.enExportData.Cutouts:
					await ExportCutouts(writer, units);
					break;

				case SettingsSpikeSorter.enExportData.Source:
					await ExportSource(writer, units, duration);
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		private static List<string> GetAllTags(List<AnalysisUnit> units)
		{
			// Duplicate tags across units collapse into one column, and the result is sorted.
			return units.SelectMany(x => x.Unit.Tags).Distinct().OrderBy(x => x).ToList();
		}

		private static async Task ExportAggregate(StreamWriter writer, AnalysisUnit unit, List<string> tagList, long duration)
		{
			var sb = new StringBuilder();
			// UnitID is printed one-based, while the timestamp, source and cutout layouts print
			// Index as it stands.
			sb.Append((unit.Index + 1) + separator);
			sb.Append(unit.Unit.SensorID + separator);
			sb.Append(unit.Unit.Row + separator);
			sb.Append(unit.Unit.Column + separator);
			sb.Append(unit.Unit.RoiIndex + separator);
			sb.Append(DoubleToString(unit.Unit.SDScore, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.AmplitudeSD, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.RSTD, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.Separability, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.IsoINN, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.IsoIBg, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.NoiseStd, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.SNR, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.Skewness, doubleDecimalPlaces) + separator);
			sb.Append(DoubleToString(unit.Unit.Kurtosis, doubleDecimalPlaces) + separator);
			sb.Append(unit.Unit.IcaConverged + separator);
			sb.Append(unit.Unit.IcaIterations + separator);

			// Only peaks with IncludePeak set count toward both columns. The rate is count /
			// duration * 1e6; for example, 50 peaks over a duration of 10,000,000 gives 5. A
			// duration of zero gives Infinity, or NaN when there are no peaks.
			int peakCount = unit.Unit.Peaks.GetWithoutCutout().Count(x => x.IncludePeak);
			sb.Append(peakCount + separator);
			sb.Append(DoubleToString((double)peakCount / duration * 1.0e6, 12));

			//add tags as seperate columns
			foreach (var element in tagList)
			{
				sb.Append(separator);
				if (unit.Unit.Tags.Contains(element))
				{
					var newElement = element.Replace(separator, "_");
					sb.Append($"{newElement}");
				}
			}

			await writer.WriteLineAsync(sb.ToString());
		}

		private static async Task ExportTimestamps(StreamWriter writer, AnalysisUnit unit)
		{
			// Each timestamp goes on its own line with no separator, matching the single-column
			// header.
			foreach (var timestamp in unit.Unit.Time)
			{
				await writer.WriteLineAsync($"{timestamp}");
			}
		}

		private static async Task ExportTimestamps(StreamWriter writer, List<AnalysisUnit> units)
		{
			// The row count comes from the largest number of timestamps written. A unit with fewer
			// timestamps leaves an empty cell in that row.
			var maxPeakCount = units.Max(x => x.Unit.Time.Count);
			// Ordered by Index to match the columns of CreateTimestampsHeader(units).
			var timeStampsList = units.OrderBy(x => x.Index).Select(x => x.Unit.Time).ToList();
			for (int i = 0; i < maxPeakCount; i++)
			{
				var sb = new StringBuilder();
				for (int u = 0; u < timeStampsList.Count; u++)
				{
					if (timeStampsList[u].Count > i)
					{
						sb.Append(timeStampsList[u][i]);
					}
					//only add separator between items, not after last item.
					if (u < timeStampsList.Count - 1)
					{
						sb.Append(separator);
					}
				}

				await writer.WriteLineAsync(sb.ToString());
			}
		}

		private static async Task ExportSource(StreamWriter writer, AnalysisUnit unit)
		{
			// Timestamps start at 0 and advance by one Tick per sample. With Tick 50 the rows read
			// 0, 50, 100 and so on.
			var timeStamp = 0L;
			var source = await unit.Unit.SourceSignal.GetAsync();
			foreach (var amplitude in source)
			{
				var sb = "";
				sb += timeStamp.ToString() + separator;
				sb += DoubleToString(amplitude, 12);

				timeStamp += unit.Unit.SourceSignal.Tick;

				await writer.WriteLineAsync(sb);
			}
		}

		private static async Task ExportSource(StreamWriter writer, List<AnalysisUnit> units, long duration)
		{
			// The first unit's Tick sets the row times for every column. The signal is exported in
			// windows of sourceSignalBufferSize time units. For example, duration 25,000,000 with
			// tick 50 gives windows starting at 0, 10,000,000 and 20,000,000, with 200,000,
			// 200,000 and 100,000 rows.
			var tick = units[0].Unit.SourceSignal.Tick;
			long from = 0, to = duration;

			while (from < duration)
			{
				to = Math.Min(duration, from + sourceSignalBufferSize);
				var sources = await GetSourceInRange(units, from, from + sourceSignalBufferSize);
				// The row count comes from the clipped window end, so the last window stops at
				// duration even though the fetched range reaches a full buffer past from.
				for (int j = 0; j < (to - from) / tick; j++)
				{
					var stringBuilder = new StringBuilder();
					stringBuilder.Append(from + j * tick);
					foreach (var source in sources)
					{
						stringBuilder.Append(separator);
						// A unit whose source has no sample for this row leaves an empty cell,
						// which keeps the later columns aligned.
						if (source.Length > j)
						{
							stringBuilder.Append(DoubleToString(source[j], 12));
						}
					}
					await writer.WriteLineAsync(stringBuilder.ToString());
				}
				from += sourceSignalBufferSize;
			}
		}

		/// <summary>
		/// For each unit in Index order, this copies the samples between from and to. It turns
		/// times into array indices by dividing by that unit's Tick. The whole signal is fetched
		/// for every window, and only the slice is kept.
		/// </summary>
		private static async Task<List<double[]>> GetSourceInRange(List<AnalysisUnit> units, long from, long to)
		{
			var sources = new List<double[]>();
			foreach (var unit in units.OrderBy(x => x.Index))
			{
				var source = await unit.Unit.SourceSignal.GetAsync();
				// The range end is clipped to the length of this unit's signal in time units, so a
				// short source gives a shorter array rather than reading past its end. Each unit
				// is clipped on its own, and a source ending before from gives an empty array.
				var unitTo = Math.Max(from, Math.Min(to, source.Length * unit.Unit.SourceSignal.Tick));
				// For example, Tick 50, from 0, to 10,000,000 and a 150,000-sample source clip to
				// 7,500,000, which gives a result of 150,000 samples.
				var result = new double[(unitTo - from) / unit.Unit.SourceSignal.Tick];
				if (result.Length > 0)
				{
					Array.Copy(source, from / unit.Unit.SourceSignal.Tick, result, 0, result.Length);
				}
				sources.Add(result);
			}
			return sources;
		}

		private static async Task ExportCutouts(StreamWriter writer, AnalysisUnit unit)
		{
			// Only peaks with IncludePeak set are written. Each row holds the timestamp and then
			// NumSamples cells, left blank where the cutout is null or shorter.
			var cutouts = await unit.Unit.Peaks.GetWithCutoutAsync();
			foreach (var peak in cutouts.Where(x => x.IncludePeak))
			{
				var sb = new StringBuilder();
				sb.Append(peak.TimeStamp.ToString());
				for (int c = 0; c < unit.Unit.Peaks.NumSamples; c++)
				{
					sb.Append(separator);
					if (peak.Cutout != null && peak.Cutout.Length > c)
					{
						sb.Append(DoubleToString(peak.Cutout[c], 12));
					}
				}

				await writer.WriteLineAsync(sb.ToString());
			}
		}

		private static async Task ExportCutouts(StreamWriter writer, List<AnalysisUnit> units)
		{
			// Units are written in list order, and each row starts with the raw Index so that rows
			// from different units can share one table.
			foreach (var unit in units)
			{
				var cutouts = await unit.Unit.Peaks.GetWithCutoutAsync();
				foreach (var peak in cutouts.Where(x => x.IncludePeak))
				{
					var sb = new StringBuilder();
					sb.Append(unit.Index + separator);
					sb.Append(peak.TimeStamp.ToString());
					// The cell count uses this unit's own NumSamples, while the header columns
					// come from the first unit.
					for (int c = 0; c < unit.Unit.Peaks.NumSamples; c++)
					{
						sb.Append(separator);
						if (peak.Cutout != null && peak.Cutout.Length > c)
						{
							sb.Append(DoubleToString(peak.Cutout[c], 12));
						}
					}

					await writer.WriteLineAsync(sb.ToString());
				}
			}
		}
		#endregion

		private static string DoubleToString(double originalDouble, int decimalPlaces)
		{
			// Rounds half away from zero before formatting, so 0.125 at two places becomes 0.13.
			// The invariant culture always writes '.' as the decimal mark, which keeps commas free
			// for the separator.
			double roundedDouble = Math.Round(originalDouble, decimalPlaces, MidpointRounding.AwayFromZero);  //mimic MATLAB rounding
			return roundedDouble.ToString(CultureInfo.InvariantCulture);
		}

		private static int doubleDecimalPlaces = 12;
		/// <summary>
		/// Used between all columns and replaced by "_" inside tag names.
		/// </summary>
		private static string separator = ",";
		/// <summary>
		/// This is the window width for the list overload of ExportSource, in the same time units
		/// as duration and Tick.
		/// </summary>
		private static long sourceSignalBufferSize = 10000000;
	}
}
