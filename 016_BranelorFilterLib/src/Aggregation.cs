namespace BranelorFilterLib
{
    /// <summary>
    /// Reduces a source (e.g. a data block) to another kind of result without changing the meaning
    /// of the source, e.g. the standard deviation of every sensor trace.
    /// </summary>
    /// <typeparam name="TIn">The type of the source.</typeparam>
    /// <typeparam name="TOut">The type of the result.</typeparam>
    public abstract class Aggregation<TIn, TOut>
    {
        /// <summary>
        /// Computes the result of the source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The aggregated result.</returns>
        public abstract TOut Apply(TIn source);
    }
}
