namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Logic applied over the signals
    /// </summary>
    public enum SOLNOTECLogicType
    {
        /// <summary>
        /// The first member (0), so default(SOLNOTECLogicType) is And.
        /// </summary>
        And,
        Or,
        Xor
    }
}
