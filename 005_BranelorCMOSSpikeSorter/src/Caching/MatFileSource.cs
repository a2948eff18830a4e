using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Branelor.CMOS.Base;
using Branelor.CMOS.BitSorter;
using MathNet.Numerics.Data.Matlab;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.CMOS.SpikeSorter.Caching
{
    /// <summary>
    /// Mat-File cache source
    /// </summary>
    /// <seealso cref="Branelor.CMOS.SpikeSorter.Caching.IDataCacheSource" />
    internal class MatFileSource : IDataCacheSource
    {
        private readonly object writeLock = new object();
        /// <summary>
        /// The MatLab File name associated with this cache.
        /// </summary>
        private string matFileName;
        /// <summary>
        /// Information about the matrices in the bound mat-file
        /// </summary>
        private Dictionary<string, MatFileParser.MatFileMatrixInfo> matrixInfo;
        /// <summary>
        /// Initializes and binds the MatLabFile source to a file
        /// </summary>
        /// <param name="fileName"></param>
        public void Initialize(string fileName, bool initializeFromFile = false)
        {
            // The file name is stored before the lock, so a concurrent reader may see the new name
            // while the file is still being formatted.
            matFileName = fileName;
            lock (writeLock)
            {
                //Open new .mat-file or overwrite the existing one
                if (initializeFromFile && File.Exists(matFileName))
                {
                    // if flag is set, parse the existing mat-file to discover the matrix infos
                    using (var fs = File.Open(matFileName, FileMode.Open))
                        matrixInfo = MatFileParser.ParseFile(fs);
                }
                else
                {
                    // Without the flag, any existing file at this path is rewritten as an empty
                    // mat-file and every previously stored matrix is forgotten.
                    using (var fs = File.Open(matFileName, FileMode.Create))
                        Formatter.FormatFileUncompressed(fs, new List<MatlabMatrix>());
                    // The index starts empty here, so each later write appends a new matrix
                    // instead of overwriting one.
                    matrixInfo = new Dictionary<string, MatFileParser.MatFileMatrixInfo>();
                }
            }
        }

        /// <summary>
        /// Gets the requested data from the source if available
        /// </summary>
        /// <typeparam name="T">Type of the requested content</typeparam>
        /// <param name="unit">The requested neuron unit</param>
        /// <param name="type">The requested type of cached content</param>
        /// <returns></returns>
        public ICacheElementContent<T> GetFromSource<T>(NeuronUnit unit, UnitCache.enCacheElementType type)
        {
            switch (type)
            {
                case UnitCache.enCacheElementType.SourceSignal:
                    return GetSourceSignal<T>(unit);
                case UnitCache.enCacheElementType.STA:
                    return GetSTA<T>(unit);
                case UnitCache.enCacheElementType.Cutout:
                    return GetCutouts<T>(unit);
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Gets the signal from the associated mat-file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unit">The requested neuron unit</param>
        /// <returns></returns>
        private ICacheElementContent<T> GetSourceSignal<T>(NeuronUnit unit)
        {
            // Find the data that is associated with the spike train.
            var matBaseName = GetMatBaseName(unit) + "_upsampled";

            try
            {
                lock (writeLock)
                {
                    // The read takes the same lock as the writers, so it never sees a matrix half
                    // written.
                    var source = MatlabReader.Read<double>(matFileName, matBaseName).AsColumnMajorArray();
                    return (ICacheElementContent<T>)CacheElementFactory.CreateElement(UnitCache.enCacheElementType.SourceSignal, source);
                }
            }
            catch (KeyNotFoundException)
            {
                // A unit with no stored signal yields null, which the cache treats as a miss.
                return null;
            }
        }

        /// <summary>
        /// Gets the STA from the mat-file if available
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unit">The requested neuron unit</param>
        /// <returns></returns>
        private ICacheElementContent<T> GetSTA<T>(NeuronUnit unit)
        {
            lock (writeLock)
            {
                var staMatlabData = new Dictionary<int, double[]>();
                // Full names look like "unit_3_0_<id>_STA_5", where the trailing number is the
                // dictionary key of that average.
                var staBaseName = GetMatBaseName(unit) + "_STA_"; //Indexing attached later

                // This is a substring match, so a name that merely contains the base name is also
                // listed; the regex below extracts the index.
                var matlabMatrices =
                    MatlabReader.List(matFileName).FindAll(x => x.Name.Contains(staBaseName));

                //extract the indices from the names
                foreach (var matlabMatrix in matlabMatrices)
                {
                    // Only the digits directly after the base name are taken, so "..._STA_12"
                    // gives key 12.
                    var match = Regex.Match(matlabMatrix.Name, staBaseName + @"(\d+)");
                    if (!match.Success)
                        continue;
                    int index = int.Parse(match.Groups[1].Value);
                    var sta = MatlabReader.Read<double>(matFileName, matlabMatrix.Name);
                    // A duplicate index throws here, because Dictionary.Add rejects repeated keys.
                    staMatlabData.Add(index, sta.AsColumnMajorArray());
                }

                // When no averages are stored, this returns an element around an empty dictionary,
                // not null, so the caller caches it as a hit.
                return (ICacheElementContent<T>)CacheElementFactory.CreateElement(UnitCache.enCacheElementType.STA, staMatlabData);
            }
        }

        /// <summary>
        /// Returns the cutouts from the mat-file (not supported yet)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="unit">The requested neuron unit</param>
        /// <returns></returns>
        private ICacheElementContent<T> GetCutouts<T>(NeuronUnit unit)
        {
            return null;
        }

        /// <summary>
        /// Returns the matlab variable name for the signal based on neuronunit properties.
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        private string GetMatBaseName(NeuronUnit unit)
        {
            // The ID's dashes are removed so the name is a valid MATLAB identifier; for example,
            // sensor 3, ROI 0 and ID a1-b2 give "unit_3_0_a1b2".
            return "unit_" + unit.SensorID + "_" + unit.RoiIndex + "_" + unit.ID.ToString().Replace("-", "");
        }

        /// <summary>
        /// Writes the give data to the source
        /// </summary>
        /// <typeparam name="T">Type of the content</typeparam>
        /// <param name="unit">The associated data neuron unit that is associated with the given data items</param>
        /// <param name="type">The requested type of cached content</param>
        /// <param name="element">The cache element to be cached</param>
        public void WriteToSource<T>(NeuronUnit unit, UnitCache.enCacheElementType type, ICacheElementContent<T> element)
        {
            switch (type)
            {
                case UnitCache.enCacheElementType.SourceSignal:
                    // The double cast through object is needed because the generic element cannot
                    // be cast directly to a concrete class.
                    OverwriteSourceSignal(unit, (SourceCacheElement) (object) element);
                    break;
                case UnitCache.enCacheElementType.STA:
                    OverwriteSta(unit, (StaCacheElement) (object) element);
                    break;
                case UnitCache.enCacheElementType.Cutout:
                    throw new ArgumentException("Cutouts are not supported in the XML cache");
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Writes the given signal to the source
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="element"></param>
        private void OverwriteSourceSignal(NeuronUnit unit, SourceCacheElement element)
        {
            var matBaseName = GetMatBaseName(unit) + "_upsampled";

            // The signal becomes an N-by-1 matrix, so Rows is the signal length and Columns is 1.
            var dataMat = DenseMatrix.OfColumnArrays(new []{element.Content});

            // In-place overwrite is only possible because the stored matrix has exactly the same
            // size and therefore the same byte length in the file.
            if (matrixInfo.ContainsKey(matBaseName))
            {
                //Check size
                if (dataMat.RowCount != matrixInfo[matBaseName].Rows || dataMat.ColumnCount != matrixInfo[matBaseName].Columns)
                    throw new ArgumentException("Matrix dimensions must be exactly the same as in the cache file");

                var outData = Formatter.FormatMatrix(dataMat, matBaseName);
                lock (writeLock) //It is not really necessary because of the master/slave read-write structure, but still...
                    MatFileWriter.OverwriteInFile(matFileName, matrixInfo[matBaseName].FilePointer, outData);
            }
            else
            {
                var outData = Formatter.FormatMatrix(dataMat, matBaseName);
                long filePointer;
                lock (writeLock)
                    filePointer = MatFileWriter.AppendToFile(matFileName, outData);
                var newMatrixInfo = new MatFileParser.MatFileMatrixInfo();
                newMatrixInfo.FilePointer = filePointer;
                newMatrixInfo.Rows = dataMat.RowCount;
                newMatrixInfo.Columns = dataMat.ColumnCount;
                newMatrixInfo.Name = matBaseName;
                // The index is updated outside the lock, so two concurrent first writes of one
                // name would both append, and the second Add would throw.
                matrixInfo.Add(matBaseName, newMatrixInfo);
            }
        }

        private void OverwriteSta(NeuronUnit unit, StaCacheElement element)
        {
            var matBaseName = GetMatBaseName(unit) + "_STA_";

            // Each average is stored as its own column matrix named by its index.
            foreach (var i in element.Content.Keys)
            {
                var dataMat = DenseMatrix.OfColumnArrays(new[] { element.Content[i] });
                var fullName = matBaseName + i;
                if (matrixInfo.ContainsKey(fullName))
                {
                    //Check size
                    if (dataMat.RowCount != matrixInfo[fullName].Rows || dataMat.ColumnCount != matrixInfo[fullName].Columns)
                        throw new ArgumentException("Matrix dimensions must be exactly the same as in the cache file");

                    var outData = Formatter.FormatMatrix(dataMat, fullName);
                    lock (writeLock) //It is not really necessary because of the master/slave read-write structure, but still...
                        MatFileWriter.OverwriteInFile(matFileName, matrixInfo[fullName].FilePointer, outData);
                }
                else
                {
                    var outData = Formatter.FormatMatrix(dataMat, fullName);
                    long filePointer;
                    lock (writeLock)
                        filePointer = MatFileWriter.AppendToFile(matFileName, outData);
                    var newMatrixInfo = new MatFileParser.MatFileMatrixInfo
                    {
                        FilePointer = filePointer,
                        Rows = dataMat.RowCount,
                        Columns = dataMat.ColumnCount,
                        Name = fullName
                    };
                    matrixInfo.Add(fullName, newMatrixInfo);
                }
            }
        }
    }
}
