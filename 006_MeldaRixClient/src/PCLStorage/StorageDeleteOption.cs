namespace PCLStorage
{
	/// <summary>
	/// Options available when deleting a file on the target storage platform
	/// </summary>
	public enum StorageDeleteOption
	{
		/// <summary>
		/// Platform default behavior - deletes file and asks on certain platforms for deletion confirmation.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Permanently deletes the file
		/// </summary>
		PermanentDelete = 1,
	}
}
