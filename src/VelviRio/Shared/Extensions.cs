using System;
using System.Globalization;

namespace VelviRio.Shared
{
    /// <summary>
    /// Reads the service's text values and formats values for display. The service writes numbers
    /// and dates in the invariant culture; text that can't be read gives 0, null or NOK.
    /// </summary>
    public static class Extensions
    {
        const string NeutralDateFormat = "yyyy-MM-ddTHH:mm:ss";

        public static int ToInt(this string value)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static decimal ToDecimal(this string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static DateTime? ToDateTime(this string value)
        {
            DateTime result;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return null;
        }

        public static Currency ToCurrency(this string value)
        {
            Currency result;
            return Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(Currency), result) ? result : Currency.NOK;
        }

        public static string ToNeutralString(this DateTime? date)
        {
            return date.HasValue ? date.Value.ToString(NeutralDateFormat, CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// Date and time in the app's culture; no date gives an empty text.
        /// </summary>
        public static string ToCultureDate(this DateTime? date, CultureInfo culture, Currency currency)
        {
            return date.HasValue ? date.Value.ToString("g", culture) : string.Empty;
        }

        /// <summary>
        /// An amount with its currency's symbol, written the way that currency's country writes it.
        /// </summary>
        public static string ToCulturePrice(this decimal price, Currency currency)
        {
            return price.ToString("C", CurrencyCulture(currency));
        }

        static CultureInfo CurrencyCulture(Currency currency)
        {
            switch (currency)
            {
                case Currency.GBP: return new CultureInfo("en-GB");
                case Currency.USD: return new CultureInfo("en-US");
                case Currency.DKK: return new CultureInfo("da-DK");
                case Currency.SEK: return new CultureInfo("sv-SE");
                case Currency.EUR: return new CultureInfo("fi-FI");
                case Currency.NONE: return CultureInfo.InvariantCulture;
                default: return new CultureInfo("nb-NO");
            }
        }
    }
}
