/*
 * Spin box that picks an integer scale factor and displays the resulting frame size instead of the
 * number. ValueWidth and ValueHeight are the minimum width and height times the factor, recomputed
 * whenever the control refreshes its text.
 */
namespace IxvoVex
{
  using System.Windows.Forms;

  public class NumericUpDownSize : NumericUpDown
  {
    private int valueMinWidth;
    private int valueMinHeight;
    private int valueWidth;
    private int valueHeight;

    public int ValueScaleFactor
    {
      get
      {
        return (int)this.Value;
      }

      set
      {
        // Widens the range to fit first, so the Value setter never rejects the factor.
        if (value > this.Maximum)
        {
          this.Maximum = value;
        }

        if (value < this.Minimum)
        {
          this.Minimum = value;
        }

        this.Value = value;
      }
    }

    public int ValueMinWidth
    {
      get { return this.valueMinWidth; }
      set { this.valueMinWidth = value; }
    }

    public int ValueMinHeight
    {
      get { return this.valueMinHeight; }
      set { this.valueMinHeight = value; }
    }

    public int ValueWidth
    {
      get { return this.valueWidth; }
    }

    public int ValueHeight
    {
      get { return this.valueHeight; }
    }

    protected override void UpdateEditText()
    {
      // For example, a minimum of 160 x 120 at factor 2 shows "320 x 240".
      this.valueWidth = this.ValueMinWidth * this.ValueScaleFactor;
      this.valueHeight = this.ValueMinHeight * this.ValueScaleFactor;

      this.Text = this.ValueWidth.ToString() + " x " + this.ValueHeight.ToString();
    }
  }
}
