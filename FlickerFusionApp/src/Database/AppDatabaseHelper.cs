using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using LorsaLio;
using LorsaLio.Data;
using ElroRia;
using System;
using System.Threading.Tasks;

namespace FlickerFusionApp.Database
{
    public class AppDatabaseHelper
    {
        // Regarding database versions:
        // All methods called from CreateDatabaseIfNeeded must be idempotent,
        // As in they check for existence of the item and only make the changes to get the database
        // to the current version, no matter what the current state of the data store.

        public static async Task CreateDatabaseIfNeeded()
        {
            try
            {
                // A missing version table is taken to mean a new database, so every table is
                // created.
                var tableExists = DataHelpers.TableExists(
                    await DataHelpers.ConnectionAsync(),
                    nameof(DatabaseVersion));

                if (tableExists == false)
                {
                    // All tables created herein must be idempotent.
                    DatabaseVersionRepository.Instance.CreateTable();
                    CreateVersionOneAndAfterTables();
                }
                else
                {
                    // Find out which version we are currently showing.
                    var currentDatabaseVersion = DatabaseVersionRepository.Instance.RetrievVersion().Version;
                }
            }
            catch (Exception e)
            {
                // Exceptions are rethrown only when the handler does not handle them; otherwise
                // startup carries on with the database as it is.
                if (!ApplicationHelpersLocal.HandleException(e))
                {
                    throw;
                }
            }
        }

        private static void CreateVersionOneAndAfterTables()
        {
            // All table creations must be idempotent!
            StoredDeviceRepository.Instance.CreateTable();
            LastAppStateRepository.Instance.CreateTable();
            StoredTaskSettingRepository.Instance.CreateTable();
            SubjectRepository.Instance.CreateTable();
            TaskResultRepository.Instance.CreateTable();
            BaseTaskDetailRepository.Instance.CreateTable();
            AutomaticTaskDetailRepository.Instance.CreateTable();
            SimpleTaskDetailRepository.Instance.CreateTable();
            AdaptiveTaskDetailRepository.Instance.CreateTable();
            SelfControlTaskDetailRepository.Instance.CreateTable();
        }
    }
}
