/*
 * Carries the rejected characters, the provider name, and whether the rejected name belonged to a
 * folder.
 */
namespace MeldaRix.Client.Core.Messages
{
    public class InvalidNameMessage
    {
        public InvalidNameMessage(string invalidCharacters, string providerName, bool isFolder)
        {
            InvalidCharacters = invalidCharacters;
            ProviderName = providerName;
            IsFolder = isFolder;
        }

        public string InvalidCharacters { get; }

        public string ProviderName { get; }

        public bool IsFolder { get; }
    }
}
