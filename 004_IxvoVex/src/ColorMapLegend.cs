/*
 * Builds a legend bitmap for a color map. Create collects value-to-label pairs (Min, any custom
 * segment boundaries, then Max) and measures the widest label to size the image. It then paints
 * the background, a vertical color bar from a palette, and tick-marked labels. DrawColorBar and
 * DrawLabels share the same top margin and height, so palette index 0 and the smallest key both
 * sit at the bottom row and the last color and largest key at the top.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace IxvoVex
{
  /// <summary>
  /// Class to create a color map from the given property
  /// </summary>
  public static class ColorMapLegend
  {
    private const int margin = 5;
    private const int colorBarWidth = 20;

    /// <summary>
    /// Create a color map.
    /// </summary>
    /// <param name="property">properties of map to be created</param>
    /// <returns>created color bitmap</returns>
    public static Bitmap Create(MapCreatorProperty property)
    {
      // Keys are values rounded to long and set tick positions in DrawLabels, while label text
      // comes from the unrounded value; Add throws if two rounded keys coincide.
      Dictionary<long, string> value2Label = new Dictionary<long, string>();
      value2Label.Add(property.Min, GetLabel(property.Min, property.MapParameter));

      double label = (double)property.Min;
      if (property.ColorMap == enMapColor.Custom && property.Max != property.Min)
      {
        // Example: Min 0, Max 100 and TotalShadesInDefinition 10 give incr 10; with definition
        // ratios 3 and 7 the loop visits only the first, adding key 30, and the final boundary is
        // the Max entry added below.
        double incr = (double)(property.Max - property.Min) / property.CustomMapColors.TotalShadesInDefinition;
        for (int i = 0; i < property.CustomMapColors.ColorDefinition.Count - 1; i++)
        {
          label += property.CustomMapColors.ColorDefinition[i].Ratio * incr;
          value2Label.Add((long)System.Math.Round(label, System.MidpointRounding.AwayFromZero), GetLabel(label, property.MapParameter));
        }
      }

      if (property.Max == property.Min)
      {
        // A Max+1 key keeps the key range nonzero, because DrawLabels divides by the largest minus
        // the smallest key.
        value2Label.Add(property.Max + 1, GetLabel(property.Max, property.MapParameter));
      }
      else
      {
        value2Label.Add(property.Max, GetLabel(property.Max, property.MapParameter));
      }

      int labelWidth = 0;
      Size space = new Size(int.MaxValue, int.MaxValue);
      Font font = new Font(FontFamily.GenericSansSerif, 10);
      foreach (var l in value2Label.Values)
      {
        int w = System.Windows.Forms.TextRenderer.MeasureText(l, font, space).Width;
        if (w > labelWidth)
        {
          labelWidth = w;
        }
      }

      // Example: a widest label of 60 pixels gives 90: 5 left margin, 20 bar, 5 for the tick
      // before the text, 60 label, 5 right margin.
      int width = 2 * margin + colorBarWidth + labelWidth + margin;
      int height = property.MapHeight;

      // Bar and labels share the top and a height reduced by the top and bottom margins.
      Rectangle colorBarRegion = new Rectangle(margin, margin, colorBarWidth, height - (2 * margin));
      Rectangle labelRegion = new Rectangle(margin + colorBarWidth, margin, labelWidth, colorBarRegion.Height);

      var bmp = new Bitmap(width, height);
      Graphics g = Graphics.FromImage(bmp);

      using (g)
      {
        g.FillRectangle(new SolidBrush(property.BackColor), new Rectangle(0, 0, width, height));
        DrawColorBar(property.CustomMapColors.ColorPalette(property.ColorMap, property.ColorMapInvert), colorBarRegion.Location, colorBarRegion.Size, g);
        DrawLabels(value2Label, labelRegion.Location, labelRegion.Size, g);
      }
      return bmp;
    }

    private static void DrawColorBar(List<Color> colorPalette, Point offset, Size size, Graphics g)
    {
      if (colorPalette.Count > 0)
      {
        for (int y = size.Height - 1; y >= 0; y--)
        {
          // Rows run bottom to top: the bottom row gets palette index 0 and the top row the last
          // index; with height 101 and 64 colors, row 50 gives 50*63/100 = 31.5, rounded to 32.
          int index = (int)System.Math.Round((double)(size.Height - 1 - y) * (colorPalette.Count - 1) / (double)(size.Height - 1), System.MidpointRounding.AwayFromZero);
          Pen p = new Pen(colorPalette[index]);
          g.DrawLine(p, new Point(offset.X, offset.Y + y), new Point(offset.X + size.Width, offset.Y + y));
        }
      }
    }

    private static void DrawLabels(Dictionary<long, string> value2Label, Point offset, Size size, Graphics g)
    {
      StringFormat stringFormat = new StringFormat();
      stringFormat.LineAlignment = StringAlignment.Center;

      long range = value2Label.Keys.Max() - value2Label.Keys.Min();
      SolidBrush brush = new SolidBrush(Color.Black);
      Pen p = new Pen(Color.Black, 1);
      foreach (var kvp in value2Label)
      {
        int x = offset.X;
        // Linear map from key to row, smallest key at the bottom and largest at the top; with
        // height 101 and keys 0 to 100, key 30 lands at offset.Y + 70.
        int y = (int)System.Math.Round((double)offset.Y + (size.Height - 1) - (((double)(size.Height - 1) / (double)range) * (kvp.Key - value2Label.Keys.Min())), System.MidpointRounding.AwayFromZero);

        // A 4-pixel tick, with text starting at x+5 and centered vertically on it.
        g.DrawLine(p, new Point(x + 1, y), new Point(x + 5, y));

        x += 5;

        g.DrawString(kvp.Value, new Font(FontFamily.GenericSansSerif, 10), brush, x, y, stringFormat);
      }
    }

    private static string GetLabel(double value, IMapParameter mapParameter)
    {
      // Baseline values are formatted with a "mV" argument; all other parameters use the
      // single-argument overload.
      if (mapParameter.Parameter == enMapParameter.Baseline)
      {
        return mapParameter.ToString(value, "mV");
      }
      return mapParameter.ToString(value);
    }
  }
}
