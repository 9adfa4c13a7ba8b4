/*
 * Answers every file-info request at once with the same placeholder, whatever path is given: not
 * hidden, zero bytes long, last modified at DateTime.MinValue.
 */
using System.Threading.Tasks;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Services
{
    public class FileInfoServiceStub : IFileInfoService
    {
        private class FileInfoStub : IFileInfo
        {
            public bool IsHidden => false;
            public long Length => 0;
            public System.DateTime LastModified => System.DateTime.MinValue;

        }
        public Task<IFileInfo> GetFileInfoAsync(string path)
        {
            // A new placeholder is made on each call and the path is ignored.
            return Task.FromResult((IFileInfo)new FileInfoStub());
        }
    }
}
