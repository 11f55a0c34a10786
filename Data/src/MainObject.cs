/*
 * Base class for the data objects. It runs parameterised SQL through SqlHelper against
 * ConnectionString, which must be set before the first call. Failures are caught and logged to the
 * shared log, then turned into null for reads and -1 for writes. The exception is the SqlCommand
 * overload of ExecuteNonQuery, which lets exceptions through. Static helpers build parameters,
 * including the list expanded into an IN (...) clause. decryptEmployees decodes date columns of
 * employee rows in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using log4net;
using Microsoft.ApplicationBlocks.Data;

namespace Data
{
    public class MainObject
    {
        protected static readonly ILog Log = Shared.Log;

        private Commands _aux;

        public string ConnectionString { get; set; }

        /// <summary>
        /// Created on first use with the connection string current at that moment. A later change
        /// to ConnectionString does not reach the instance already created.
        /// </summary>
        protected Commands aux => _aux ??= new Commands { ConnectionString = ConnectionString };

        // A parameter of new SQL; a null value goes as DBNull, since SqlClient sends no value for null.
        protected static SqlParameter Parameter(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        // "@name0, @name1, ..." for a comma-separated list of ids, each quoted with ' or not, added to the parameters; NULL (no match) for an empty list.
        protected static string InParameters(string name, string listIds, List<SqlParameter> parameters)
        {
            // Example: "'a', b,''" yields @name0 = a and @name1 = b. The last item is only quotes,
            // so after stripping them it is empty and skipped. Because names are numbered by
            // names.Count, skipped items leave no gaps.
            List<string> names = new List<string>();
            foreach (string item in (listIds ?? string.Empty).Split(','))
            {
                string id = item.Trim();
                if (id.Length >= 2 && id[0] == '\'' && id[id.Length - 1] == '\'')
                    id = id.Substring(1, id.Length - 2);
                if (id.Length == 0)
                    continue;
                names.Add("@" + name + names.Count);
                parameters.Add(Parameter(names[names.Count - 1], id));
            }
            // An IN (NULL) clause matches no row, so an empty or null list selects nothing instead
            // of producing invalid SQL.
            return names.Count == 0 ? "NULL" : string.Join(", ", names);
        }

        protected DataSet GetFromDB(string query, params SqlParameter[] parameters)
        {
            try
            {
                return SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, query, parameters);
            }
            catch (Exception ex)
            {
                // The query text is logged with the exception, and the caller only sees null.
                Log.Error("Error GetFromDB: " + query, ex);
                return null;
            }
        }

        protected DataTable GetFromDBDataTable(string query, params SqlParameter[] parameters)
        {
            DataSet ds = GetFromDB(query, parameters);
            // Null both on a failed query and when no result set came back.
            return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        protected int ExecuteScalar(string query, params SqlParameter[] parameters)
        {
            return ExecuteScalar(query, true, true, parameters);
        }

        // The first value of the result as an int (0 when there is none), or -1 on error.
        protected int ExecuteScalar(string query, bool logQuery, bool logError, params SqlParameter[] parameters)
        {
            try
            {
                object result = SqlHelper.ExecuteScalar(ConnectionString, CommandType.Text, query, parameters);
                // A query with no rows gives 0, the same as a zero result. Convert.ToInt32 failing
                // falls into the catch and also gives -1.
                return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                if (logQuery)
                {
                    Log.Info(query);
                }
                if (logError)
                {
                    Log.Error("Error ExecuteScalar", ex);
                }
                return -1;
            }
        }

        protected int ExecuteNonQuery(SqlCommand command)
        {
            // Only the command's text, type and parameters are used; it runs on ConnectionString.
            // There is no try/catch here, so errors reach the caller.
            return SqlHelper.ExecuteNonQuery(ConnectionString, command.CommandType, command.CommandText, command.Parameters.Cast<SqlParameter>().ToArray());
        }

        // The number of rows written, or -1 on error.
        protected int ExecuteNonQuery(string query, params SqlParameter[] parameters)
        {
            try
            {
                return SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, query, parameters);
            }
            catch (Exception ex)
            {
                // The query is logged at Info level before the error, so the failing statement can
                // be found in the log.
                Log.Info(query);
                Log.Error("Error ExecuteNonQuery", ex);
                return -1;
            }
        }

        protected DataTable decryptEmployees(DataTable dt)
        {
            // Only the three date columns are decoded, and only when they are typed as string.
            // DBNull values are left as they are.
            foreach (string column in new[] { "dateBirth", "joinDate", "publicFunctionJoinDate" })
            {
                if (dt.Columns.Contains(column) && dt.Columns[column].DataType == typeof(string))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row[column] != DBNull.Value)
                        {
                            row[column] = CryptorEngine.Decrypt(row[column].ToString());
                        }
                    }
                }
            }
            // Marks the decoded values as unchanged, so a later DataAdapter update does not treat
            // them as edits.
            dt.AcceptChanges();
            return dt;
        }
    }
}
