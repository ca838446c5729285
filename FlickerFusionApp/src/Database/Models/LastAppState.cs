/*
 * Saves the last task type run, possibly null, in a SQLite row with a caller-set Id.
 */
using LorsaLio.Data;

namespace FlickerFusionApp.Database.Models
{
    public class LastAppState : IDataModel
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        public string? TaskTypeRun { get; set; }

        public int Modified { get; set; }
    }
}
