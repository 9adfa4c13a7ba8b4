/*
 * Bundles an already opened stream with its length and name, all set once through the constructor
 * and read-only afterwards.
 */
using System.IO;

namespace MeldaRix.Client.ViewModels
{
    public class LocalFileStream
    {
        public Stream Stream { get; }

        public long Length { get; }

        public string Name { get; }
        
        public LocalFileStream(Stream stream, long length, string name)
        {
            Stream = stream;
            Length = length;
            Name = name;
        }
    }
}
