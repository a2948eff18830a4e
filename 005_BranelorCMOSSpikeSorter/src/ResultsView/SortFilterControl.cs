/*
 * A WinForms panel that lets the user pick a unit filter, a sort parameter with direction, and a
 * value range to remove. Each choice is turned into a delegate stored in Filter, Sorter or
 * Cropper, and each setter raises its matching event. The shared notify flag stays false during
 * construction and during the Update/SetDisplayed methods, so changes made by code rewrite the
 * combo boxes without raising events. Initialize must supply the unit collection before the
 * selection filter is picked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
  public partial class SortFilterControl : UserControl
  {
    public SortFilterControl()
    {
      InitializeComponent();

      // The two fixed entries always sit at indexes 0 and 1; tag names follow them.
      comboBoxFilter.Items.Add(UnitFilter.EmptyFilterName);
      comboBoxFilter.Items.Add(UnitFilter.SelectionFilterName);
      comboBoxFilter.SelectedIndex = 0;

      // notify is still false here, so setting SelectedIndex builds a Sorter but raises no event.
      InitializeSort();

      Filter = UnitFilter.MakeEmptyFilter();
      Sorter = MakeSorter(enSortParameter.ID, false);

      // Events are raised only from here on, after Filter and Sorter hold their defaults.
      notify = true;
    }

    public event EventHandler<EventArgs> EvtSortChanged;
    public event EventHandler<EventArgs> EvtFilterChanged;
    public event EventHandler<EventArgs> EvtCropChanged;

    public UnitFilter Filter
    {
      get => filter;
      set
      {
        filter = value;
        if (notify)
          EvtFilterChanged?.Invoke(this, new EventArgs());
      }
    }

    public UnitSorter Sorter
    {
      get => sorter;
      set
      {
        sorter = value;
        if (notify)
          EvtSortChanged?.Invoke(this, new EventArgs());
      }
    }

    public Func<AnalysisUnit, bool> Cropper
    {
      get => cropper;
      set
      {
        cropper = value;
        if (notify)
          EvtCropChanged?.Invoke(this, new EventArgs());
      }
    }

    public void Initialize(AnalysisUnitCollection units)
    {
      this.units = units;
    }

    private void InitializeSort()
    {
      var parameters = Enum.GetNames(typeof (enSortParameter));
      foreach (var parameter in parameters)
        comboBoxSortParameters.Items.Add(parameter);
      comboBoxSortParameters.SelectedIndex = 0;
    }

    /// <summary>
    /// Rebuilds the list as the two fixed entries plus the tags in alphabetical order. The Filter
    /// property is not rebuilt, because notify suppresses the selection handler. A previous choice
    /// is kept only if it is still valid; otherwise the list falls back to index 0.
    /// </summary>
    public void UpdateFilterList(List<string> tags, bool keepSelected)
    {
      notify = false;

      var prevSelected = comboBoxFilter.Text;
      comboBoxFilter.BeginUpdate();
      comboBoxFilter.Items.Clear();
      comboBoxFilter.Items.Add(UnitFilter.EmptyFilterName);
      comboBoxFilter.Items.Add(UnitFilter.SelectionFilterName);

      var sortedTags = tags.OrderBy(x => x);
      foreach (var tag in sortedTags)
        comboBoxFilter.Items.Add(tag);

      if (keepSelected &&
          (prevSelected == UnitFilter.EmptyFilterName ||
           prevSelected == UnitFilter.SelectionFilterName ||
           tags.Contains(prevSelected)))
      {
        comboBoxFilter.SelectedIndex = comboBoxFilter.FindStringExact(prevSelected);
      }
      else
      {
        comboBoxFilter.SelectedIndex = 0;
      }

      notify = true;
      comboBoxFilter.EndUpdate();
    }

    /// <summary>
    /// An unknown name falls back to index 0, but the Filter property itself is left unchanged.
    /// </summary>
    public void SetDisplayedFilter(UnitFilter newFilter)
    {
      notify = false;
      var index = comboBoxFilter.FindStringExact(newFilter.Name);
      if (index >= 0)
      {
        comboBoxFilter.SelectedIndex = index;
      }
      else
      {
        comboBoxFilter.SelectedIndex = 0;
      }

      notify = true;
    }

    /// <summary>
    /// The sort handlers do not check notify, so these control changes still rebuild Sorter, just
    /// silently. The final Sorter reflects both the new parameter and the new direction.
    /// </summary>
    public void SetDisplayedSorter(UnitSorter newSorter)
    {
      notify = false;
      var index = comboBoxSortParameters.FindStringExact(newSorter.Name);
      if (index >= 0)
      {
        comboBoxSortParameters.SelectedIndex = index;
      }
      else
      {
        comboBoxSortParameters.SelectedIndex = 0;
      }
      checkBoxSortDirection.Checked = newSorter.Descending;
      notify = true;
    }

    private void OnComboBoxFilterSelectedIndexChanged(object sender, EventArgs e)
    {
      if (!notify)
        return;

      if (comboBoxFilter.Text == UnitFilter.EmptyFilterName)
      {
        Filter = UnitFilter.MakeEmptyFilter();
      }
      else if (comboBoxFilter.Text == UnitFilter.SelectionFilterName)
      {
        // Takes a snapshot of the units selected right now, so selecting other units later does
        // not change this filter. This needs units from Initialize.
        var selectedUnits = units.View.Where(x => x.Selected).ToList();
        Filter = UnitFilter.MakeSelectionFilter(selectedUnits);
      }
      else
      {
        Filter = MakeTagFilter(comboBoxFilter.Text);
      }
    }

    private void OnComboBoxSortParametersSelectedIndexChanged(object sender, EventArgs e)
    {
      SignalSort();
    }

    private void OnCheckBoxSortDirectionCheckedChanged(object sender, EventArgs e)
    {
      SignalSort();
    }

    private void SignalSort()
    {
      var descending = checkBoxSortDirection.Checked;
      var parameter = GetSortParameter();
      Sorter = MakeSorter(parameter, descending);
    }

    private enSortParameter GetSortParameter()
    {
      // Always parses, because the combo items are exactly the enum names.
      return (enSortParameter) Enum.Parse(typeof (enSortParameter), comboBoxSortParameters.Text);
    }

    private void OnButtonCropClick(object sender, EventArgs e)
    {
      // An empty box leaves the bound open at the double extremes. For example, Min "0.5" with Max
      // empty removes only values below 0.5. Parsing uses the invariant culture, so "0,5" is
      // rejected.
      var min = double.MinValue;
      if (textBoxMin.Text.Length > 0 &&
          !double.TryParse(textBoxMin.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out min))
      {
        MessageBox.Show("Error parsing Min value!", "Parse Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      var max = double.MaxValue;
      if (textBoxMax.Text.Length > 0 &&
          !double.TryParse(textBoxMax.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out max))
      {
        MessageBox.Show("Error parsing Max value!", "Parse Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      var parameter = GetSortParameter();
      // The range applies to whichever parameter the sort combo currently shows.
      Cropper = MakeCropper(parameter, min, max);
    }

    private UnitFilter MakeTagFilter(string tag)
    {
      return new UnitFilter(tag, unit => unit.Unit.Tags.Contains(tag));
    }

    private UnitSorter MakeSorter(enSortParameter parameter, bool descending)
    {
      // Descending order negates the key, so an ascending order of keys gives descending values.
      // For example, 2 and 5 become -2 and -5, and -5 comes first.
      return new UnitSorter(parameter.ToString(), descending, unit =>
      {
        var value = GetValue(unit, parameter);
        return descending ? -value : value;
      });
    }

    private Func<AnalysisUnit, bool>
      MakeCropper(enSortParameter parameter, double min, double max)
    {
      // Returns true for units outside [min, max], meaning these are the units to remove.
      return unit =>
      {
        var value = GetValue(unit, parameter);
        return value < min || value > max;
      };
    }

    private double GetValue(AnalysisUnit unit, enSortParameter parameter)
    {
      double value;
      switch (parameter)
      {
        case enSortParameter.ID:
          // This makes ID values 1-based, so an ID range of 1 to 3 keeps indexes 0 to 2.
          value = unit.Index + 1;
          break;
        case enSortParameter.Separability:
          value = unit.Unit.Separability;
          break;
        case enSortParameter.IsoIBg:
          value = unit.Unit.IsoIBg;
          break;
        case enSortParameter.IsoINN:
          value = unit.Unit.IsoINN;
          break;
        case enSortParameter.RSTD:
          value = unit.Unit.RSTD;
          break;
        case enSortParameter.Skewness:
          value = unit.Unit.Skewness;
          break;
        case enSortParameter.Kurtosis:
          value = unit.Unit.Kurtosis;
          break;
        case enSortParameter.SNR:
          value = unit.Unit.SNR;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(parameter), parameter, null);
      }
      // NaN would break ordering and range tests. Mapping it to MinValue puts NaN units first when
      // ascending and last when descending, because -MinValue equals MaxValue. NaN units are also
      // cropped by any finite Min.
      if (double.IsNaN(value))
        value = double.MinValue;
      return value;
    }

    private bool notify;
    private UnitFilter filter;
    private UnitSorter sorter;
    private Func<AnalysisUnit, bool> cropper;
    private enum enSortParameter
    {
      ID,
      Separability,
      IsoIBg, 
      IsoINN,
      RSTD, 
      Skewness,
      Kurtosis, 
      SNR
    }

    private AnalysisUnitCollection units;
  }
}
