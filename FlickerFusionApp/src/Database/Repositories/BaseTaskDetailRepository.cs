using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;

using LorsaLio.Data;

using SQLite;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing containing database access to the BaseTaskDetail
    /// table.
    /// </summary>
    public class BaseTaskDetailRepository : DataRepositoryBase<BaseTaskDetail>
    {
        /// <summary>
        /// The singleton instance for the BaseTaskDetailRepository.
        /// </summary>
        private static BaseTaskDetailRepository instance;

        /// <summary>
        /// Gets the singleton instance for the BaseTaskDetailRepository.
        /// </summary>
        public static BaseTaskDetailRepository Instance => instance ?? (instance = new BaseTaskDetailRepository());

        /// <summary>
        /// Gets the BaseTaskDetail associated with the given TaskResultId,
        /// or null if one was not found.
        /// </summary>
        /// <param name="taskId">The Id of the TaskResult table to search for.</param>
        /// <returns>The BaseTaskDetail associated with the id or null.</returns>
        public BaseTaskDetail GetForTask(int taskId)
        {
            // Loads every BaseTaskDetail row and filters in memory. If a task result has several,
            // only the first one returned comes back.
            return Instance.GetAll()
                .FirstOrDefault(bt => bt.TaskResultId == taskId);
        }

        /// <summary>
        /// Removes a list of BaseTaskDetails from the database, this also
        /// removes any children that the BaseTaskDetails might have, based on the
        /// task type. Should be called from within a database transaction.
        /// </summary>
        /// <param name="dbConnection">The database connection to use.</param>
        /// <param name="baseTaskDetails">The BaseTaskDetails to remove.</param>
        /// <param name="taskType">The task type of the BaseTaskDetails.</param>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<BaseTaskDetail> baseTaskDetails, TaskTypes taskType)
        {
            // Children are deleted before their BaseTaskDetail row, so no detail row is left
            // pointing at a removed base detail. Every item is handled with the one taskType given
            // by the caller.
            try
            {
                // For each one, remove children based on the type of the task.
                foreach (BaseTaskDetail baseTaskDetail in baseTaskDetails)
                {
                    // Delete based on the value of the database TaskType
                    switch (taskType)
                    {
                        // Flicker and fusion both keep their details in the SimpleTaskDetail
                        // table. A task type with no case here deletes only the base row.
                        case TaskTypes.SimpleFlicker:
                        case TaskTypes.SimpleFusion:
                            {
                                TableQuery<SimpleTaskDetail> stdChildren = dbConnection.Table<SimpleTaskDetail>()
                                    .Where(std => std.BaseTaskDetailId == baseTaskDetail.Id);
                                // The query is deferred: Any() runs it once, and the child
                                // repository runs it again while deleting.
                                if (stdChildren.Any())
                                {
                                    SimpleTaskDetailRepository.Instance.RemoveCascade(dbConnection, stdChildren);
                                }

                                break;
                            }
                        // Only the table that matches taskType is searched. Rows in another type's
                        // detail table are not touched.
                        case TaskTypes.Automatic:
                            {
                                TableQuery<AutomaticTaskDetail> atdChildren = dbConnection.Table<AutomaticTaskDetail>()
                                    .Where(atd => atd.BaseTaskDetailId == baseTaskDetail.Id);
                                if (atdChildren.Any())
                                {
                                    AutomaticTaskDetailRepository.Instance.RemoveCascade(dbConnection, atdChildren);
                                }

                                break;
                            }
                        case TaskTypes.Adaptive:
                            {
                                TableQuery<AdaptiveTaskDetail> atdChildren = dbConnection.Table<AdaptiveTaskDetail>()
                                    .Where(atd => atd.BaseTaskDetailId == baseTaskDetail.Id);
                                if (atdChildren.Any())
                                {
                                    AdaptiveTaskDetailRepository.Instance.RemoveCascade(dbConnection, atdChildren);
                                }

                                break;
                            }
                        case TaskTypes.SelfControl:
                        {
                            TableQuery<SelfControlTaskDetail> sctdChildren = dbConnection.Table<SelfControlTaskDetail>()
                                .Where(sctd => sctd.BaseTaskDetailId == baseTaskDetail.Id);
                            if (sctdChildren.Any())
                            {
                                SelfControlTaskDetailRepository.Instance.RemoveCascade(dbConnection, sctdChildren);
                            }

                            break;
                        }
                    }

                    // Delete the item
                    dbConnection.Delete(baseTaskDetail);
                }
            }
            catch (Exception e)
            {
                // Inside a transaction the error goes on, so the transaction rolls back and its
                // caller handles it.
                if (dbConnection.IsInTransaction)
                {
                    throw;
                }

                // Otherwise, if the handler accepts the exception, the remaining base details and
                // their children are skipped, and the caller sees no error.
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
    }
}
