namespace SytaTro.Model
{
    /// <summary>
    /// Enum with OTA version
    /// </summary>
    public enum OTAVer
    {
        /// <summary>
        /// None is the default value 0, meaning no OTA version is set.
        /// </summary>
        None = 0,
        v2001,
        v2006,
        v2008
    }
}
