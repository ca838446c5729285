/*
 * Opens the PDF at a full path, optionally showing a chooser first.
 */
namespace LorsaLio.FileOperations;

public interface IOpenPdf
{
	void OpenPdf(string fullPath, bool showChooser = false);
}
