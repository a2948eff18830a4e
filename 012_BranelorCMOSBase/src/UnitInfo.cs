/*
 * Describes one recording unit by ID, sensor ID, label and a selection flag. Equals, == and
 * GetHashCode all compare these four properties by value, so two separately built units with equal
 * values count as equal. Copy builds a new instance with the same values.
 */
namespace Branelor.CMOS.Base
{
  public class UnitInfo
  {
    /// <summary>
    /// Shared mutable instance; changing its properties affects every TimeStampData built with the
    /// default constructor.
    /// </summary>
    public static UnitInfo Invalid = new UnitInfo(id: -1, sensorID: -1, label: "Invalid", onActiveChip: false);

    public int ID { get; set; }

    public int SensorID { get; set; }

    public string Label { get; set; }

    public bool Selected { get; set; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id"></param>
    public UnitInfo(int id)
    {
      ID = id;

      // The one-argument form reuses the number for both IDs: UnitInfo(5) gets ID 5, SensorID 5,
      // label "Sensor 5" and starts selected.
      SensorID = id;

      Label = "Sensor " + id;

      Selected = true;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="sensorID"></param>
    /// <param name="label"></param>
    /// <param name="onActiveChip"></param>
    public UnitInfo(int id, int sensorID, string label, bool onActiveChip = true)
    {
      ID = id;

      SensorID = sensorID;

      Label = label;

      // onActiveChip becomes the Selected flag, so Invalid starts unselected.
      Selected = onActiveChip;
    }

    /// <summary>
    /// Creates a string representation of the component.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return Label;
    }

    /// <summary>
    /// Creates a deep copy of UnitInfo component.
    /// </summary>
    /// <returns></returns>
    public UnitInfo Copy()
    {
      // Returns a separate instance, so changing the copy's properties leaves this one unchanged.
      return new UnitInfo(ID, SensorID, Label, Selected);
    }

    #region Comparative operator

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      // Requires the exact type, so an instance of a derived class never equals a UnitInfo.
      if (obj.GetType() != typeof(UnitInfo))
      {
        return false;
      }

      return Equals((UnitInfo)obj);
    }

    private bool Equals(UnitInfo other)
    {
      return ID == other.ID && SensorID == other.SensorID && string.Equals(Label, other.Label) && Selected == other.Selected;
    }

    public override int GetHashCode()
    {
      // Combines all four properties with multiplier 397, letting overflow wrap. All properties
      // are mutable, so changing one alters the hash of an instance already stored in a hash-based
      // collection. Label must not be null here.
      unchecked
      {
        var hashCode = ID;
        
        hashCode = (hashCode * 397) ^ SensorID;
        
        hashCode = (hashCode * 397) ^ (Label.GetHashCode());
        
        hashCode = (hashCode * 397) ^ (Selected.GetHashCode());
        
        return hashCode;
      }
    }

    public static bool operator ==(UnitInfo x, UnitInfo other)
    {
      // Two nulls count as equal, while exactly one null gives false before any property is read.
      if (ReferenceEquals(x, other))
      {
        return true;
      }

      if ((object)x == null)
      {
        return false;
      }

      if ((object)other == null)
      {
        return false;
      }

      return x.ID == other.ID && x.SensorID == other.SensorID && string.Equals(x.Label, other.Label) && x.Selected == other.Selected;
    }

    public static bool operator !=(UnitInfo x, UnitInfo other)
    {
      return !(x == other);
    }
    #endregion
  }
}
