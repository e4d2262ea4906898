/*
 * A response for a barcode lookup that gives the order's status, ID, date and currency, the
 * arrangement it belongs to, its ticket lines, and a list of price groups. PriceGroup pairs an ID
 * with a name.
 */
using System;
using System.Collections.Generic;

namespace VelviRio.Shared
{
    public class BarcodeResult : Response
    {
        public BarcodeOrderStatus Status { get; set; }
        public int OrderID { get; set; }
        public DateTime? OrderDate { get; set; }
        public Currency Currency { get; set; }
        /// <summary>
        /// Details and Prices are public fields, not properties, and the constructor sets both to
        /// empty lists.
        /// </summary>
        public List<BarCodeDetail> Details;
        public List<PriceGroup> Prices;
        public string ArrangementName { get; set; }
        public int ArrangementID { get; set; }

        public BarcodeResult()
        {
            Details = new List<BarCodeDetail>();
            Prices = new List<PriceGroup>();
        }
    }

    public class PriceGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
