/*
 * Holds a version number in a SQLite row whose Id the caller sets.
 */
using LorsaLio.Data;

namespace FlickerFusionApp.Database.Models
{
    public class DatabaseVersion : IDataModel
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        public int Version { get; set; }

        public int Modified { get; set; }
    }
}
