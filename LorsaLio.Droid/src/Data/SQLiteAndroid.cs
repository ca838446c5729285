/*
 * Android storage for the app's SQLite database. It finds the file's location from the settings in
 * ApplicationSpecific, keeps one shared connection in a static field, and copies, restores or
 * deletes the database files. The path is built from DocPath plus DatabaseNameBase and
 * DatabaseNameExtension and is worked out again on every use, so changing those settings sends
 * later operations to a different file. Copies and restores also carry the SQLite write-ahead
 * companions ending in -shm and -wal when they exist. ClearConnection and DeleteDatabase drop the
 * cached connection, so the next GetConnection opens the file again.
 */
using System.Threading.Tasks;
using System.IO;
using LorsaLio.Data;
using System.Collections.Generic;
using LorsaLio.FileOperations;
using System;
using LorsaLio.Droid.FileOperations;
using LorsaLio.AppStructure;
using SQLite;
using StorageLocation = LorsaLio.FileOperations.StorageLocation;

namespace LorsaLio.Droid.Data
{
    public class SQLiteAndroid : ISQLite
    {
        /// <summary>
        /// Static, so every instance shares it. It is null until the first successful
        /// GetConnection, and null again after ClearConnection or DeleteDatabase.
        /// </summary>
        private static SQLiteConnection myConnection;

        public string DatabaseFullPath => Path.Combine(this.DocPath, DatabaseName);
        protected string DocPath => FileOperationsAndroid.GetAndCreateFilePath(DatabaseLocation);
        /// <summary>
        /// Storage is external only when PlaceDatabaseInExternalStorage is explicitly true; null
        /// and false both mean internal storage.
        /// </summary>
        private static StorageLocation DatabaseLocation
        {
            get
            {
                if (ApplicationSpecific.PlaceDatabaseInExternalStorage.HasValue &&
                    ApplicationSpecific.PlaceDatabaseInExternalStorage.Value)
                {
                    return StorageLocation.External;
                }
                return StorageLocation.Internal;
            }
        }
        private static string DatabaseName => ApplicationSpecific.DatabaseNameBase + ApplicationSpecific.DatabaseNameExtension;
        
        public async Task<SQLiteConnection> GetConnection()
        {
            // If CreateConnection returns null because permission was refused, the field stays
            // null and the next call asks again instead of caching the failure.
            return myConnection ??= await this.CreateConnection(DatabaseName);
        }

        public Task<SQLiteConnection> GetExternalConnectionIfPresent()
        {
            return null;
        }

        public async Task<List<string>> CopyForEmailing(string tabletAndDateString)
        {
            // The tag goes between the base name and the extension, so base "Data", tag "_T1" and
            // extension ".db3" give "Data_T1.db3" in external storage.
            string fileName = ApplicationSpecific.DatabaseNameBase + tabletAndDateString + ApplicationSpecific.DatabaseNameExtension;
            FileOperationsAndroid fileService = new FileOperationsAndroid();

            List<string> returnList = new List<string>();
            // The companion files are copied before the main file, and each is added only if its
            // source exists, so the list holds one to three paths with the main file last.
            if (File.Exists(this.DatabaseFullPath + "-shm"))
            {
                returnList.Add(await fileService.CopyFile(this.DatabaseFullPath + "-shm", StorageLocation.External, fileName + "-shm"));
            }
            if (File.Exists(this.DatabaseFullPath + "-wal"))
            {
                returnList.Add(await fileService.CopyFile(this.DatabaseFullPath + "-wal", StorageLocation.External, fileName + "-wal"));
            }
            returnList.Add(await fileService.CopyFile(this.DatabaseFullPath, StorageLocation.External, fileName));
            return returnList;
        }

        public async Task RestoreBackupDatabase(List<string> backupFileFullPaths)
        {
            try
            {
                Console.WriteLine("Entering RestoreBackupDatabase");
                // Clear out connection so we aren't using it.
                DataHelpers.ClearConnection();

                // Save the existing database in case the backup has a problem.
                string databaseBackupName = ApplicationSpecific.DatabaseNameBase + DateTime.Now.ToString("yyyyMMdd_HHmm") + ApplicationSpecific.DatabaseNameExtension;
                FileOperationsAndroid fileService = new FileOperationsAndroid();

                // Delete the -shm and -wal files, they shouldn't be here.
                var databaseSupplementalFiles = Directory.GetFiles(fileService.GetDirectoryPath(DatabaseLocation));
                foreach (string databaseFile in databaseSupplementalFiles)
                {
                    Console.WriteLine("Found file in database path files: " + databaseFile);
                    if (databaseFile.EndsWith("-shm") || databaseFile.EndsWith("-wal"))
                    {
                        File.Delete(databaseFile);
                    }
                }

                // Snapshot of the current file under a name stamped yyyyMMdd_HHmm in the same
                // folder; a second restore within the same minute overwrites the earlier snapshot
                // because CopyFile overwrites by default.
                await fileService.CopyFile(this.DatabaseFullPath, DatabaseLocation, databaseBackupName);

                this.DeleteDatabase();
                // Each backup path is routed by its suffix: -shm and -wal files become the live
                // database's companions, and any other path becomes the main file, overwriting
                // what is there.
                foreach (string backupFileFullPath in backupFileFullPaths)
                {
                    if (backupFileFullPath.EndsWith("-shm"))
                    {
                        File.Copy(backupFileFullPath, this.DatabaseFullPath + "-shm", true);
                    }
                    else if (backupFileFullPath.EndsWith("-wal"))
                    {
                        File.Copy(backupFileFullPath, this.DatabaseFullPath + "-wal", true);
                    }
                    else
                    {
                        File.Copy(backupFileFullPath, this.DatabaseFullPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown unchanged, so the caller decides how to
                // recover.
                Console.WriteLine(e);
                throw;
            }
        }

        public void ClearConnection()
        {
            myConnection?.Close();
            myConnection = null;
        }

        public void DeleteDatabase()
        {
            FileOperationsAndroid file = new FileOperationsAndroid();
            file.DeleteFile(Path.Combine(DocPath, DatabaseName));
            // Only the cached reference is dropped here; the file removed above is the same path
            // as DatabaseFullPath.
            myConnection = null;
        }

        public int DeleteExternalDatabaseCopies()
        {
            Console.WriteLine("Entering DeleteExternalDatabaseCopies");
            FileOperationsAndroid fileService = new FileOperationsAndroid();
            List<string> externalFilePaths = fileService.GetDirectoryListing(StorageLocation.External);

            int numDeleted = 0;
            foreach (string externalFilePath in externalFilePaths)
            {
                // Keeps the live database, whose path contains DatabaseFullPath. The -shm and -wal
                // copies made by CopyForEmailing do not end with the extension, so they are
                // skipped and the count covers main files only.
                if (externalFilePath.EndsWith(ApplicationSpecific.DatabaseNameExtension) &&
                    externalFilePath.Contains(this.DatabaseFullPath) == false)
                {
                    fileService.DeleteFile(externalFilePath);
                    numDeleted++;
                }
            }
            Console.WriteLine("Leaving DeleteExternalDatabaseCopies");
            return numDeleted;
        }

        protected async Task<SQLiteConnection> CreateConnection(string fileName)
        {
            // Opening an external database first asks for storage write permission and returns
            // null when it is refused.
            if (DatabaseLocation == StorageLocation.External)
            {
                bool myPermission = await NavigationPageHelper.Instance.RequestPermission(new Microsoft.Maui.ApplicationModel.Permissions.StorageWrite(), "Storage Permission Required", "Database is stored in external storage.");
                if (!myPermission)
                {
                    return null;
                }
            }
            // FullMutex opens the connection in SQLite's serialized mode, so the one shared
            // connection may be used from several threads; Create makes the file if it does not
            // exist yet.
            return new SQLiteConnection(Path.Combine(this.DocPath, fileName), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
        }
    }
}
