/*
 * Holds the explorer tool's settings: movie mode, looping, frames per single step, wait between
 * movie frames and an activity threshold factor, with defaults set in the constructor. Copy takes
 * these values from another instance of the same type, then calls NotifyReset.
 */
using Branelor.CMOS.Base;
using System;
using System.Collections.Generic;

using Branelor.DataStream;

namespace Branelor.CMOS.RawDataExplorer
{
    /// <summary>
    /// Summary description for SettingsRawDataExplorerTool.
    /// </summary>
    public class SettingsRawDataExplorerTool : SettingsToolBase
    {
		public enum enMovieMode { FromCursor, WithinRange };


		#region interface
		/// <summary>
		/// Returns a new empty list on each call, so no export format can be selected.
		/// </summary>
		public override List<string> SelectableExportFormats
		{
			get
			{
				return new List<string>();
			}
		}

		/// <summary>
		/// Also returns a new empty list on each call.
		/// </summary>
		public override List<string> SelectableExport
		{
			get
			{
				return new List<string>();
			}
		}

		public decimal ActivityThresholdFactor { get; set; }

		public int FramesPerSingleStep { get; set; }

		public long WaitBetweenMovieFrames { get; set; }

		public enMovieMode MovieMode { get; set; }

		public bool LoopMovie { get; set; }


		public SettingsRawDataExplorerTool()
			: base()
		{
			Version = 1;
			Notify = true;
			ExportFormat = enExportFormat.McDat;

			ActivityThresholdFactor = 0;
			MovieMode = enMovieMode.FromCursor;
			LoopMovie = false;

			FramesPerSingleStep = 1;
			WaitBetweenMovieFrames = 0;
		}


		/// <summary>
		/// Input of any other type is ignored without error. Version and Notify are not copied.
		/// </summary>
		public override void Copy( SettingsBase copyFrom )
		{
			if( copyFrom is SettingsRawDataExplorerTool )
			{
				SettingsRawDataExplorerTool src = copyFrom as SettingsRawDataExplorerTool;

				this.On = src.On;
				ActivityThresholdFactor = src.ActivityThresholdFactor;
				ExportFormat = src.ExportFormat;
				FramesPerSingleStep = src.FramesPerSingleStep;
				LoopMovie = src.LoopMovie;
				MovieMode = src.MovieMode;
				WaitBetweenMovieFrames = src.WaitBetweenMovieFrames;

				NotifyReset();
			}
		}
		#endregion interface
    }
}
