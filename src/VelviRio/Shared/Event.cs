/*
 * Summarises one event as held in EventList, with its ID, registration count, favorite and access
 * flags, schedule, name and location.
 */
using System;

namespace VelviRio.Shared
{
    public class Event
    {
        public int ID { get; set; }
        public bool Registered { get; set; }
        public int RegisterCount { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsAccessControlled { get; set; }
        public bool Active { get; set; }
        public bool Published { get; set; }
        public DateTime? Schedule { get; set; }
        public DateTime? ScheduleAsString { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }

        public Event()
        {
            // Only Name gets an empty default; Location and the nullable dates start null.
            Name = string.Empty;
        }
    }
}
