/*
 * Holds the settings for one movie export and stores part of them as XML. The element name is
 * "Movie" followed by the current map parameter. The MapParameter setter keeps that name in step,
 * and Write and Read both use it, so each parameter gets its own section. Reset restores defaults
 * and raises EvtReset. The two DeepCopy forms copy every property except Notify, field by field.
 */
namespace IxvoVex
{
  using System;
  using System.Xml;
  using Branelor.Tools;

  public class MovieProperty
  {
    public event ResetEventHandler EvtReset;
    /// <summary>
    /// Always written as the Version attribute, whatever Version holds.
    /// </summary>
    private const int writeVersion = 1;
    private enMapParameter mapParameter;
    /// <summary>
    /// Element name for Write and Read: "Movie" plus the name of MapParameter.
    /// </summary>
    private string name = "Movie";

    public int Version { get; private set; }

    public int FrameRate { get; set; }

    public enMovieCompression Compression { get; set; }

    public enMovieType MovieType { get; set; }

    public enMapParameter MapParameter
    { 
      get
      {
        return mapParameter;
      }

      set
      {
        // Strips the old parameter name by its length from the end, which works because name
        // always ends with it, then appends the new one.
        this.name = this.name.Remove(this.name.Length - this.mapParameter.ToString().Length);
        this.mapParameter = value;
        this.name += this.mapParameter.ToString();
      }
    }

    public long SampleInterval { get; set; }

    public string SampleIntervalAS
    {
      get { return Branelor.Tools.Convert.Time(this.SampleInterval); }
      set { this.SampleInterval = Branelor.Tools.Convert.Time(value); }
    }

    public bool Notify { get; set; }

    public string FileName { get; set; }

    public long From { get; set; }

    public long To { get; set; }

    public MovieProperty(enMapParameter parameter)
    {
      // name is built here directly, since the setter would strip a suffix that is not there yet.
      this.name += parameter.ToString();
      this.mapParameter = parameter;
      this.Reset();
    }

    /// <summary>
    /// Resets MovieType, SampleInterval, FrameRate and Compression only; From, To, FileName and
    /// MapParameter keep their values.
    /// </summary>
    public void Reset()
    { 
      this.Notify = false;
      
      this.MovieType = enMovieType.AVI;
      this.SampleIntervalAS = "1 ms";
      this.FrameRate = 30;
      this.Compression = enMovieCompression.On;

      this.Notify = true;

      if (this.EvtReset != null)
      {
        this.EvtReset(this, new ResetEventArgs(this));
      }
    }

    public void DeepCopy(MovieProperty property, bool notify)
    {
      bool oldNotifyFlag = this.Notify;
      this.Notify = false;

      this.Compression = property.Compression;
      // string.Copy throws on null, so the source FileName must be set before copying.
      this.FileName = string.Copy(property.FileName);
      this.FrameRate = property.FrameRate;
      this.From = property.From;
      this.MovieType = property.MovieType;
      // Goes through the setter, so this.name follows the copied parameter.
      this.MapParameter = property.MapParameter;
      this.SampleInterval = property.SampleInterval;
      this.To = property.To;
      this.Version = property.Version;

      this.Notify = notify;
      this.Notify = oldNotifyFlag;
    }

    public MovieProperty DeepCopy()
    {
      // The new instance starts from Reset defaults and is then overwritten field by field.
      MovieProperty copyProperty = new MovieProperty(this.mapParameter);

      this.Notify = false;

      copyProperty.Compression = this.Compression;
      copyProperty.FileName = string.Copy(this.FileName);
      copyProperty.FrameRate = this.FrameRate;
      copyProperty.From = this.From;
      copyProperty.MovieType = this.MovieType;
      copyProperty.MapParameter = this.MapParameter;
      copyProperty.SampleInterval = this.SampleInterval;
      copyProperty.To = this.To;
      copyProperty.Version = this.Version;

      this.Notify = true;

      return copyProperty;
    }

    /// <summary>
    /// Only MovieType, SampleInterval as text, FrameRate and Compression are stored; From, To and
    /// FileName are not.
    /// </summary>
    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(this.name);
      writer.WriteAttributeString("Version", writeVersion.ToString());
      writer.WriteElementString("MovieType", this.MovieType.ToString());
      writer.WriteElementString("SampleInterval", this.SampleIntervalAS);
      writer.WriteElementString("FrameRate", this.FrameRate.ToString());
      writer.WriteElementString("Compression", this.Compression.ToString());
      writer.WriteEndElement();
    }

    public void Read(XmlReader reader)
    {
      this.Notify = false;

      // Read steps in, and IsStartElement skips whitespace to the next content node, which must be
      // this instance's element.
      reader.Read(); reader.IsStartElement();

      if (this.name == reader.Name)
      {
        // A missing Version attribute counts as version 1.
        string ver = reader.GetAttribute("Version");

        if (ver == null)
        {
          this.Version = 1;
        }
        else
        {
          this.Version = int.Parse(ver);
        }
      }
      else
      {
        throw new FieldAccessException("Cannot read mapping info from settings file.");
      }

      // Reads until this element's end tag, skipping unknown and empty child elements. Enum.Parse
      // and int.Parse throw on text they cannot parse.
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == this.name)
        {
          break;
        }

        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
        {
          if ("MovieType" == reader.Name)
          {
            this.MovieType = (enMovieType)Enum.Parse(typeof(enMovieType), reader.ReadString());
          }

          if ("SampleInterval" == reader.Name)
          {
            this.SampleIntervalAS = reader.ReadString();
          }

          if ("FrameRate" == reader.Name)
          {
            this.FrameRate = int.Parse(reader.ReadString());
          }

          if ("Compression" == reader.Name)
          {
            this.Compression = (enMovieCompression)Enum.Parse(typeof(enMovieCompression), reader.ReadString());
          }
        }
      }

      this.Notify = true;
    }

    public class ResetEventArgs : EventArgs
    {
      public MovieProperty Property { get; private set; }
      public ResetEventArgs(MovieProperty property)
      {
        this.Property = property;
      }
    }

    public delegate void ResetEventHandler(object sender, ResetEventArgs e);
  }
}
