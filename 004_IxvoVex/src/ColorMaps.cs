/*
 * Holds fixed color tables for the Cool, Gray, Hot and Jet map types and serves them by
 * enMapColor. The maps dictionary is the only lookup path: Size returns a table's length, Color
 * picks one entry, optionally from the reversed end, and ColorPalette builds a list by calling
 * Color for every index from 0 to Size minus 1. A type missing from the dictionary yields size 0,
 * a Transparent color and an empty palette rather than an exception. The tables are shared static
 * arrays, and callers receive Color values, not the arrays.
 */
using System.Collections.Generic;
using System.Drawing;

namespace IxvoVex
{
  /// <summary>
  /// Represent the existing color maps
  /// </summary>
  public class ColorMaps
  {
    /// <summary>
    /// Runs from dark blue (0,0,143) as blue rises to 255, then green rises to give cyan, then red
    /// rises while blue falls through yellow, then green falls to pure red, ending at dark red
    /// (143,0,0); neighboring entries differ by 15 or 16 in one or two channels.
    /// </summary>
    private static Color[] jet64 = { System.Drawing.Color.FromArgb(0, 0, 143), System.Drawing.Color.FromArgb(0, 0, 159), System.Drawing.Color.FromArgb(0, 0, 175), System.Drawing.Color.FromArgb(0, 0, 191),
                                     System.Drawing.Color.FromArgb(0, 0, 207), System.Drawing.Color.FromArgb(0, 0, 223), System.Drawing.Color.FromArgb(0, 0, 239), System.Drawing.Color.FromArgb(0, 0, 255),
                                     System.Drawing.Color.FromArgb(0, 16, 255), System.Drawing.Color.FromArgb(0, 32, 255), System.Drawing.Color.FromArgb(0, 48, 255), System.Drawing.Color.FromArgb(0, 64, 255),
                                     System.Drawing.Color.FromArgb(0, 80, 255), System.Drawing.Color.FromArgb(0, 96, 255), System.Drawing.Color.FromArgb(0, 112, 255), System.Drawing.Color.FromArgb(0, 128, 255),
                                     System.Drawing.Color.FromArgb(0, 143, 255), System.Drawing.Color.FromArgb(0, 159, 255), System.Drawing.Color.FromArgb(0, 175, 255), System.Drawing.Color.FromArgb(0, 191, 255),
                                     System.Drawing.Color.FromArgb(0, 207, 255), System.Drawing.Color.FromArgb(0, 223, 255), System.Drawing.Color.FromArgb(0, 239, 255), System.Drawing.Color.FromArgb(0, 255, 255),
                                     System.Drawing.Color.FromArgb(16, 255, 255), System.Drawing.Color.FromArgb(32, 255, 239), System.Drawing.Color.FromArgb(48, 255, 223), System.Drawing.Color.FromArgb(64, 255, 207),
                                     System.Drawing.Color.FromArgb(80, 255, 191), System.Drawing.Color.FromArgb(96, 255, 175), System.Drawing.Color.FromArgb(112, 255, 159),
                                     System.Drawing.Color.FromArgb(128, 255, 143), System.Drawing.Color.FromArgb(143, 255, 128), System.Drawing.Color.FromArgb(159, 255, 112), System.Drawing.Color.FromArgb(175, 255, 96),
                                     System.Drawing.Color.FromArgb(191, 255, 80), System.Drawing.Color.FromArgb(207, 255, 64), System.Drawing.Color.FromArgb(223, 255, 48), System.Drawing.Color.FromArgb(239, 255, 32),
                                     System.Drawing.Color.FromArgb(255, 255, 16), System.Drawing.Color.FromArgb(255, 255, 0), System.Drawing.Color.FromArgb(255, 239, 0), System.Drawing.Color.FromArgb(255, 223, 0),
                                     System.Drawing.Color.FromArgb(255, 207, 0), System.Drawing.Color.FromArgb(255, 191, 0), System.Drawing.Color.FromArgb(255, 175, 0), System.Drawing.Color.FromArgb(255, 159, 0),
                                     System.Drawing.Color.FromArgb(255, 143, 0), System.Drawing.Color.FromArgb(255, 128, 0), System.Drawing.Color.FromArgb(255, 112, 0), System.Drawing.Color.FromArgb(255, 96, 0),
                                     System.Drawing.Color.FromArgb(255, 80, 0), System.Drawing.Color.FromArgb(255, 64, 0), System.Drawing.Color.FromArgb(255, 48, 0), System.Drawing.Color.FromArgb(255, 32, 0),
                                     System.Drawing.Color.FromArgb(255, 16, 0), System.Drawing.Color.FromArgb(255, 0, 0), System.Drawing.Color.FromArgb(239, 0, 0), System.Drawing.Color.FromArgb(223, 0, 0),
                                     System.Drawing.Color.FromArgb(207, 0, 0), System.Drawing.Color.FromArgb(191, 0, 0), System.Drawing.Color.FromArgb(175, 0, 0), System.Drawing.Color.FromArgb(159, 0, 0),
                                     System.Drawing.Color.FromArgb(143, 0, 0) };

    /// <summary>
    /// Runs from near-black red (11,0,0) as red rises to 255, then green rises to give yellow, then
    /// blue rises to end at white; the red and green phases step by 10 or 11, the blue phase by 15
    /// or 16.
    /// </summary>
    private static Color[] hot64 = { System.Drawing.Color.FromArgb(11, 0, 0), System.Drawing.Color.FromArgb(21, 0, 0), System.Drawing.Color.FromArgb(32, 0, 0), System.Drawing.Color.FromArgb(43, 0, 0),
                                     System.Drawing.Color.FromArgb(53, 0, 0), System.Drawing.Color.FromArgb(64, 0, 0), System.Drawing.Color.FromArgb(74, 0, 0), System.Drawing.Color.FromArgb(85, 0, 0),
                                     System.Drawing.Color.FromArgb(96, 0, 0), System.Drawing.Color.FromArgb(106, 0, 0), System.Drawing.Color.FromArgb(117, 0, 0), System.Drawing.Color.FromArgb(128, 0, 0),
                                     System.Drawing.Color.FromArgb(138, 0, 0), System.Drawing.Color.FromArgb(149, 0, 0), System.Drawing.Color.FromArgb(159, 0, 0), System.Drawing.Color.FromArgb(170, 0, 0),
                                     System.Drawing.Color.FromArgb(181, 0, 0), System.Drawing.Color.FromArgb(191, 0, 0), System.Drawing.Color.FromArgb(202, 0, 0), System.Drawing.Color.FromArgb(213, 0, 0),
                                     System.Drawing.Color.FromArgb(223, 0, 0), System.Drawing.Color.FromArgb(234, 0, 0), System.Drawing.Color.FromArgb(244, 0, 0), System.Drawing.Color.FromArgb(255, 0, 0),
                                     System.Drawing.Color.FromArgb(255, 11, 0), System.Drawing.Color.FromArgb(255, 21, 0), System.Drawing.Color.FromArgb(255, 32, 0), System.Drawing.Color.FromArgb(255, 43, 0),
                                     System.Drawing.Color.FromArgb(255, 53, 0), System.Drawing.Color.FromArgb(255, 64, 0), System.Drawing.Color.FromArgb(255, 74, 0), System.Drawing.Color.FromArgb(255, 85, 0),
                                     System.Drawing.Color.FromArgb(255, 96, 0), System.Drawing.Color.FromArgb(255, 106, 0), System.Drawing.Color.FromArgb(255, 117, 0), System.Drawing.Color.FromArgb(255, 128, 0),
                                     System.Drawing.Color.FromArgb(255, 138, 0), System.Drawing.Color.FromArgb(255, 149, 0), System.Drawing.Color.FromArgb(255, 159, 0), System.Drawing.Color.FromArgb(255, 170, 0),
                                     System.Drawing.Color.FromArgb(255, 181, 0), System.Drawing.Color.FromArgb(255, 191, 0), System.Drawing.Color.FromArgb(255, 202, 0), System.Drawing.Color.FromArgb(255, 213, 0),
                                     System.Drawing.Color.FromArgb(255, 223, 0), System.Drawing.Color.FromArgb(255, 234, 0), System.Drawing.Color.FromArgb(255, 244, 0), System.Drawing.Color.FromArgb(255, 255, 0),
                                     System.Drawing.Color.FromArgb(255, 255, 16), System.Drawing.Color.FromArgb(255, 255, 32), System.Drawing.Color.FromArgb(255, 255, 48), System.Drawing.Color.FromArgb(255, 255, 64),
                                     System.Drawing.Color.FromArgb(255, 255, 80), System.Drawing.Color.FromArgb(255, 255, 96), System.Drawing.Color.FromArgb(255, 255, 112),
                                     System.Drawing.Color.FromArgb(255, 255, 128), System.Drawing.Color.FromArgb(255, 255, 143), System.Drawing.Color.FromArgb(255, 255, 159), System.Drawing.Color.FromArgb(255, 255, 175),
                                     System.Drawing.Color.FromArgb(255, 255, 191), System.Drawing.Color.FromArgb(255, 255, 207), System.Drawing.Color.FromArgb(255, 255, 223), System.Drawing.Color.FromArgb(255, 255, 239),
                                     System.Drawing.Color.FromArgb(255, 255, 255) };

    /// <summary>
    /// Blue stays at 255 while red rises from 0 to 255 and green falls from 255 to 0, so every
    /// entry has red plus green equal to 255, running from cyan to magenta.
    /// </summary>
    private static Color[] cool64 = { System.Drawing.Color.FromArgb(0, 255, 255), System.Drawing.Color.FromArgb(4, 251, 255), System.Drawing.Color.FromArgb(8, 247, 255), System.Drawing.Color.FromArgb(12, 243, 255),
                                      System.Drawing.Color.FromArgb(16, 239, 255), System.Drawing.Color.FromArgb(20, 235, 255), System.Drawing.Color.FromArgb(24, 231, 255), System.Drawing.Color.FromArgb(28, 227, 255),
                                      System.Drawing.Color.FromArgb(32, 223, 255), System.Drawing.Color.FromArgb(36, 219, 255), System.Drawing.Color.FromArgb(40, 215, 255), System.Drawing.Color.FromArgb(45, 210, 255),
                                      System.Drawing.Color.FromArgb(49, 206, 255), System.Drawing.Color.FromArgb(53, 202, 255), System.Drawing.Color.FromArgb(57, 198, 255), System.Drawing.Color.FromArgb(61, 194, 255),
                                      System.Drawing.Color.FromArgb(65, 190, 255), System.Drawing.Color.FromArgb(69, 186, 255), System.Drawing.Color.FromArgb(73, 182, 255), System.Drawing.Color.FromArgb(77, 178, 255),
                                      System.Drawing.Color.FromArgb(81, 174, 255), System.Drawing.Color.FromArgb(85, 170, 255), System.Drawing.Color.FromArgb(89, 166, 255), System.Drawing.Color.FromArgb(93, 162, 255),
                                      System.Drawing.Color.FromArgb(97, 158, 255), System.Drawing.Color.FromArgb(101, 154, 255), System.Drawing.Color.FromArgb(105, 150, 255), System.Drawing.Color.FromArgb(109, 146, 255),
                                      System.Drawing.Color.FromArgb(113, 142, 255), System.Drawing.Color.FromArgb(117, 138, 255), System.Drawing.Color.FromArgb(121, 134, 255), System.Drawing.Color.FromArgb(125, 130, 255),
                                      System.Drawing.Color.FromArgb(130, 125, 255), System.Drawing.Color.FromArgb(134, 121, 255), System.Drawing.Color.FromArgb(138, 117, 255), System.Drawing.Color.FromArgb(142, 113, 255),
                                      System.Drawing.Color.FromArgb(146, 109, 255), System.Drawing.Color.FromArgb(150, 105, 255), System.Drawing.Color.FromArgb(154, 101, 255), System.Drawing.Color.FromArgb(158, 97, 255),
                                      System.Drawing.Color.FromArgb(162, 93, 255), System.Drawing.Color.FromArgb(166, 89, 255), System.Drawing.Color.FromArgb(170, 85, 255), System.Drawing.Color.FromArgb(174, 81, 255),
                                      System.Drawing.Color.FromArgb(178, 77, 255), System.Drawing.Color.FromArgb(182, 73, 255), System.Drawing.Color.FromArgb(186, 69, 255), System.Drawing.Color.FromArgb(190, 65, 255),
                                      System.Drawing.Color.FromArgb(194, 61, 255), System.Drawing.Color.FromArgb(198, 57, 255), System.Drawing.Color.FromArgb(202, 53, 255), System.Drawing.Color.FromArgb(206, 49, 255),
                                      System.Drawing.Color.FromArgb(210, 45, 255), System.Drawing.Color.FromArgb(215, 40, 255), System.Drawing.Color.FromArgb(219, 36, 255), System.Drawing.Color.FromArgb(223, 32, 255),
                                      System.Drawing.Color.FromArgb(227, 28, 255), System.Drawing.Color.FromArgb(231, 24, 255), System.Drawing.Color.FromArgb(235, 20, 255), System.Drawing.Color.FromArgb(239, 16, 255),
                                      System.Drawing.Color.FromArgb(243, 12, 255), System.Drawing.Color.FromArgb(247, 8, 255), System.Drawing.Color.FromArgb(251, 4, 255), System.Drawing.Color.FromArgb(255, 0, 255) };

    /// <summary>
    /// Red, green and blue are equal in every entry, rising from black (0,0,0) to white
    /// (255,255,255) in steps of 4 or 5.
    /// </summary>
    private static Color[] gray64 = { System.Drawing.Color.FromArgb(0, 0, 0), System.Drawing.Color.FromArgb(4, 4, 4), System.Drawing.Color.FromArgb(8, 8, 8), System.Drawing.Color.FromArgb(12, 12, 12),
                                      System.Drawing.Color.FromArgb(16, 16, 16), System.Drawing.Color.FromArgb(20, 20, 20), System.Drawing.Color.FromArgb(24, 24, 24), System.Drawing.Color.FromArgb(28, 28, 28),
                                      System.Drawing.Color.FromArgb(32, 32, 32), System.Drawing.Color.FromArgb(36, 36, 36), System.Drawing.Color.FromArgb(40, 40, 40), System.Drawing.Color.FromArgb(45, 45, 45),
                                      System.Drawing.Color.FromArgb(49, 49, 49), System.Drawing.Color.FromArgb(53, 53, 53), System.Drawing.Color.FromArgb(57, 57, 57), System.Drawing.Color.FromArgb(61, 61, 61),
                                      System.Drawing.Color.FromArgb(65, 65, 65), System.Drawing.Color.FromArgb(69, 69, 69), System.Drawing.Color.FromArgb(73, 73, 73), System.Drawing.Color.FromArgb(77, 77, 77),
                                      System.Drawing.Color.FromArgb(81, 81, 81), System.Drawing.Color.FromArgb(85, 85, 85), System.Drawing.Color.FromArgb(89, 89, 89), System.Drawing.Color.FromArgb(93, 93, 93),
                                      System.Drawing.Color.FromArgb(97, 97, 97), System.Drawing.Color.FromArgb(101, 101, 101), System.Drawing.Color.FromArgb(105, 105, 105),
                                      System.Drawing.Color.FromArgb(109, 109, 109), System.Drawing.Color.FromArgb(113, 113, 113), System.Drawing.Color.FromArgb(117, 117, 117), System.Drawing.Color.FromArgb(121, 121, 121),
                                      System.Drawing.Color.FromArgb(125, 125, 125), System.Drawing.Color.FromArgb(130, 130, 130), System.Drawing.Color.FromArgb(134, 134, 134),
                                      System.Drawing.Color.FromArgb(138, 138, 138), System.Drawing.Color.FromArgb(142, 142, 142), System.Drawing.Color.FromArgb(146, 146, 146), System.Drawing.Color.FromArgb(150, 150, 150),
                                      System.Drawing.Color.FromArgb(154, 154, 154), System.Drawing.Color.FromArgb(158, 158, 158), System.Drawing.Color.FromArgb(162, 162, 162), System.Drawing.Color.FromArgb(166, 166, 166),
                                      System.Drawing.Color.FromArgb(170, 170, 170), System.Drawing.Color.FromArgb(174, 174, 174), System.Drawing.Color.FromArgb(178, 178, 178), System.Drawing.Color.FromArgb(182, 182, 182),
                                      System.Drawing.Color.FromArgb(186, 186, 186), System.Drawing.Color.FromArgb(190, 190, 190), System.Drawing.Color.FromArgb(194, 194, 194), System.Drawing.Color.FromArgb(198, 198, 198),
                                      System.Drawing.Color.FromArgb(202, 202, 202), System.Drawing.Color.FromArgb(206, 206, 206), System.Drawing.Color.FromArgb(210, 210, 210),
                                      System.Drawing.Color.FromArgb(215, 215, 215), System.Drawing.Color.FromArgb(219, 219, 219), System.Drawing.Color.FromArgb(223, 223, 223), System.Drawing.Color.FromArgb(227, 227, 227),
                                      System.Drawing.Color.FromArgb(231, 231, 231), System.Drawing.Color.FromArgb(235, 235, 235), System.Drawing.Color.FromArgb(239, 239, 239), System.Drawing.Color.FromArgb(243, 243, 243),
                                      System.Drawing.Color.FromArgb(247, 247, 247), System.Drawing.Color.FromArgb(251, 251, 251), System.Drawing.Color.FromArgb(255, 255, 255) };

    /// <summary>
    /// The single registry that Size, Color and ColorPalette consult; an enMapColor value without
    /// an entry here, such as Custom if that enum member has none, is treated as an empty map by
    /// all three methods. Being protected, it is also readable from derived classes.
    /// </summary>
    protected static readonly Dictionary<enMapColor, Color[]> maps = new Dictionary<enMapColor, Color[]>()
            {
                { enMapColor.Cool, cool64 },
                { enMapColor.Gray, gray64 },
                { enMapColor.Hot, hot64 },
                { enMapColor.Jet, jet64 },
            };

    /// <summary>
    /// Returns the size of the given color map
    /// </summary>
    public static int Size(enMapColor type)
    {
      // Zero is the answer for any type without a table, which makes ColorPalette's loop run no
      // times.
      int result = 0;
      if (maps.ContainsKey(type))
      {
        // The length of the stored array, so adding or removing entries in a table changes this
        // result without other edits.
        result = maps[type].Length;
      }
      return result;
    }

    /// <summary>
    /// gets the color from the color map
    /// </summary>
    /// <param name="type">define the color map type</param>
    /// <param name="inverted">if true, the color will be inverted</param>
    /// <param name="index">index of the color to be returned</param>
    /// <returns></returns>
    public static Color Color(enMapColor type, bool inverted, int index)
    {
      // Transparent is returned for a type without a table, whatever index or inversion is
      // requested.
      Color result = System.Drawing.Color.Transparent;
      if (maps.ContainsKey(type))
      {
        if (inverted)
        {
          // size is the last valid index, not the count; for a table of length 64 it is 63.
          int size = maps[type].Length - 1;
          // Inversion reads from the far end: index 0 returns the last entry and index size
          // returns the first, so an inverted palette is the normal one reversed. The index must
          // lie in 0 to size, otherwise the array access throws IndexOutOfRangeException.
          result = maps[type][size - index];
        }
        else
        {
          // The same range rule holds here: index must be from 0 to the table length minus 1.
          result = maps[type][index];
        }
      }
      return result;
    }

    /// <summary>
    /// Get a complete color palette form the map
    /// </summary>
    public static List<Color> ColorPalette(enMapColor type, bool inverted)
    {
      // A new list is built on every call, so changes a caller makes to it do not reach the shared
      // tables.
      List<Color> result = new List<Color>();
      // Size is evaluated on each pass, and each Color call repeats the dictionary lookup; a type
      // without a table gives an empty list.
      for (int i = 0; i < Size(type); i++)
      {
        // Entry i of the list is entry i of the table, or with inverted set entry Length-1-i, so
        // list index 0 is the last table entry when inverted.
        result.Add(Color(type, inverted, i));
      }
      return result;
    }

  }
}
