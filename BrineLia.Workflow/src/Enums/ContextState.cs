namespace BrineLia.Workflow.Enums
{
    /// <summary>
    /// Progress of a context through a transition. The Down values mark a chain being run and the
    /// Up values mark it done.
    /// </summary>
    public enum ContextState
    {
        /// <summary>
        /// Context created
        /// </summary>
        Construct = 0,

        /// <summary>
        /// Exiting entity from origin state
        /// </summary>
        ExitDown = 1,

        /// <summary>
        /// Processing happens in transition chain. Transition from origin state to next state
        /// </summary>
        TransDown = 2,

        /// <summary>
        /// Context waiting to enter to next state
        /// </summary>
        EntryDown = 3,
        
        /// <summary>
        /// Context jumps to entry chain of next state
        /// </summary>
        ExitUp = 4,

        /// <summary>
        /// After exiting entity from origin state
        /// </summary>
        TransUp = 5,

        /// <summary>
        /// After transitioning entity from origin state to next state
        /// </summary>
        EntryUp = 6,

        /// <summary>
        /// Reached on both success and failure, so this value alone does not tell whether the
        /// transition worked.
        /// </summary>
        Finished = 7 //process context over (success or failed) 
    }
}
