/*
 * A response that carries attendee details; the list starts empty rather than null.
 */
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class AttendeeDetailList : Response
    {

        public List<AttendeeDetail> Details { get; set; }

        public AttendeeDetailList()
        {
            Details = new List<AttendeeDetail>();
        }
    }
}
