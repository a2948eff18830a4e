namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// A layer whose bitmap is drawn at a size set from outside (e.g. the size of the picture box),
    /// so thin lines and markers keep their pixel width when the view is scaled.
    /// </summary>
    internal interface IBitmapLayerVariableSize : IBitmapLayer
    {
        /// <summary>
        /// Width of the layer's bitmap (pixels); call <see cref="IBitmapLayer.Update"/> after a change.
        /// </summary>
        new int Width { get; set; }

        /// <summary>
        /// Height of the layer's bitmap (pixels); call <see cref="IBitmapLayer.Update"/> after a change.
        /// </summary>
        new int Height { get; set; }
    }
}
