/*
 * Spin box that shows its value followed by a unit text, such as "30 Frames/s".
 */
namespace IxvoVex
{
  using System.Windows.Forms;

  public class NumericUpDownUnit : NumericUpDown
  {
    private string unit = "";

    public NumericUpDownUnit() : base()
    {
    }

    public string Unit
    {
      get
      {
        return this.unit;
      }

      set
      {
        this.unit = value;
        // Refreshes the shown text at once, without waiting for a value change.
        this.UpdateEditText();
      }
    }

    protected override void UpdateEditText()
    {
      this.Text = this.Value.ToString() + " " + this.unit;
    }
  }
}
