namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Tri-state (open / close / stop) cover state
    /// </summary>
    public enum eTriStateType
    {
        /// <summary>
        /// Stopped is the first member, so a default value reads as Stopped.
        /// </summary>
        Stopped,
        Closing,
        Opening,
        Closed,
        Opened
    }
}
