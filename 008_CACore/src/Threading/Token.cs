using System.Threading;

namespace CA.Core.Threading
{
    /// <summary>
    /// A single token that only the first taker gets, whatever the thread.
    /// </summary>
    public class Token
    {
        private int taken;

        public bool TryTake()
        {
            return Interlocked.Exchange(ref taken, 1) == 0;
        }
    }
}
