/*
 * Plain data holder for one support phone entry with its label, number, sort position and
 * always-show flag.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Models
{
    public sealed class SupportPhoneNumber
    {
        public string Name { get; set; }
        public int DisplayOrder { get; set; }
        public string DisplayNumber { get; set; }
        public bool ShowAlways { get; set; }
    }
}
