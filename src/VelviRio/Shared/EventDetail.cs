/*
 * A response with the full description of one event. It gives the start, end and deadline dates,
 * the description, currency, active and published flags, participant and check-in counts, takings,
 * and push settings. Several values come twice, as a typed value and as a ready-made string, such
 * as TotalSum with TotalSumString and Schedule with ScheduleDateAsString.
 */
using System;

namespace VelviRio.Shared
{
    public class EventDetail : Response
    {
        public int ID { get; set; }
        public int FavoriteID { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public DateTime? Schedule { get; set; }
        public DateTime? Enddate { get; set; }
        public DateTime? Deadline { get; set; }
        public string Description { get; set; }
        public Currency Currency { get; set; }
        public bool Active { get; set; }
        public bool Published { get; set; }
        public int ParticipantCount { get; set; }
        public int MaxParticipants { get; set; }
        public decimal TotalSum { get; set; }
        public string TotalSumString { get; set; }
        public bool PushDaily { get; set; }
        public bool PushRealtime { get; set; }
        public bool HasAccessControl { get; set; }
        public int CheckinCount { get; set; }
        /// <summary>
        /// AvailableParticipantCount is a string, not a number like ParticipantCount and
        /// MaxParticipants.
        /// </summary>
        public string AvailableParticipantCount { get; set; }
        public int CanCheckinCount { get; set; }
        public string ScheduleDateAsString { get; set; }
        public string EndDateAsString { get; set; }
        public string DeadlineDateAsString { get; set; }
        public string AccessCountString { get; set; }

        public EventDetail()
        {
            // Only Name gets an empty default; every other string starts null.
            Name = string.Empty;
        }
    }
}
