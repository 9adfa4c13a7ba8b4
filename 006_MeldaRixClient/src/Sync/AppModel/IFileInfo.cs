/*
 * Read-only file metadata: the hidden flag, the size in Length and the last modification time.
 */
using System;

namespace MeldaRix.Client.Sync.AppModel
{
	public interface IFileInfo
	{
		bool IsHidden { get; }

		long Length { get; }

		DateTime LastModified { get; }
	}
}
