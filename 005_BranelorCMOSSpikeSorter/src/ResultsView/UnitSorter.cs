/*
 * Pairs a display name and a direction flag with a function that gives each unit a numeric sort
 * key. ToString returns the name for display.
 */
using System;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
  public class UnitSorter
  {
    public UnitSorter(string name, bool descending, Func<AnalysisUnit, double> sorter)
    {
      Name = name;
      Descending = descending;
      Sorter = sorter;
    }

    public string Name { get; set; }
    public bool Descending { get; set; }
    public Func<AnalysisUnit, double> Sorter { get; set; }

    public static UnitSorter MakeIndexSorter()
    {
      return new UnitSorter("Index", false, unit => unit.Index);
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
