using System.Drawing;
using System.Linq;
using System.Xml;

namespace IxvoVex
{
  /// <summary>
  /// General object for one anntation of user defined color range
  /// </summary>
  public abstract class CustomColorBase
  {
    /// <summary>
    /// Abstract Method for getting the specified color palette
    /// </summary>
    public abstract Color[] GetPalette();

    /// <summary>
    /// Abstract Method for getting the specified color palette with a scaling factor
    /// </summary>
    /// <param name="scalingUpFactor">factor for scalling the map</param>
    internal abstract Color[] GetPalette(int scalingUpFactor);

    /// <summary>
    /// Ratio, size of this range compared to the total range
    /// </summary>
    public int Ratio { get; protected set; }

    /// <summary>
    /// Writes the color definition
    /// </summary>
    /// <param name="writer">reference to the xml-writer</param>
    public abstract void Write(XmlWriter writer);

    /// <summary>
    /// Reads the color definitions from an external file
    /// </summary>
    /// <param name="reader">reference to the xml-reader</param>
    internal abstract void Read(XmlReader reader, int version);

    /// <summary>
    /// Resets all values
    /// </summary>
    internal abstract void Reset();

    /// <summary>
    /// Standard constructor
    /// </summary>
    public CustomColorBase(int ratio)
    {
      // Ratio is the range's share of the whole definition, measured in shades.
      Ratio = ratio;
    }

    /// <summary>
    /// Creates a color base object from file
    /// </summary>
    /// <param name="reader">reference to the xml reader</param>
    public static CustomColorBase CreateFromFile(XmlReader reader)
    {
      // Returns null for an unrecognised element name and on any exception, such as a missing
      // Version attribute or a value that fails to parse. Callers must check for null.
      CustomColorBase result = null;
      try
      {
        // Moves to the next node, so the reader is expected to sit just before the range's start
        // element.
        reader.Read();
        reader.IsStartElement();
        int version = int.MaxValue;
        if (reader.Name == CustomColorConstant.Name)
        {
          version = int.Parse(reader.GetAttribute("Version"));
          result = new CustomColorConstant();
          result.Read(reader, version);
        }
        else if(reader.Name == CustomColorGradient.Name)
        {
          version = int.Parse(reader.GetAttribute("Version"));
          result = new CustomColorGradient();
          result.Read(reader, version);
        }
      }
      catch (System.Exception)
      {
        result = null;
      }

      return result;
    }
  }

  /// <summary>
  /// One annotation of user defined color range
  /// </summary>
  public class CustomColorConstant : CustomColorBase
  {
    private const int writeVersion = 1;
    private const int minRatio = 1;

    /// <summary>
    /// Color of annotation
    /// </summary>
    public Color Color { get; private set; }

    /// <summary>
    /// Standard constructor
    /// </summary>
    /// <param name="color">color of annotation</param>
    /// <param name="ratio">size of this range compared to the total range</param>
    public CustomColorConstant(Color color, int ratio)
      : base(ratio)
    {
      Color = color;
    }

    /// <summary>
    /// Standard constructor
    /// </summary>
    internal CustomColorConstant()
      : base(minRatio)
    {
      
    }

    /// <inheritdoc />
    public override Color[] GetPalette()
    {
      return GetPalette(1);
    }

    /// <inheritdoc />
    internal override Color[] GetPalette(int factor)
    {
      // The palette has Ratio * factor entries. Fewer than minRatio yields an empty array.
      int count = Ratio * factor;
      if(count < minRatio)
      {
        return new Color[] { };
      }
      Color[] newColors = new Color[count];
      // Every slot gets the same colour. ConvertAll ignores the default values already in the
      // array.
      newColors = System.Array.ConvertAll(newColors, x => System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B));
      return newColors;
    }

    /// <inheritdoc />
    public override void Write(XmlWriter writer)
    {
      // The element layout written here must match what Read parses: a Version attribute, a Color
      // element with a, r, g and b attributes, and a Ratio element.
      writer.WriteStartElement(Name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      writer.WriteStartElement("Color");
      writer.WriteAttributeString("a", Color.A.ToString());
      writer.WriteAttributeString("r", Color.R.ToString());
      writer.WriteAttributeString("g", Color.G.ToString());
      writer.WriteAttributeString("b", Color.B.ToString());
      writer.WriteEndElement();

      writer.WriteElementString("Ratio", Ratio.ToString());

      writer.WriteEndElement();
    }

    /// <inheritdoc />
    internal override void Read(XmlReader reader, int version)
    {
      // Reset runs first so that elements missing from the file keep their defaults: Transparent
      // and ratio 1.
      Reset();
      // The loop ends at this class's own end element, leaving the reader there. Elements with
      // other names are skipped.
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
        {
          break;
        }

        if (reader.NodeType == XmlNodeType.Element)
        {
          if ("Color" == reader.Name)
          {
            int a = int.Parse(reader.GetAttribute("a"));
            int r = int.Parse(reader.GetAttribute("r"));
            int g = int.Parse(reader.GetAttribute("g"));
            int b = int.Parse(reader.GetAttribute("b"));
            Color = Color.FromArgb(a, r, g, b);
          }
          else if ("Ratio" == reader.Name)
          {
            // ReadString returns the text content of the Ratio element.
            Ratio = int.Parse(reader.ReadString());
          }
        }
      }
    }

    /// <inheritdoc />
    internal override void Reset()
    {
      Color = Color.Transparent;
      Ratio = 1;
    }

    /// <summary>
    /// Name of class object description in xml format
    /// </summary>
    public static readonly string Name = "CustomColorConstant";
  }

  /// <summary>
  /// One annotation of gradient user defined color range
  /// </summary>
  public class CustomColorGradient : CustomColorBase
  {
    private const int writeVersion = 1;
    private const int minRatio = 2;

    /// <summary>
    /// Starting color of the range
    /// </summary>
    public Color FromColor { get; private set; }

    /// <summary>
    /// Ending color of the range
    /// </summary>
    public Color ToColor { get; private set; }

    /// <summary>
    /// Standard constructor
    /// </summary>
    /// <param name="fromColor">color of annotation</param>
    /// <param name="toColor">color of annotation</param>
    /// <param name="ratio">size of this range compared to the total range</param>
    public CustomColorGradient(Color fromColor, Color toColor, int ratio)
      : base(ratio)
    {
      FromColor = fromColor;
      ToColor = toColor;
    }

    /// <summary>
    /// Standard constructor
    /// </summary>
    internal CustomColorGradient()
      : base(minRatio)
    {

    }

    /// <inheritdoc />
    public override Color[] GetPalette()
    {
      return GetPalette(1);
    }

    /// <inheritdoc />
    internal override Color[] GetPalette(int factor)
    {
      // At least two entries are required because the step divides by count - 1.
      int count = Ratio * factor;
      if (count < minRatio)
      {
        return new Color[] { };
      }
      Color[] result = new Color[count];
      // Divides by count - 1 so that the first and last entries hit FromColor and ToColor exactly.
      // Example: R 0 to 255 with count 4 gives a step of 85, producing 0, 85, 170 and 255.
      double divider = (double)(count - 1);
      double incrementalAlpha = ( ToColor.A - FromColor.A ) / divider;
      double incrementalRed = ( ToColor.R - FromColor.R ) / divider;
      double incrementalGreen = ( ToColor.G - FromColor.G ) / divider;
      double incrementalBlue = ( ToColor.B - FromColor.B ) / divider;
      for (int i = 0; i < result.Length; i++)
      {
        // Rounding away from zero keeps each channel within the range between the two end colours,
        // so FromArgb receives values from 0 to 255.
        int alpha = (int)System.Math.Round((FromColor.A + (i * incrementalAlpha)), System.MidpointRounding.AwayFromZero);
        int red = (int)System.Math.Round((FromColor.R + (i * incrementalRed)), System.MidpointRounding.AwayFromZero);
        int green = (int)System.Math.Round((FromColor.G + (i * incrementalGreen)), System.MidpointRounding.AwayFromZero);
        int blue = (int)System.Math.Round((FromColor.B + (i * incrementalBlue)), System.MidpointRounding.AwayFromZero);
        result[i] = Color.FromArgb(alpha, red, green, blue);
      }
      return result;
    }

    /// <inheritdoc />
    public override void Write(XmlWriter writer)
    {
      writer.WriteStartElement(Name);
      writer.WriteAttributeString("Version", writeVersion.ToString());

      writer.WriteStartElement("FromColor");
      writer.WriteAttributeString("a", FromColor.A.ToString());
      writer.WriteAttributeString("r", FromColor.R.ToString());
      writer.WriteAttributeString("g", FromColor.G.ToString());
      writer.WriteAttributeString("b", FromColor.B.ToString());
      writer.WriteEndElement();

      writer.WriteStartElement("ToColor");
      writer.WriteAttributeString("a", ToColor.A.ToString());
      writer.WriteAttributeString("r", ToColor.R.ToString());
      writer.WriteAttributeString("g", ToColor.G.ToString());
      writer.WriteAttributeString("b", ToColor.B.ToString());
      writer.WriteEndElement();

      writer.WriteElementString("Ratio", Ratio.ToString());

      writer.WriteEndElement();
    }

    /// <inheritdoc />
    internal override void Read(XmlReader reader, int version)
    {
      // Reset gives defaults of Transparent for both colours and minRatio for the ratio, in case
      // elements are missing.
      Reset();
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Name)
        {
          break;
        }

        if (reader.NodeType == XmlNodeType.Element)
        {
          if ("FromColor" == reader.Name)
          {
            int a = int.Parse(reader.GetAttribute("a"));
            int r = int.Parse(reader.GetAttribute("r"));
            int g = int.Parse(reader.GetAttribute("g"));
            int b = int.Parse(reader.GetAttribute("b"));
            FromColor = Color.FromArgb(a, r, g, b);
          }
          else if ("ToColor" == reader.Name)
          {
            int a = int.Parse(reader.GetAttribute("a"));
            int r = int.Parse(reader.GetAttribute("r"));
            int g = int.Parse(reader.GetAttribute("g"));
            int b = int.Parse(reader.GetAttribute("b"));
            ToColor = Color.FromArgb(a, r, g, b);
          }
          else if ("Ratio" == reader.Name)
          {
            Ratio = int.Parse(reader.ReadString());
          }
        }
      }
    }

    /// <inheritdoc />
    internal override void Reset()
    {
      FromColor = Color.Transparent;
      ToColor = Color.Transparent;
      // The default is 2 rather than 1 because a gradient needs at least two shades to produce any
      // colours.
      Ratio = minRatio;
    }

    /// <summary>
    /// Name of class object description in xml format
    /// </summary>
    public static readonly string Name = "CustomColorGradient";
  }
}
