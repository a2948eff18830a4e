using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace IxvoVex {
    /// <summary>
    /// Holds a user-defined palette built from an ordered list of constant and gradient steps; the
    /// Custom type reads from this palette, and every other type falls back to the shared ColorMaps
    /// tables.
    /// </summary>
    public class CustomColorMap : ColorMaps {

        internal List<CustomColorBase> ColorDefinition { get; private set; }

        private const int writeVersion = 1;
        private const string name = "CustomColorMap";

        public int TotalShadesInDefinition { get { return stepsInDefinition; } }
        
        private int minPaletteSize = 0;                 // the smallest possible palette with this ColorDefinition
        private int stepsInDefinition = 0;              // How many steps are needed to pass the whole ColorDefinition
        private Color[] customPalette = new Color[0];   // The color palette with the whole color space


        // Public Methods

        public CustomColorMap() {
            ColorDefinition = new List<CustomColorBase>();
        }

        public void AddColorDefinition(CustomColorBase colorDefinition) {
            ColorDefinition.Add(colorDefinition);

            // Both counters are rebuilt from the whole list on every add, so their values never
            // depend on the order in which steps were added.
            minPaletteSize = 0;
            stepsInDefinition = 0;
            foreach (CustomColorBase colorDef in ColorDefinition) {
                // Each step's Ratio counts how many shades it takes, so the sum is the palette
                // length at which every step gets exactly its own shades.
                stepsInDefinition += colorDef.Ratio;

                // Calculate the minimum required pallette size (one color for const, two colors for grad)
                if (colorDef is CustomColorConstant) {
                    minPaletteSize++;
                } else if (colorDef is CustomColorGradient) {
                    minPaletteSize += 2;
                }
            }

            // Create the new color palette
            customPalette = CreateCustomPalette(64);
        }

        public void ClearColorDefinition() {
            ColorDefinition.Clear();
            customPalette = new Color[0];
            minPaletteSize = 0;
            stepsInDefinition = 0;
        }

        /// <summary>
        /// Creates a color palette from the given ColorDefinition
        /// </summary>
        /// <param name="paletteSize">The number of colors within the ColorDefinition</param>
        /// <returns>a color palette from the given ColorDefinition with the given size</returns>
        private Color[] CreateCustomPalette(int paletteSize) {
            // An empty definition, a zero ratio sum, or a size too small to hold one color per
            // constant and two per gradient all give an empty palette instead of throwing.
            if (ColorDefinition.Count == 0 || stepsInDefinition < 1 || paletteSize < minPaletteSize || paletteSize < 1) {
                return new Color[0];
            }

            List<Color> ret = new List<Color>();

            // Exact size was calculated
            if (paletteSize == stepsInDefinition) {
                foreach (CustomColorBase colorDef in ColorDefinition) {
                    ret.AddRange(colorDef.GetPalette());
                }
            } else if (paletteSize > stepsInDefinition) {
                // The given palette is more gradual than the calculated (palettes will be interpolated)
                int size = paletteSize / stepsInDefinition + 1;      // Every step of the ColorDefinition will have this number of stages

                List<Color> tmp = new List<Color>();
                foreach (CustomColorBase colorDef in ColorDefinition) {
                    tmp.AddRange(colorDef.GetPalette(size));
                }

                // This resamples tmp down to paletteSize. With 70 shades and 64 colors the step is
                // about 1.094, and the last index is round(63 * 1.094) = 69, which is still inside
                // tmp.
                double stepSize = (double)tmp.Count / paletteSize;
                for (int i = 0; i < paletteSize; i++) {
                    int ind = (int)Math.Round(i * stepSize, MidpointRounding.AwayFromZero);
                    ret.Add(tmp[ind]);
                }

            } else {
                // To few colors for a proper ColorDefinition (the distances between the steps will be different)
                double stepSize = (double)stepsInDefinition / paletteSize;
                List<Color> tmp = new List<Color>();

                foreach (CustomColorBase colorDef in ColorDefinition) {
                    tmp.AddRange(colorDef.GetPalette());
                }

                for (int i = 0; i < paletteSize; i++) {
                    int ind = (int)Math.Round(i * stepSize, MidpointRounding.AwayFromZero);
                    ret.Add(tmp[ind]);
                }
            }

            return ret.ToArray();
        }

        #region DeepCopy

        /// <summary>
        /// Copies all data without user event handler (not very nice programming style, but it works)
        /// </summary>
        /// <param name="customColors"></param>
        public void DeepCopy(CustomColorMap customColors) {
            // Clearing first makes the target end up with exactly the source's steps. The step
            // objects themselves are shared with the source, not cloned.
            ClearColorDefinition();

            // Copying through AddColorDefinition rebuilds the counters and the palette, and it
            // never touches this object's event subscribers.
            foreach (CustomColorBase colDef in customColors.ColorDefinition) {
                AddColorDefinition(colDef);
            }
        }
        #endregion
        #region Persistance

        /// <summary>
        /// Writes one element with Version and Count attributes, followed by one child per step in
        /// list order. Read depends on Count to know how many children to consume.
        /// </summary>
        public void Write(XmlWriter writer) {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteAttributeString("Count", ColorDefinition.Count.ToString());

            foreach (CustomColorBase colDef in ColorDefinition) {
                colDef.Write(writer);
            }

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader) {
            // Checking element name
            try {
                reader.Read();
                if (reader.IsStartElement(name)) {
                    // The version is parsed, so a missing or non-numeric attribute aborts the
                    // read, but its value is never used afterwards.
                    int version = int.Parse(reader.GetAttribute("Version"));
                } else {
                    throw new System.FieldAccessException("Cannot read CustomColorMap");
                }

                int count = int.Parse(reader.GetAttribute("Count"));
                List<CustomColorBase> readDefinitions = new List<CustomColorBase>();

                for (int i = 0; i < count; i++) {
                    CustomColorBase colorDef = CustomColorBase.CreateFromFile(reader);
                    if (colorDef == null) {
                        throw new System.FieldAccessException("Cannot read CustomColorMap");
                    }
                    readDefinitions.Add(colorDef);
                }

                // Clearing happens only after the whole element has been read, so a file that
                // fails to read leaves the current definition untouched.
                ClearColorDefinition();

                foreach (CustomColorBase colorDef in readDefinitions) {
                    AddColorDefinition(colorDef);
                }

            } catch (Exception) {
                // Don't change anything!
            }
        }
        #endregion

        /// <summary>
        /// Hides the base member through new, so this version runs only when it is called through a
        /// CustomColorMap reference.
        /// </summary>
        public new int Size(enMapColor type) {
            int size = 0;

            if (type == enMapColor.Custom) {
                size = customPalette.Length;
            } else if (ColorMaps.maps.ContainsKey(type)) {
                size = ColorMaps.maps[type].Length;
            }

            return size;
        }

        public new Color Color(enMapColor type, bool inverted, int index) {
            // Types that are neither Custom nor present in the shared tables come back
            // Transparent.
            Color col = System.Drawing.Color.Transparent;

            if (type == enMapColor.Custom) {
                if (inverted) {
                    // The inverted index counts back from the end, so index 0 maps to the last
                    // color. The index must lie within 0 to Size(type) - 1.
                    int ind = customPalette.Length - 1;
                    col = customPalette[ind - index];
                } else {
                    col = customPalette[index];
                }
            } else if (ColorMaps.maps.ContainsKey(type)) {
                if (inverted) {
                    int ind = ColorMaps.maps[type].Length - 1;
                    col = ColorMaps.maps[type][ind - index];
                } else {
                    col = ColorMaps.maps[type][index];
                }
            }

            return col;
        }

        public new List<Color> ColorPalette(enMapColor type, bool inverted) {
            List<Color> colors = new List<Color>();

            if (type == enMapColor.Custom) {
                for (int i = 0; i < this.Size(type); i++) {
                    colors.Add(this.Color(type, inverted, i));
                }
            } else if (ColorMaps.maps.ContainsKey(type)) {
                return ColorMaps.ColorPalette(type, inverted);
            }

            return colors;
        }
    }
}
