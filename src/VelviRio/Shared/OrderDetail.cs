/*
 * Describes one paid order line for an event, with the order and line IDs, the participant, and
 * the pay date and sum, each also given as a ready-made string.
 */
using System;

namespace VelviRio.Shared
{
    public class OrderDetail
    {

        public int OrderID { get; set; }
        public int OrderDetailID { get; set; }
        public int EventID { get; set; }
        public string EventName { get; set; }
        public DateTime? PayDate { get; set; }
        public string PayDateAsString { get; set; }
        public Currency Currency { get; set; }
        public decimal Sum { get; set; }
        public string SumAsString { get; set; }
        public string ParticipantName { get; set; }
        public string ParticipantEmail { get; set; }

        public OrderDetail()
        {
            // Every string property starts empty so none is null after construction, while PayDate
            // stays null until it is set.
            ParticipantName = string.Empty;
            EventName = string.Empty;
            ParticipantEmail = string.Empty;
            PayDateAsString = string.Empty;
            SumAsString = string.Empty;
        }
    }
}
