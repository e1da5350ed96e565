namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Unique id for file writer, allowing multiple instances of <see cref="FileFormatWriter"/> to
    /// publish events that have some way to software or manually be differentiated.
    /// </summary>
    public struct FileWriterId
    {
        private readonly int id;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWriterId"/> struct.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        public FileWriterId(int id)
        {
            this.id = id;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // An exact type match is required, so boxed values of other types, even with the same
            // id, are never equal.
            if (obj.GetType() != typeof(FileWriterId))
            {
                return false;
            }

            return this.id == ((FileWriterId)obj).id;
        }

        /// <summary>
        /// Hashes the same field that Equals compares, so equal ids give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

        /// <summary>
        /// The struct cannot be null, so these operators just compare the ids. They agree with
        /// Equals.
        /// </summary>
        public static bool operator ==(FileWriterId fileWriterId1, FileWriterId fileWriterId2)
        {
            return fileWriterId1.id == fileWriterId2.id;
        }

        public static bool operator !=(FileWriterId fileWriterId1, FileWriterId fileWriterId2)
        {
            return fileWriterId1.id != fileWriterId2.id;
        }
    }
}
