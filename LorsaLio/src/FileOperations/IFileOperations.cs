using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorsaLio.FileOperations;

public enum StorageLocation
{
	/// <summary>
	/// Internal Storage.  Good for file to be read but not opened and closed without permission on Android.
	/// </summary>
	Internal,

	/// <summary>
	/// External Storage.  Typically a good place to put files to be opened/closed and sent in email on Android.
	/// </summary>
	External,

	/// <summary>
	/// Files stored in the Asset folder for Android and Resources folder for iOS
	/// </summary>
	ResourceOrAsset
}

/// <summary>
/// Most operations come in two forms: a StorageLocation plus a file name, or a full path that
/// ignores any location.
/// </summary>
public interface IFileOperations
{
	/// <summary>
	/// Gets an array containing the names of the first-level file/folders for a given storage location
	/// </summary>
	/// <param name="location">The location to consider</param>
	List<string> GetDirectoryListing(StorageLocation location);

	/// <summary>
	/// Gets an array containing the names of the first-level file/folders for a given location
	/// </summary>
	/// <param name="locationFullPath">The location to consider</param>
	List<string> GetDirectoryListing(string locationFullPath);

	/// <summary>
	/// Reads the text of the given file, using the given storage location.
	/// </summary>
	/// <param name="location">The location to consider.</param>
	/// <param name="filename">The full path of the file to read.</param>
	/// <returns>The text contained within the given file.</returns>
	List<string> Read(StorageLocation location, string filename);

	/// <summary>
	/// /// Reads the text of the given file.
	/// </summary>
	/// <param name="fullPath">The full path of the file to read.</param>
	/// <returns>The text contained within the given file.</returns>
	List<string> Read(string fullPath);

	/// <summary>
	/// Writes the text to the given file, using the given storage location.
	/// </summary>
	/// <param name="location">The location to consider</param>
	/// <param name="filename">The file name (not including the directory path) to write to</param>
	/// <param name="text">The text to write to the file. This overwrites any text already in the file.</param>
	void WriteAllText(StorageLocation location, string filename, string text);

	/// <summary>
	/// Writes the text to teh given file.
	/// </summary>
	/// <param name="fullPath">The full file path to write to</param>
	/// <param name="text">The text to write to the file. This overwrites any text already in the file.</param>
	bool WriteAllText(string fullPath, string text);

	/// <summary>
	/// Expects a full path, not a file name relative to a StorageLocation.
	/// </summary>
	bool DoesFileExist(string fullPath);

	/// <summary>
	/// Copies the file given at the selected location, to the selected location and name.
	/// </summary>
	/// <param name="sourceFile">The source file in the ResourceLocation.Resource location and directory</param>
	/// <param name="location">The safe share location to copy the file to.</param>
	/// <param name="destinationFileName">The file name (not including directory path) to create or overwrite from copying the source file.</param>
	/// <param name="overwrite">Whether or not to overwrite the destination file, even if it already exists. (Defaults to true)</param>
	/// <returns>The full path that the file was copied to.</returns>
	/// <remarks>
	/// The destination file will automatically be truncated upon being created.
	/// </remarks>
	Task<string> CopyFile(string sourceFile, StorageLocation location, string destinationFileName, bool overwrite = true);

	/// <summary>
	/// /// Zips the list of given files into a zip file and overwrites it when passing in a password.
	/// </summary>
	/// <param name="filesToZipFullPaths">The full paths of the files to zip.</param>
	/// <param name="zipFileToCreateFullPath">The full path of the file to create.</param>
	bool ZipFiles(List<string> filesToZipFullPaths, string zipFileToCreateFullPath, string password = "");

    /// <summary>
    /// Unlike ZipFiles, the password has no default, and it comes before the extraction path.
    /// </summary>
    void UnzipFile(string fileToUnzip, string password, string extractionPath);

    void DeleteFile(string fileFullPath);

    void DeleteDirectory(string directoryFullPath);

    int DeleteExternalFiles();

    /// <summary>
    /// Gives the full path of a file name within the directory of the given location.
    /// </summary>
    string GetFullPath(StorageLocation location, string fileName);

    /// <summary>
    /// Directory only; combine it with a file name, or use GetFullPath instead.
    /// </summary>
    string GetDirectoryPath(StorageLocation location);

	/// <summary>
	/// Asynchronous, unlike GetFullPath, so await it before using the path.
	/// </summary>
	Task<string> GetFullPathExternal(string fileName);
}
