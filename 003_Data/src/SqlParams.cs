using System;
using System.Data.SqlClient;

namespace Data
{
    // SqlClient sends no value for a parameter whose Value is null: such values go as DBNull.
    internal static class SqlParams
    {
        internal static SqlParameter Value(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }
    }
}
