/*
 * Defines the contract each filter item fulfils: editing control and metadata, byte serialisation
 * with versioned restore, H5 field layout, application to a data block, and initialisation.
 * ISpatialFilterItem adds a kernel width.
 */
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
  public interface IFilterItem
  {
    UserControl ConfigControl { get; set; }

    IFilterItemMeta Meta { get; set; }

    byte[] ToArray();

    void ToObject(byte[] buffer, int version);

    List<Tuple<string, enRawDataType>> GetH5DataType();

    void Apply(DataBlock<double> source, IProgress<int> progress);

    void Initialize();

    void InitializeFilterAlgorithm();
  }

  public interface ISpatialFilterItem : IFilterItem
  {
    int Width { get; }
  }


}
