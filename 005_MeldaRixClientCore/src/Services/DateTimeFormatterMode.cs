/*
 * Which parts a date formatter shows: both, date, or time.
 */
using System;

namespace MeldaRix.Client.Core.Services
{
    public enum DateTimeFormatterMode
    {
        DateTime,

        Date,

        Time,
    }
}
