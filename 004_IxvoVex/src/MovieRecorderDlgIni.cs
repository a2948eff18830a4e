/*
 * Supplies the dialog's list contents as every value of each enum, in Enum.GetValues order; each
 * property read builds a new list.
 */
namespace IxvoVex
{
  using System;
  using System.Collections.Generic;

  public static class MovieRecorderDlgIni
  {
    public static List<enMovieType> MovieType
    {
      get 
      {
        return new List<enMovieType>((enMovieType[])Enum.GetValues(typeof(enMovieType)));
      }
    }

    public static List<enMovieCompression> MovieCompression
    {
      get 
      {
        return new List<enMovieCompression>((enMovieCompression[])Enum.GetValues(typeof(enMovieCompression)));
      }
    }
  }
}
