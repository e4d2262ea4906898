/*
 * A response that carries a list of Event summaries, created empty rather than null.
 */
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class EventList : Response
    {
        public List<Event> Events { get; set; }

        public EventList()
        {
            Events = new List<Event>();
        }
    }
}
