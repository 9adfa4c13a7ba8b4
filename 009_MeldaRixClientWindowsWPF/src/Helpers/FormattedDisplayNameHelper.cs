using System.Linq;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Windows.WPF.Helpers
{
    /// <summary>
    /// Display forms of a contact's name.
    /// </summary>
    public class FormattedDisplayNameHelper
    {
        private readonly Contact contact;

        public FormattedDisplayNameHelper(Contact contact)
        {
            this.contact = contact;
        }

        /// <summary>
        /// First letters of the first and last name, else of the name or e-mail, upper case.
        /// </summary>
        public string GetInitials()
        {
            var parts = new[] { contact.FirstName, contact.LastName }.Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
            if (parts.Length == 0)
            {
                parts = new[] { contact.Name ?? contact.Email ?? string.Empty };
            }
            return string.Concat(parts.Where(p => p.Length > 0).Select(p => char.ToUpper(p.Trim()[0]))).Trim();
        }
    }
}
