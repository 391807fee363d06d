namespace SOLNOTEC.Support
{
    /// <summary>
    /// Analog value changed (Crestron 16-bit value)
    /// </summary>
    public delegate void SOLNOTECAnalogChanged(ushort value);
}
