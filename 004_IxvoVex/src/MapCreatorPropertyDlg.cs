/*
 * Holds every setting a map is drawn with, raises events when settings change, copies settings
 * between instances, and writes and reads them as XML; MapCreatorDlgIni supplies the option lists
 * a settings dialog offers. Each property setter stores its value and, only while Notify is true,
 * raises EvtReset, EvtMinMaxAuto for the auto-scale settings, or EvtReset followed by
 * EvtScaleFactor for ScaleFactor. Reset, Read and both DeepCopy methods switch Notify off while
 * they assign many properties, so no event is raised for each one. Min, Max and ContourInterval
 * pass through the current IMapParameter for parsing, formatting and conversion to dialog units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Branelor.MathTools;
using static Branelor.MathTools.Interpolate;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Branelor.Tools;

namespace IxvoVex
{
    // Initialization Class for MapCreatorPropertyDlg
    public static class MapCreatorDlgIni
    {
        /// <summary>
        /// These are fixed option tables. The public properties below wrap each one in a new List
        /// on every read, so a caller can add to or remove from the list it gets without changing
        /// these arrays.
        /// </summary>
        static string[] contourIntervalTime = new[] { "100 µs", "200 µs", "500 µs", "1 ms", "2 ms", "5 ms", "10 ms", "20 ms", "50 ms" };
        static string[] contourIntervalVoltage = new[] { "1 µV", "2 µV", "5 µV", "10 µV", "20 µV", "50 µV", "100 µV", "200 µV", "500 µV", "1 mV", "2 mV", "5 mV", "10 mV", "20 mV" };
        static string[] countourIntervalCount = new[] { "1", "2", "5", "10", "20", "50", "100", "200", "500", "1000", "2000", "5000", "10000", "20000" };
        static string[] contourIntervalImpedance = new[] { "10 kΩ", "20 kΩ", "50 kΩ", "100 kΩ", "200 kΩ", "500 kΩ", "1000 kΩ" };
        public static List<string> ContourIntervalTime { get { return new List<string>(contourIntervalTime); } }
        public static List<string> ContourIntervalVoltage { get { return new List<string>(contourIntervalVoltage); } }
        public static List<string> ContourIntervalCount { get { return new List<string>(countourIntervalCount); } }
        public static List<string> ContourIntervalImpedance { get { return new List<string>(contourIntervalImpedance); } }
        /// <summary>
        /// Each enum-based list holds every value of its enum, in the order Enum.GetValues returns
        /// them, and is built anew on each read.
        /// </summary>
        public static List<enMissingData> MissingChannelInterpolation { get { return new List<enMissingData>((enMissingData[])Enum.GetValues(typeof(enMissingData))); } }
        public static List<enMissingData> MissingDataInterpolation { get { return new List<enMissingData>((enMissingData[])Enum.GetValues(typeof(enMissingData))); } }
        public static List<en2DResample> MapInterpolation { get { return new List<en2DResample>((en2DResample[])Enum.GetValues(typeof(en2DResample))); } }
        public static List<enMapColor> MapColorMap { get
            {
                var ints = new List<enMapColor>();
                // Enum.GetValues returns one entry per named member, so Distinct keeps one entry
                // per numeric value. Custom is then removed, which leaves only the built-in color
                // maps.
                ints.AddRange(System.Linq.Enumerable.Distinct((enMapColor[])Enum.GetValues(typeof(enMapColor))));
                ints.Remove(enMapColor.Custom);
                return ints;
            } }
        public static List<enMapContour> MapContour { get { return new List<enMapContour>((enMapContour[])Enum.GetValues(typeof(enMapContour))); } }
        public static List<enMapArrow> MapArrows { get { return new List<enMapArrow>((enMapArrow[])Enum.GetValues(typeof(enMapArrow))); } }
        /// <summary>
        /// Distinct has the same effect here and keeps one entry per numeric value of
        /// enShowTimeStamp.
        /// </summary>
        public static List<enShowTimeStamp> TimeStamps { get { return new List<enShowTimeStamp>(System.Linq.Enumerable.Distinct((enShowTimeStamp[])Enum.GetValues(typeof(enShowTimeStamp)))); } }
    }

    /// <summary>
    /// contains all settings for map creation
    /// </summary>
    public class MapCreatorProperty
    {
        #region Events
        /// <summary>
        /// Carries the instance whose setting changed. EvtReset and EvtScaleFactor both use it.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public MapCreatorProperty Property { get; private set; }

            public ResetEventArgs(MapCreatorProperty property)
            {
                Property = property;
            }
        }

        public class MinMaxAutoEventArgs : EventArgs
        {
            public MapCreatorProperty Property { get; private set; }

            public MinMaxAutoEventArgs(MapCreatorProperty property)
            {
                Property = property;
            }
        }

        /// <summary>
        /// EvtReset fires for most setting changes, EvtScaleFactor fires as well when ScaleFactor
        /// changes, and EvtMinMaxAuto fires for the four auto-scale settings. All three are raised
        /// only while Notify is true, except the final EvtReset in Reset, which fires whenever a
        /// handler is attached.
        /// </summary>
        public event Action<ResetEventArgs> EvtReset;
        public event Action<ResetEventArgs> EvtScaleFactor;
        public event Action<MinMaxAutoEventArgs> EvtMinMaxAuto;
        /// <summary>
        /// Gates the event in every notifying setter. Reset and Read turn it off while they assign
        /// many values and switch it back on at the end.
        /// </summary>
        public bool Notify { get; set; }
        #endregion Events

        /// <summary>
        /// Write emits this as the Version attribute. Read stores the version found in the file in
        /// Version instead, or 1 when the attribute is missing.
        /// </summary>
        private const int writeVersion = 5;

        /// <summary>
        /// Starts as "Map". The constructor and the MapParameter setter append the current
        /// parameter name, giving for example MapFieldPotential. This is the XML element name, so
        /// Read accepts only an element written for the same parameter.
        /// </summary>
        private string name = "Map";    //additional name for serialization
        /// <summary>
        /// Supplies parsing, formatting and dialog scaling for Min, Max and ContourInterval. The
        /// constructor sets it before anything reads it.
        /// </summary>
        private IMapParameter mapParameter;

        /// <summary>
        /// Unlike most settings, assigning ElectrodeDiameter raises no event. Reset does not touch
        /// it either, so it keeps 10 or the last value assigned.
        /// </summary>
        public int ElectrodeDiameter { get { return electrodeDiameter; } set { electrodeDiameter = value; } }
        /// <summary>
        /// Both DeepCopy methods copy this value, but Write does not write it and Read does not
        /// read it.
        /// </summary>
        public long SnapshotTimeStamp { get; set; }
        /// <summary>
        /// Set only by Read and by the copy methods. Write always writes writeVersion and never
        /// this value.
        /// </summary>
        public int Version { get; private set; }
        private Branelor.MathTools.Interpolate.enMissingData missingDataInterpolation;
        private Branelor.MathTools.Interpolate.enMissingData missingChannelInterpolation;
        /// <summary>
        /// Both start at -1, but the constructor's call to Reset replaces them with the parameter's
        /// defaults.
        /// </summary>
        private long min = -1;
        /// <summary>
        /// Reset does not set minAuto and maxAuto, or the two auto-scale modes, so a reset keeps
        /// their current values.
        /// </summary>
        private bool minAuto = true;
        private long max = -1;
        private bool maxAuto = true;
        private Branelor.MathTools.Interpolate.en2DResample mapInterpolation;
        private enMapColor colorMap;
        private CustomColorMap customMapColors;
        private bool colorMapInvert;
        private enMapContour contour;
        private long contourInterval;
        private enMapArrow arrow;
        private int mapBaseWidth;
        private int mapBaseHeight;
        private int scaleFactor;
        private bool showElectrodes;
        private bool showElectrodeLabels;
        private bool showElectrodeValues;
        private bool showMinMaxMarkers;
        private enShowTimeStamp showTimeStamp;
        private enSizeMode sizeMode = enSizeMode.UserDefined;
        private int electrodeDiameter = 10;
        private bool drawBorder = true;
        private bool drawOuterRegion;
        /// <summary>
        /// Reset does not assign BackColor, so it stays at this initial value or the last one set.
        /// </summary>
        private Color backColor = SystemColors.Control;
        private bool maskMissingData = true;
        private enAutoScaleMode minAutoScaleMode;
        private enAutoScaleMode maxAutoScaleMode;

        /// <summary>
        /// Besides raising EvtReset, this setting changes MapHeight, which adds room for the time
        /// stamp whenever the value is not Off.
        /// </summary>
        public enShowTimeStamp ShowTimeStamp
        {
            get { return showTimeStamp; }
            set
            {
                showTimeStamp = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// The setter strips the old parameter's name from the end of name before switching, then
        /// appends the new one, so the element name follows the parameter. Switching from Latency
        /// to Count turns MapLatency into MapCount. No event is raised, and the current Min, Max
        /// and ContourInterval values are kept as they are.
        /// </summary>
        public IMapParameter MapParameter
        {
            get { return mapParameter; }
            set
            {
                name = name.Remove(name.Length - mapParameter.Parameter.ToString().Length); //remove current param string
                mapParameter = value;
                name += mapParameter.Parameter.ToString(); //add current param string
            }
        }

        public Branelor.MathTools.Interpolate.enMissingData MissingChannelInterpolation
        {
            get { return missingChannelInterpolation; }
            set
            {
                missingChannelInterpolation = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public Branelor.MathTools.Interpolate.enMissingData MissingDataInterpolation
        {
            get { return missingDataInterpolation; }
            set
            {
                missingDataInterpolation = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Min, Max and ContourInterval hold values in the form the parameter's Parse returns, not
        /// in dialog units.
        /// </summary>
        public long Min
        {
            get { return min; }
            set
            {
                min = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Converts through the current IMapParameter. With FieldPotentialParameter the getter
        /// divides by 1000 and truncates, and the setter multiplies by 1000, so setting 3 stores
        /// 3000 in Min. The setter goes through Min and therefore raises EvtReset while Notify is
        /// on.
        /// </summary>
        public long MinInDlgUnits
        {
            get { return mapParameter.ConvertToDialogUnit(Min); }
            set { Min = mapParameter.ConvertFromDialogUnit(value); }
        }

        public long Max
        {
            get { return max; }
            set
            {
                max = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public long MaxInDlgUnits
        {
            get { return mapParameter.ConvertToDialogUnit(Max); }
            set { Max = mapParameter.ConvertFromDialogUnit(value); }
        }

        /// <summary>
        /// The four auto-scale settings raise EvtMinMaxAuto instead of EvtReset.
        /// </summary>
        public enAutoScaleMode MinAutoScaleMode
        {
            get { return minAutoScaleMode; }
            set
            {
                minAutoScaleMode = value;
                if (Notify)
                    EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
            }
        }

        public bool MinAuto
        {
            get { return minAuto; }
            set
            {
                minAuto = value;
                if (Notify)
                    EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
            }
        }

        public enAutoScaleMode MaxAutoScaleMode
        {
            get { return maxAutoScaleMode; }
            set
            {
                maxAutoScaleMode = value;
                if (Notify)
                    EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
            }
        }

        public bool MaxAuto
        {
            get { return maxAuto; }
            set
            {
                maxAuto = value;
                if (Notify)
                    EvtMinMaxAuto?.Invoke(new MinMaxAutoEventArgs(this));
            }
        }

        public enMapColor ColorMap
        {
            get { return colorMap; }
            set
            {
                colorMap = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public CustomColorMap CustomMapColors
        {
            get { return customMapColors; }
            set
            {
                customMapColors = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool ColorMapInvert
        {
            get { return colorMapInvert; }
            set
            {
                colorMapInvert = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public Branelor.MathTools.Interpolate.en2DResample MapInterpolation
        {
            get { return mapInterpolation; }
            set
            {
                mapInterpolation = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public enMapContour Contour
        {
            get { return contour; }
            set
            {
                contour = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public long ContourInterval
        {
            get { return contourInterval; }
            set
            {
                contourInterval = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public enMapArrow Arrow
        {
            get { return arrow; }
            set
            {
                arrow = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Coordinates of the electrode grid. Used by map creator
        /// </summary>
        public Rectangle ElectrodeGridCoordinates
        {
            // Offsets the grid by half a scale unit for the border and half for the outer region,
            // counting only those that are drawn, with integer division. At ScaleFactor 35 the
            // offset is 1*35/2 = 17 with only the border and 2*35/2 = 35 with both. The width and
            // height are the columns and rows multiplied by ScaleFactor.
            get
            {
                int borderOffset = 0;
                if (DrawBorder) borderOffset++;
                if (DrawOuterRegion) borderOffset++;
                borderOffset = borderOffset * ScaleFactor / 2;

                return new Rectangle(borderOffset, borderOffset, ElectrodeGridColumns * ScaleFactor, ElectrodeGridRows * ScaleFactor);
            }
        }


        /// <summary>
        /// returns the map width in pixels due to the size in electrodes and the scale factor
        /// </summary>
        public int MapWidth
        {
            // Adds one extra scale unit for the border and one for the outer region, counting only
            // those that are drawn. With 8 columns, the border only and ScaleFactor 35, the width
            // is 9*35 = 315 pixels.
            get
            {
                int clustercount = ElectrodeGridColumns;
                if (DrawBorder)
                    clustercount++;
                if (DrawOuterRegion)
                    clustercount++;

                return clustercount * ScaleFactor;
            }
        }

        /// <summary>
        /// returns the map height in pixels due to the size in electrodes and the scale factor
        /// </summary>
        public int MapHeight
        {
            // Starts from rows minus one, adds a unit each for the border and the outer region,
            // scales by ScaleFactor, and then reserves room for the time stamp. With 8 rows, the
            // border only and ScaleFactor 35, the height before the time stamp is (7+1)*35 = 280.
            get
            {
                int clustercount = ElectrodeGridRows - 1;

                if (DrawBorder)
                    clustercount++;
                if (DrawOuterRegion)
                    clustercount++;

                clustercount *= ScaleFactor;

                // Without a border, the full time stamp margin and height are added. With a
                // border, only the part beyond ScaleFactor/2 is added, and nothing at all when
                // ScaleFactor/2 already covers it.
                if (showTimeStamp != enShowTimeStamp.Off)
                {
                    if(!DrawBorder)
                        clustercount += BRANELOR2DMap.TimeStampRegionMargin + BRANELOR2DMap.TimeStampRegionHeight;
                    else if (ScaleFactor / 2 < BRANELOR2DMap.TimeStampRegionMargin + BRANELOR2DMap.TimeStampRegionHeight) //if ScaleFactor is to small...
                        clustercount += BRANELOR2DMap.TimeStampRegionHeight + BRANELOR2DMap.TimeStampRegionMargin - ScaleFactor / 2;
                }

                return clustercount;
            }
        }

        /// <summary>
        /// Stored in mapBaseWidth and written to XML as MapBaseWidth. Rows work the same way with
        /// mapBaseHeight and MapBaseHeight.
        /// </summary>
        public int ElectrodeGridColumns
        {
            get { return mapBaseWidth; }
            set
            {
                mapBaseWidth = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public int ElectrodeGridRows
        {
            get { return mapBaseHeight; }
            set
            {
                mapBaseHeight = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// Raises EvtReset first and then EvtScaleFactor, each only while Notify is true.
        /// </summary>
        public int ScaleFactor
        {
            get { return scaleFactor; }
            set
            {
                scaleFactor = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
                if (Notify)
                    EvtScaleFactor?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool ShowElectrodes
        {
            get { return showElectrodes; }
            set
            {
                showElectrodes = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool ShowElectrodeLabels
        {
            get { return showElectrodeLabels; }
            set
            {
                showElectrodeLabels = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool ShowElectrodeValues
        {
            get { return showElectrodeValues; }
            set
            {
                showElectrodeValues = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool ShowMinMaxMarkers
        {
            get { return showMinMaxMarkers; }
            set
            {
                showMinMaxMarkers = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// A plain auto-property: it raises no event, and Write and Read skip it, but Reset and
        /// both DeepCopy methods set it. Write and Read also skip ShowMinMaxMarkers.
        /// </summary>
        public bool DisplayMinMaxMarkerOptionInSettingsDialog { get; set; }

        public enSizeMode SizeMode
        {
            get { return sizeMode; }
            set
            {
                sizeMode = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        /// <summary>
        /// MapWidth, MapHeight and ElectrodeGridCoordinates all add space when this is true. The
        /// same holds for DrawOuterRegion.
        /// </summary>
        public bool DrawBorder
        {
            get { return drawBorder; }
            set
            {
                drawBorder = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public Color BackColor
        {
            get { return backColor; }
            set
            {
                backColor = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool MaskMissingData
        {
            get { return maskMissingData; }
            set
            {
                maskMissingData = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }

        public bool DrawOuterRegion
        {
            get { return drawOuterRegion; }
            set
            {
                drawOuterRegion = value;
                if (Notify)
                    EvtReset?.Invoke(new ResetEventArgs(this));
            }
        }


        /// <summary>
        /// Appends the parameter name to name and creates the matching IMapParameter before calling
        /// Reset, because Reset reads MapParameter and its defaults. The grid starts at 8 by 8, and
        /// no handler can be attached yet when Reset raises EvtReset.
        /// </summary>
        public MapCreatorProperty(enMapParameter parameter)
        {
            name += parameter.ToString();
            mapParameter = IxvoVex.MapParameter.Create(parameter);
            Reset(8, 8);
        }

        /// <summary>
        /// Resets a map property to default values, but not the map parameter!
        /// </summary>
        /// <param name="electrodesX"></param>
        /// <param name="electrodesY"></param>
        public void Reset(int electrodesX, int electrodesY)
        {
            // Events stay off while the defaults are applied, so handlers get one EvtReset at the
            // end instead of one per setting.
            Notify = false;

            //reset all values without the parameter
            MissingChannelInterpolation = enMissingData.Exclude;
            MissingDataInterpolation = enMissingData.LinearInterpolation;
            ColorMap = enMapColor.Jet;
            CustomMapColors = new CustomColorMap();
            // Latency maps start with an inverted color map, and every other parameter starts
            // uninverted. This line reads MapParameter, so mapParameter must already be set.
            ColorMapInvert = MapParameter.Parameter == enMapParameter.Latency;
            MapInterpolation = en2DResample.Bicubic;
            Contour = enMapContour.Off;
            Arrow = enMapArrow.Off;
            ElectrodeGridColumns = electrodesX;
            ElectrodeGridRows = electrodesY;
            ScaleFactor = 35;
            SizeMode = enSizeMode.UserDefined;
            ShowElectrodes = true;
            ShowElectrodeLabels = false;
            ShowElectrodeValues = false;
            ShowMinMaxMarkers = false;
            DisplayMinMaxMarkerOptionInSettingsDialog = false;
            DrawOuterRegion = false;
            DrawBorder = true;
            MaskMissingData = true;

            //reset all values from parameter
            Max = mapParameter.Parse(mapParameter.DefaultMax);
            // Min, Max and ContourInterval come from the parameter's default strings, parsed by
            // its Parse method, for example DefaultMin "-1 mV" for field potentials.
            Min = mapParameter.Parse(mapParameter.DefaultMin);
            ContourInterval = mapParameter.Parse(mapParameter.DefaultContourInterval);
            ShowTimeStamp = mapParameter.DefaultTimeStamp;

            // Notify is left on after a reset, even if it was off before the call.
            Notify = true;

            // This tests only for attached handlers, so the event fires whatever Notify was before
            // the reset.
            if (EvtReset != null)
                EvtReset(new ResetEventArgs(this));
        }

        /// <summary>
        /// Copies every setting from property into this instance with events off, then restores the
        /// Notify value held before the call. CustomMapColors is filled in place through its own
        /// DeepCopy. MapParameter is assigned by reference, so both instances then share one
        /// IMapParameter object.
        /// </summary>
        public void DeepCopy(MapCreatorProperty property, bool notify)
        {
            bool bak = Notify;
            Notify = false;

            Arrow = property.Arrow;
            ColorMap = property.ColorMap;
            CustomMapColors.DeepCopy(property.CustomMapColors);
            ColorMapInvert = property.ColorMapInvert;
            Contour = property.Contour;
            ContourInterval = property.ContourInterval;
            ElectrodeDiameter = property.ElectrodeDiameter;
            ElectrodeGridRows = property.ElectrodeGridRows;
            ElectrodeGridColumns = property.ElectrodeGridColumns;
            MapInterpolation = property.MapInterpolation;
            // Assigning MapParameter also rewrites name, so this instance then writes and reads
            // under the source's element name.
            MapParameter = property.MapParameter;
            Max = property.Max;
            MaxAutoScaleMode = property.MaxAutoScaleMode;
            MaxAuto = property.MaxAuto;
            MaxInDlgUnits = property.MaxInDlgUnits;
            Min = property.Min;
            MinAutoScaleMode = property.MinAutoScaleMode;
            MinAuto = property.MinAuto;
            MinInDlgUnits = property.MinInDlgUnits;
            MissingChannelInterpolation = property.MissingChannelInterpolation;
            MissingDataInterpolation = property.MissingDataInterpolation;
            ScaleFactor = property.ScaleFactor;
            ShowElectrodes = property.ShowElectrodes;
            ShowElectrodeLabels = property.ShowElectrodeLabels;
            ShowElectrodeValues = property.ShowElectrodeValues;
            ShowMinMaxMarkers = property.ShowMinMaxMarkers;
            DisplayMinMaxMarkerOptionInSettingsDialog = property.DisplayMinMaxMarkerOptionInSettingsDialog;
            ShowTimeStamp = property.ShowTimeStamp;
            SizeMode = property.SizeMode;
            SnapshotTimeStamp = property.SnapshotTimeStamp;
            Version = property.Version;
            DrawBorder = property.DrawBorder;
            DrawOuterRegion = property.DrawOuterRegion;
            MaskMissingData = property.MaskMissingData;
            BackColor = property.BackColor;

            Notify = notify;
            Notify = bak;
        }

        /// <summary>
        /// Builds a new instance for the same parameter, which runs Reset with an 8 by 8 grid, and
        /// then overwrites each setting with events off. The copy ends with Notify true and has no
        /// event handlers.
        /// </summary>
        public MapCreatorProperty DeepCopy()
        {
            var property = new MapCreatorProperty(MapParameter.Parameter);

            property.Notify = false;

            property.Arrow = Arrow;
            property.ColorMap = ColorMap;
            // The constructor's Reset already created a CustomColorMap for the copy, and this line
            // fills that object from this instance's colors instead of replacing it.
            property.CustomMapColors.DeepCopy(CustomMapColors);
            property.ColorMapInvert = ColorMapInvert;
            property.Contour = Contour;
            property.ContourInterval = ContourInterval;
            property.ElectrodeDiameter = ElectrodeDiameter;
            property.ElectrodeGridRows = ElectrodeGridRows;
            property.ElectrodeGridColumns = ElectrodeGridColumns;
            property.MapInterpolation = MapInterpolation;
            // Replaces the IMapParameter the constructor created with this instance's own object,
            // so the two share it.
            property.MapParameter = MapParameter;
            property.Max = Max;
            property.MaxAutoScaleMode = MaxAutoScaleMode;
            property.MaxAuto = MaxAuto;
            property.MaxInDlgUnits = MaxInDlgUnits;
            property.Min = Min;
            property.MinAutoScaleMode = MinAutoScaleMode;
            property.MinAuto = MinAuto;
            property.MinInDlgUnits = MinInDlgUnits;
            property.MissingChannelInterpolation = MissingChannelInterpolation;
            property.MissingDataInterpolation = MissingDataInterpolation;
            property.ScaleFactor = ScaleFactor;
            property.ShowElectrodes = ShowElectrodes;
            property.ShowElectrodeValues = ShowElectrodeValues;
            property.ShowElectrodeLabels = ShowElectrodeLabels;
            property.ShowMinMaxMarkers = ShowMinMaxMarkers;
            property.DisplayMinMaxMarkerOptionInSettingsDialog = DisplayMinMaxMarkerOptionInSettingsDialog;
            property.ShowTimeStamp = ShowTimeStamp;
            property.SizeMode = SizeMode;
            property.SnapshotTimeStamp = SnapshotTimeStamp;
            property.Version = Version;
            property.DrawBorder = DrawBorder;
            property.DrawOuterRegion = DrawOuterRegion;
            property.MaskMissingData = MaskMissingData;
            property.BackColor = BackColor;

            property.Notify = true;

            return property;
        }


        /// <summary>
        /// Writes one element named by name, with writeVersion as its Version attribute, and then
        /// one child per setting. Enums and bools use ToString, Min, Max and ContourInterval use
        /// the parameter's ToString(long), and BackColor is written as its ARGB integer. Read
        /// parses each value back the same way.
        /// </summary>
        public void Write(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(name);

            writer.WriteAttributeString("Version", writeVersion.ToString());

            // MapParameter comes first, so Read has the matching parameter in place before it
            // parses Min, Max and ContourInterval.
            writer.WriteElementString("MapParameter", MapParameter.Parameter.ToString());
            writer.WriteElementString("DataInterpolation", MissingDataInterpolation.ToString());
            writer.WriteElementString("ChannelInterpolation", MissingChannelInterpolation.ToString());
            writer.WriteElementString("ShowTimeStamp", ShowTimeStamp.ToString());
            writer.WriteElementString("Min", MapParameter.ToString(Min));
            writer.WriteElementString("MinAutoScaleMode", MinAutoScaleMode.ToString());
            writer.WriteElementString("MinAuto", MinAuto.ToString());
            writer.WriteElementString("Max", MapParameter.ToString(Max));
            writer.WriteElementString("MaxAutoScaleMode", MaxAutoScaleMode.ToString());
            writer.WriteElementString("MaxAuto", MaxAuto.ToString());
            writer.WriteElementString("MapInterpolation", MapInterpolation.ToString());
            writer.WriteElementString("ColorMap", ColorMap.ToString());
            // CustomMapColors writes its content inside this wrapper element.
            writer.WriteStartElement("CustomMapColors");
            CustomMapColors.Write(writer);
            writer.WriteEndElement();
            writer.WriteElementString("ColorMapInvert", ColorMapInvert.ToString());
            writer.WriteElementString("Contour", Contour.ToString());
            writer.WriteElementString("ContourInterval", MapParameter.ToString(ContourInterval));
            writer.WriteElementString("Arrow", Arrow.ToString());
            writer.WriteElementString("MapBaseWidth", ElectrodeGridColumns.ToString());
            writer.WriteElementString("MapBaseHeight", ElectrodeGridRows.ToString());
            writer.WriteElementString("ScaleFactor", ScaleFactor.ToString());
            writer.WriteElementString("SizeMode", SizeMode.ToString());
            writer.WriteElementString("ShowElectrodes", ShowElectrodes.ToString());
            writer.WriteElementString("ShowElectrodeLabels", ShowElectrodeLabels.ToString());
            writer.WriteElementString("ShowElectrodeValues", ShowElectrodeValues.ToString());
            writer.WriteElementString("ElectrodeDiameter", ElectrodeDiameter.ToString());
            writer.WriteElementString("BackColor", BackColor.ToArgb().ToString());
            writer.WriteElementString("MaskMissingData", MaskMissingData.ToString());
            writer.WriteElementString("DrawBorder", DrawBorder.ToString());
            writer.WriteElementString("DrawOuterRegion", DrawOuterRegion.ToString());

            writer.WriteEndElement();
        }


        /// <summary>
        /// Turns events off, reads one node and compares its name with name, throwing
        /// FieldAccessException when they differ. A property for one parameter therefore rejects an
        /// element written for another. A missing Version attribute counts as 1.
        /// </summary>
        public void Read(System.Xml.XmlReader reader)
        {
            Notify = false;

            reader.Read();

            // Called for its side effect of moving to the next content node past whitespace and
            // similar nodes; its result is not used.
            reader.IsStartElement();

            if (name == reader.Name)
            {
                string version = reader.GetAttribute("Version");

                if(version == null)
                    Version = 1;
                else 
                    Version = Int32.Parse(version);
            }
            else
            {
                throw new System.FieldAccessException("Cannot read mapping info from settings file.");
            }

            // Walks the nodes until the closing tag of name or the end of input. Only non-empty
            // elements are examined, so an empty element such as <Min /> keeps the current value.
            // Unknown names are skipped, and any setting whose element is missing keeps its value.
            do
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
                    break;

                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("MapParameter" == reader.Name)
                    {
                        // Replaces the parameter with a new object of the named kind. Because the
                        // name check passed, the kind matches the current one, so name is
                        // unchanged and the end-tag check still works.
                        enMapParameter param = (enMapParameter)Enum.Parse(typeof(enMapParameter), reader.ReadString());
                        MapParameter = IxvoVex.MapParameter.Create(param);
                    }
                    else if ("DataInterpolation" == reader.Name)
                    {
                        MissingDataInterpolation = (enMissingData)Enum.Parse(typeof(enMissingData), reader.ReadString());
                    }
                    else if ("ChannelInterpolation" == reader.Name)
                    {
                        MissingChannelInterpolation = (enMissingData)Enum.Parse(typeof(enMissingData), reader.ReadString());
                    }
                    else if ("ShowTimeStamp" == reader.Name)
                    {
                        ShowTimeStamp = (enShowTimeStamp)Enum.Parse(typeof(enShowTimeStamp), reader.ReadString());
                    }
                    else if ("Min" == reader.Name)
                    {
                        // Parsed by whichever parameter is current at this point, which the
                        // earlier MapParameter element has set.
                        Min = MapParameter.Parse(reader.ReadString());
                    }
                    else if ("MinAutoScaleMode" == reader.Name)
                    {
                        MinAutoScaleMode = (enAutoScaleMode)Enum.Parse(typeof(enAutoScaleMode), reader.ReadString());
                    }
                    else if ("MinAuto" == reader.Name)
                    {
                        MinAuto = Boolean.Parse(reader.ReadString());
                    }
                    else if ("Max" == reader.Name)
                    {
                        Max = MapParameter.Parse(reader.ReadString());
                    }
                    else if ("MaxAutoScaleMode" == reader.Name)
                    {
                        MaxAutoScaleMode = (enAutoScaleMode)Enum.Parse(typeof(enAutoScaleMode), reader.ReadString());
                    }
                    else if ("MaxAuto" == reader.Name)
                    {
                        MaxAuto = Boolean.Parse(reader.ReadString());
                    }
                    else if ("MapInterpolation" == reader.Name)
                    {
                        MapInterpolation = (en2DResample)Enum.Parse(typeof(en2DResample), reader.ReadString());
                    }
                    else if ("ColorMap" == reader.Name)
                    {
                        ColorMap = (enMapColor)Enum.Parse(typeof(enMapColor), reader.ReadString());
                    }
                    else if ("CustomMapColors" == reader.Name)
                    {
                        // CustomColorMap reads its own children from here, and the loop carries on
                        // from wherever it leaves the reader.
                        CustomMapColors.Read(reader);
                    }
                    else if ("ColorMapInvert" == reader.Name)
                    {
                        ColorMapInvert = Boolean.Parse(reader.ReadString());
                    }
                    else if ("Contour" == reader.Name)
                    {
                        Contour = (enMapContour)Enum.Parse(typeof(enMapContour), reader.ReadString());
                    }
                    else if ("ContourInterval" == reader.Name)
                    {
                        ContourInterval = MapParameter.Parse(reader.ReadString());
                    }
                    else if ("Arrow" == reader.Name)
                    {
                        Arrow = (enMapArrow)Enum.Parse(typeof(enMapArrow), reader.ReadString());
                    }
                    else if ("MapBaseWidth" == reader.Name)
                    {
                        ElectrodeGridColumns = Int32.Parse(reader.ReadString());
                    }
                    else if ("MapBaseHeight" == reader.Name)
                    {
                        ElectrodeGridRows = Int32.Parse(reader.ReadString());
                    }
                    else if ("ScaleFactor" == reader.Name)
                    {
                        ScaleFactor = Int32.Parse(reader.ReadString());
                    }
                    else if ("SizeMode" == reader.Name)
                    {
                        SizeMode = (enSizeMode)Enum.Parse(typeof(enSizeMode), reader.ReadString());
                    }
                    else if ("ShowElectrodes" == reader.Name)
                    {
                        ShowElectrodes = Boolean.Parse(reader.ReadString());
                    }
                    else if ("ShowElectrodeLabels" == reader.Name)
                    {
                        ShowElectrodeLabels = Boolean.Parse(reader.ReadString());
                    }
                    else if ("ShowElectrodeValues" == reader.Name)
                    {
                        ShowElectrodeValues = Boolean.Parse(reader.ReadString());
                    }
                    else if ("ElectrodeDiameter" == reader.Name)
                    {
                        ElectrodeDiameter = Int32.Parse(reader.ReadString());
                    }
                    else if ("BackColor" == reader.Name)
                    {
                        // Rebuilds the color from the ARGB integer that Write stored.
                        BackColor = Color.FromArgb(Int32.Parse(reader.ReadString()));
                    }
                    else if ("MaskMissingData" == reader.Name)
                    {
                        MaskMissingData = Boolean.Parse(reader.ReadString());
                    }
                    else if ("DrawBorder" == reader.Name)
                    {
                        DrawBorder = Boolean.Parse(reader.ReadString());
                    }
                    else if ("DrawOuterRegion" == reader.Name)
                    {
                        DrawOuterRegion = Boolean.Parse(reader.ReadString());
                    }
                }
            }
            while (reader.Read());

            // Events are switched back on, but unlike the end of Reset, no EvtReset is raised
            // here.
            Notify = true;
        }
    }
}
