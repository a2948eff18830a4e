namespace BranelorFilterLib
{
    /// <summary>
    /// How spatial filters treat kernel positions outside the sensor array. The names are stored in
    /// HDF5 files as strings, so they must not change.
    /// </summary>
    public enum BorderHandlingMethod
    {
        /// <summary>
        /// No values are assumed outside the array: the kernel is cut at the border and its remaining
        /// weights are scaled to sum 1 again.
        /// </summary>
        Unassigned,

        /// <summary>
        /// The array is mirrored at its border (d c b a | a b c d), which keeps the total of a frame
        /// for symmetric kernels.
        /// </summary>
        Mirror
    }
}
