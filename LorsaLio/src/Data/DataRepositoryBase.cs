/*
 * Generic base for table repositories over the shared SQLite connection, plus Luhn check-digit
 * helpers for derived classes. Each data call takes DataHelpers.DatabaseLock and reads the current
 * connection, so a repository can be built only after ConnectionAsync has run. Failures go to
 * ApplicationHelpers.HandleException, after which the methods return a fallback: null for reads,
 * -1 for Save, and nothing for the rest. Rows are inserted or updated depending on whether their
 * Id is positive.
 */
namespace LorsaLio.Data
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using SQLite;

  public abstract class DataRepositoryBase<T> where T : class, IDataModel, new()
  {
    public virtual void CreateTable()
    {
      try
      {
        lock (DataHelpers.DatabaseLock)
        {
          // The table is looked up by the model's class name, so creation is skipped only when the
          // existing table carries that name.
          if (DataHelpers.TableExists(DbConnection, typeof(T).Name))
          {
            return;
          }

          DbConnection.CreateTable<T>();
        }
      }
      catch (Exception ex)
      {
        if (!ApplicationHelpers.HandleException(ex))
        {
          throw;
        }
      }
    }

    /// <summary>
    /// The shared connection must exist at construction; each use then reads the current one, so
    /// repositories follow a ClearConnection (as after a restored backup).
    /// </summary>
    protected DataRepositoryBase()
    {
      _ = DataHelpers.Connection;
    }

    protected SQLiteConnection DbConnection => DataHelpers.Connection;

    public IEnumerable<T> GetAll()
    {
      try
      {
        lock (DataHelpers.DatabaseLock)
        {
          // ToList runs the query inside the lock. Returning the lazy table query would run it
          // after the lock is released.
          return DbConnection.Table<T>().ToList();
        }
      }
      catch (Exception ex)
      {
        if (!ApplicationHelpers.HandleException(ex))
        {
          throw;
        }
      }

      return null;
    }

    public T GetById(int id)
    {
      try
      {
        lock (DataHelpers.DatabaseLock)
        {
          // A missing row or any other failure goes to the catch and leads to the null below.
          return DbConnection.Get<T>(id);
        }
      }
      catch (Exception ex)
      {
        if (!ApplicationHelpers.HandleException(ex))
        {
          throw;
        }
      }

      return null;
    }

    public void SaveBunch(IEnumerable<T> items)
    {
      try
      {
        lock (DataHelpers.DatabaseLock)
        {
          // The transaction makes the batch all-or-nothing: if one item fails, earlier writes in
          // the batch are rolled back. Items with Id 0 or less are inserted and the rest are
          // updated.
          DbConnection.RunInTransaction(() =>
          {
            foreach (T item in items)
            {
              if (item.Id > 0)
              {
                DbConnection.Update(item);
              }
              else
              {
                DbConnection.Insert(item);
              }
            }
          });
        }
      }
      catch (Exception ex)
      {
        if (!ApplicationHelpers.HandleException(ex))
        {
          throw;
        }
      }
    }

    public int Save(T item)
    {
      try
      {
        if (item == null)
        {
          throw new ArgumentNullException("item");
        }

        lock (DataHelpers.DatabaseLock)
        {
          if (item.Id <= 0)
          {
            DbConnection.Insert(item);
            // Id is read after Insert, so a key that Insert assigns to an auto-incremented model
            // is what gets returned.
            return item.Id;
          }
          else
          {
            DbConnection.Update(item);
            return item.Id;
          }
        }
      }
      catch (Exception ex)
      {
        if (!ApplicationHelpers.HandleException(ex))
        {
          throw;
        }
      }

      return -1;
    }

    public void RemoveById(int id)
    {
      try
      {
        lock (DataHelpers.DatabaseLock)
        {
          DbConnection.Delete<T>(id);
        }
      }
      catch (Exception ex)
      {
        if (!ApplicationHelpers.HandleException(ex))
        {
          throw;
        }
      }
    }

    protected long AddCheckSum(long inputValue)
    {      
      // Appends the check digit as a new last digit, for example 7992739871 becomes 79927398713.
      return (10 * inputValue) + CalculateCheckSum(inputValue);
    }

    protected long? RemoveCheckSum(long inputValue)
    {
      // Splits off the last digit and recomputes it from the rest. For example, 79927398713
      // returns 7992739871, while 79927398714 returns null.
      long checkSum = (inputValue % 10);
      long result = (inputValue / 10);

      if (CalculateCheckSum(result) != checkSum)
      {
        return null;
      }
      return result;
    }

    /// <summary>
    /// Luhn check digit. Digits are read right to left, and those at even indexes are doubled, with
    /// 9 subtracted when the result exceeds 9, because the check digit will later occupy the
    /// rightmost place.
    /// </summary>
    protected int CalculateCheckSum(long inputValue)
    {

      var digits = inputValue.ToString().ToCharArray().Reverse().ToList();
      int sum = 0;

      for (int index = 0; index < digits.Count; index++)
      {
        int next = digits[index] - '0';
        if (index % 2 == 0)
        {
          int doubled = next * 2;
          if (doubled > 9)
          {
            doubled -= 9;
          }

          sum += doubled;
          
        }
        else
        {
          sum += next;
        }
      }

      // (sum * 9) % 10 is the digit that brings the sum up to a multiple of 10. For 7992739871 the
      // sum is 67, and 603 % 10 gives 3.
      return ((sum * 9) % 10);
    }
  }
}
