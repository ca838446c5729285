/*
 * Abstracts a SQLite database: async access to the main or an external connection, copies for
 * emailing, backup restore, connection clearing and deletion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace LorsaLio.Data;

public interface ISQLite
{
    string DatabaseFullPath { get; }

    public Task<SQLiteConnection> GetConnection();

    public Task<SQLiteConnection> GetExternalConnectionIfPresent();

    Task<List<string>> CopyForEmailing(string tabletAndDateString);

	Task RestoreBackupDatabase(List<string> backupFileFullPath);

    void ClearConnection();

    int DeleteExternalDatabaseCopies();

	void DeleteDatabase();
}
