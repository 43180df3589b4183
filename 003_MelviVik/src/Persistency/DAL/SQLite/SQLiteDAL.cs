/*
 * Wraps one SQLiteConnection to a database file named at construction and runs raw SQL text
 * against it. Each execute method opens the connection on demand when it is null or closed, so
 * callers need not call OpenDataBase first. The connection then stays open until the caller passes
 * PreserveConnection as false or calls CloseDataBase. Every SQLite or other error is rethrown as a
 * plain Exception carrying only the original message. HasColumn lets a caller test a returned
 * record for a field name before reading that field.
 */
using System;
using System.Data.SQLite;
using System.Data;
using System.Data.Common;

namespace Persistency.DAL.SQLite
{
    /// <summary>
    /// This class is used to connect to a SQLite database and execute commands and queries
    /// </summary>
    public class SQLiteDAL
    {
        /// <summary>
        /// Shared by every method. It is null until the first OpenDataBase call, which creates it
        /// anew each time; the execute methods test it to decide whether to open.
        /// </summary>
        SQLiteConnection        m_sqlite_conn;
        /// <summary>
        /// File path placed in the Data Source part of the connection string.
        /// </summary>
        private String         m_database;

        public SQLiteDAL(String database)
        {
            m_database = database;
        }

        public SQLiteDAL()
        {

        }

        public void OpenDataBase()
        {
            // New=True and Compress=True are passed to the System.Data.SQLite provider together
            // with the path. The execute methods call this only when the field is null or the
            // connection is Closed, so the object it replaces is not open at that point.
            m_sqlite_conn = new SQLiteConnection(string.Format("Data Source={0};Version=3;New=True;Compress=True;", m_database));
            try
            {
                m_sqlite_conn.Open();

            }
            catch (SQLiteException ex)
            {
                // Both handlers rewrap to a base Exception holding only the message, so callers of
                // this class catch Exception rather than SQLiteException.
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public void CloseDataBase()
        {
            try
            {
                // Closing is skipped when no connection was ever created or it is not Open, so
                // calling this twice or before any query does nothing.
                if ((m_sqlite_conn != null) &&
                    (m_sqlite_conn.State == ConnectionState.Open))
                {
                    m_sqlite_conn.Close();

                }
            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Runs a statement and leaves the connection open for the next call, as ExecuteNonQuery
        /// does only with PreserveConnection true.
        /// </summary>
        public void ExecuteNonQueryQueue(String qry)
        {
            try
            {
                // Lazy open: a null field or a Closed state triggers OpenDataBase. Any other
                // state, such as Open, reuses the current connection.
                if (m_sqlite_conn == null)
                {
                    OpenDataBase();
                }
                else if (m_sqlite_conn.State == ConnectionState.Closed)
                {
                    OpenDataBase();
                }
            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }

            try
            {
                DbCommand newCommand = m_sqlite_conn.CreateCommand();
                newCommand.CommandText = qry;
                newCommand.ExecuteNonQuery();

            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Runs a statement without reading results. PreserveConnection true keeps the connection
        /// for later calls; false closes it afterwards, even if the statement failed.
        /// </summary>
        public void ExecuteNonQuery(string qry, bool PreserveConnection)
        {
            try
            {
                if (m_sqlite_conn == null)
                {
                    OpenDataBase();
                }
                else if (m_sqlite_conn.State == ConnectionState.Closed)
                {
                    OpenDataBase();
                }
            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }

            try
            {
                using (DbCommand newCommand = m_sqlite_conn.CreateCommand())
                {
                    newCommand.CommandText = qry;
                    newCommand.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // This runs in finally, so with PreserveConnection false the connection is closed
                // both on success and when the statement throws, before the rewrapped error leaves
                // the method.
                if (!PreserveConnection)
                {
                    if ((m_sqlite_conn != null) &&
                        (m_sqlite_conn.State == ConnectionState.Open))
                    {
                        m_sqlite_conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but it also returns the rowid SQLite gave the last inserted
        /// row on this connection.
        /// </summary>
        public void ExecuteNonQuery(string qry, bool PreserveConnection, ref int latest_id)
        {
            // Reset first so the caller sees 0 if opening or the statement throws.
            latest_id = 0;

            try
            {
                if (m_sqlite_conn == null)
                {
                    OpenDataBase();
                }
                else if (m_sqlite_conn.State == ConnectionState.Closed)
                {
                    OpenDataBase();
                }
            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }

            try
            {
                using (SQLiteCommand newCommand = m_sqlite_conn.CreateCommand())
                {
                    newCommand.CommandText = qry;
                    newCommand.ExecuteNonQuery();
                    // The same command, and so the same connection, is reused because
                    // last_insert_rowid() reports the last insert on that connection. It also has
                    // to run before the finally block may close the connection.
                    newCommand.CommandText = "SELECT last_insert_rowid();";

                    var reader = newCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // The rowid is a 64-bit value, and Convert.ToInt32 throws
                        // OverflowException above int.MaxValue; the catch below rewraps that
                        // error. Example: a row inserted with rowid 42 sets latest_id to 42.
                        latest_id = Convert.ToInt32(reader[0]);
                    }

                    reader.Close();
                }

            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (!PreserveConnection)
                {
                    if ((m_sqlite_conn != null) &&
                        (m_sqlite_conn.State == ConnectionState.Open))
                    {
                        m_sqlite_conn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a live reader and does not close the connection. The caller should finish
        /// reading before calling CloseDataBase or an ExecuteNonQuery with PreserveConnection
        /// false.
        /// </summary>
        public SQLiteDataReader ExecuteReader(string qry)
        {
            try
            {
                if (m_sqlite_conn == null)
                {
                    OpenDataBase();
                }
                else if (m_sqlite_conn.State == ConnectionState.Closed)
                {
                    OpenDataBase();
                }
            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }

            try
            {
                SQLiteCommand newCommand = m_sqlite_conn.CreateCommand();
                newCommand.CommandText = qry;
                return newCommand.ExecuteReader();
            }
            catch (SQLiteException ex)
            {
                throw new Exception(ex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

    }
    /// <summary>
    /// Extension helpers for records read through this layer.
    /// </summary>
    internal static class SQLiteDALHelper
    {
        /// <summary>
        /// True when any field of the record has the given name, compared case-insensitively under
        /// the invariant culture; a record with no fields yields false. Example: with columns Id
        /// and Name, "name" returns true.
        /// </summary>
        public static bool HasColumn(this IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
