/*
 * Turns one reading per electrode, placed on a row and column grid, into a picture. The grid
 * values are resampled into a pixel matrix and colored through a palette. Contour pixels, masks
 * over missing channels, gradient arrows, electrode circles, labels, values, min/max markers and a
 * time stamp can be laid on top. Callers build the layout with LayoutSetGrid and then
 * LayoutAddChannel, fill it with SetData, and render with CreateBitmap; every step reads the grid
 * arrays that LayoutSetGrid allocates. ComputeMapSize turns ScaleSize, DrawBorder,
 * DrawOuterRegions and ShowTimeStamp into the pixel sizes and offsets that each drawing step uses.
 */
using Branelor.MathTools;
using IxvoVex.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxvoVex
{
    /// <summary>
    /// Keeps the display options as settable properties, plus the grid state written by the layout
    /// and data methods and read by CreateBitmap.
    /// </summary>
    internal class BRANELOR2DMap
    {
        /// <summary>
        /// When true, CreateBitmap paints BackColor over cells that have no channel, and
        /// GetArrowCenterPoints only places arrows where the neighbouring channels exist.
        /// </summary>
        public bool MaskMissingData { get; set; }
        public Color BackColor { get; set; }
        /// <summary>
        /// Pixels between two neighbouring electrodes; every size in ComputeMapSize is a multiple
        /// of it, e.g. 5 columns at 40 give a color map 160 pixels wide.
        /// </summary>
        public int ScaleSize { get; set; }
        public Interpolate.en2DResample Interpolation { get; set; }
        /// <summary>
        /// Off, Black, or a palette whose color at the pixel's value is used for contour pixels in
        /// DrawContourMap.
        /// </summary>
        public enMapContour ContourMap { get; set; }
        /// <summary>
        /// GetContourLevels steps by this amount from the smallest to the largest value, so it has
        /// to be positive for that loop to end.
        /// </summary>
        public long ContourInterval { get; set; }
        public enMapArrow ArrowMap { get; set; }
        public enMapColor ColorMap { get; set; }
        /// <summary>
        /// Supplies palette lengths and colors to ColorPalette, ValueToIndex and DrawColorMap.
        /// </summary>
        public CustomColorMap CustomMapColors { get; set; }
        public bool ColorMapInverted { get; set; }
        /// <summary>
        /// Min and Max span the value range spread over the palette by ValueToIndex; values outside
        /// it take the first or last color.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        public bool ShowElectrodeMarker { get; set; }
        /// <summary>
        /// Pixel diameter of the electrode circles and also of the min/max markers.
        /// </summary>
        public int ElectrodeDiameter { get; set; }
        public bool ShowElectrodeLabels { get; set; }
        public bool ShowElectrodeValues { get; set; }
        public bool ShowMinMaxMarkers { get; set; }
        public IMapParameter MapParameter { get; set; }
        /// <summary>
        /// Anything but Off reserves a strip below the electrodes (TimeStampRegionHeight plus
        /// TimeStampRegionMargin pixels) and prints the stored time stamp there.
        /// </summary>
        public enShowTimeStamp ShowTimeStamp { get; set; }
        /// <summary>
        /// Adds half a cell of margin around the electrode grid, so electrodes on the edge sit
        /// inside the picture.
        /// </summary>
        public bool DrawBorder { get; set; }
        /// <summary>
        /// Read by LayoutSetGrid and LayoutAddChannel, so it must be set before the layout is
        /// built; the drawing methods assume the grid already holds the extra one-cell ring.
        /// </summary>
        public bool DrawOuterRegions { get; set; }

        /// <summary>
        /// Channel ID to name and grid cell; filled by LayoutAddChannel and emptied by
        /// LayoutSetGrid.
        /// </summary>
        Dictionary<int, ElectrodeLocation> electrodes = new Dictionary<int, ElectrodeLocation>();

        /// <summary>
        /// Grid size in cells, including the outer ring when DrawOuterRegions is set.
        /// </summary>
        int columns;
        int rows;
        /// <summary>
        /// Indexed [row, column]; marks cells that hold a channel, and cells left false are masked.
        /// </summary>
        bool[,] existingChannel;
        /// <summary>
        /// Cells with a measured value, drawn in black; interpolatedData marks those with an
        /// interpolated value, drawn in white.
        /// </summary>
        bool[,] measuredData;
        bool[,] interpolatedData;
        /// <summary>
        /// The value per cell, zero where a cell has no value; this is what gets resampled into
        /// pixels.
        /// </summary>
        double[,] dataValues;

        /// <summary>
        /// Channel IDs whose cells get the down (min) and up (max) arrow markers.
        /// </summary>
        List<int> minValueChannelIDs = new List<int>();
        List<int> maxValueChannelIDs = new List<int>();
        /// <summary>
        /// False when the last SetData held no entry other than NoData; then only the color map and
        /// mask are drawn.
        /// </summary>
        bool thereIsData;

        /// <summary>
        /// Read as microseconds by DrawTimeStamp.
        /// </summary>
        long timeStamp;

        /// <summary>
        /// Time stamp region height in pixel.
        /// </summary>
        internal static readonly int TimeStampRegionHeight = 20;
        /// <summary>
        /// Free space below the electrodes for a better separation.
        /// </summary>
        internal static readonly int TimeStampRegionMargin = 5;

        /// <summary>
        /// Sets the display defaults; the grid arrays stay null until LayoutSetGrid runs, so
        /// CreateBitmap needs a layout first.
        /// </summary>
        public BRANELOR2DMap()
        {
            // Visualization elements / options
            MaskMissingData = true;
            BackColor = Color.Black;
            ScaleSize = 1;
            Interpolation = Interpolate.en2DResample.Cubic;
            ContourMap = enMapContour.Off;
            ContourInterval = 1000; // interval in µV
            ArrowMap = enMapArrow.Off;
            ColorMap = enMapColor.Jet;
            CustomMapColors = new CustomColorMap();
            ColorMapInverted = false;
            Min = 0; // in µV
            Max = 0; // in µV
            ShowElectrodeMarker = true;
            ShowElectrodeLabels = false;
            ShowElectrodeValues = false;
            ShowMinMaxMarkers = false;
            MapParameter = IxvoVex.MapParameter.Create(enMapParameter.Count);
            ShowTimeStamp = enShowTimeStamp.Off;
            ElectrodeDiameter = 10;
            DrawBorder = true;
            DrawOuterRegions = false;
        }

        /// <summary>
        /// Feeds every laid-out channel a newly constructed ElectrodeData, with time stamp zero and
        /// no min/max channels; after it each laid-out cell counts as existing, and thereIsData
        /// depends on the DataType a new ElectrodeData holds.
        /// </summary>
        internal void SetData()
        {
            var emptyData = electrodes.Keys.ToDictionary(x => x, x => new ElectrodeData());
            SetData(0, emptyData, new List<int>(), new List<int>());
        }

        /// <summary>
        /// Replaces the stored frame: each entry whose ID is in the layout sets its cell's flags
        /// and value, and entries with unknown IDs are ignored.
        /// </summary>
        internal void SetData(long timeStamp, Dictionary<int, ElectrodeData> data,
            List<int> minValueChIDs, List<int> maxValueChIDs)
        {
            this.timeStamp = timeStamp;
            // True only if at least one entry carries Measured, Interpolated or any type other
            // than NoData; an empty dictionary gives false.
            thereIsData = data.Count > 0 && data.Values.Any(x => x.DataType != enElectrodeDataType.NoData);

            // Clears every cell first, so cells from the previous frame do not linger; this also
            // clears existingChannel, so afterwards only channels present in this data count as
            // existing.
            ResetDataArrays();
            foreach (var kvp in data)
            {
                int id = kvp.Key;
                if (electrodes.ContainsKey(id))
                {
                    int col = electrodes[id].Column;
                    int row = electrodes[id].Row;
                    // A NoData entry still marks its cell as existing, so it is not masked, but
                    // its value stays zero and neither data flag is set.
                    existingChannel[row, col] = true;
                    if (kvp.Value.DataType == enElectrodeDataType.Measured)
                    {
                        measuredData[row, col] = true;
                        dataValues[row, col] = kvp.Value.Value;
                    }
                    else if (kvp.Value.DataType == enElectrodeDataType.Interpolated)
                    {
                        interpolatedData[row, col] = true;
                        dataValues[row, col] = kvp.Value.Value;
                    }
                }
            }

            // Copies of the lists are kept, so later changes to the caller's lists do not alter
            // the markers.
            minValueChannelIDs = new List<int>(minValueChIDs);
            maxValueChannelIDs = new List<int>(maxValueChIDs);
        }

        /// <summary>
        /// Returns all four grid arrays to false and zero; with no layout yet rows is zero and
        /// nothing is touched.
        /// </summary>
        private void ResetDataArrays()
        {
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    measuredData[r, c] = false;
                    interpolatedData[r, c] = false;
                    existingChannel[r, c] = false;
                    dataValues[r, c] = 0;
                }
            }
        }

        /// <summary>
        /// Drops every channel and allocates fresh arrays; e.g. 4 columns by 3 rows with
        /// DrawOuterRegions gives 6 by 5 arrays, with the real grid in cells 1..4 and 1..3.
        /// </summary>
        public void LayoutSetGrid(int columns, int rows)
        {
            electrodes.Clear();

            if (DrawOuterRegions)
            {
                columns += 2;
                rows += 2;
            }

            this.columns = columns;
            this.rows = rows;
            existingChannel = new bool[rows, columns];
            measuredData = new bool[rows, columns];
            interpolatedData = new bool[rows, columns];
            dataValues = new double[rows, columns];
        }

        /// <summary>
        /// Registers one channel at its cell; a repeated chID makes Dictionary.Add throw, and a
        /// cell outside the grid makes the array write throw.
        /// </summary>
        public void LayoutAddChannel(int chID, string name, int column, int row)
        {
            if (DrawOuterRegions)
            {
                // Moves the cell past the outer ring, e.g. column 0, row 0 becomes 1, 1.
                column++;
                row++;
            }

            ElectrodeLocation electrode = new ElectrodeLocation();
            electrode.Name = name;
            electrode.Column = column;
            electrode.Row = row;
            electrodes.Add(chID, electrode);
            // Marks the cell as existing right away, so a layout without data is not masked.
            existingChannel[row, column] = true;
        }

        /// <summary>
        /// Maps a value onto a palette index: e.g. Min 0, Max 1000 and 64 colors give size 63, so v
        /// 500 yields 0.5 * 63 = 31.5, cut to 31, and v 1200 yields 75, clamped to 63.
        /// </summary>
        private int ValueToIndex(enMapColor colorMap, long v)
        {
            int size = CustomMapColors.Size(colorMap) - 1;
            int index = (int)((v-Min) / (Max - Min) * size);
            if (index > size)
                index = size; // this color is selected automatically if value is over the max
            if (index < 0)
                index = 0; // this color is selected automatically if value is under the min
            return index;
        }

        /// <summary>
        /// The colors of the current ColorMap in index order, with ColorMapInverted applied, built
        /// anew on each read.
        /// </summary>
        public List<Color> ColorPalette
        {
            get
            {
                List<Color> p = new List<Color>();
                int size = CustomMapColors.Size(ColorMap);
                for (int i = 0; i < size; i++)
                    p.Add(CustomMapColors.Color(ColorMap, ColorMapInverted, i));
                return p;
            }
        }

        /// <summary>
        /// Finds the largest ScaleSize for which the map fits the given output, taking the smaller
        /// of the width and height fits so cells stay square.
        /// </summary>
        internal int GetOptimalScaleSize(int outputMapWidth, int outputMapHeight)
        {
            int widthScale = 1;
            int heightScale = 1;

            // columns - 1 is the number of gaps between the first and last electrode.
            int mapWidth = columns - 1;
            int mapHeight = rows - 1;

            int elBorder = 0;
            
            if (DrawOuterRegions)
            {
                // columns already holds the two ring cells here, so this leaves the original
                // column count: the original gaps plus half a cell on each side.
                mapWidth -= 1;
                mapHeight -= 1;
            }

            if (DrawBorder)
            {
                // A border adds half a cell on each side, one cell in all; elBorder is that half
                // cell in output pixels.
                mapWidth += 1;
                mapHeight += 1;
                if (mapHeight > 0)
                    elBorder = outputMapHeight / mapHeight / 2;
            }

            if (mapWidth > 0)
                widthScale = Math.Max(1, outputMapWidth / mapWidth);

            if (mapHeight > 0)
            {
                heightScale = Math.Max(1, outputMapHeight / mapHeight);

                // The time stamp needs 25 pixels below the grid; without a border they come out of
                // the height, and with one only the part the half-cell border does not cover.
                if (ShowTimeStamp != enShowTimeStamp.Off)
                {
                    if (!DrawBorder)
                        heightScale = Math.Max(1, (outputMapHeight - TimeStampRegionMargin - TimeStampRegionHeight) / mapHeight);
                    else if (elBorder < TimeStampRegionHeight + TimeStampRegionMargin)
                        heightScale = Math.Max(1, (outputMapHeight - (TimeStampRegionMargin 
                            + TimeStampRegionHeight - elBorder)) / mapHeight);
                }
            }

            // Example: 5 by 4 grid, border on, 400 by 300 output: mapWidth 5, mapHeight 4,
            // elBorder 37, width fit 80, height fit 75, and since 37 covers the 25-pixel strip the
            // result is 75.
            return Math.Min(heightScale, widthScale);
        }

        private MapSize ComputeMapSize()
        {
            // Distance from first to last electrode in pixels; Max(1, ...) keeps a single row or
            // column at least one cell wide.
            int colorMapWidth = ScaleSize * Math.Max(1, columns - 1);
            int colorMapHeight = ScaleSize * Math.Max(1, rows - 1);
            int width = ScaleSize * Math.Max(1, columns - 1);
            int height = ScaleSize * Math.Max(1, rows - 1);

            // Half a cell of border on each side when DrawBorder is set, else none.
            int borderH = DrawBorder ? ScaleSize / 2 : 0;
            int borderV = DrawBorder ? ScaleSize / 2 : 0;

            Rectangle clipColorMap = new Rectangle(0, 0, width, height);
            Point offset = new Point(0, 0);
            
            if (DrawBorder && !DrawOuterRegions)
            {
                // Border only: the total grows to columns cells, e.g. 5 columns at 40 give 200
                // pixels, and electrodes start half a cell in.
                colorMapWidth = ScaleSize * Math.Max(2, columns);
                colorMapHeight = ScaleSize * Math.Max(2, rows);
                offset = new Point(ScaleSize / 2, ScaleSize / 2);
            } 
            else if (!DrawBorder && DrawOuterRegions)
            {
                // Outer ring only: the total keeps just the original grid plus half a cell each
                // side, e.g. 7 columns with the ring at 40 give 200, and the clip starts just past
                // half a cell inside the resampled matrix.
                colorMapWidth = ScaleSize * Math.Max(0, columns - 2);
                colorMapHeight = ScaleSize * Math.Max(0, rows - 2);
                clipColorMap = new Rectangle(ScaleSize / 2 + 1, ScaleSize / 2 + 1, colorMapWidth, colorMapHeight);
                offset = new Point(ScaleSize / 2, ScaleSize / 2);
            }
            else if (DrawBorder && DrawOuterRegions)
            {
                // Border and ring: the total stays the full resampled size, the same inner part is
                // clipped and placed at the half-cell border, and electrodes sit a whole cell in.
                clipColorMap = new Rectangle(ScaleSize / 2 + 1, ScaleSize / 2 + 1,
                    ScaleSize * Math.Max(0, columns - 2), ScaleSize * Math.Max(0, rows - 2));
                offset = new Point(ScaleSize, ScaleSize);
            }

            // Adds the time stamp strip below, or only the part of it that the lower border does
            // not already cover, e.g. 20 pixels of border add 5 more.
            if (ShowTimeStamp != enShowTimeStamp.Off)
            {
                if (!DrawBorder)
                    colorMapHeight += TimeStampRegionHeight + TimeStampRegionMargin;
                else if (borderV < TimeStampRegionHeight + TimeStampRegionMargin)
                    colorMapHeight += TimeStampRegionHeight + TimeStampRegionMargin - borderV;
            }

            // At least one pixel per grid cell, so a ScaleSize of 1 still yields a matrix as large
            // as the grid.
            width = Math.Max(width, columns);
            height = Math.Max(height, rows);

            return new MapSize()
            {
                Total = new Size(colorMapWidth, colorMapHeight),
                // Color map width and height without borders.
                ColorMap = new Size(width, height),
                // The Size of the missing border parts.
                Border = new Point(borderH, borderV),
                // Smaller RectangleF from the color map is needed because the Center points from the
                // electrode needs to fit. When clipColorMap have the same size as the color map, than
                // cut off parts will contain an electrode.
                ClipColorMap = clipColorMap,
                ElectrodeGridOffset = offset,
                ElectrodeDistance = new Point(ScaleSize, ScaleSize)
            };
        }

        /// <summary>
        /// Builds the resampled matrix and the color map, then draws layer by layer onto a new
        /// bitmap, each later layer covering the earlier ones; the caller owns and disposes the
        /// returned bitmap.
        /// </summary>
        public Bitmap CreateBitmap()
        {
            MapSize mapSize = ComputeMapSize();

            // Create the interpolated matrix.
            double[,] dataInterpolatedValues;

            // A grid with a single row or column goes through ExtendAndResampleData, which doubles
            // it to two before resampling.
            if (dataValues.GetLength(0) > 1 && dataValues.GetLength(1) > 1)
            {
                dataInterpolatedValues = Interpolate.Resample2D(
                    Interpolation, dataValues, mapSize.ColorMap.Height, mapSize.ColorMap.Width);
            }
            else
            {
                dataInterpolatedValues = ExtendAndResampleData(mapSize);
            }

            // The color map bitmap has the same size as the resampled matrix, one pixel per matrix
            // entry.
            Bitmap bmCM = CreateColorMap(mapSize, dataInterpolatedValues);

            Bitmap bm = new Bitmap(mapSize.Total.Width, mapSize.Total.Height);
            using (Graphics gr = Graphics.FromImage(bm))
            {
                DrawColorMapInBitmap(mapSize, bmCM, gr);

                // Mask patches where no data exists.
                // It is done by filling the regions with the background color.
                if (MaskMissingData)
                    MaskMissingDataPatches(existingChannel, BackColor, mapSize.ElectrodeDistance, gr);

                // Draw vector field.
                if (thereIsData && ArrowMap == enMapArrow.Gradient)
                    DrawArrows(dataInterpolatedValues, Color.Black,
                        new Point(mapSize.Border.X - mapSize.ClipColorMap.X, mapSize.Border.Y - mapSize.ClipColorMap.Y), gr);

                if (thereIsData && (ShowElectrodeMarker || ShowElectrodeLabels || ShowElectrodeValues))
                    AddElectrodesToBitmap(mapSize, gr);

                if (thereIsData && ShowMinMaxMarkers)
                    AddMinMaxMarkerToBitmap(mapSize, gr);

                // Draw time stamp in the middle below the channels.
                if (thereIsData && ShowTimeStamp != enShowTimeStamp.Off)
                    DrawTimeStamp(timeStamp, ShowTimeStamp, mapSize.Total.Width / 2, mapSize.Total.Height - TimeStampRegionHeight, gr);
            }

            // The intermediate color map has been copied into bm and is not needed any more.
            bmCM.Dispose();
            return bm;
        }

        /// <summary>
        /// Copies a single row or column into a matrix at least two cells wide and high, resamples
        /// that, and crops the result to the color map size.
        /// </summary>
        private double[,] ExtendAndResampleData(MapSize mapSize)
        {
            double[,] dataValuesExtended = new double[Math.Max(2, dataValues.GetLength(0)), Math.Max(2, dataValues.GetLength(1))];

            // Copy data in extended matrix
            if (dataValues.GetLength(1) == 1)
            {
                // One column: the column is copied into both columns of the new matrix.
                for (int c = 0; c < 2; c++)
                {
                    for (int r = 0; r < dataValues.GetLength(0); r++)
                    {
                        dataValuesExtended[r, c] = dataValues[r, 0];
                    }
                }
            }

            if (dataValues.GetLength(0) == 1)
            {
                // One row: the row is copied into both rows, e.g. a 1 by 5 grid becomes 2 by 5.
                for (int r = 0; r < 2; r++)
                {
                    for (int c = 0; c < dataValues.GetLength(1); c++)
                    {
                        dataValuesExtended[r, c] = dataValues[0, c];
                    }
                }
            }

            // Requests at least two pixels per side, since the map can be a single pixel high or
            // wide when ScaleSize is 1.
            var dataInterpolatedValuesExtended = Interpolate.Resample2D(
                Interpolation, dataValuesExtended, Math.Max(2, mapSize.ColorMap.Height), Math.Max(2, mapSize.ColorMap.Width));

            // Crops the top-left part to the exact color map size that CreateColorMap and
            // DrawArrows expect.
            double[,] dataInterpolatedValues = new double[mapSize.ColorMap.Height, mapSize.ColorMap.Width];
            for (int r = 0; r < mapSize.ColorMap.Height; r++)
            {
                for (int c = 0; c < mapSize.ColorMap.Width; c++)
                {
                    dataInterpolatedValues[r, c] = dataInterpolatedValuesExtended[r, c];
                }
            }

            return dataInterpolatedValues;
        }

        /// <summary>
        /// Works out separate anchor points for circles, labels and values, then draws whichever of
        /// the three are switched on.
        /// </summary>
        private void AddElectrodesToBitmap(MapSize mapSize, Graphics g)
        {
            // Point is a struct, so each of the three copies can be shifted on its own.
            var electrodeGridTopLeftForElectrodes = new Point(mapSize.ElectrodeGridOffset.X, mapSize.ElectrodeGridOffset.Y);
            var electrodeGridTopLeftForLabels = new Point(mapSize.ElectrodeGridOffset.X, mapSize.ElectrodeGridOffset.Y);
            var electrodeGridTopLeftForValues = new Point(mapSize.ElectrodeGridOffset.X, mapSize.ElectrodeGridOffset.Y);

            // Adapt electrode label / value positions according to display mode.
            if (ShowElectrodeMarker && (ShowElectrodeLabels || ShowElectrodeValues))
            {
                electrodeGridTopLeftForLabels.Y -= TimeStampRegionHeight;
                electrodeGridTopLeftForValues.Y += TimeStampRegionHeight;
            }
            else if (ShowElectrodeLabels && ShowElectrodeValues)
            {
                electrodeGridTopLeftForLabels.Y -= TimeStampRegionHeight / 2;
                electrodeGridTopLeftForValues.Y += TimeStampRegionHeight / 2;
            }

            if (ShowElectrodeMarker)
            {
                // Measured cells get black circles and interpolated cells white ones, both
                // centered on the grid points.
                DrawElectrodes(measuredData, Color.Black, electrodeGridTopLeftForElectrodes,
                    mapSize.ElectrodeDistance, ElectrodeDiameter, g);
                DrawElectrodes(interpolatedData, Color.White, electrodeGridTopLeftForElectrodes,
                    mapSize.ElectrodeDistance, ElectrodeDiameter, g);
            }

            if (ShowElectrodeLabels)
                DrawLabels(electrodes, Color.Black, electrodeGridTopLeftForLabels,
                    mapSize.ElectrodeDistance, g);

            if (ShowElectrodeValues)
            {
                DrawValues(dataValues, measuredData, Color.Black,
                    electrodeGridTopLeftForValues, mapSize.ElectrodeDistance, g);
                DrawValues(dataValues, interpolatedData, Color.White,
                    electrodeGridTopLeftForValues, mapSize.ElectrodeDistance, g);
            }
        }

        /// <summary>
        /// Draws the down arrow image on each min channel and the up arrow on each max channel; IDs
        /// missing from the layout are skipped.
        /// </summary>
        private void AddMinMaxMarkerToBitmap(MapSize mapSize, Graphics g)
        {
            var electrodeGridTopLeft = new Point(mapSize.ElectrodeGridOffset.X, mapSize.ElectrodeGridOffset.Y);
            // Rounding a whole number leaves it unchanged, so markers are as large as the
            // electrode circles.
            int size = (int)Math.Round(1.0 * ElectrodeDiameter, MidpointRounding.AwayFromZero);

            foreach (int minValueChId in minValueChannelIDs)
            {
                if (electrodes.ContainsKey(minValueChId))
                    DrawElectrodeMarker(electrodes[minValueChId], Resources.ArrowDown, electrodeGridTopLeft,
                        mapSize.ElectrodeDistance, size, g);
            }
            foreach (int maxValueChId in maxValueChannelIDs)
            {
                if (electrodes.ContainsKey(maxValueChId))
                    DrawElectrodeMarker(electrodes[maxValueChId], Resources.ArrowUp, electrodeGridTopLeft,
                        mapSize.ElectrodeDistance, size, g);
            }
        }

        /// <summary>
        /// Makes a color map bitmap of the matrix size; with ColorMap Off it stays blank, and
        /// contour pixels are set over the colors when contours are on.
        /// </summary>
        private Bitmap CreateColorMap(MapSize mapSize, double[,] dataInterpolatedValues)
        {
            Bitmap bmCm = new Bitmap(mapSize.ColorMap.Width, mapSize.ColorMap.Height);

            // Draw the color Map.
            if (ColorMap != enMapColor.Off)
                DrawColorMap(dataInterpolatedValues, ColorMap, ColorMapInverted, bmCm);

            // Draw the contour Lines.
            if (ContourMap != enMapContour.Off)
                DrawContourMap(dataInterpolatedValues, ContourMap, bmCm);

            return bmCm;
        }

        /// <summary>
        /// Fills the whole output with BackColor, then copies the ClipColorMap part of the color
        /// map to the border position; borders and the time stamp strip keep the background.
        /// </summary>
        private void DrawColorMapInBitmap(MapSize mapSize, Bitmap bmColorMap, Graphics g)
        {
            // Draw the grid with the interpolated map as a background. 
            // First paint the complete background in black / white.
            SolidBrush sb = new SolidBrush(BackColor);
            using (sb)
                g.FillRectangle(sb, 0, 0, mapSize.Total.Width, mapSize.Total.Height);

            // Draw the colormap.
            g.DrawImage(bmColorMap, mapSize.Border.X, mapSize.Border.Y, mapSize.ClipColorMap, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Writes the stored time stamp, read as microseconds, centered at x with its top at y, in
        /// black.
        /// </summary>
        private void DrawTimeStamp(long timeStamp, enShowTimeStamp style, int x, int y, Graphics g)
        {
            if (ShowTimeStamp != enShowTimeStamp.Off)
            {
                string stampText = "";
                long l;
                // DateTime ticks are 100 nanoseconds, so microseconds times 10, e.g. 3,723,000,000
                // µs gives 01:02:03; DateTime rejects negative ticks, so the stamp must not be
                // negative for any style.
                long timeStampTicks = timeStamp * 10;
                var dateTime = new DateTime(timeStampTicks);

                switch (style)
                {
                    case enShowTimeStamp.µs:
                        stampText = timeStamp.ToString() + " µs";
                        break;
                    case enShowTimeStamp.ms:
                        // Conversions cut toward zero, e.g. 1,999 µs prints as 1 ms and 1,999,999
                        // µs as 1 s.
                        l = (long)(timeStamp * 0.001);
                        stampText = l.ToString() + " ms";
                        break;
                    case enShowTimeStamp.s:
                        l = (long)(timeStamp * 0.000001);
                        stampText = l.ToString() + " s";
                        break;
                    case enShowTimeStamp.hhmmss:
                        stampText = dateTime.ToString("HH:mm:ss");
                        break;
                    case enShowTimeStamp.hhmmss_ms:
                        stampText = dateTime.ToString("HH:mm:ss.fff");
                        break;
                    case enShowTimeStamp.hhmmss_µs:
                        stampText = dateTime.ToString("HH:mm:ss.ffffff");
                        break;
                    case enShowTimeStamp.DateTime:
                        stampText = dateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    default:
                        stampText = "";
                        break;
                }

                var format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                g.DrawString(stampText, new Font(FontFamily.GenericSansSerif, 10),
                    new SolidBrush(Color.Black), x, y, format);
            }
        }

        /// <summary>
        /// For every cell without a channel, paints the given color over the square around its grid
        /// point, hiding the interpolation that reaches toward the missing electrode.
        /// </summary>
        private void MaskMissingDataPatches(bool[,] channels, Color color, Point electrodeDistance, Graphics gr)
        {
            SolidBrush sb = new SolidBrush(color);

            using (sb)
            {
                // s walks the columns and z the rows.
                for (int s = 0; s < channels.GetLength(1); s++)
                {
                    for (int z = 0; z < channels.GetLength(0); z++)
                    {
                        if (!channels[z, s])
                        {
                            // Without the ring the square is two cells wide, centered on the grid
                            // point: ScaleSize 40, row 1, column 2 give x 40, y 0, size 80,
                            // centered at (80, 40).
                            int drawX = (s - 1) * electrodeDistance.X;
                            int drawY = (z - 1) * electrodeDistance.Y;

                            int drawWidth = 2 * electrodeDistance.X;
                            int drawHeight = 2 * electrodeDistance.Y;

                            // The border shifts the grid by half a cell, and the square follows
                            // it.
                            if (DrawBorder)
                            {
                                // Electrode grid moves, when the border is drawn.
                                drawX += electrodeDistance.X / 2;
                                drawY += electrodeDistance.Y / 2;
                            }

                            if (DrawOuterRegions)
                            {
                                // With the ring the square is one cell, still centered on the grid
                                // point, e.g. ScaleSize 40 with a border puts column 2 at 60 to
                                // 100 around x 80.
                                drawWidth = electrodeDistance.X;
                                drawHeight = electrodeDistance.Y;

                                // For an even ScaleSize the square moves one pixel up and left,
                                // except where a border keeps it at the top or left edge, so it
                                // lines up with the circles drawn with the same shift.
                                if (ScaleSize % 2 == 0)
                                {
                                    // to fix rounding errors
                                    if (drawX > 0 || !DrawBorder)
                                        drawX -= 1;
                                    if (drawY > 0 || !DrawBorder)
                                        drawY -= 1;
                                }
                            }

                            gr.FillRectangle(sb, drawX, drawY, drawWidth, drawHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks a pixel when some contour level lies strictly between it and the pixel below or to
        /// its right; the last row and column are only compared against, never marked.
        /// </summary>
        private void DrawContourMap(double[,] data, enMapContour contour, Bitmap bm)
        {
            List<double> levelvalList = GetContourLevels(data);

            int height = data.GetLength(0);
            int width = data.GetLength(1);

            // die Pixel noch einmal scannen, ob bei einem bestimmten Level ein anderes Level schneidet
            for (int h = 0; h < height - 1; h++)
            {
                for (int w = 0; w < width - 1; w++)
                {
                    for (int l = 0; l < levelvalList.Count; l++)
                    {
                        // Comparisons are strict, so e.g. 90 over 110 marks the upper pixel for
                        // level 100, while a pixel that equals the level is not marked by it.
                        if (((data[h, w] < levelvalList[l]) && (data[h + 1, w] > levelvalList[l])) ||
                            ((data[h, w] > levelvalList[l]) && (data[h + 1, w] < levelvalList[l])) ||
                            ((data[h, w] < levelvalList[l]) && (data[h, w + 1] > levelvalList[l])) ||
                            ((data[h, w] > levelvalList[l]) && (data[h, w + 1] < levelvalList[l])))
                        {
                            if (contour == enMapContour.Black)
                                bm.SetPixel(w, h, Color.Black);
                            else if (contour == enMapContour.Jet)
                            {
                                // The contour color comes from the chosen palette at the pixel's
                                // own value, cut to a whole number, and is never inverted.
                                Color c = IxvoVex.ColorMaps.Color(enMapColor.Jet, false, ValueToIndex(enMapColor.Jet, (long)data[h, w]));
                                bm.SetPixel(w, h, c);
                            }
                            else if (contour == enMapContour.Cool)
                            {
                                Color c = IxvoVex.ColorMaps.Color(enMapColor.Cool, false, ValueToIndex(enMapColor.Cool, (long)data[h, w]));
                                bm.SetPixel(w, h, c);
                            }
                            else if (contour == enMapContour.Hot)
                            {
                                Color c = IxvoVex.ColorMaps.Color(enMapColor.Hot, false, ValueToIndex(enMapColor.Hot, (long)data[h, w]));
                                bm.SetPixel(w, h, c);
                            }
                            else if (contour == enMapContour.Gray)
                            {
                                Color c = IxvoVex.ColorMaps.Color(enMapColor.Gray, false, ValueToIndex(enMapColor.Gray, (long)data[h, w]));
                                bm.SetPixel(w, h, c);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the smallest and largest matrix value and lists levels from the smallest upward in
        /// ContourInterval steps below the largest; an empty matrix yields no levels.
        /// </summary>
        private List<double> GetContourLevels(double[,] data)
        {
            double minVal = Double.MaxValue;
            double maxVal = Double.MinValue;
            for (int z = 0; z < data.GetLength(0); z++)
            {
                for (int s = 0; s < data.GetLength(1); s++)
                {
                    if (minVal > data[z, s]) minVal = data[z, s];
                    if (maxVal < data[z, s]) maxVal = data[z, s];
                }
            }

            List<double> contourLevels = new List<double>();
            // E.g. minimum -250, maximum 1800, interval 1000 give levels -250, 750 and 1750.
            for (double v = minVal; v < maxVal; v += ContourInterval)
            {
                contourLevels.Add(v);
            }

            return contourLevels;
        }

        /// <summary>
        /// Sets every pixel from the palette in one pass: lock the bitmap, copy its bytes out,
        /// write each pixel's color, copy the bytes back, unlock.
        /// </summary>
        private void DrawColorMap(double[,] data, enMapColor colorMap, bool inverted, Bitmap bm)
        {
            int sizeHeight = data.GetLength(0);
            int sizeWidth = data.GetLength(1);

            // The buffer is taken as rows of sizeWidth * bytesPerPixel bytes without padding,
            // which holds for the 32-bit format of a bitmap made with new Bitmap(width, height).
            int num_pixels = sizeWidth * sizeHeight;// ( Get the total number of pixels
                                                    // Entire image
            Rectangle rec = new Rectangle(0, 0, sizeWidth, sizeHeight);

            // GDI+ still lies to us - the return format is BGRA, NOT ARGB.
            var bitsPerPixel = System.Drawing.Image.GetPixelFormatSize(bm.PixelFormat);
            // Every [bytesPerPixel] bytes is another pixel
            var bytesPerPixel = bitsPerPixel / 8;

            // Lock the image
            System.Drawing.Imaging.BitmapData bmpData = bm.LockBits(rec, ImageLockMode.ReadWrite, bm.PixelFormat);

            // ( Create a buffer to store our pixels in
            byte[] bytes = new byte[num_pixels * bytesPerPixel];

            // ( Copy pixel data from the image into our buffer
            IntPtr ptr = bmpData.Scan0;
            // Bytes that the switch below does not write keep the bitmap's current values.
            Marshal.Copy(ptr, bytes, 0, bytes.Length);

            for (int z = 0; z < sizeHeight; z++)
            {
                for (int s = 0; s < sizeWidth; s++)
                {
                    // The value is cut to a whole number before it is mapped to a palette index.
                    Color c = CustomMapColors.Color(colorMap, inverted, ValueToIndex(colorMap, (long)data[z, s]));
                    // Byte offset of the pixel, e.g. row 2, column 3, width 160 at 4 bytes give (2
                    // * 160 + 3) * 4 = 1292.
                    int i = (z * sizeWidth + s) * bytesPerPixel;

                    // Set pixel color
                    switch (bitsPerPixel)
                    {
                        // At 8 bits per pixel only the blue byte is written.
                        case 8:
                            // Could be indexed
                            bytes[i] = c.B;
                            break;
                        case 24:
                            bytes[i] = c.B;
                            bytes[i + 1] = c.G;
                            bytes[i + 2] = c.R;
                            break;
                        case 32:
                            // In memory the channels are stored blue, green, red, alpha.
                            bytes[i] = c.B;
                            bytes[i + 1] = c.G;
                            bytes[i + 2] = c.R;
                            bytes[i + 3] = c.A;
                            break;
                    }
                }
            }

            // ) Copy the pixel data to our image
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, ptr, bytes.Length);

            // The locked area is released after the copy back.
            bm.UnlockBits(bmpData);
        }

        /// <summary>
        /// Draws a circle of the given diameter centered on each flagged cell; the parameter hides
        /// the field of the same name, and x runs over rows and y over columns.
        /// </summary>
        private void DrawElectrodes(bool[,] electrodes, Color color, Point electrodeGridTopLeft,
            Point electrodeDistance, int electrodeDiameter, Graphics gr)
        {
            for (int x = 0; x < electrodes.GetLength(0); x++)
            {
                for (int y = 0; y < electrodes.GetLength(1); y++)
                {
                    if (electrodes[x, y])
                    {
                        Pen p = new Pen(color, 2);

                        using (p)
                        {
                            // Half the diameter moves the rectangle so the circle centers on the
                            // point, e.g. offset 20, ScaleSize 40, row 1, column 2, diameter 10
                            // give a box at (95, 55) centered at (100, 60).
                            int shift = (int)Math.Round(electrodeDiameter / 2.0, MidpointRounding.AwayFromZero);
                            int drawX = electrodeGridTopLeft.X + electrodeDistance.X * y - shift;
                            int drawY = electrodeGridTopLeft.Y + electrodeDistance.Y * x - shift;

                            // Cell indices include the ring, so one cell is taken back, plus one
                            // more pixel for even ScaleSize or a border so circles match the mask
                            // squares.
                            if (DrawOuterRegions)
                            {
                                drawX -= electrodeDistance.X;
                                drawY -= electrodeDistance.Y;

                                if (ScaleSize % 2 == 0 || DrawBorder)
                                {
                                    // to fix rounding errors
                                    drawX--;
                                    drawY--;
                                }
                            }

                            var r = new Rectangle(drawX, drawY, electrodeDiameter, electrodeDiameter);

                            gr.DrawEllipse(p, r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a filled black circle on one channel's cell and stretches the marker image into
        /// the same square, placed as DrawElectrodes places its circles.
        /// </summary>
        private void DrawElectrodeMarker(ElectrodeLocation electrode, Image markerImage, Point electrodeGridTopLeft,
            Point electrodeDistance, int electrodeDiameter, Graphics gr)
        {
            int shift = (int)Math.Round(electrodeDiameter / 2.0, MidpointRounding.AwayFromZero);
            int drawX = electrodeGridTopLeft.X + electrodeDistance.X * electrode.Column - shift;
            int drawY = electrodeGridTopLeft.Y + electrodeDistance.Y * electrode.Row - shift;

            if (DrawOuterRegions)
            {
                drawX -= electrodeDistance.X;
                drawY -= electrodeDistance.Y;

                if (ScaleSize % 2 == 0 || DrawBorder)
                {
                    // to fix rounding errors
                    drawX--;
                    drawY--;
                }
            }

            var r = new Rectangle(drawX, drawY, electrodeDiameter, electrodeDiameter);

            gr.DrawEllipse(new Pen(Color.Black, 2), r);
            gr.FillEllipse(new SolidBrush(Color.Black), r);

            int drawImageSize = (int)Math.Round(electrodeDiameter / Math.Sqrt(2));
            int drawSpace = (int)Math.Round((electrodeDiameter - drawImageSize) / 2.0);
            var cellRect = new Rectangle(drawX + drawSpace + 1, drawY + drawSpace + 1, drawImageSize, drawImageSize);

            var font = new Font(FontFamily.GenericSansSerif, cellRect.Height, FontStyle.Bold, GraphicsUnit.Pixel);
            var format = new StringFormat(StringFormat.GenericDefault);
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            // The image goes on top of the filled circle, in the same rectangle.
            gr.DrawImage(markerImage, r);
        }

        /// <summary>
        /// Writes each laid-out channel's name centered on its grid point, whether or not the
        /// channel has data in this frame.
        /// </summary>
        private void DrawLabels(Dictionary<int, ElectrodeLocation> electrodesWithLabels, Color color,
            Point electrodeGridTopLeft, Point electrodeDistance, Graphics gr)
        {
            var format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            // Placement repeats the ring shift and one-pixel adjustment of DrawElectrodes, without
            // the half-diameter offset because the text is centered.
            foreach (var kvp in electrodesWithLabels)
            {
                int drawX = electrodeGridTopLeft.X + electrodeDistance.X * kvp.Value.Column;
                int drawY = electrodeGridTopLeft.Y + electrodeDistance.Y * kvp.Value.Row;

                if (DrawOuterRegions)
                {
                    drawX -= electrodeDistance.X;
                    drawY -= electrodeDistance.Y;

                    if (ScaleSize % 2 == 0 || DrawBorder)
                    {
                        // to fix rounding errors
                        drawX--;
                        drawY--;
                    }
                }

                string label = kvp.Value.Name;

                SolidBrush sb = new SolidBrush(color);

                using (sb)
                    gr.DrawString(label, new Font(FontFamily.GenericSansSerif, 10), sb, drawX, drawY, format);
            }
        }

        /// <summary>
        /// Writes the value of each cell flagged in showValues, formatted by MapParameter and
        /// centered on the grid point; called once in black for measured and once in white for
        /// interpolated cells.
        /// </summary>
        private void DrawValues(double[,] values, bool[,] showValues, Color color, Point electrodeGridTopLeft,
            Point electrodeDistance, Graphics gr)
        {
            var format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int k = 0; k < values.GetLength(1); k++)
                {
                    if (showValues[i, k])
                    {
                        string label = MapParameter.ToString(values[i, k]);

                        SolidBrush sb = new SolidBrush(color);

                        using (sb)
                        {
                            int posX = electrodeGridTopLeft.X + electrodeDistance.X * k;
                            int posY = electrodeGridTopLeft.Y + electrodeDistance.Y * i;

                            if (DrawOuterRegions)
                            {
                                posX -= electrodeDistance.X;
                                posY -= electrodeDistance.Y;

                                if (ScaleSize % 2 == 0 || DrawBorder)
                                {
                                    // to fix rounding errors
                                    posX--;
                                    posY--;
                                }
                            }

                            gr.DrawString(label, new Font(FontFamily.GenericSansSerif, 10), sb, posX, posY, format);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the sample pixels, has Gradient.Compute work on the matrix with that mask, and
        /// draws an arrow wherever the returned GradientY is not NaN.
        /// </summary>
        private void DrawArrows(double[,] data, Color color, Point electrodeGridTopLeft, Graphics gr)
        {
            bool[,] arrowCenterPoints = GetArrowCenterPoints(data.GetLength(0), data.GetLength(1), existingChannel);

            GradientInfo gradientInfo = Gradient.Compute(data, arrowCenterPoints);

            // The longest gradient is scaled to 30 pixels and every other arrow in proportion. A
            // zero maximum draws no arrows.
            if (!(gradientInfo.MaxVectorLength > 0))
                return;
            double scaleFactor = 30 / gradientInfo.MaxVectorLength;

            for (int r = 0; r < gradientInfo.Rows; r++)
            {
                for (int c = 0; c < gradientInfo.Cols; c++)
                {
                    if (!Double.IsNaN(gradientInfo.GradientY[r, c]))
                    {
                        // Matrix column and row become bitmap pixels by adding the offset
                        // CreateBitmap passed in.
                        int x = electrodeGridTopLeft.X + c;
                        int y = electrodeGridTopLeft.Y + r;
                        DrawArrow(x, y, gradientInfo.GradientX[r, c], gradientInfo.GradientY[r, c], scaleFactor, color, gr);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line centered on (x, y) that reaches half the scaled gradient each way, with a
        /// filled arrowhead at the end it points to.
        /// </summary>
        private void DrawArrow(int x, int y, double dx, double dy, double scaleFactor, Color color, Graphics gr)
        {
            using (Pen arrowPen = new Pen(color, 2))
            {
                // The smoothing mode stays on the Graphics after this call, so circles and text
                // drawn later in CreateBitmap are antialiased too.
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                arrowPen.StartCap = LineCap.NoAnchor;
                arrowPen.EndCap = LineCap.Custom;

                // The arrowhead is 2.7 pixels wide and long, the pen width plus 0.7.
                var w = (float)(arrowPen.Width + 0.7);
                var h = w;
                arrowPen.CustomEndCap = new AdjustableArrowCap(w, h, true);

                // E.g. dx 10, dy 0 and scale factor 3 give v 15, a line from x - 15 to x + 15, the
                // full 30 pixels of the longest arrow.
                double v = (dx / 2) * scaleFactor;
                double w1 = (dy / 2) * scaleFactor;

                var start = new PointF((float)(x - v), (float)(y - w1));
                var end = new PointF((float)(x + v), (float)(y + w1));

                gr.DrawLine(arrowPen, start, end);
            }
        }

        /// <summary>
        /// Returns a pixel mask of the matrix size that marks where arrows go: grid points with all
        /// four neighbours, plus a regular grid of samples inside cells whose four corners exist.
        /// </summary>
        private bool[,] GetArrowCenterPoints(int rows, int cols, bool[,] existingChannels)
        {
            bool[,] result = new bool[rows, cols];

            // Integer division, e.g. ScaleSize 100 gives 2, so 3 by 3 samples per cell at 0, 33
            // and 66 pixels; below 40 only the cell corner is used.
            int numElPerChannel = ScaleSize / 40;

            for (int r = 0; r < existingChannels.GetLength(0) - 1; r++)
            {
                for (int c = 0; c < existingChannels.GetLength(1) - 1; c++)
                {
                    // With masking, a cell counts only if it and its right and lower neighbours
                    // exist; without masking every cell counts.
                    if (!MaskMissingData || (existingChannels[r, c] && existingChannels[r + 1, c] && existingChannels[r, c + 1]))
                    {
                        if (ExistFourNeighbours(r, c, existingChannels))
                            result[r * ScaleSize, c * ScaleSize] = true;

                        // The inner samples also need the diagonal corner, so all four corners of
                        // the cell exist.
                        if (!MaskMissingData || (existingChannels[r + 1, c + 1]))
                        {
                            // Ebenen
                            for (int indexEbene = 0; indexEbene < numElPerChannel + 1; indexEbene++)
                            {
                                // The first sample row lies on the edge shared with the cell
                                // above, so it is only used at the top row or when that cell and
                                // its right neighbour exist.
                                if (!MaskMissingData || indexEbene != 0 || r <= 0 || (existingChannels[r - 1, c] && existingChannels[r - 1, c + 1]))
                                {
                                    for (int j = 0; j < numElPerChannel + 1; j++)
                                    {
                                        // Likewise the first sample column is only used at the
                                        // left edge or when the cells to the left exist.
                                        if (!MaskMissingData || j != 0 || c <= 0 || (existingChannels[r, c - 1] && existingChannels[r + 1, c - 1]))
                                        {
                                            // Sample position inside the cell, e.g. ScaleSize 100,
                                            // r 1, c 2, j 1 and indexEbene 2 give x 233, y 166.
                                            int x = (int)(c * ScaleSize + j * ScaleSize / (numElPerChannel + 1D));
                                            int y = (int)(r * ScaleSize + indexEbene * ScaleSize / (numElPerChannel + 1D));
                                            // Positions outside the matrix are dropped, and so are
                                            // samples on the matrix's top row or left column.
                                            if (x > 0 && y > 0 && y < result.GetLength(0) && x < result.GetLength(1))
                                                result[y, x] = true;
                                        }
                                    }
                                }
                            }// Ebenen
                        }
                    }//If   
                }// Columns
            }// Rows
            return result;
        }

        /// <summary>
        /// True only for an inner cell where the cell and its four direct neighbours all exist;
        /// cells on the grid edge always return false.
        /// </summary>
        private bool ExistFourNeighbours(int row, int col, bool[,] existingChannels)
        {
            if (row == 0 || col == 0 || row == existingChannels.GetLength(0) - 1 || col == existingChannels.GetLength(1) - 1)
                return false;
            if (existingChannels[row, col] && existingChannels[row - 1, col] && existingChannels[row, col - 1]
                && existingChannels[row + 1, col] && existingChannels[row, col + 1])
                return true;
            else
                return false;
        }
    }
}
