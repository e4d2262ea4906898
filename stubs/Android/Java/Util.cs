// Stand-in for Mono.Android's Java.Util (Locale) and Java.Util.Concurrent bindings.
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        static Locale s_default = new Locale("en", "US");

        public Locale(string language) : this(language, "") { }
        public Locale(string language, string country)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        /// <summary>The JVM's default locale; setting it does not touch .NET's CultureInfo.</summary>
        public static Locale Default { get => s_default; set => s_default = value; }

        public string Language { get; }
        public string Country { get; }

        /// <summary>The language's name in the default locale's language, as Java gives it.</summary>
        public string DisplayLanguage
        {
            get
            {
                try
                {
                    var display = CultureInfo.GetCultureInfo(s_default.Language == "no" ? "nb" : s_default.Language);
                    var c = CultureInfo.GetCultureInfo(Language == "no" ? "nb" : Language);
                    return display.TwoLetterISOLanguageName == "en" ? c.EnglishName : c.NativeName;
                }
                catch (CultureNotFoundException) { return Language; }
            }
        }

        public override string ToString() => Country.Length > 0 ? Language + "_" + Country : Language;
        public override bool Equals(object obj) => obj is Locale l && l.Language == Language && l.Country == Country;
        public override int GetHashCode() => ToString().GetHashCode();
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>
    /// Has no members here, while Java's TimeUnit names units such as SECONDS and MILLISECONDS.
    /// </summary>
    public enum TimeUnit { }
}
