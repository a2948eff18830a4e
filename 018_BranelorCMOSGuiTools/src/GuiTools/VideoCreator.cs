using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using IxvoVex;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Records the maps it is given to a video file: Prepare names the file, Start opens it, Add
    /// puts one map (with legend and time stamp) into a frame of SettingsVideoCreator.FrameSize, Stop
    /// closes it. The frames arrive at InputFrameRate per video second and are repeated or dropped
    /// to fill OutputFrameRate. IxvoVex's MovieRecorder writes the frames as an AVI; a file with
    /// another extension (e.g. .mp4) is encoded from that AVI by ffmpeg, and if ffmpeg cannot run
    /// the AVI is kept beside it with the extension .avi.
    /// </summary>
    public class VideoCreator
    {
        /// <summary>
        /// Recording states.
        /// </summary>
        public enum enState
        {
            /// <summary>No file named.</summary>
            Idle,
            /// <summary>A file is named; Start begins recording.</summary>
            Prepared,
            /// <summary>Added maps are recorded.</summary>
            Running,
            /// <summary>Another name for Running (used by the network explorer).</summary>
            RecordingActive = Running
        }

        private const int legendHeight = 44;
        private const int stampHeight = 26;

        private readonly object sync = new object();
        private MovieRecorder recorder;
        private string fileName;
        private string aviFileName;
        private Bitmap pending;
        private long inputFrames;
        private long outputFrames;
        private string legendMin = "";
        private string legendMax = "";
        private List<Color> legendColors;

        /// <summary>
        /// Initializes an idle video creator with default settings.
        /// </summary>
        public VideoCreator()
        {
            Settings = new SettingsVideoCreator("SettingsVideoCreator");
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public SettingsVideoCreator Settings { get; private set; }

        /// <summary>
        /// Gets the recording state.
        /// </summary>
        public enState State { get; private set; }

        /// <summary>
        /// Names the video file (when idle).
        /// </summary>
        public void Prepare(string file)
        {
            lock (sync)
            {
                if (State == enState.Idle)
                {
                    fileName = file;
                    State = enState.Prepared;
                }
            }
        }

        /// <summary>
        /// Opens the video file named by <see cref="Prepare"/> and starts recording.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                if (State != enState.Prepared)
                {
                    return;
                }
                bool avi = string.Equals(Path.GetExtension(fileName), ".avi", StringComparison.OrdinalIgnoreCase);
                aviFileName = avi ? fileName : Path.Combine(Path.GetTempPath(), "VideoCreator_" + Guid.NewGuid().ToString("N") + ".avi");
                Size size = Settings.FrameSize;
                recorder = new MovieRecorder
                {
                    Compression = enMovieCompression.On,
                    FrameRate = Math.Max(1, Settings.OutputFrameRate),
                    FrameWidth = size.Width,
                    FrameHeight = size.Height
                };
                recorder.Open(aviFileName);
                inputFrames = 0;
                outputFrames = 0;
                State = enState.Running;
            }
        }

        /// <summary>
        /// Ends a recording and writes the file, or forgets a prepared file.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                if (State == enState.Running)
                {
                    if (pending != null)
                    {
                        // The last frame fills the slots of its own duration; a video gets at
                        // least one frame.
                        while (outputFrames * (double)InputRate < inputFrames * (double)OutputRate || outputFrames == 0)
                        {
                            recorder.AddFrame(pending);
                            outputFrames++;
                        }
                        pending.Dispose();
                        pending = null;
                    }
                    recorder.Close();
                    recorder = null;
                    if (aviFileName != fileName)
                    {
                        Encode(aviFileName, fileName);
                    }
                }
                State = enState.Idle;
            }
        }

        /// <summary>
        /// Sets the legend drawn below the maps: the texts at its ends and its colours.
        /// </summary>
        public void SetLegend(string min, string max, List<Color> colors)
        {
            lock (sync)
            {
                legendMin = min ?? "";
                legendMax = max ?? "";
                legendColors = colors == null ? null : new List<Color>(colors);
            }
        }

        /// <summary>
        /// Adds the next map (while running); the map is drawn into a frame at once, so the caller
        /// keeps it.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="timeStamp">Its time stamp in µs, printed if ShowTimestamp is on.</param>
        public void Add(Bitmap map, long timeStamp)
        {
            lock (sync)
            {
                if (State != enState.Running)
                {
                    return;
                }
                // Frame n of the input is due at n / InputRate s; every output slot before that
                // shows the previous frame.
                if (pending != null)
                {
                    while (outputFrames * (double)InputRate < inputFrames * (double)OutputRate)
                    {
                        recorder.AddFrame(pending);
                        outputFrames++;
                    }
                    pending.Dispose();
                }
                pending = Compose(map, timeStamp);
                inputFrames++;
            }
        }

        private int InputRate => Math.Max(1, Settings.InputFrameRate);

        private int OutputRate => Math.Max(1, Settings.OutputFrameRate);

        /// <summary>
        /// Draws a map into a black frame: time stamp on top, map in the middle (whole, centred),
        /// legend below.
        /// </summary>
        private Bitmap Compose(Bitmap map, long timeStamp)
        {
            Size size = Settings.FrameSize;
            var frame = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(frame))
            using (var font = new Font(FontFamily.GenericSansSerif, 12f, GraphicsUnit.Pixel))
            {
                g.Clear(Color.Black);
                int top = Settings.ShowTimestamp ? stampHeight : 0;
                int bottom = legendColors != null && legendColors.Count > 0 ? legendHeight : 0;
                var area = new Rectangle(0, top, size.Width, Math.Max(1, size.Height - top - bottom));
                double scale = Math.Min(area.Width / (double)map.Width, area.Height / (double)map.Height);
                int w = (int)(map.Width * scale);
                int h = (int)(map.Height * scale);
                MeaField.DrawScaled(g, map, new Rectangle(area.X + (area.Width - w) / 2, area.Y + (area.Height - h) / 2, w, h), InterpolationMode.NearestNeighbor);
                if (Settings.ShowTimestamp)
                {
                    g.DrawString((timeStamp / 1000.0).ToString("0.000") + " ms", font, Brushes.White, 6, 5);
                }
                if (bottom > 0)
                {
                    var bar = new Rectangle(size.Width / 10, size.Height - bottom + 6, size.Width * 8 / 10, 14);
                    for (int i = 0; i < legendColors.Count; i++)
                    {
                        int x0 = bar.X + bar.Width * i / legendColors.Count;
                        int x1 = bar.X + bar.Width * (i + 1) / legendColors.Count;
                        using (var brush = new SolidBrush(legendColors[i]))
                        {
                            g.FillRectangle(brush, x0, bar.Y, Math.Max(1, x1 - x0), bar.Height);
                        }
                    }
                    g.DrawRectangle(Pens.Gray, bar);
                    g.DrawString(legendMin, font, Brushes.White, bar.X, bar.Bottom + 2);
                    SizeF text = g.MeasureString(legendMax, font);
                    g.DrawString(legendMax, font, Brushes.White, bar.Right - text.Width, bar.Bottom + 2);
                }
            }
            return frame;
        }

        /// <summary>
        /// Encodes the recorded AVI into the named file with ffmpeg (format by extension) and removes
        /// the AVI; without ffmpeg, or if it fails, the AVI is moved beside the named file.
        /// </summary>
        private static void Encode(string avi, string target)
        {
            bool encoded = false;
            try
            {
                var info = new ProcessStartInfo("ffmpeg", "-y -loglevel error -i \"" + avi + "\" -pix_fmt yuv420p \"" + target + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    encoded = process.ExitCode == 0 && File.Exists(target);
                    if (!encoded)
                    {
                        Trace.WriteLine("VideoCreator: ffmpeg failed: " + errors);
                    }
                }
            }
            catch (Win32Exception e)
            {
                Trace.WriteLine("VideoCreator: ffmpeg not found: " + e.Message);
            }
            if (encoded)
            {
                File.Delete(avi);
            }
            else
            {
                string kept = Path.ChangeExtension(target, ".avi");
                if (File.Exists(kept))
                {
                    File.Delete(kept);
                }
                File.Move(avi, kept);
            }
        }
    }
}
