/*
 * Pairs a display name with a predicate that decides which analysis units are shown. The fixed
 * names mark the show-all and selection filters, and ToString returns the name for display in
 * lists.
 */
using System;
using System.Collections.Generic;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
  public class UnitFilter
  {
    public const string EmptyFilterName = "[All]";
    public const string SelectionFilterName = "[Selection]";

    public UnitFilter(string name, Func<AnalysisUnit, bool> filter)
    {
      Name = name;
      Filter = filter;
    }

    public string Name { get; set; }
    public Func<AnalysisUnit, bool> Filter { get; set; }

    public static UnitFilter MakeEmptyFilter()
    {
      // a filter which "passes" all units, no units are filtered out
      return new UnitFilter(EmptyFilterName, unit => true);
    }

    public static UnitFilter MakeSelectionFilter()
    {
      // Reads Selected each time it runs, so it follows later selection changes.
      return new UnitFilter(SelectionFilterName, unit => unit.Selected);
    }

    public static UnitFilter MakeSelectionFilter(List<AnalysisUnit> units)
    {
      // Matches only units in the given list, fixed when the filter is made.
      return new UnitFilter(SelectionFilterName, units.Contains);
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
