/*
 * Reads the settings and the reference tables, each method running one fixed query through
 * GetFromDB and returning its DataSet as it comes. Holidays, reasons and departments leave out
 * rows whose deletedAt is set, while parameters and audit types return every row.
 */
using System.Data;

namespace Data
{
    // The settings and the reference tables the logic keeps in memory.
    public class Settings : MainObject
    {
        public DataSet GetParameters()
        {
            return GetFromDB("SELECT name, value FROM Parameters");
        }

        public DataSet GetAllHolidays()
        {
            return GetFromDB("SELECT idHolidays, name, day, month, year, fixed, halfDay, holidayCity FROM Holidays WHERE deletedAt IS NULL");
        }

        public DataSet GetAllReasons()
        {
            // Reasons and departments come back sorted by name.
            return GetFromDB("SELECT * FROM Reasons WHERE deletedAt IS NULL ORDER BY name");
        }

        public DataSet GetAllSystemAuditType()
        {
            return GetFromDB("SELECT idSystemAuditType, name, resources FROM SystemAuditType");
        }

        public DataSet GetAllDepartments()
        {
            return GetFromDB("SELECT idDepartment, name FROM Department WHERE deletedAt IS NULL ORDER BY name");
        }
    }
}
