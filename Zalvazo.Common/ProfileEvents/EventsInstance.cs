/*
 * Exposes one process-wide ProfileEventsClass, created at type initialization, as the shared
 * IProfileEvents hub.
 */
using Zalvazo.Interfaces;

namespace Zalvazo.ProfileEvents
{
    public static class EventsInstance
    {
        private static readonly ProfileEventsClass s_events = new ProfileEventsClass();

        public static IProfileEvents Events
        {
            get { return s_events; }
        }
    }
}
