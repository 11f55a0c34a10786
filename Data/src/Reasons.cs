/*
 * Reads absence reasons by id or by code, and the links between reasons and contingents looked up
 * from either side; rows with deletedAt set are never returned. Each method returns the DataTable
 * from GetFromDBDataTable, with one SqlParameter built directly.
 */
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The absence reasons and the contingents (quotas) each reason draws on.
    public class Reasons : MainObject
    {
        public DataTable getReasonsById(string idReasons)
        {
            return GetFromDBDataTable("SELECT * FROM Reasons WHERE deletedAt IS NULL AND idReasons = @id", new SqlParameter("@id", idReasons));
        }

        public DataTable getReasonsByCode(string code)
        {
            return GetFromDBDataTable("SELECT * FROM Reasons WHERE deletedAt IS NULL AND code = @code", new SqlParameter("@code", code));
        }

        public DataTable getReasonsContingent(string idReasons)
        {
            // Returns only the link columns; the contingent's own data is not joined.
            return GetFromDBDataTable("SELECT idReasonsContingent, idReasons, idContingent FROM ReasonsContingent WHERE deletedAt IS NULL AND idReasons = @id",
                new SqlParameter("@id", idReasons));
        }

        public DataTable getReasonsContingentByContigent(string idContingent)
        {
            return GetFromDBDataTable("SELECT idReasonsContingent, idReasons, idContingent FROM ReasonsContingent WHERE deletedAt IS NULL AND idContingent = @id",
                new SqlParameter("@id", idContingent));
        }
    }
}
