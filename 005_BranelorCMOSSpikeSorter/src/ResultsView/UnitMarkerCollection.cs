/*
 * Holds unit markers in a list whose order is their z-order. DrawToGraphics paints from first to
 * last, so later markers appear on top, and hit tests scan from last to first. Select, Filter and
 * Disable set each marker's state from its highlighted, disabled and filtered-out flags, then move
 * the affected markers to the end so they draw and hit-test above the rest. Filtered-out markers
 * are still drawn if Visible but are skipped by both hit tests. Clear and Dispose dispose the
 * markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    class UnitMarkerCollection : IDisposable
    {
        /// <summary>
        /// List order is drawing order. The last element is topmost.
        /// </summary>
        private List<UnitMarker> markers;

        public UnitMarkerCollection()
        {
            markers = new List<UnitMarker>();
        }

        public void Clear()
        {
            foreach (var marker in markers)
            {
                marker.Dispose();
            }
            markers.Clear();
        }

        public List<UnitMarker> GetMarkers()
        {
            // Returns the live list, so changes made by the caller affect drawing and hit testing.
            return markers;
        }

        public void Select(int id)
        {
            UnitMarker marker = null;
            // Every marker gets a state. The match is highlighted, keeping its disabled flag.
            // Others lose highlighting and take the "Unfiltered" variant when filtered out.
            foreach (var m in markers)
            {
                if (m.ID == id)
                {
                    marker = m;
                    if (m.IsDisabled)
                    {
                        m.SetState(UnitMarker.enMarkerState.HighlightedDisabled);
                    }
                    else
                    {
                        m.SetState(UnitMarker.enMarkerState.HighlightedAvailable);
                    }
                }
                else if (m.IsDisabled)
                {
                    m.SetState(m.IsFilteredOut ? UnitMarker.enMarkerState.UnfilteredDisabled : UnitMarker.enMarkerState.Disabled);
                }
                else
                {
                    m.SetState(m.IsFilteredOut ? UnitMarker.enMarkerState.UnfilteredAvailable : UnitMarker.enMarkerState.Available);
                }
            }

            // If no marker has this id, nothing is highlighted and the order is unchanged.
            if (marker != null)
            {
                // Move selected marker to end of list for drawing and clicking because it has a higher z-order.
                markers.Remove(marker);
                markers.Add(marker);
            }
        }

        public void Select(List<int> ids)
        {
            var toMove = new List<UnitMarker>();
            foreach (var m in markers)
            {
                // Each list lookup scans ids, so the cost is markers × ids.
                if (ids.Contains(m.ID))
                {
                    toMove.Add(m);
                    if (m.IsDisabled)
                    {
                        m.SetState(UnitMarker.enMarkerState.HighlightedDisabled);
                    }
                    else
                    {
                        m.SetState(UnitMarker.enMarkerState.HighlightedAvailable);
                    }
                }
                else if (m.IsDisabled)
                {
                    m.SetState(m.IsFilteredOut ? UnitMarker.enMarkerState.UnfilteredDisabled : UnitMarker.enMarkerState.Disabled);
                }
                else
                {
                    m.SetState(m.IsFilteredOut ? UnitMarker.enMarkerState.UnfilteredAvailable : UnitMarker.enMarkerState.Available);
                }
            }

            // Moved after the loop, because the list cannot change while it is enumerated. The
            // selected markers keep their relative order at the end.
            foreach (var m in toMove)
            {
                markers.Remove(m);
                markers.Add(m);
            }
        }

        public void Filter(List<int> filteredIds)
        {
            var toMove = new List<UnitMarker>();
            foreach (var m in markers)
            {
                // Ids in the list stay visible and keep their highlight. All other markers become
                // their "Unfiltered" state whatever their highlight.
                if (filteredIds.Contains(m.ID))//included units
                {
                    toMove.Add(m); //move units to show them on top of all others
                    if(m.IsDisabled)
                    {
                        m.SetState(m.IsHighlighted ? UnitMarker.enMarkerState.HighlightedDisabled : UnitMarker.enMarkerState.Disabled);
                    }
                    else
                    {
                        m.SetState(m.IsHighlighted ? UnitMarker.enMarkerState.HighlightedAvailable : UnitMarker.enMarkerState.Available);
                    }
                }
                else//filtered out units
                {
                    if (m.IsDisabled)
                    {
                        m.SetState(UnitMarker.enMarkerState.UnfilteredDisabled);
                    }
                    else
                    {
                        m.SetState( UnitMarker.enMarkerState.UnfilteredAvailable);
                    }
                }
            }

            //Move units to the end of the list we they have a higher z-order
            foreach (var unit in toMove)
            {
                markers.Remove(unit);
                markers.Add(unit);
            }
        }

        public void Disable(List<int> ids, bool disabled = true)
        {
            foreach (var id in ids)
            {
                Disable(id, disabled);
            }
        }

        public void Disable(int id, bool disabled = true)
        {
            UnitMarker marker = null;
            foreach (var m in markers)
            {
                if (m.ID == id)
                {
                    marker = m;
                    // Sets plain Disabled or Available, so this marker's previous highlighted or
                    // filtered-out state is replaced.
                    if (disabled)
                    {
                        m.SetState(UnitMarker.enMarkerState.Disabled);
                    }
                    else
                    {
                        m.SetState(UnitMarker.enMarkerState.Available);
                    }
                }
            }

            // The marker whose state changed is raised to the top, even when it is being
            // re-enabled.
            if(marker != null)
            {
                // Move selected marker to end of list for drawing and clicking because it has a higher z-order.
                markers.Remove(marker);
                markers.Add(marker);
            }
        }

        public void Add(UnitMarker marker)
        {
            markers.Add(marker);
        }

        public void DrawToGraphics(Graphics g)
        {
            // Paints in list order, so markers moved to the end are drawn last and appear on top.
            foreach (var marker in markers)
            {
                if (marker.Visible)
                {
                    g.DrawImage(marker.Bitmap, marker.Location);
                }
            }
        }


        /// <summary>
        /// Returns the id of the unit marker that is found at the specified point.
        /// </summary>
        /// <param name="point">The point, usually given through a mouse event.</param>
        /// <returns>The ID of the marker or -1 if no marker was found at the specified position</returns>
        public int GetMarkerIdAtPoint(PointF point)
        {
            // Scans from the end so the topmost marker under the point wins. Filtered-out markers
            // cannot be clicked.
            for (var i = markers.Count -1; i >= 0; i--)
            {
                if (!markers[i].IsFilteredOut && markers[i].IsOnMarker(point))
                {
                    return markers[i].ID;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets the marker ids where markers are inside the specified rectangle
        /// </summary>
        /// <param name="rectangle">geometry region</param>
        /// <returns>a list with unit ids</returns>
        public List<int> GetMarkerIdsInRectangle(RectangleF rectangle)
        {
            var ids = new List<int>();
            // Returns ids in z-order from bottom to top, skipping filtered-out markers.
            foreach(var marker in markers.Where(x=>!x.IsFilteredOut))
            {
                if (marker.IsInRectangle(rectangle))
                {
                    ids.Add(marker.ID);
                }
            }

            return ids;
        }

        public void Dispose()
        {
            // Disposes each marker but leaves them in the list.
            foreach (var marker in markers)
            {
                marker.Dispose();
            }
        }

    }
}
