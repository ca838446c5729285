using FlickerFusionApp.Database.Models;

using LorsaLio.Data;

using SQLite;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing containing database access to the AutomaticTaskDetail
    /// table.
    /// </summary>
    public class AutomaticTaskDetailRepository : DataRepositoryBase<AutomaticTaskDetail>
    {
        /// <summary>
        /// The singleton instance for the AutomaticTaskDetailRepository.
        /// </summary>
        private static AutomaticTaskDetailRepository instance;

        /// <summary>
        /// Gets the singleton instance for the AutomaticTaskDetailRepository.
        /// </summary>
        public static AutomaticTaskDetailRepository Instance => instance ?? (instance = new AutomaticTaskDetailRepository());

        /// <summary>
        /// Gets the AutomaticTaskDetail associated with the given BaseTaskDetailId, or null if
        /// one was not found.
        /// </summary>
        /// <param name="baseDetailId">The Id of the BaseTaskDetail table to search for.</param>
        /// <returns>The AutomaticTaskDetail associated with the id or null.</returns>
        public AutomaticTaskDetail GetForBaseDetail(int baseDetailId)
        {
            // Loads every AutomaticTaskDetail row and filters in memory. When several rows share
            // the base detail id, the first one returned wins.
            return Instance.GetAll()
                .FirstOrDefault(d => d.BaseTaskDetailId == baseDetailId);
        }

        /// <summary>
        /// Removes a list of AutomaticTaskDetails from the database. Should be called
        /// from within a database transaction.
        /// </summary>
        /// <param name="dbConnection">The database connection to use.</param>
        /// <param name="automaticTaskDetails">The AutomaticTaskDetails to remove.</param>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<AutomaticTaskDetail> automaticTaskDetails)
        {
            // Automatic details have no child tables, so each row is deleted directly. An empty
            // sequence deletes nothing.
            try
            {
                // For each one, we don't need to check for children
                foreach (AutomaticTaskDetail at in automaticTaskDetails)
                {
                    // Delete the item
                    dbConnection.Delete(at);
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

                // Otherwise, when the handler accepts the exception, deleting stops at the failing
                // row and the method returns normally.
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
