/*
 * Answers two questions about a local SQLite device database through one SQLiteDAL that opens its
 * connection only when the first query runs. Each query method reads through a data reader and
 * disposes it. It then closes the shared connection in a finally block, so every call leaves the
 * connection closed whether it succeeds or throws, and the next call reopens it.
 */
using System;
using System.Data.SQLite;

namespace DraroLia
{
    public class DraroLia : IDisposable
    {
        private string m_dbFullPath;
        private SQLite.SQLiteDAL m_SQLiteDAL;

        public string dbFullPath { get { return m_dbFullPath; } }

        /// <summary>
        /// Blocks construction without a path; the only usable constructor takes the database file
        /// path.
        /// </summary>
        private DraroLia()
        {
            throw new NotImplementedException(
                "Please pass the full path to the (local) device database.");
        }
        public DraroLia(string _dbFullPath)
        {
            // Only stores the path; no connection is opened until a query runs.
            m_dbFullPath = _dbFullPath;
            m_SQLiteDAL = new SQLite.SQLiteDAL(_dbFullPath);
        }

        public int GetGarraliaDatabaseVersion()
        {
            int latestGarraliaSQLiteVersion = 0;
            try
            {
                string sqlString = "select P.pc_sqlite_version from tbl_pc_information P";
                using (SQLiteDataReader rdr = m_SQLiteDAL.ExecuteReader(sqlString))
                {
                    // Each row overwrites the value, so the last row returned wins; an empty table
                    // leaves the result at 0.
                    while (rdr.Read())
                    {
                        latestGarraliaSQLiteVersion = Convert.ToInt32(rdr["pc_sqlite_version"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                m_SQLiteDAL.CloseDataBase();
            }
            return latestGarraliaSQLiteVersion;
        }
        public bool ContainsMeasurements()
        {
            bool found = false;
            try
            {
                // get names of all sessions
                string sqlString = "select M.name from sqlite_master M where M.name like 'tbl_tran_measur_%'";
                // In LIKE each underscore also matches any single character, so the pattern is
                // looser than the literal table-name prefix.
                using (SQLiteDataReader rdrSessions = m_SQLiteDAL.ExecuteReader(sqlString))
                {
                    // Stops at the first table whose row count is above zero; the inner reader
                    // runs on the same connection while this outer reader is still open.
                    while (!found && rdrSessions.Read())
                    {
                        // check each session for any data
                        string sessionSqlString = string.Format("select count(1) x from {0}",
                            rdrSessions["name"]);
                        using (SQLiteDataReader rdrSessionRowCount = m_SQLiteDAL.ExecuteReader(sessionSqlString))
                        {
                            while (rdrSessionRowCount.Read())
                            {
                                if (Convert.ToInt32(rdrSessionRowCount["x"]) > 0)
                                    found = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                m_SQLiteDAL.CloseDataBase();
            }
            return found;
        }

        #region IDisposable Members
        /// <summary>
        /// Only closes the connection; calling it more than once does nothing further because
        /// CloseDataBase checks the state first.
        /// </summary>
        public void Dispose()
        {
            if (m_SQLiteDAL != null)
                m_SQLiteDAL.CloseDataBase();
        }
        #endregion
    }
}
