using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;

using LorsaLio.Data;

using SQLite;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing containing database access to the TaskResult
    /// table.
    /// </summary>
    public class TaskResultRepository : DataRepositoryBase<TaskResult>
    {
        /// <summary>
        /// The singleton instance for the TaskResultRepository.
        /// </summary>
        private static TaskResultRepository instance;

        /// <summary>
        /// Gets the singleton instance for the TaskResultRepository.
        /// </summary>
        public static TaskResultRepository Instance => instance ?? (instance = new TaskResultRepository());

        /// <summary>
        /// Gets all the task results for the specified subject.
        /// </summary>
        /// <param name="subjectId">The subject identifier.</param>
        /// <returns>All the task results for the specified subject.</returns>
        public IEnumerable<TaskResult> GetAllForSubject(int subjectId)
        {
            // Newest CompletionTime comes first. Filtering happens in memory after every task
            // result is loaded.
            return Instance.GetAll().Where(t => t.SubjectId == subjectId).OrderByDescending(item => item.CompletionTime);
        }

        /// <summary>
        /// Removes a list of TaskResults from the database, and any child
        /// BaseTaskDetails they might have. Should be called from within a database
        /// transaction.
        /// </summary>
        /// <param name="dbConnection">The database connection to use.</param>
        /// <param name="taskResults">The TaskResults to remove.</param>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<TaskResult> taskResults)
        {
            // Details go before their TaskResult row, so none is left pointing at a deleted
            // result.
            try
            {
                // For each one, check for BTD as a child, too
                foreach (TaskResult taskResult in taskResults)
                {
                    // Get the Task Type
                    TaskTypes taskType = TaskTypesEnumHelper.GetTaskTypeForDatabaseString(taskResult.TaskType);

                    // Remove all children
                    TableQuery<BaseTaskDetail> btdChildren = dbConnection.Table<BaseTaskDetail>()
                        .Where(btd => btd.TaskResultId == taskResult.Id);
                    if (btdChildren.Any())
                    {
                        // The task type string on the result decides which detail table gets
                        // cleared. All of this result's base details are handled with that one
                        // type.
                        BaseTaskDetailRepository.Instance.RemoveCascade(dbConnection, btdChildren, taskType);
                    }

                    // Delete the item.
                    dbConnection.Delete(taskResult);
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

                // Otherwise, if the handler accepts the exception, the remaining results are
                // skipped, and the caller sees no error.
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
        /// Removes the task result with the specified id and all children it has,
        /// all in a single transaction.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RemoveById(int id)
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    // One transaction under DatabaseLock covers the result and every detail row.
                    // An exception reaching the lambda rolls all of it back. An unknown id deletes
                    // nothing.
                    DbConnection.RunInTransaction(() =>
                    {
                        TableQuery<TaskResult> taskResults = DbConnection.Table<TaskResult>()
                            .Where(taskResult => taskResult.Id == id);
                        RemoveCascade(DbConnection, taskResults);
                    });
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
    }
}
