using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Tools
{
    /// <summary>
    /// Helpers for showing strings in controls.
    /// </summary>
    public static class StringTools
    {
        private const string Ellipsis = "...";

        /// <summary>
        /// Shortens a path to fit the given width in pixels (measured with the default control
        /// font) by replacing leading folders after the root with "...":
        /// "C:\data\2020\run\file.avi" may become "C:\...\run\file.avi". The root and the file
        /// name are always kept, so the result may still be wider than the width.
        /// </summary>
        /// <param name="pathname">The path.</param>
        /// <param name="width">The available width in pixels.</param>
        public static string ShortenPathname(string pathname, int width)
        {
            if (string.IsNullOrEmpty(pathname) || Fits(pathname, width))
                return pathname;

            char separator = pathname.IndexOf('\\') >= 0 ? '\\' : '/';
            var parts = new List<string>(pathname.Split(separator));
            if (parts.Count < 3)
                return pathname;

            string root = parts[0];
            parts.RemoveAt(0);
            string candidate = pathname;
            // Drops one folder after the root at a time until the rest fits or only the name is left.
            while (parts.Count > 1)
            {
                parts.RemoveAt(0);
                candidate = root + separator + Ellipsis + separator + string.Join(separator.ToString(), parts);
                if (Fits(candidate, width))
                    break;
            }
            return candidate;
        }

        private static bool Fits(string text, int width)
        {
            return TextRenderer.MeasureText(text, SystemFonts.DefaultFont).Width <= width;
        }
    }
}
