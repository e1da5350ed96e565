namespace AcsCore.MediaFileFormat
{
    using System.Globalization;

    /// <summary>
    /// Helper class out the definition of the underlying file format.
    /// </summary>
    public static class IndexFileFormatHandler
    {
        /// <summary>
        /// Holds the current format version.
        /// </summary>
        public static readonly uint CurrentVersion = 1;

        /// <summary>
        /// Holds the special offset value used to indicate that there are no more
        /// sections.
        /// </summary>
        public static readonly long NoMoreSectionOffset = -1;

        /// <summary>
        /// Holds the special offset value used to indicate that there are no more
        /// frames in a section.
        /// </summary>
        public static readonly long NoMoreFrameOffset = -1;

        /// <summary>
        /// Holds the default file name suffix to be used when reading/writing a file.
        /// </summary>
        public static readonly string DefaultFileNameSuffix = ".acsi";

        /// <summary>
        /// Creates a <see cref="UnsupportedVersionException"/>.
        /// </summary>
        /// <param name="version">
        /// An unsupported version number.
        /// </param>
        /// <returns>
        /// A new instance of <see cref="UnsupportedVersionException"/> with an appropriate message.
        /// </returns>
        internal static UnsupportedVersionException CreateUnsupportedVersionException(uint version)
        {
            // Shared by the header readers so every unsupported version produces the same message.
            var exception = new UnsupportedVersionException(string.Format(
                CultureInfo.InvariantCulture,
                "Reading from index file version {0} is not supported.",
                version));
            return exception;
        }
    }
}
