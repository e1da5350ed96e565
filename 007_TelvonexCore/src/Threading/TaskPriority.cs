namespace Telvonex.Core.Threading
{
    /// <summary>
    /// The order in which a <see cref="TaskThrottler"/> starts the tasks waiting for a free slot:
    /// a lower value goes first. The callers name one priority so far.
    /// </summary>
    public enum TaskPriority
    {
        Medium
    }
}
