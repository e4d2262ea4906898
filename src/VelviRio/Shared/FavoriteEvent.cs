/*
 * Describes an event marked as a favorite, with its club, schedule, registration count and
 * notification settings.
 */
using System;

namespace VelviRio.Shared
{
    public class FavoriteEvent
    {
        public int FavoriteID { get; set; }
        public int ClubID { get; set; }
        public string ClubName { get; set; }
        public int Notifications { get; set; }
        public bool HasNotifications { get; set; }
        public DateTime? Schedule { get; set; }
        public int EventID { get; set; }
        public int RegisteredCount { get; set; }
        public string EventName { get; set; }

        public FavoriteEvent()
        {
            // Both names start empty, so neither is null right after construction.
            ClubName = string.Empty;
            EventName = string.Empty;
        }
    }
}
