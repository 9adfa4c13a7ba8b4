/*
 * Carries a file model and a success flag as event arguments, both settable after construction.
 */
using File = MeldaRix.Api.Client.Models.File;

namespace MeldaRix.Client.ViewModels
{
    public class FileArgs : System.EventArgs
    {
        public File File { get; set;}
        public bool Success { get;set;}
        public FileArgs(File file, bool success)
        {
            this.File = file;
            this.Success = success;
        }
    }
}
