using Branelor.DataStream;

namespace BranelorFilterLib.TimeAggregation
{
    /// <summary>
    /// The standard deviation over time of every sensor trace of a block.
    /// </summary>
    public class TimeStd : Aggregation<DataBlock<double>, double[,]>
    {
        /// <summary>
        /// Computes the standard deviation of each trace.
        /// </summary>
        /// <param name="source">The block, dims [time, column, row].</param>
        /// <returns>The standard deviations indexed [column, row].</returns>
        public override double[,] Apply(DataBlock<double> source)
        {
            int cols = source.Dims[1];
            int rows = source.Dims[2];
            var result = new double[cols, rows];
            double[] trace = null;
            for (int x = 0; x < cols; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    source.Get(x, y, ref trace);
                    result[x, y] = FilterMath.Std(trace, FilterMath.Mean(trace));
                }
            }
            return result;
        }
    }
}
