namespace Telvonex.Core.Threading
{
    /// <summary>
    /// Receives each part of a result as soon as an operation finds it, before the operation ends.
    /// </summary>
    public interface IPartialResult<in T>
    {
        void Report(T value);
    }
}
