/*
 * Formats a DateTime as a short date, a short time or both, using the given culture or the current
 * UI culture; without an explicit mode, a date from today shows only the time.
 */
using System;
using System.Globalization;

namespace MeldaRix.Client.Core.Services
{
    public class DateTimeFormatter : IDateTimeFormatter
    {
        /// <summary>
        /// Returns a new instance on each access; the private constructor makes this the only way
        /// to get one from outside the class.
        /// </summary>
        public static IDateTimeFormatter Default
        {
            get { return new DateTimeFormatter(); }
        }

        private DateTimeFormatter()
        {
        }

        public string Format(DateTime date, DateTimeFormatterMode? mode, CultureInfo culture = null)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentUICulture;
            }

            if (mode == DateTimeFormatterMode.DateTime)
            {
                return date.ToString(culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.ShortTimePattern, culture);
            }

            if (mode == DateTimeFormatterMode.Date)
            {
                return date.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
            }

            // When the mode is null, a date from today is formatted as time only; yesterday's date
            // with a null mode falls through to the short date.
            if (DateTime.Now.Date == date.Date || mode == DateTimeFormatterMode.Time)
            {
                return date.ToString(culture.DateTimeFormat.ShortTimePattern, culture);
            }

            return date.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
        }
    }
}
