/*
 * Describes one ticket line of an order as read from a barcode. It records who holds the ticket,
 * the price and quantity, the currency, and when the line was ordered, checked in, refunded or
 * deleted.
 */
using System;

namespace VelviRio.Shared
{
    public class BarCodeDetail : IOrderDetail
    {

        public BarCodeDetail()
        {
            // The three name fields start as a single space rather than null or empty, while Email
            // and StatusText stay null.
            ParticipantName = LastName = FirstName = " ";
        }

        public int OrderDetailID { get; set; }
        public int OrderID { get; set; }
        public int EventId { get; set; }
        public int PriceID { get; set; }
        public int Quantity { get; set; }
        public string ParticipantName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public Currency Currency { get; set; }
        public DateTime? OrderDate { get; set; }
        /// <summary>
        /// These dates are nullable, so a line that has no check-in, refund or deletion can carry
        /// no value.
        /// </summary>
        public DateTime? CheckInDate { get; set; }
        public DateTime? RefundDate { get; set; }
        public DateTime? DeletedDate { get; set; }
        public decimal Price { get; set; }
        public string StatusText { get; set; }
        public BarcodeStatus Status { get; set; }
    }
}
