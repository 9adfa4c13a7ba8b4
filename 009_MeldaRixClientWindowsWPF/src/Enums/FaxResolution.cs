/*
 * Two fax image resolutions, with Standard as the zero default and Fine.
 */
using System.Runtime.Caching;

namespace MeldaRix.Client.Windows.WPF.Enums
{
    public enum FaxResolution
    {
        Standard,
        Fine
    }
}
