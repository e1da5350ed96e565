using System;
using System.Diagnostics.CodeAnalysis;

namespace AcsCore.MediaFileFormat
{
    /// <summary>
    /// Represents a class that controls the output frame rate of media frames.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "It has been decided that it is OK to have empty interface declarations. The interface may be extended later.")]
    public interface IMediaFrameRateLimiter
    {
        /// <summary>
        /// Gets or sets the maximum frame rate per second. A value of 0 means no limitation.
        /// </summary>
        /// <remarks>Computation is based on the media time and not wall clock time.</remarks>
        double Limit { get; set; }

        /// <summary>
        /// Gets a value indicating whether frame rate is actually limited.
        /// </summary>
        bool IsFrameRateLimited { get; }

        /// <summary>
        /// Includes a frame in the limit calculation.
        /// Should be called just before writing a frame.
        /// </summary>
        /// <param name="timestamp">timestamp measured in media time</param>
        /// <param name="isSyncPoint">true if sync point</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "timestampIsValueType")]
        void Include(DateTime timestamp, bool isSyncPoint);

        /// <summary>
        /// Excludes a frame from the limit calculation. Should be called prior to checking client specific
        /// conditions such as required sync points.
        /// </summary>
        /// <param name="timestamp">timestamp measured in media time</param>
        /// <param name="isSyncPoint">true if sync point</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "timestampIsValueType")]
        void Exclude(DateTime timestamp, bool isSyncPoint);

        /// <summary>
        /// Returns true if the specified <em>timestamp</em> should be included, otherwise
        /// returns false.
        /// </summary>
        /// <param name="timestamp">timestamp measured in media time</param>
        /// <param name="isSyncPoint">true if sync point</param>
        /// <returns>true if the specified <em>timestamp</em> should be included, otherwise returns false</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "timestampIsValueType")]
        bool ShouldInclude(DateTime timestamp, bool isSyncPoint);

        /// <summary>
        /// Resets calculations, e.g. used after a seek.
        /// </summary>
        void Reset();
    }
}
