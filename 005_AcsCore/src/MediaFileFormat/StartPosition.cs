namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Specifies a strategy for positioning at start time.
    /// </summary>
    public enum StartPosition
    {
        /// <summary>
        /// Set position at a frame having a start time equal, or prior to the start time.
        /// </summary>
        BeforeOrAtStartTime,

        /// <summary>
        /// Set position at a frame after the <em>start</em> time. This is quicker since reverse play does not
        /// have to start.
        /// </summary>
        AfterStartTime
    }
}
