/*
 * Reads constructions that are not soft-deleted, filtered by their active flag, name or id, and
 * closes one by clearing its active flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    public partial class Constructions : MainObject
    {
        public DataSet GetAllConstructions(bool active)
        {
            return GetFromDB("SELECT * FROM Constructions WHERE deletedAt IS NULL AND active = @active ORDER BY name", new SqlParameter("@active", active));
        }

        public DataSet GetConstructionsName(string name, bool active)
        {
            // The name must match exactly and the active flag must agree, so a closed construction
            // is not found when active is true.
            return GetFromDB("SELECT * FROM Constructions WHERE deletedAt IS NULL AND active = @active AND name = @name ORDER BY name",
                new SqlParameter("@active", active), Parameter("@name", name));
        }

        public DataSet GetConstructionsByID(string id)
        {
            return GetFromDB("SELECT * FROM Constructions WHERE deletedAt IS NULL AND idConstructions = @id", Parameter("@id", id));
        }

        public int closeConstruction(string idConstruction)
        {
            // Returns the raw ExecuteNonQuery result, so callers see its value directly rather
            // than a 0 or -1 code.
            return ExecuteNonQuery("UPDATE Constructions SET active = @active, updatedAt = @now WHERE idConstructions = @id AND deletedAt IS NULL",
                new SqlParameter("@active", false), new SqlParameter("@now", DateTime.Now), Parameter("@id", idConstruction));
        }
    }
}
