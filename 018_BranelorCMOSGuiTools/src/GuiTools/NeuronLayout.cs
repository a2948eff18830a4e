namespace Branelor.CMOS.GuiTools.NeuronLayout
{
    /// <summary>
    /// What the network overlay of a <see cref="SensorArrayView"/> shows of each neuron: nothing, the
    /// somata, the axons, both, or the whole network (somata and axons).
    /// </summary>
    public enum enViewMode
    {
        /// <summary>No network overlay.</summary>
        None,
        /// <summary>Soma locations only.</summary>
        Soma,
        /// <summary>Axon traces only.</summary>
        Axon,
        /// <summary>Somata and axons.</summary>
        SomaAxon,
        /// <summary>The whole network: somata and axons.</summary>
        Network
    }
}
