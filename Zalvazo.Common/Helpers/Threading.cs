using System.Threading;

namespace Zalvazo.Helpers
{
    /// <summary>
    /// Runs delegates on the thread that created it (the UI thread).
    /// </summary>
    public class Threading
    {
        public delegate void ThreadSafeDelegateNoArgs();

        private readonly SynchronizationContext m_context;

        public Threading()
        {
            m_context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Queues the delegate to the creating thread without waiting; with no UI context it runs
        /// at once.
        /// </summary>
        public void MakeThreadSafe(ThreadSafeDelegateNoArgs method)
        {
            if (m_context == null)
            {
                method();
            }
            else
            {
                m_context.Post(delegate { method(); }, null);
            }
        }
    }
}
