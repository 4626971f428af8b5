namespace Zalvazo.ProfileEvents
{
    public delegate void Handler<T>(T args);

    /// <summary>
    /// One event of the hub: the first handler (if set) runs before every registered listener.
    /// </summary>
    public class ProfileEvent<T>
    {
        private Handler<T> m_firstHandler;
        private Handler<T> m_listeners;

        internal Handler<T> FirstHandler
        {
            set { m_firstHandler = value; }
        }

        public void Register(Handler<T> handler)
        {
            m_listeners += handler;
        }

        /// <summary>
        /// Removes a listener equal to the given delegate (same target and method).
        /// </summary>
        public void Unregister(Handler<T> handler)
        {
            m_listeners -= handler;
        }

        public void Broadcast(T args)
        {
            if (m_firstHandler != null)
            {
                m_firstHandler(args);
            }

            Handler<T> listeners = m_listeners;
            if (listeners != null)
            {
                listeners(args);
            }
        }
    }
}
