namespace Telvonex.Core.Threading
{
    /// <summary>
    /// The order in which a <see cref="TaskThrottler"/> starts the tasks waiting for a free slot.
    /// </summary>
    public enum TaskPriority
    {
        High,
        Medium,
        Low
    }
}
