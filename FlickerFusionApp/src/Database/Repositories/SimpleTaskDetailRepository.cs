using FlickerFusionApp.Database.Models;

using LorsaLio.Data;

using SQLite;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing containing database access to the SimpleTaskDetail
    /// table.
    /// </summary>
    public class SimpleTaskDetailRepository : DataRepositoryBase<SimpleTaskDetail>
    {
        /// <summary>
        /// The singleton instance for the SimpleTaskDetailRepository.
        /// </summary>
        private static SimpleTaskDetailRepository instance;

        /// <summary>
        /// Gets the singleton instance for the SimpleTaskDetailRepository.
        /// </summary>
        public static SimpleTaskDetailRepository Instance => instance ?? (instance = new SimpleTaskDetailRepository());

        /// <summary>
        /// Gets the SimpleTaskDetail associated with the given BaseTaskDetailId,
        /// or null if one was not found.
        /// </summary>
        /// <param name="baseDetailId">The Id of the BaseTaskDetail table to search for.</param>
        /// <returns>The SimpleTaskDetail associated with the id or null.</returns>
        public SimpleTaskDetail GetForBaseDetail(int baseDetailId)
        {
            // Loads every SimpleTaskDetail row, flicker and fusion alike, and filters in memory.
            // The first match wins when several share the id.
            return Instance.GetAll()
                .FirstOrDefault(d => d.BaseTaskDetailId == baseDetailId);
        }

        /// <summary>
        /// Removes a list of SimpleTaskDetails from the database. Should be called
        /// from within a database transaction.
        /// </summary>
        /// <param name="dbConnection">The database connection to use.</param>
        /// <param name="simpleTaskDetails">The SimpleTaskDetails to remove.</param>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<SimpleTaskDetail> simpleTaskDetails)
        {
            // Simple details have no child tables, so each row is deleted directly. An empty
            // sequence deletes nothing.
            try
            {
                // For each one, we don't need to check for children
                foreach (SimpleTaskDetail st in simpleTaskDetails)
                {
                    // Delete the item
                    dbConnection.Delete(st);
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
                // row.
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
