namespace BrineLia.Workflow.Enums
{
    /// <summary>
    /// Specifies the type of the chain, that represents type of costume element (entry, exit, or transition).
    /// </summary>
    public enum ChainType
    {
        /// <summary>
        /// Values follow the run order of a transition: exit, then transition, then entry.
        /// </summary>
        Exit = 0,
        Transition = 1,
        Entry = 2
    }
}
