namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The UI extensions' name for the SDK's string table (SOLNOTEC.SDK.Device.StringTable).
    /// </summary>
    internal static class ad
    {
        public static string ev(int id) => SOLNOTEC.SDK.Device.StringTable.Get(id);
    }
}
