/*
 * A logger with six levels, Trace to Fatal, each taking either one message object or a format
 * string with arguments.
 */
namespace Telvonex.Core.Logging
{
    /// <summary>
    /// A named logger.
    /// </summary>
    public interface ILog
    {
        void Trace(object message);

        /// <summary>
        /// The implementation in Log formats in the invariant culture and writes the format as is
        /// when no arguments are given.
        /// </summary>
        void Trace(string format, params object[] args);

        void Debug(object message);

        void Debug(string format, params object[] args);

        void Info(object message);

        void Info(string format, params object[] args);

        void Warn(object message);

        void Warn(string format, params object[] args);

        void Error(object message);

        void Error(string format, params object[] args);

        void Fatal(object message);

        void Fatal(string format, params object[] args);
    }
}
