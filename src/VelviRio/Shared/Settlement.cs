/*
 * Describes one settlement, with gross and net amounts and their string forms, the account, a date
 * and its string form, and a reference.
 */
using System;

namespace VelviRio.Shared
{
    public class Settlement
    {
        public decimal Gross { get; set; }
        public string GrossAsString { get; set; }
        public string NetAsString { get; set; }
        public decimal Net { get; set; }
        public string Account { get; set; }
        public DateTime? Date { get; set; }
        public string DateString { get; set; }
        public string Reference { get; set; }
    }
}
