/*
 * Gives loggers named after the calling class, found by walking the stack, and forwards to log4net
 * only for enabled levels. The static level methods look two frames up and climb out of
 * compiler-generated nested types before creating a Logger. Context pushes a number from a shared
 * counter onto log4net's logical-thread "context" stack, which flows across awaits, for as long as
 * the awaited action runs. Nested contexts stack their numbers.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using log4net.Core;

namespace Telvonex.Core.Logging
{
    /// <summary>
    /// Static logging facade over log4net. The logger is named after the calling class; a
    /// context started with <see cref="Context(Func{Task})"/> is written with every message
    /// logged inside it, also across awaits.
    /// </summary>
    public static class Log
    {
        private const string ContextProperty = "context";

        /// <summary>
        /// Shared by all contexts and changed only through Interlocked.Increment, so concurrent
        /// contexts get distinct numbers starting at 1.
        /// </summary>
        private static int contextCounter;

        public static ILog Create()
        {
            // Frame 1 is the method that called Create, so the logger is named after its declaring
            // type; compiler-generated types are not climbed out of here as they are in Caller.
            return new Logger(new StackFrame(1, false).GetMethod().DeclaringType);
        }

        public static ILog Create(string name)
        {
            return new Logger(name);
        }

        public static Task Context(Func<Task> action)
        {
            // Wraps the action so both overloads share one push-and-pop path; the true result is
            // dropped.
            return Context(async () =>
            {
                await action().ConfigureAwait(false);
                return true;
            });
        }

        public static async Task<T> Context<T>(Func<Task<T>> action)
        {
            var stack = log4net.LogicalThreadContext.Stacks[ContextProperty];
            using (stack.Push(Interlocked.Increment(ref contextCounter).ToString(CultureInfo.InvariantCulture)))
            {
                // The await inside the using keeps the number on the stack for the whole action,
                // and the using pops it even when the action faults or is cancelled.
                return await action().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// NoInlining keeps each level method as a real stack frame, so the frame count of 2 in
        /// Caller lands on the code that called Log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(object message) => Caller().Trace(message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(string format, params object[] args) => Caller().Trace(format, args);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debug(object message) => Caller().Debug(message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debug(string format, params object[] args) => Caller().Debug(format, args);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(object message) => Caller().Info(message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(string format, params object[] args) => Caller().Info(format, args);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(object message) => Caller().Warn(message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(string format, params object[] args) => Caller().Warn(format, args);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(object message) => Caller().Error(message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string format, params object[] args) => Caller().Error(format, args);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fatal(object message) => Caller().Fatal(message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fatal(string format, params object[] args) => Caller().Fatal(format, args);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ILog Caller()
        {
            // Frame 0 is Caller, frame 1 the Log method, and frame 2 the code that logged;
            // GetMethod may give null, and then the logger falls back to being named after Log.
            var type = new StackFrame(2, false).GetMethod()?.DeclaringType;
            // Async state machines and lambda closures are nested types whose names start with
            // '<'. E.g. a call inside async Foo of class Camera runs in <Foo>d__3 nested in
            // Camera, so the loop climbs to Camera.
            while (type?.DeclaringType != null && type.Name.StartsWith("<", StringComparison.Ordinal))
            {
                type = type.DeclaringType;
            }

            return new Logger(type ?? typeof(Log));
        }

        private sealed class Logger : ILog
        {
            private static readonly Type ThisType = typeof(Logger);

            private readonly log4net.ILog log;

            public Logger(Type type)
            {
                log = log4net.LogManager.GetLogger(type);
            }

            public Logger(string name)
            {
                // Named loggers come from the log4net repository of the assembly holding Log.
                log = log4net.LogManager.GetLogger(typeof(Log).Assembly, name);
            }

            public void Trace(object message) => Write(Level.Trace, message);

            public void Trace(string format, params object[] args) => Write(Level.Trace, format, args);

            public void Debug(object message) => Write(Level.Debug, message);

            public void Debug(string format, params object[] args) => Write(Level.Debug, format, args);

            public void Info(object message) => Write(Level.Info, message);

            public void Info(string format, params object[] args) => Write(Level.Info, format, args);

            public void Warn(object message) => Write(Level.Warn, message);

            public void Warn(string format, params object[] args) => Write(Level.Warn, format, args);

            public void Error(object message) => Write(Level.Error, message);

            public void Error(string format, params object[] args) => Write(Level.Error, format, args);

            public void Fatal(object message) => Write(Level.Fatal, message);

            public void Fatal(string format, params object[] args) => Write(Level.Fatal, format, args);

            private void Write(Level level, object message)
            {
                if (log.Logger.IsEnabledFor(level))
                {
                    // A message that is itself an Exception is also passed as the event's
                    // exception, so its stack trace can be written.
                    log.Logger.Log(ThisType, level, message, message as Exception);
                }
            }

            private void Write(Level level, string format, object[] args)
            {
                if (log.Logger.IsEnabledFor(level))
                {
                    // Without arguments the format is written as is, so text with braces such as
                    // "{x}" doesn't throw FormatException; with arguments "{0:N1}" and 1234.5 give
                    // "1,234.5". Formatting happens only for enabled levels.
                    var message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
                    log.Logger.Log(ThisType, level, message, null);
                }
            }
        }
    }
}
