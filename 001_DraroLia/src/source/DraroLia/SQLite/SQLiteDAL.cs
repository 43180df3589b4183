/*
 * Wraps a single SQLiteConnection for a database file path and opens it on demand. Every execute
 * method first reopens the connection when it is null or closed, then runs the SQL text as given.
 * The non-query calls can close the connection afterwards, while the reader and queue methods
 * leave it open for the caller to close. Provider and other errors are rethrown as plain Exception
 * objects that carry only the original message.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace DraroLia.SQLite
{
    public class SQLiteDAL
    {
        /// <summary>
        /// Replaced by a new connection object each time OpenDataBase runs; null until the first
        /// query.
        /// </summary>
        private SQLiteConnection m_sqlite_conn;
        private string m_database;

        public SQLiteDAL(string database)
        {
            m_database = database;
        }

        public void OpenDataBase()
        {
            // Builds a new connection on each call; the execute methods call this only when the
            // field is null or closed, so they never replace an open connection.
            m_sqlite_conn = new SQLiteConnection(string.Format("Data Source={0};Version=3;New=True;Compress=True;", m_database));
            try
            {
                m_sqlite_conn.Open();
            }
            catch (SQLiteException sqlex)
            {
                // Callers see only the message text; the SQLiteException type and its error code
                // are not kept.
                throw new Exception(sqlex.Message);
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
                // Checks the state so that closing an unopened or already closed connection does
                // nothing.
                if (m_sqlite_conn != null && m_sqlite_conn.State == ConnectionState.Open)
                {
                    m_sqlite_conn.Close();
                }
            }
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Unlike ExecuteNonQuery, this never closes the connection, so a series of statements can
        /// share one open connection until CloseDataBase is called.
        /// </summary>
        public void ExecuteNonQueryQueue(string qry)
        {
            try
            {
                if (m_sqlite_conn == null || m_sqlite_conn.State == ConnectionState.Closed)
                    OpenDataBase();
            }
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            try
            {
                SQLiteCommand cmd = m_sqlite_conn.CreateCommand();
                cmd.CommandText = qry;
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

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
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            try
            {
                SQLiteCommand cmd = m_sqlite_conn.CreateCommand();
                cmd.CommandText = qry;
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // With PreserveConnection false, the connection is closed even when the statement
                // failed, because this runs in finally.
                if (!PreserveConnection && m_sqlite_conn != null && m_sqlite_conn.State == ConnectionState.Open)
                {
                    m_sqlite_conn.Close();
                }
            }

        }

        public void ExecuteNonQuery(string qry, bool PreserveConnection, ref int latest_id)
        {
            // Reset first, so a failure before the id is read leaves 0 in the caller's variable.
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
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            try
            {
                SQLiteCommand cmd = m_sqlite_conn.CreateCommand();
                cmd.CommandText = qry;
                cmd.ExecuteNonQuery();
                // last_insert_rowid is tracked per connection, so it reports the latest insert
                // made on this connection. If qry inserted nothing, that may be an earlier
                // statement's row, and a newly opened connection gives 0.
                cmd.CommandText = "SELECT last_insert_rowid();";
                SQLiteDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // Convert.ToInt32 throws for a rowid above int.MaxValue, and that error is
                    // rethrown as a plain Exception.
                    latest_id = Convert.ToInt32(rdr[0]);
                }
                rdr.Close();

            }
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (!PreserveConnection && m_sqlite_conn != null && m_sqlite_conn.State == ConnectionState.Open)
                {
                    m_sqlite_conn.Close();
                }
            }

        }

        /// <summary>
        /// The reader is returned with the connection still open; callers must dispose the reader
        /// before calling CloseDataBase, as DraroLia does in its finally blocks.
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
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            try
            {
                SQLiteCommand cmd = m_sqlite_conn.CreateCommand();
                cmd.CommandText = qry;
                return cmd.ExecuteReader();
            }
            catch (SQLiteException sqlex)
            {
                throw new Exception(sqlex.Message);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }

    public static class SQLiteDALHelper
    {
        /// <summary>
        /// Extension method that scans the field names in order using an invariant,
        /// case-insensitive match; a record with no fields yields false.
        /// </summary>
        public static bool HasColumn(this IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals
                    (columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
