/*
 * Finds and deletes adaptive task detail records through one lazily created shared repository.
 * Deletion runs on the caller's SQLite connection, and any error outside a transaction goes to the
 * application's exception handler.
 */
using FlickerFusionApp.Database.Models;
using LorsaLio;
using LorsaLio.Data;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FlickerFusionApp.Database.Repositories
{
    public class AdaptiveTaskDetailRepository : DataRepositoryBase<AdaptiveTaskDetail>
    {
        private static AdaptiveTaskDetailRepository instance;

        /// <summary>
        /// Built on first read and reused afterwards.
        /// </summary>
        public static AdaptiveTaskDetailRepository Instance { get => instance ?? (instance = new AdaptiveTaskDetailRepository()); }

        public AdaptiveTaskDetail GetForBaseDetail(int baseDetailId)
        {
            // Filters GetAll's results in memory and yields null when no detail has that base id.
            return Instance.GetAll().FirstOrDefault(d => d.BaseTaskDetailId == baseDetailId);
        }
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<AdaptiveTaskDetail> adaptiveTaskDetails)
        {
            try
            {
                foreach (var detail in adaptiveTaskDetails)
                {
                    // Deletes run one at a time, so an exception stops the loop. Earlier deletes
                    // stay done unless an enclosing transaction rolls them back.
                    dbConnection.Delete(detail);
                }
            }
            catch (Exception exc)
            {
                // Inside a transaction the error goes on, so the transaction rolls back and its
                // caller handles it.
                if (dbConnection.IsInTransaction)
                {
                    throw;
                }

                // The exception is swallowed when the handler returns true.
                if (!ApplicationHelpersLocal.HandleException(exc, true))
                {
                    throw;
                }
            }
        }
    }
}
