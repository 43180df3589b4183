/*
 * Builds two small SQLite files in the public folder. One has version 7 and empty measurement
 * tables; the other has version 9 and one row in the second measurement table. The test checks
 * that DraroLia reads each version and reports stored measurements only for the second file.
 */
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace MelviVik.Tests
{
    public class DraroLiaTests
    {
        /// <summary>
        /// Deletes any old file first, so each run starts from an empty database. With
        /// withMeasurement, the single 1.5 row goes into tbl_tran_measur_2 only, so a measurement
        /// is found only if more than the first table is looked at.
        /// </summary>
        private static string MakeDatabase(string name, int version, bool withMeasurement)
        {
            string file = Path.Combine(TestEnv.PublicFolder, name);
            File.Delete(file);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                string sql = "create table tbl_pc_information (pc_sqlite_version integer);" +
                    "insert into tbl_pc_information values (" + version + ");" +
                    "create table tbl_tran_measur_1 (value real);" +
                    "create table tbl_tran_measur_2 (value real);" +
                    (withMeasurement ? "insert into tbl_tran_measur_2 values (1.5);" : "");
                new SQLiteCommand(sql, connection).ExecuteNonQuery();
            }
            return file;
        }

        [Fact]
        public void ReadsTheDatabaseVersionAndWhetherMeasurementsAreStored()
        {
            using (DraroLia.DraroLia empty = new DraroLia.DraroLia(MakeDatabase("empty.db", 7, false)))
            {
                Assert.Equal(7, empty.GetGarraliaDatabaseVersion());
                Assert.False(empty.ContainsMeasurements());
            }
            using (DraroLia.DraroLia used = new DraroLia.DraroLia(MakeDatabase("used.db", 9, true)))
            {
                Assert.Equal(9, used.GetGarraliaDatabaseVersion());
                Assert.True(used.ContainsMeasurements());
            }
        }
    }
}
