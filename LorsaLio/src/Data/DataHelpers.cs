/*
 * Holds the app's shared SQLite connection and converts between .NET values and the integer forms
 * stored in the database. The main connection is opened by awaiting ConnectionAsync, which caches
 * it. Connection returns that cache and throws until it exists. ClearConnection and DeleteDatabase
 * drop the cache, so the next ConnectionAsync fetches a fresh connection from the ISQLite service.
 * DatabaseLock is the object that repositories lock around their calls on the connection.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using Microsoft.Maui.Controls;

namespace LorsaLio.Data
{
	public class DataHelpers
	{
    static SQLiteConnection connection;

    public static readonly object DatabaseLock = new object();

    static SQLiteConnection externalConnection;

    public static SQLiteConnection ExternalConnectionIfPresent
    {
      get
      {
        if (externalConnection == null)
        {
          // .Result blocks the calling thread until the service's task finishes. A null result is
          // not cached, so the service is asked again on each read.
          externalConnection = Microsoft.Maui.Controls.DependencyService.Get<ISQLite>().GetExternalConnectionIfPresent().Result;
        }
        return externalConnection;
      }
    }

    public static bool TableExists(SQLiteConnection conn, string tableName)
    {
      if (conn == null)
      {
        throw new ArgumentNullException("conn");
      }
      if (string.IsNullOrEmpty(tableName))
      {
        throw new ArgumentNullException("tableName");
      }

      string sql = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=?";
      // Counts sqlite_master rows of type table with exactly this name, so an index or view with
      // the same name gives false.
      return conn.ExecuteScalar<Int32>(sql, tableName) == 1;
    }

    public static SQLiteConnection Connection 
		{
			get
			{
				if (connection != null)
				{
					return connection;
				}
				throw new Exception("Connection must be created using ConnectionAsync.");
			}
		}

    public static async Task<SQLiteConnection> ConnectionAsync()
    {
      if (connection != null)
      {
        return connection;
      }

      connection = await Microsoft.Maui.Controls.DependencyService.Get<ISQLite>().GetConnection();

      return connection;
    }

    public static void ClearConnection()
		{
			connection = null;
      Microsoft.Maui.Controls.DependencyService.Get<ISQLite>().ClearConnection();
		}

    public static void DeleteDatabase()
    {
      connection = null;
      var service = Microsoft.Maui.Controls.DependencyService.Get<ISQLite>();
      service?.DeleteDatabase();
    }

    static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static DateTime? ConvertFromUnixTimestamp(int? timestamp)
    {
      if (timestamp == null) return null;

      return ConvertFromUnixTimestamp(timestamp.Value);
    }

    /// <summary>
    /// Adds the seconds to the UTC epoch and converts to device local time. For example, 86400
    /// gives midnight UTC one day after the epoch, shown in the device's zone.
    /// </summary>
    public static DateTime ConvertFromUnixTimestamp(int timestamp)
    {
      return Epoch.AddSeconds(timestamp).ToLocalTime();
    }

    public static int? ConvertToUnixTimestamp(DateTime? date)
    {
      if (date == null) return null;
      else return ConvertToUnixTimestamp(date.Value);
    }

    public static int ConvertToUnixTimestamp(DateTime date)
    {
      // Converts to UTC first so local times round-trip. Convert.ToInt32 rounds fractional seconds
      // to the nearest whole second and throws OverflowException once the second count exceeds
      // Int32.MaxValue.
      return Convert.ToInt32((date.ToUniversalTime() - Epoch).TotalSeconds);
    }

    public static int? NullableIntForNullableBool(bool? value)
    {
      if (value.HasValue)
      {
        return IntForBool(value.Value);
      }
      else
      {
        return null;
      }

    }

    public static bool? NullableBoolForNullableInt(int? value)
    {
      if (value.HasValue)
      {
        return BoolForInt(value.Value);
      }
      else
      {
        return null;
      }
    }

    public static int IntForBool(bool value)
    {
      if (value)
      {
        return 1;
      }
      else
      {
        return 0;
      }
    }

    public static bool BoolForInt(int value)
    {
      // Only 1 maps to true; 0, 2 and -1 all give false.
      if (value == 1)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
  }
}
