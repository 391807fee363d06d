namespace SOLNOTEC.Support
{
    /// <summary>
    /// Kind of file-system change.
    /// </summary>
    public enum SOLNOTECFileChange
    {
        /// <summary>
        /// Renamed is raised only when both old and new names match the filter.
        /// </summary>
        Created,
        Changed,
        Deleted,
        Renamed
    }
}
