/*
 * File-system helpers for Android that map the shared StorageLocation values onto real folders and
 * then list, read, write, copy, zip, unzip and delete files there. GetAndCreateFilePath is the
 * single place that turns a location into a folder path; most other members call it and add a file
 * name. Access to external storage goes through GetFullPathExternal, which first asks the user for
 * storage permission and yields null when it is refused. Files requested from ResourceOrAsset are
 * copied out of the app's assets into the internal folder on first use and served from there
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;
using Ionic.Zip;
using LorsaLio.AppStructure;
using Xamarin.Android.Net;
using Environment = System.Environment;
using StorageLocation = LorsaLio.FileOperations.StorageLocation;

namespace LorsaLio.Droid.FileOperations
{
    public class FileOperationsAndroid : LorsaLio.FileOperations.IFileOperations
    {
        #region Directory Listing
        public List<string> GetDirectoryListing(StorageLocation location)
        {
            // Returns full paths of the files directly in the folder; subfolders are not listed.
            return Directory.GetFiles(
                FileOperationsAndroid.GetAndCreateFilePath(location)).ToList();
        }

        public List<string> GetDirectoryListing(string locationFullPath)
        {
            return Directory.GetFiles(locationFullPath).ToList();
        }
        #endregion

        #region Reading
        public List<string> Read(StorageLocation location, string filename)
        {
            string filePath = Path.Combine(
                FileOperationsAndroid.GetAndCreateFilePath(location), filename);
            return this.Read(filePath);
        }

        /// <summary>
        /// Returns null rather than an empty list when the file is missing, so callers can tell an
        /// absent file from an empty one.
        /// </summary>
        public List<string> Read(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                // ReadLines strips line endings; an existing empty file gives an empty list.
                return File.ReadLines(fullPath).ToList();
            }

            return null;
        }
        #endregion
        
        #region Writing
        public void WriteAllText(StorageLocation location, string filename, string text)
        {
            File.WriteAllText(Path.Combine(FileOperationsAndroid.GetAndCreateFilePath(location), filename), text);
        }

        /// <summary>
        /// Unlike the location overload, this one turns any write error into false instead of
        /// throwing.
        /// </summary>
        public bool WriteAllText(string fullPath, string text)
        {
            try
            {
                File.WriteAllText(fullPath, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        public bool DoesFileExist(string fileFullPath)
        {
            return File.Exists(fileFullPath);
        }

        /// <summary>
        /// Returns the destination path, or an empty string when the source is missing and nothing
        /// is copied.
        /// </summary>
        public async Task<string> CopyFile(string sourceFile, StorageLocation location, string destinationFileName, bool overwrite = true)
        {
            if (!File.Exists(sourceFile))
            {
                return String.Empty;
            }

            string destinationFile = String.Empty;
            if (location == StorageLocation.External)
            {
                // External destinations need the permission prompt, so this branch awaits it;
                // internal ones are resolved directly.
                destinationFile = await this.GetFullPathExternal(destinationFileName);
            }
            else
            {
                destinationFile = Path.Combine(
                    FileOperationsAndroid.GetAndCreateFilePath(location), destinationFileName);
            }

            // With overwrite set to false, an existing destination makes File.Copy throw an
            // IOException.
            File.Copy(sourceFile, destinationFile, overwrite);
            return destinationFile;
        }
        #endregion

        #region Zipping
        /// <summary>
        /// Returns false for an empty list, for any missing input file, or for an exception that
        /// HandleException absorbs; it returns true only after the archive is saved.
        /// </summary>
        public bool ZipFiles(List<string> filesToZipFullPaths, string zipFileToCreateFullPath, string password = "")
        {
            if(!filesToZipFullPaths.Any())
            {
                return false;
            }

            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    // Can't have encryption for email attachment
                    if (password == string.Empty)
                    {
                        zip.Password = null;
                    }
                    else
                    {
                        zip.Password = password;	
                    }

                    foreach(string fileName in filesToZipFullPaths)
                    {
                        if(File.Exists(fileName))
                        {
                            // An empty directory path in the archive puts each file at the root,
                            // so the inputs lose their folder structure.
                            zip.AddFile(fileName, string.Empty);
                        }
                        else
                        {
                            // Returning here disposes the ZipFile before Save, so a missing input
                            // leaves no archive behind.
                            return false;
                        }
                    }

                    // Disables parallel deflation.
                    zip.ParallelDeflateThreshold = -1;
                    zip.Save(zipFileToCreateFullPath);    
                    return true;
                }
            }
            catch(System.Exception e)
            {
                ApplicationHelpers.NotifyUser("Zip Failed");
                // HandleException decides whether the error is absorbed, giving false, or rethrown
                // to the caller.
                if (ApplicationHelpers.HandleException(e, true))
                {
                    return false;
                }

                throw;
            }
        }
        
        public void UnzipFile(string fileToUnzip, string password, string extractionPath)
        {
            using (ZipFile zip = ZipFile.Read(fileToUnzip))
            {
                zip.Password = password;
                // Existing files at the extraction path are replaced without prompting.
                zip.ExtractAll(extractionPath, ExtractExistingFileAction.OverwriteSilently);
            }
        }
        #endregion

        #region Deletion
        public void DeleteFile(string fileFullPath)
        {
            if (File.Exists(fileFullPath))
            {
                File.Delete(fileFullPath);
            }
        }

        public void DeleteDirectory(string directoryFullPath)
        {
            if (Directory.Exists(directoryFullPath))
            {
                // Without the recursive flag, Directory.Delete throws an IOException if the folder
                // still holds files or subfolders.
                Directory.Delete(directoryFullPath);
            }
        }

        public int DeleteExternalFiles()
        {
            var externalFilePaths = this.GetDirectoryListing(StorageLocation.External);
            int numDeleted = 0;
            foreach (string externalFilePath in externalFilePaths)
            {
                // Matching is case-sensitive, so "report.PDF" would be kept; only these three
                // suffixes are removed.
                if (externalFilePath.EndsWith(".csv") || externalFilePath.EndsWith(".pdf") || externalFilePath.EndsWith(".zip"))
                {
                    DeleteFile(externalFilePath);
                    numDeleted++;
                }
            }

            return numDeleted;
        }
        #endregion

        #region Location
        public async Task<string> GetFullPathExternal(string fileName)
        {
            try
            {
                string appName = "this App";
                if (!string.IsNullOrEmpty(ApplicationSpecific.AppName))
                {
                    appName = ApplicationSpecific.AppName;
                }

                // Only go on if we have permission.
                if (!await NavigationPageHelper.Instance.RequestPermission(new Microsoft.Maui.ApplicationModel.Permissions.StorageWrite(), "Storage Permission Required", "This operation requires access to external storage", "Storage Permission Required", $"Go to Settings for {appName} and enable Storage permission"))
                {
                    return null;
                }
                
                // Get external full path.
                return this.GetFullPath(StorageLocation.External, fileName);
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so permission and path errors reach the
                // caller.
                throw;
            }
        }

        public string GetDirectoryPath(StorageLocation location)
        {
            return FileOperationsAndroid.GetAndCreateFilePath(location);
        }

        public string GetFullPath(StorageLocation location, string fileName)
        {
            string fileLocation = Path.Combine(FileOperationsAndroid.GetAndCreateFilePath(location), fileName);
            // ResourceOrAsset resolves to the internal folder, so the asset copy lands there and
            // later calls find it already present.
            if (location == StorageLocation.ResourceOrAsset)
            {
                return CopyAssetOrResourceToStorage(fileLocation);
            }

            return fileLocation;
        }

        public static string GetAndCreateFilePath(StorageLocation location)
        {
            string filePath = string.Empty;

            switch(location)
            {
                case StorageLocation.External:
                    // The app-specific folder on external storage, requested with no subfolder
                    // type.
                    filePath = Android.App.Application.Context.GetExternalFilesDir(null).Path;
                    break;
                case StorageLocation.Internal:
                case StorageLocation.ResourceOrAsset:
                    filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    // The folder used is the parent of MyDocuments, not MyDocuments itself.
                    filePath = Path.GetDirectoryName(filePath);
                    break;
            }
            
            // When the folder is missing, only its parent is created, not the folder itself; an
            // unknown location leaves the path empty and skips this step.
            if(!string.IsNullOrEmpty(filePath) && !Directory.Exists(filePath))
            {
                string directoryPath = Path.GetDirectoryName(filePath);

                if(!string.IsNullOrEmpty(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }

            return filePath;
        }
        #endregion

        #region Private
        /// <summary>
        /// Copies an asset to external storage.
        /// This is needed for the pdf manual to be accessible on android.
        /// </summary>
        /// <param name="finalStorageLocation">The destination for the copied file</param>
        /// <returns>The final file path</returns>
        private string CopyAssetOrResourceToStorage(string finalStorageLocation)
        {
            // An existing copy is returned as it is, so a newer asset with the same name replaces
            // it only after the old copy is deleted.
            if (File.Exists(finalStorageLocation))
            {
                return finalStorageLocation;
            }
            
            string fileName = Path.GetFileName(finalStorageLocation);
            // The asset is looked up by file name alone, at the root of the assets folder.
            Stream assetStream = Android.App.Application.Context.Assets.Open(fileName);

            using (Java.IO.FileOutputStream outputStream = new Java.IO.FileOutputStream(finalStorageLocation)) 
            {
                byte[] buffer = new byte[8192];
                int bytesReceived = 0;

                // Copies in 8192-byte chunks until Read returns 0 at the end of the asset.
                while ((bytesReceived = assetStream.Read(buffer, 0, 8192)) != 0) 
                    outputStream.Write(buffer, 0, bytesReceived);

                outputStream.Flush();
                outputStream.Close();
                assetStream.Close();
            }

            return finalStorageLocation;
        }
        #endregion
    }
}
