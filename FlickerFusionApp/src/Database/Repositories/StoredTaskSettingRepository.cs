using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SelfControlTask;
using FlickerFusionApp.Tasks.SimpleTask;

using LorsaLio.Data;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing contining database access to the StoredTaskSetting
    /// table.
    /// </summary>
    public class StoredTaskSettingRepository : DataRepositoryBase<StoredTaskSetting>
    {
        /// <summary>
        /// The database row for simple flicker.
        /// </summary>
        private const int SimpleFlickerRowId = 1;

        /// <summary>
        /// The database row for simple fusion.
        /// </summary>
        private const int SimpleFusionRowId = 2;

        /// <summary>
        /// The database row for automatic.
        /// </summary>
        private const int AutomaticRowId = 3;

        /// <summary>
        /// The database row for adaptive.
        /// </summary>
        private const int AdaptiveRowId = 4;

        /// <summary>
        /// The database row for self control.
        /// </summary>
        private const int SelfControlRowId = 5;

        /// <summary>
        /// The singleton instance for the StoredTaskSettingRepository.
        /// </summary>
        private static StoredTaskSettingRepository instance;

        /// <summary>
        /// Gets the singleton instance for the StoredTaskSettingRepository.
        /// </summary>
        public static StoredTaskSettingRepository Instance => instance ?? (instance = new StoredTaskSettingRepository());

        /// <summary>
        /// Updates the stored version of the Task Settings in the database.
        /// </summary>
        /// <param name="taskSettings">The task settings to store.</param>
        public void UpdateStoredTaskSettings(TaskSettingsBase taskSettings)
        {
            // Fetching the row first also creates it with defaults on first use, so the settings
            // are written into the fixed row for this task type.
            StoredTaskSetting storedSetting = RetrieveSettingsRowForType(taskSettings.TaskType);
            taskSettings.PopulateStoredTaskSetting(storedSetting);
            Save(storedSetting);
        }

        /// <summary>
        /// Retrieves the saved version of Task Settings from the database.
        /// </summary>
        /// <param name="taskType">The TaskType settings to retrieve.</param>
        /// <returns>StoredTaskSetting.</returns>
        public StoredTaskSetting RetrieveSettingsRowForType(TaskTypes taskType)
        {
            // Row ids 1 to 5 are fixed per task type. Changing them would make existing databases
            // load another type's settings or fresh defaults.
            int? rowId = RowIdForTaskType(taskType);

            // Warn against a bad task type
            if (rowId == null)
            {
                return null;
            }

            // Find and Insert stay under one lock, so two callers cannot both miss the row and
            // insert the same Id twice.
            lock(DataHelpers.DatabaseLock)
            {
                // Find returns null when no row has this Id.
                StoredTaskSetting item = DataHelpers.Connection.Find<StoredTaskSetting>(rowId.Value);

                // Create it if we can't find it. This should only get called when first running each task type.
                if (item == null)
                {
                    // Create an initial row; Insert needs these properties set to this, but
                    // the others will be updated below.
                    StoredTaskSetting newTaskSetting = new StoredTaskSetting()
                    {
                        Id = rowId.Value,
                        TaskType = TaskTypesEnumHelper.GetDatabaseStringForTaskType(taskType),
                    };

                    // Set the defaults for the task
                    switch (taskType)
                    {
                        // Every type that got a row id has a case here, so a new row always starts
                        // with that type's defaults before it is inserted.
                        case TaskTypes.SimpleFlicker:
                            SimpleTaskSettings.CreateFlickerDefaultValues(newTaskSetting);
                            break;

                        case TaskTypes.SimpleFusion:
                            SimpleTaskSettings.CreateFusionDefaultValues(newTaskSetting);
                            break;

                        case TaskTypes.Automatic:
                            AutomaticTaskSettings.CreateDefaultValues(newTaskSetting);
                            break;

                        case TaskTypes.Adaptive:
                            AdaptiveTaskSettings.CreateDefaultValues(newTaskSetting);
                            break;

                        case TaskTypes.SelfControl:
                            SelfControlTaskSettings.CreateDefaultValues(newTaskSetting);
                            break;
                    }

                    // Insert the item into the database
                    DataHelpers.Connection.Insert(newTaskSetting);
                    // The inserted object is returned, so callers get the defaults without a
                    // second read.
                    item = newTaskSetting;
                }

                return item;
            }
        }

        /// <summary>
        /// Gets the row id for the task type.
        /// </summary>
        /// <param name="taskType">The TaskTypes value.</param>
        /// <returns>The row id.</returns>
        private static int? RowIdForTaskType(TaskTypes taskType)
        {
            // Any other TaskTypes value maps to null, and RetrieveSettingsRowForType then returns
            // null without touching the database.
            switch (taskType)
            {
                case TaskTypes.SimpleFlicker:
                    return SimpleFlickerRowId;
                case TaskTypes.SimpleFusion:
                    return SimpleFusionRowId;
                case TaskTypes.Automatic:
                    return AutomaticRowId;
                case TaskTypes.Adaptive:
                    return AdaptiveRowId;
                case TaskTypes.SelfControl:
                    return SelfControlRowId;
                default:
                    return null;
            }
        }
    }
}
