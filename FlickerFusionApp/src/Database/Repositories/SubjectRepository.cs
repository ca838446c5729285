using System.Collections.ObjectModel;

using FlickerFusionApp.Database.Models;

using LorsaLio.Data;

using SQLite;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing containing database access to the Subject
    /// table.
    /// </summary>
    public class SubjectRepository : DataRepositoryBase<Subject>
    {
        /// <summary>
        /// The singleton instance for the SubjectRepository.
        /// </summary>
        private static SubjectRepository instance;

        /// <summary>
        /// Gets the singleton instance for the SubjectRepository.
        /// </summary>
        public static SubjectRepository Instance => instance ?? (instance = new SubjectRepository());

        /// <summary>
        /// Gets all the Subjects and sends them back as an ObservableCollection.
        /// </summary>
        /// <returns>ObservableCollection of all subjects.</returns>
        public ObservableCollection<Subject> GetObservableCollection()
        {
            // This is a fresh collection on each call, sorted by last name, then first name, then
            // identifier. Changes to it are not written back to the database.
            return new ObservableCollection<Subject>(Instance.GetAll().OrderBy(item => item.LastName).ThenBy(item => item.FirstName).ThenBy(item => item.Identifier));
        }

        /// <summary>
        /// Removes a list of subjects from the database, and any child
        /// TaskResults that they might have. Should be called from within a database
        /// transaction.
        /// </summary>
        /// <param name="dbConnection">The database connection to use.</param>
        /// <param name="subjects">The subjects to remove.</param>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<Subject> subjects)
        {
            // Each subject's TaskResults, and their details, are removed before the subject row
            // itself.
            try
            {
                // For each one, check for children
                foreach (Subject subject in subjects)
                {
                    TableQuery<TaskResult> trChildren = dbConnection.Table<TaskResult>()
                        .Where(tr => tr.SubjectId == subject.Id);
                    if (trChildren.Any())
                    {
                        // TaskResultRepository clears each result's detail rows according to that
                        // result's own task type.
                        TaskResultRepository.Instance.RemoveCascade(dbConnection, trChildren);
                    }

                    // Delete the item.
                    dbConnection.Delete(subject);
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

                // Otherwise, if the handler accepts the exception, the remaining subjects are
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
        /// Removes the subject with the specified id and any children it has
        /// in a single transaction.
        /// </summary>
        /// <param name="id">The id.</param>
        public void RemoveById(int id)
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    // The whole cascade runs in one transaction under DatabaseLock. An exception
                    // reaching the lambda rolls it back. An id with no subject deletes nothing.
                    DbConnection.RunInTransaction(() =>
                    {
                        TableQuery<Subject> subjects = DbConnection.Table<Subject>()
                            .Where(subject => subject.Id == id);
                        RemoveCascade(DbConnection, subjects);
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
