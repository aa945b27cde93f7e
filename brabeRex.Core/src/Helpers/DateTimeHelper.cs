/*
 * Parses a date string of unknown format by trying a fixed sequence of culture-specific exact
 * patterns, and reports the culture of the first pattern that matched. That culture can then be
 * given to ConvertDateTimeToDate to write a date back in a matching style.
 */
using System;
using System.Globalization;

namespace brabeRex.Core.Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The first pattern that matches wins, so the order is significant. For example,
        /// "2024-03-05" fails the three dotted patterns and then matches yyyy-MM-dd, so the result
        /// is true with culture pl-PL. If every pattern fails, dateTime is left at its default and
        /// culture stays en-US.
        /// </summary>
        public static bool TryConvertUnknownDateToDateTime(string date, out DateTime dateTime, out string culture)
        {
            var format = "d. M. yyyy";
            culture = "sk-SK";
            if (!TryConvertUnknownDateToDateTime(date, format, culture, out dateTime))
            {
                format = "dd.MM.yyyy";
                culture = "de-DE";
                if (!TryConvertUnknownDateToDateTime(date, format, culture, out dateTime))
                {
                    format = "dd.MM.yyyy";
                    culture = "ru-RU";
                    if (!TryConvertUnknownDateToDateTime(date, format, culture, out dateTime))
                    {
                        format = "yyyy-MM-dd";
                        culture = "pl-PL";
                        if (!TryConvertUnknownDateToDateTime(date, format, culture, out dateTime))
                        {
                            format = "yyyy.MM.dd.";
                            culture = "hu-HU";
                            if (!TryConvertUnknownDateToDateTime(date, format, culture, out dateTime))
                            {
                                format = "yyyy. MM. dd.";
                                culture = "hu-HU";
                                if (!TryConvertUnknownDateToDateTime(date, format, culture, out dateTime))
                                {
                                    format = "M/d/yyyy";
                                    culture = "en-US";
                                    return TryConvertUnknownDateToDateTime(date, format, culture, out dateTime);
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Exact parsing with no style flags, so extra surrounding whitespace makes it fail and
        /// null input returns false; a null or unknown culture name throws from the CultureInfo
        /// constructor instead.
        /// </summary>
        public static bool TryConvertUnknownDateToDateTime(string date, string format, string culture, out DateTime dateTime) => DateTime.TryParseExact(date, format, new CultureInfo(culture), DateTimeStyles.None, out dateTime);

        /// <summary>
        /// The first five cases format with the current thread culture, which is enough because
        /// '.', '-' and spaces are literal characters. The default case passes the culture because
        /// '/' is replaced by that culture's date separator: with en-US, 5 March 2024 becomes
        /// 3/5/2024. A null or unknown name reaching default throws.
        /// </summary>
        public static string ConvertDateTimeToDate(DateTime dateTime, string culture)
        {
            switch (culture)
            {
                // Pads day and month to two digits (05. 03. 2024), which the d. M. yyyy parse
                // pattern still accepts.
                case "sk-SK": return dateTime.ToString("dd. MM. yyyy");
                case "de-DE": return dateTime.ToString("dd.MM.yyyy");
                case "ru-RU": return dateTime.ToString("dd.MM.yyyy");
                case "pl-PL": return dateTime.ToString("yyyy-MM-dd");
                case "hu-HU": return dateTime.ToString("yyyy.MM.dd.");
                default: return dateTime.ToString("M/d/yyyy", new CultureInfo(culture));
            }
        }
    }
}
