/*
 * Gives each test its own database: a new file under the temp folder, named with a fresh GUID,
 * built by running schema.sql from the test output folder. Exec, Query and Scalar send values as
 * @p0, @p1, and so on, in the order given. Insert turns alternating column names and values into
 * one parameterised INSERT.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Microsoft.ApplicationBlocks.Data;

namespace TimeTrack.Tests
{
    // A fresh database made from the schema, with helpers to seed rows and read them back.
    public sealed class TestDb
    {
        public string ConnectionString { get; }

        public TestDb()
        {
            // A GUID in "N" form keeps each instance's file name distinct from every other one.
            ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "timetrack-test-" + Guid.NewGuid().ToString("N") + ".db");
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
        }

        // Runs SQL whose values are @p0, @p1... in the order given.
        public void Exec(string sql, params object[] values)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, sql, Parameters(values));
        }

        public DataTable Query(string sql, params object[] values)
        {
            // Only the first result table is returned.
            return SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, sql, Parameters(values)).Tables[0];
        }

        public object Scalar(string sql, params object[] values)
        {
            // This throws if the query returns no rows.
            return Query(sql, values).Rows[0][0];
        }

        // Inserts one row: Insert("Department", "idDepartment", "D1", "name", "Sales").
        public void Insert(string table, params object[] columnsAndValues)
        {
            // Pairs are counted with integer division, so an odd trailing name is dropped. For
            // example, 5 items give 2 columns.
            var columns = Enumerable.Range(0, columnsAndValues.Length / 2).Select(i => columnsAndValues[2 * i].ToString()).ToArray();
            var values = Enumerable.Range(0, columnsAndValues.Length / 2).Select(i => columnsAndValues[2 * i + 1]).ToArray();
            // Table and column names are joined into the SQL text, and only the values go in as
            // parameters.
            Exec("INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", values);
        }

        private static SqlParameter[] Parameters(object[] values)
        {
            // A null value is sent as DBNull.Value so the column is stored as a database null.
            return values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray();
        }
    }
}
