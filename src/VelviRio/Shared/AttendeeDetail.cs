/*
 * Holds one key/value detail about an attendee, tagged with an integer type.
 */
using System;

namespace VelviRio.Shared
{
    public class AttendeeDetail
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public int Type { get; set; }
    }
}
