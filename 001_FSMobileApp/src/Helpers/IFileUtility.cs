/*
 * Platform file operations: save bytes into a named folder and get the path, delete a folder, open
 * a document. Callers treat an empty path as failure.
 */
namespace FSMobileApp.Helpers
{
    public interface IFileUtility
    {
        string SaveFile(string folderName, string fileName, byte[] fileStream);
        void DeleteDirectory(string folderName);
        void OpenDocument(string filePath);
    }
}
