/*
 * Shows the default or a named manual, and deletes manual files.
 */
namespace LorsaLio.FileOperations;

public interface IShowManual
{
    void ShowManual();

    void ShowManual(string manualFileName);

    void DeleteManual(string manualFileName = "");
}
