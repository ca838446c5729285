using FlickerFusionApp.Database.Models;

using LorsaLio.Data;

using SQLite;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing containing database access to the SelfControlTaskDetail
    /// table.
    /// </summary>
    public class SelfControlTaskDetailRepository : DataRepositoryBase<SelfControlTaskDetail>
    {
        /// <summary>
        /// The singleton instance for the SelfControlTaskDetailRepository.
        /// </summary>
        private static SelfControlTaskDetailRepository instance;

        /// <summary>
        /// Gets the singleton instance for the SelfControlTaskDetailRepository.
        /// </summary>
        public static SelfControlTaskDetailRepository Instance => instance ?? (instance = new SelfControlTaskDetailRepository());

        /// <summary>
        /// Gets the SelfControlTaskDetail associated with the given BaseTaskDetailId,
        /// or null if one was not found.
        /// </summary>
        /// <param name="baseDetailId">The Id of the BaseTaskDetail table to search for.</param>
        /// <returns>The SelfControlTaskDetail associated with the id or null.</returns>
        public SelfControlTaskDetail GetForBaseDetail(int baseDetailId)
        {
            // Loads every SelfControlTaskDetail row and filters in memory. When several rows share
            // the base detail id, the first one returned wins.
            return Instance.GetAll()
                .FirstOrDefault(d => d.BaseTaskDetailId == baseDetailId);
        }

        /// <summary>
        /// Removes a list of SelfControlTaskDetails from the database. Should be called
        /// from within a database transaction.
        /// </summary>
        /// <param name="dbConnection">The database connection to use.</param>
        /// <param name="selfControlTaskDetails">The SelfControlTaskDetails to remove.</param>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<SelfControlTaskDetail> selfControlTaskDetails)
        {
            // Self control details have no child tables, so each row is deleted directly. An empty
            // sequence deletes nothing.
            try
            {
                // For each one, we don't need to check for children
                foreach (SelfControlTaskDetail sct in selfControlTaskDetails)
                {
                    // Delete the item
                    dbConnection.Delete(sct);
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
