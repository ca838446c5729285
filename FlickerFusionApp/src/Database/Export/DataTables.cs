/*
 * Loads whole-table copies of seven SQLite tables (subjects, task results and five kinds of task
 * detail rows) into lists when an instance is constructed, for the XML export to walk. The
 * constructor takes DataHelpers.DatabaseLock and then runs every read inside one transaction on
 * the shared connection. The lists are filled only there and are not filtered.
 */
using System.Collections.Generic;
using FlickerFusionApp.Database.Models;
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Database.Export
{
public class DataTables
{
    public List<Subject> Subjects { get; private set; }
    public List<TaskResult> TaskResults { get; private set; }
    public List<BaseTaskDetail> BaseTaskDetails { get; private set; }
    public List<AdaptiveTaskDetail> AdaptiveTaskDetails { get; private set; }
    public List<AutomaticTaskDetail> AutomaticTaskDetails { get; private set; }
    public List<SelfControlTaskDetail> SelfControlTaskDetails { get; private set; }
    public List<SimpleTaskDetail> SimpleTaskDetails { get; private set; }

    public DataTables()
    {
        SQLiteConnection connection = DataHelpers.Connection;
        lock (DataHelpers.DatabaseLock)
        {
            // Grouping the seven queries in one transaction makes them read the database together,
            // so a task result and its detail rows come from the same pass.
            connection.RunInTransaction(() =>
            {
                Subjects = connection.Table<Subject>().ToList();
                TaskResults = connection.Table<TaskResult>().ToList();
                BaseTaskDetails = connection.Table<BaseTaskDetail>().ToList();
                AdaptiveTaskDetails = connection.Table<AdaptiveTaskDetail>().ToList();
                AutomaticTaskDetails = connection.Table<AutomaticTaskDetail>().ToList();
                SelfControlTaskDetails = connection.Table<SelfControlTaskDetail>().ToList();
                SimpleTaskDetails = connection.Table<SimpleTaskDetail>().ToList();
            });
        }
    }
}
}
