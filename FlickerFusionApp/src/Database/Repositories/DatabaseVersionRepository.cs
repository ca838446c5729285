using FlickerFusionApp.Database.Models;

using LorsaLio.Data;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing contining database access to the DatabaseVersion
    /// table.
    /// </summary>
    public class DatabaseVersionRepository : DataRepositoryBase<DatabaseVersion>
    {
        /// <summary>
        /// This is the row id to retrieve the DatabaseVersion from.
        /// </summary>
        private const int VersionRowId = 1;

        /// <summary>
        /// The singleton instance for the DatabaseVersionRepository.
        /// </summary>
        private static DatabaseVersionRepository instance;

        /// <summary>
        /// Gets the singleton instance for the DatabaseVersionRepository.
        /// </summary>
        public static DatabaseVersionRepository Instance => instance ?? (instance = new DatabaseVersionRepository());

        /// <summary>
        /// Resets the singleton instance.
        /// </summary>
        public static void ResetInstance()
        {
            // The next Instance access builds a fresh repository.
            instance = null;
        }

        /// <summary>
        /// Creates new Db Table Making sure we only have one row
        /// Overrides base create table.
        /// </summary>
        public override void CreateTable()
        {
            // The table is created first because the seed check below queries it.
            base.CreateTable();

            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    // Seeds row 1 at version 1 only into an empty table. Calling CreateTable again
                    // on a later start keeps the stored version.
                    if (!DataHelpers.Connection.Table<DatabaseVersion>().Any())
                    {
                        // Id is set explicitly so the row matches VersionRowId.
                        DatabaseVersion newVersion = new()
                        {
                            Id = VersionRowId,
                            Version = 1,
                            Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
                        };

                        DataHelpers.Connection.Insert(newVersion);
                    }
                }
            }
            catch (Exception e)
            {
                if (ApplicationHelpersLocal.HandleException(e, true))
                {
                    // Nothing to do here, just carry on. Handled.
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the stored version to the given version number.
        /// </summary>
        /// <param name="newVersionNumber">The new version number to set.</param>
        public void UpdateVersion(int newVersionNumber)
        {
            // Relies on CreateTable having seeded row 1. With no row, dbVersion is null and the
            // assignment throws.
            DatabaseVersion dbVersion = RetrievVersion();
            dbVersion.Version = newVersionNumber;
            dbVersion.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);
            Save(dbVersion);
        }

        /// <summary>
        /// Gets the current version.
        /// </summary>
        /// <returns>The current version from the database.</returns>
        public DatabaseVersion RetrievVersion()
        {
            // The version always lives in the single row with Id 1; other rows are never read.
            return GetById(VersionRowId);
        }
    }
}
