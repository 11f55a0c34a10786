/*
 * Reads and writes the employees' vacation days and yearly balances. The day queries share
 * SelectVacations, which joins each Vacations row to its EmployeeVacations link and leaves out
 * soft-deleted rows on both sides. GetEmployeeVacationFromDate and GetEmployeeAllVacationsYear
 * only build a date range and call getEmployeeVacationsByPeriod. The VacationsResume methods add
 * and change the yearly balance row, and GetAllVacationsConfiguration returns the service-year
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The vacation days of the employees (one Vacations row per day, linked by EmployeeVacations), their yearly balance and its rules.
    public partial class Vacations : MainObject
    {
        /// <summary>
        /// The text ends inside the WHERE clause with a space, so every caller appends conditions
        /// that begin with AND.
        /// </summary>
        private const string SelectVacations = "SELECT v.idVacations, ev.idEmployees, v.startDate, v.endDate, v.numberDays "
            + "FROM Vacations v INNER JOIN EmployeeVacations ev ON ev.idVacations = v.idVacations WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL ";

        public DataTable GetAllEmployeesVacations(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            // @start and @end go in first, then the list is handed to InParameters and only turned
            // into an array afterwards, so whatever InParameters adds to it is sent with the
            // query.
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@start", startDate), new SqlParameter("@end", endDate) };
            // A vacation matches by its startDate alone, both ends of the range included, and rows
            // are grouped by employee and then sorted by day.
            return GetFromDBDataTable(SelectVacations + "AND ev.idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND v.startDate BETWEEN @start AND @end "
                + "ORDER BY ev.idEmployees, v.startDate", parameters.ToArray());
        }

        public DataTable getEmployeeVacationsByPeriod(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return GetFromDBDataTable(SelectVacations + "AND ev.idEmployees = @id AND v.startDate BETWEEN @start AND @end ORDER BY v.startDate",
                new SqlParameter("@id", idEmployee), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        public DataTable GetEmployeeVacationFromDate(string idEmployee, DateTime date)
        {
            // For 10:30 on a day, the range is that day from 00:00:00 to 23:59:59, so the time
            // part of date does not matter.
            return getEmployeeVacationsByPeriod(idEmployee, date.Date, date.Date.AddDays(1).AddSeconds(-1));
        }

        public DataTable GetEmployeeAllVacationsYear(string idEmployee, int year)
        {
            // The whole calendar year, from 1 January 00:00:00 to 31 December 23:59:59.
            return getEmployeeVacationsByPeriod(idEmployee, new DateTime(year, 1, 1), new DateTime(year, 12, 31, 23, 59, 59));
        }

        // The employees (first column) on vacation on the date.
        public DataTable GetEmployeesOnVacationsFromDate(DateTime date, string idUser)
        {
            // The join to Employees also leaves out employees whose own row is deleted. The day
            // bounds are the same 00:00:00 to 23:59:59 used by GetEmployeeVacationFromDate.
            return GetFromDBDataTable("SELECT ev.idEmployees FROM Vacations v INNER JOIN EmployeeVacations ev ON ev.idVacations = v.idVacations "
                + "INNER JOIN Employees e ON e.idEmployees = ev.idEmployees WHERE v.deletedAt IS NULL AND ev.deletedAt IS NULL AND e.deletedAt IS NULL "
                + "AND v.startDate BETWEEN @start AND @end ORDER BY ev.idEmployees",
                new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1).AddSeconds(-1)));
        }

        public DataTable GetEmployeeYearVacationsResume(string idEmployee, int year)
        {
            return GetFromDBDataTable("SELECT idVacationsResume, idEmployee, year, total, used, older, olderApproved, manualyClassified, code, notes "
                + "FROM VacationsResume WHERE deletedAt IS NULL AND idEmployee = @id AND year = @year", new SqlParameter("@id", idEmployee), new SqlParameter("@year", year));
        }

        public string AddVacationsResume(string idEmployee, int year, double total, double used, double older, string code, string notes, bool olderApproved)
        {
            string idVacationsResume = Guid.NewGuid().ToString();
            // The key is the GUID made above, manualyClassified is written as 0, and the local
            // time goes to updatedAt.
            int result = ExecuteNonQuery("INSERT INTO VacationsResume (idVacationsResume, idEmployee, year, total, used, older, manualyClassified, olderApproved, code, notes, updatedAt) "
                + "VALUES (@id, @idEmployee, @year, @total, @used, @older, 0, @olderApproved, @code, @notes, @now)",
                new SqlParameter("@id", idVacationsResume), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year), new SqlParameter("@total", total),
                new SqlParameter("@used", used), new SqlParameter("@older", older), new SqlParameter("@olderApproved", olderApproved), new SqlParameter("@code", code),
                new SqlParameter("@notes", notes), new SqlParameter("@now", DateTime.Now));
            // A negative result gives "-1", and anything else gives the new key.
            return result < 0 ? "-1" : idVacationsResume;
        }

        public int UpdateVacationsResume(string idVacationsResume, string idEmployee, int year, double total, double used, double older, string code, string notes)
        {
            // olderApproved and manualyClassified are left as they are, so only AddVacationsResume
            // sets them; a row already soft-deleted is not matched.
            int result = ExecuteNonQuery("UPDATE VacationsResume SET idEmployee = @idEmployee, year = @year, total = @total, used = @used, older = @older, code = @code, notes = @notes, "
                + "updatedAt = @now WHERE deletedAt IS NULL AND idVacationsResume = @id",
                new SqlParameter("@id", idVacationsResume), new SqlParameter("@idEmployee", idEmployee), new SqlParameter("@year", year), new SqlParameter("@total", total),
                new SqlParameter("@used", used), new SqlParameter("@older", older), new SqlParameter("@code", code), new SqlParameter("@notes", notes), new SqlParameter("@now", DateTime.Now));
            // Zero or more rows, including no match, comes back as 0; only a negative result
            // becomes -1.
            return result < 0 ? -1 : 0;
        }

        // The extra vacation days by years of service.
        public DataTable GetAllVacationsConfiguration()
        {
            // Rows are sorted by firstYear, so the year-of-service ranges come in ascending order.
            return GetFromDBDataTable("SELECT idVacationsConfiguration, firstYear, lastYear, numberDaysToAdd, twoDayForEachMonthOfWork, oneDayForEachMonthOfWork "
                + "FROM VacationsConfiguration WHERE deletedAt IS NULL ORDER BY firstYear");
        }
    }
}
