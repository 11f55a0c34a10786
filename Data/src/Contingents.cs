/*
 * Contingents are linked to employees through EmployeesContingent, and each link has value rows
 * that hold the balance and the amount used for one period. Reads join to Contingent to bring in
 * whether the quota counts days or hours. Value rows are created with a new GUID id and are then
 * updated in place, with used and balance written separately. Deletion is soft, by setting
 * deletedAt, and every read skips such rows. Writes return 0, or the new id, on success, and -1 or
 * "-1" when the database call reports failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The contingents (quotas of days or hours) of the employees and their values per period: balance and used.
    public class Contingents : MainObject
    {
        /// <summary>
        /// The text ends with a space after the WHERE clause, so callers append "AND ..." directly;
        /// value rows are kept only when they are not soft-deleted.
        /// </summary>
        private const string SelectValues = "SELECT ecv.idEmployeesContingentValues, ecv.idEmployeesContingent, ecv.idEmployees, ecv.idContingent, c.daysOrHours, ecv.startDate, "
            + "ecv.endDate, ecv.balanceDays, ecv.balanceHours, ecv.usedDays, ecv.usedHours "
            + "FROM EmployeesContingentValues ecv INNER JOIN Contingent c ON c.idContingent = ecv.idContingent WHERE ecv.deletedAt IS NULL ";

        public DataTable getEmployeeContingent(string idEmployee)
        {
            // Both the link and the contingent itself must not be soft-deleted, and the earliest
            // link comes first.
            return GetFromDBDataTable("SELECT ec.idEmployeesContingent, ec.idEmployees, ec.idContingent, ec.startDate, ec.endDate, c.calcValues, c.fixedValue, c.period, c.daysOrHours "
                + "FROM EmployeesContingent ec INNER JOIN Contingent c ON c.idContingent = ec.idContingent "
                + "WHERE ec.deletedAt IS NULL AND c.deletedAt IS NULL AND ec.idEmployees = @id ORDER BY ec.startDate", new SqlParameter("@id", idEmployee));
        }

        // The values whose period holds the date.
        public DataTable getEmployeeContingentValuesByDate(string idEmployee, DateTime date)
        {
            // BETWEEN includes both ends, so a date equal to startDate or endDate matches that
            // period.
            return GetFromDBDataTable(SelectValues + "AND ecv.idEmployees = @id AND @date BETWEEN ecv.startDate AND ecv.endDate ORDER BY ecv.startDate",
                new SqlParameter("@id", idEmployee), new SqlParameter("@date", date));
        }

        public DataTable getEmployeeContingentValuesByIdEmployeesContingent(string idEmployeesContingent)
        {
            return GetFromDBDataTable(SelectValues + "AND ecv.idEmployeesContingent = @id ORDER BY ecv.startDate", new SqlParameter("@id", idEmployeesContingent));
        }

        // arg9: every caller passes 0 and nothing shows what it stands for; it is not stored.
        public string addEmployeeContingentValues(string idEmployeesContingent, string idEmployee, string idContingent, DateTime startDate, DateTime endDate, int balanceDays,
            double balanceHours, double usedDays, double usedHours, int arg9)
        {
            // The id is made in code and returned, so the caller can update this row later without
            // reading it back.
            string id = Guid.NewGuid().ToString();
            // updatedAt is set on insert, and used starts at whatever the caller passes instead of
            // a fixed zero.
            int result = ExecuteNonQuery("INSERT INTO EmployeesContingentValues (idEmployeesContingentValues, idEmployeesContingent, idEmployees, idContingent, startDate, endDate, "
                + "balanceDays, balanceHours, usedDays, usedHours, updatedAt) VALUES (@id, @idEmployeesContingent, @idEmployee, @idContingent, @start, @end, @balanceDays, @balanceHours, "
                + "@usedDays, @usedHours, @now)",
                new SqlParameter("@id", id), new SqlParameter("@idEmployeesContingent", idEmployeesContingent), new SqlParameter("@idEmployee", idEmployee),
                new SqlParameter("@idContingent", idContingent), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate), new SqlParameter("@balanceDays", balanceDays),
                new SqlParameter("@balanceHours", balanceHours), new SqlParameter("@usedDays", usedDays), new SqlParameter("@usedHours", usedHours), new SqlParameter("@now", DateTime.Now));
            return result < 0 ? "-1" : id;
        }

        // The used amount goes to usedDays when the contingent counts days (daysOrHours 1), else to usedHours.
        public int updateEmployeeContingentValues(string idEmployeesContingentValues, double used)
        {
            // The daysOrHours of the row's contingent decides which column is written below; the
            // join has no deletedAt filter, so the row is looked up even if it is soft-deleted.
            int daysOrHours = ExecuteScalar("SELECT c.daysOrHours FROM EmployeesContingentValues ecv INNER JOIN Contingent c ON c.idContingent = ecv.idContingent "
                + "WHERE ecv.idEmployeesContingentValues = @id", new SqlParameter("@id", idEmployeesContingentValues));
            // A negative value from ExecuteScalar is treated as failure, and nothing is written.
            if (daysOrHours < 0)
            {
                return -1;
            }
            // The column name comes from one of two literals, never from input. With daysOrHours 1
            // and used 2, usedDays becomes 2; with daysOrHours 0 and used 1.5, usedHours becomes
            // 1.5. The value replaces the stored one instead of adding to it.
            int result = ExecuteNonQuery("UPDATE EmployeesContingentValues SET " + (daysOrHours == 1 ? "usedDays" : "usedHours") + " = @used, updatedAt = @now "
                + "WHERE deletedAt IS NULL AND idEmployeesContingentValues = @id",
                new SqlParameter("@id", idEmployeesContingentValues), new SqlParameter("@used", used), new SqlParameter("@now", DateTime.Now));
            // 0 even when no row matched, for example when the row was soft-deleted in the
            // meantime.
            return result < 0 ? -1 : 0;
        }

        // Like addEmployeeContingentValues, the balance is kept in whole days and in hours.
        public int updateEmployeeContingentValuesBalance(string idEmployeesContingentValues, double balance)
        {
            // The int cast truncates toward zero: a balance of 2.75 stores balanceDays 2 and
            // balanceHours 2.75, and -1.5 stores -1 and -1.5.
            int result = ExecuteNonQuery("UPDATE EmployeesContingentValues SET balanceDays = @balanceDays, balanceHours = @balanceHours, updatedAt = @now "
                + "WHERE deletedAt IS NULL AND idEmployeesContingentValues = @id",
                new SqlParameter("@id", idEmployeesContingentValues), new SqlParameter("@balanceDays", (int)balance), new SqlParameter("@balanceHours", balance),
                new SqlParameter("@now", DateTime.Now));
            // Any non-negative result becomes 0.
            return result < 0 ? -1 : 0;
        }

        public int deleteEmployeeContingentValues(string idEmployeesContingentValues)
        {
            // Soft delete: the row stays, and every read here filters it out by deletedAt. A row
            // that is already deleted keeps its first deletedAt.
            int result = ExecuteNonQuery("UPDATE EmployeesContingentValues SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployeesContingentValues = @id",
                new SqlParameter("@id", idEmployeesContingentValues), new SqlParameter("@now", DateTime.Now));
            // A second call on the same id still returns 0.
            return result < 0 ? -1 : 0;
        }
    }
}
