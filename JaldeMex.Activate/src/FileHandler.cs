namespace JaldeMex.Activate
{
	/// <summary>
	/// Handles notifications about new, modified and deleted files.
	/// </summary>
	internal delegate void FileHandler(string[] newFiles, string[] modifiedFiles, string[] deletedFiles);
}
