/*
 * Converts TaskTypes values to and from their database strings, which are the enum member names,
 * and to display labels. A stored string can be turned straight into a label by chaining the two
 * lookups.
 */
using System.Collections.Generic;
using System.Linq;

namespace FlickerFusionApp.Devices
{
    public class TaskTypesEnumHelper
    {
        #region Private Static Members

        private static readonly Dictionary<TaskTypes, string> TaskDictionary = new Dictionary<TaskTypes, string>
        {
            { TaskTypes.SimpleFlicker, nameof(TaskTypes.SimpleFlicker) },
            { TaskTypes.SimpleFusion, nameof(TaskTypes.SimpleFusion) },
            { TaskTypes.Automatic, nameof(TaskTypes.Automatic) },
            { TaskTypes.Adaptive, nameof(TaskTypes.Adaptive) },
            { TaskTypes.SelfControl, nameof(TaskTypes.SelfControl) },
            { TaskTypes.NotSelected, nameof(TaskTypes.NotSelected) }
        };

        #endregion

        #region Public Methods

        public static string GetDatabaseStringForTaskType(TaskTypes taskType)
        {
            // Throws KeyNotFoundException for any value missing from the dictionary.
            return TaskDictionary[taskType];
        }

        public static TaskTypes GetTaskTypeForDatabaseString(string taskTypeString)
        {
            // An unmatched or null string yields default(TaskTypes), the member whose underlying
            // value is zero.
            return TaskDictionary.FirstOrDefault(x => x.Value == taskTypeString).Key;
        }

        public static string GetHumanReadableStringForDatabaseString(string databaseString)
        {
            // Example: "SimpleFlicker" maps to TaskTypes.SimpleFlicker and then to "Simple
            // Flicker"; an unknown string gets the label of default(TaskTypes).
            return GetHumanReadableStringForTaskType(GetTaskTypeForDatabaseString(databaseString));
        }

        public static string GetHumanReadableStringForTaskType(TaskTypes taskType)
        {
            switch (taskType)
            {
                case TaskTypes.SimpleFlicker:
                    return "Simple Flicker";
                case TaskTypes.SimpleFusion:
                    return "Simple Fusion";
                case TaskTypes.Automatic:
                    return "Automatic";
                case TaskTypes.Adaptive:
                    return "Adaptive";
                case TaskTypes.SelfControl:
                    return "Self Control";
                default:
                    // NotSelected and any unmapped value show as "Not Selected".
                    return "Not Selected";
            }
        }

        #endregion
    }
}
