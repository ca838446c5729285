using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;

using LorsaLio.Data;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing the database access to the LastAppState table.
    /// </summary>
    public class LastAppStateRepository : DataRepositoryBase<LastAppState>
    {
        /// <summary>
        /// This is the only table row used for the LastAppState table.
        /// </summary>
        private const int AppStateRowId = 1;

        /// <summary>
        /// The singleton instance for the LastAppStateRepository.
        /// </summary>
        private static LastAppStateRepository instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="LastAppStateRepository"/> class.
        /// </summary>
        public LastAppStateRepository()
        {
            // On a first run the table does not exist yet, so TaskTypeRun keeps the enum default
            // until CreateTable seeds the row. If the table exists, row 1 must exist too, or
            // SetGlobalVariables gets null.
            if (DataHelpers.TableExists(DataHelpers.Connection, nameof(LastAppState)) == true)
            {
                SetGlobalVariables(RetrieveLastAppState());
            }
        }

        /// <summary>
        /// Gets the singleton instance for the LastAppStateRepository.
        /// </summary>
        public static LastAppStateRepository Instance => instance ?? (instance = new LastAppStateRepository());

        /// <summary>
        /// Gets the task type last run.
        /// </summary>
        public TaskTypes TaskTypeRun { get; private set; }

        /// <summary>
        /// Overrides creating the database table to make sure
        /// that it holds a single row, created with the automatic
        /// task type as the last task run.
        /// </summary>
        public override void CreateTable()
        {
            base.CreateTable();

            lock (DataHelpers.DatabaseLock)
            {
                // Seeds row 1 with Automatic only into an empty table. An existing row keeps its
                // value, and the cached TaskTypeRun stays the one the constructor loaded.
                if (!DataHelpers.Connection.Table<LastAppState>().Any())
                {
                    LastAppState newAppState = new()
                    {
                        Id = AppStateRowId,
                        TaskTypeRun = TaskTypesEnumHelper.GetDatabaseStringForTaskType(TaskTypes.Automatic),
                        Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
                    };

                    DataHelpers.Connection.Insert(newAppState);
                    // Keeps the cached property in step with the row just inserted.
                    SetGlobalVariables(newAppState);
                }
            }
        }
 
        /// <summary>
        /// Updates the task type that was last run in the database.
        /// </summary>
        /// <param name="newTaskTypeRun">The new task type that was last run.</param>
        public void UpdateTaskTypeRun(TaskTypes newTaskTypeRun)
        {
            LastAppState lastAppState = RetrieveLastAppState();
            lastAppState.TaskTypeRun = TaskTypesEnumHelper.GetDatabaseStringForTaskType(newTaskTypeRun);
            SaveAndUpdateGlobalVariables(lastAppState);
        }
        private void SaveAndUpdateGlobalVariables(LastAppState lastAppState)
        {
            // Save runs first, then the cache is updated: if Save throws, TaskTypeRun keeps the
            // previous value.
            Save(lastAppState);
            SetGlobalVariables(lastAppState);
        }

        private LastAppState RetrieveLastAppState()
        {
            lock (DataHelpers.DatabaseLock)
            {
                return GetById(AppStateRowId);
            }
        }

        /// <summary>
        /// Sets the global variables based on the database models.
        /// </summary>
        /// <param name="lastAppState">The LastAppState.</param>
        private void SetGlobalVariables(LastAppState lastAppState)
        {
            // The row stores the database string for the task type; it is converted back to the
            // enum here.
            TaskTypeRun = TaskTypesEnumHelper.GetTaskTypeForDatabaseString(lastAppState.TaskTypeRun);
        }
    }
}
