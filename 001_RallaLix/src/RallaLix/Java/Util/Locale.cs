/*
 * Models a Java-style locale as a lowercase language code and an uppercase country code, paired
 * with a .NET CultureInfo that supplies display names. The public constructor normalizes case and
 * falls back to the invariant culture when .NET rejects the culture name. The predefined constants
 * use a private constructor that takes the culture directly. Equals and GetHashCode depend only on
 * language and country, never on the culture. GetDefault returns ROOT rather than reading the
 * machine's culture.
 */
using System;
using System.Globalization;

namespace RallaLix.Java.Util
{
    public sealed class Locale
    {
        private readonly string language;
        private readonly string country;
        private readonly CultureInfo cultureInfo;

        public static readonly Locale ROOT = new Locale(string.Empty, string.Empty, CultureInfo.InvariantCulture);
        public static readonly Locale ENGLISH = new Locale("en", "", CultureInfo.GetCultureInfo("en"));
        public static readonly Locale US = new Locale("en", "US", CultureInfo.GetCultureInfo("en-US"));
        public static readonly Locale UK = new Locale("en", "GB", CultureInfo.GetCultureInfo("en-GB"));
        public static readonly Locale GERMAN = new Locale("de", "", CultureInfo.GetCultureInfo("de"));
        public static readonly Locale GERMANY = new Locale("de", "DE", CultureInfo.GetCultureInfo("de-DE"));
        public static readonly Locale FRENCH = new Locale("fr", "", CultureInfo.GetCultureInfo("fr"));
        public static readonly Locale JAPANESE = new Locale("ja", "", CultureInfo.GetCultureInfo("ja"));
        public static readonly Locale CHINESE = new Locale("zh", "", CultureInfo.GetCultureInfo("zh"));
        public static readonly Locale KOREAN = new Locale("ko", "", CultureInfo.GetCultureInfo("ko"));

        internal CultureInfo GetCultureInfo() => cultureInfo;

        private Locale(string language, string country, CultureInfo cultureInfo)
        {
            this.language = language;
            this.country = country;
            this.cultureInfo = cultureInfo;
        }

        public Locale(string language) : this(language, "") { }

        public Locale(string language, string country)
        {
            // Case is normalized so that new Locale("EN", "us") equals US and prints as en_US.
            this.language = language.ToLowerInvariant();
            this.country = country.ToUpperInvariant();

            try
            {
                // When a country is given it is joined to the language, so de and AT give de-AT. A
                // name that .NET rejects with CultureNotFoundException falls back to the invariant
                // culture.
                this.cultureInfo = CultureInfo.GetCultureInfo(country.Length > 0 ? $"{this.language}-{this.country}" : this.language);
            }
            catch (CultureNotFoundException)
            {
                this.cultureInfo = CultureInfo.InvariantCulture;
            }
        }

        public static Locale GetDefault()
        {
            return ROOT;
        }

        public static Locale ForLanguageTag(string tag)
        {
            var parts = tag.Split('-', '_');
            // Only a two-letter second part becomes the country: en-US and en_US both give en_US,
            // while zh-Hans-CN keeps only zh, because Hans has four letters.
            return new Locale(parts[0], parts.Length > 1 && parts[1].Length == 2 ? parts[1] : "");
        }

        public string GetLanguage()
        {
            return language;
        }

        public string GetCountry()
        {
            return country;
        }

        public string ToLanguageTag()
        {
            if (language.Length == 0) return "und";
            return country.Length > 0 ? $"{language}-{country}" : language;
        }

        public string GetDisplayName()
        {
            // The name comes from the culture's EnglishName, so a locale that fell back to the
            // invariant culture reports the invariant culture's name.
            return GetCultureInfo().EnglishName;
        }

        public override string ToString()
        {
            return country.Length > 0 ? $"{language}_{country}" : language;
        }

        public override bool Equals(object? obj)
        {
            if (obj is Locale other)
                return language == other.language &&
                       country == other.country;
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same string that ToString builds, so locales that are equal under Equals
            // get equal hashes.
            return Lang.JString.GetHashCode(ToString());
        }
    }
}
