using System;
using System.Globalization;

namespace MeldaRix.Client.Core.Services
{
    /// <summary>
    /// Culture-aware date formatting.
    /// </summary>
    public interface IDateTimeFormatter
    {
        /// <summary>
        /// Formats the specified date according to the CurrentCulture.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns>System.String.</returns>
        string Format(DateTime date, DateTimeFormatterMode? mode, CultureInfo culture = null);
    }
}
