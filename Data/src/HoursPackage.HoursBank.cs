/*
 * Reads and writes the hours bank. The daily minutes live in HoursPackageResume, the monthly
 * balances in HoursPackage, and there are also manual adjustments, minutes per absence reason and
 * per-employee settings. Every statement goes through the shared helpers of MainObject. A failed
 * read therefore gives null and a failed write gives -1 or "-1". Rows are never removed: reads
 * skip rows with deletedAt set, and the delete method sets deletedAt. Day and month windows are
 * half-open ranges (start inclusive, end exclusive), so entries at any time of the last day are
 * still counted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The hours bank: the minutes of each day (or week or month end) in HoursPackageResume, the balance of each month
    // in HoursPackage, the manual adjustments, the minutes credited per absence reason and the employees' own settings.
    public partial class HoursPackage
    {
        /// <summary>
        /// Returns the entries whose date falls in [date.Date, date.Date + 1 day), oldest first by
        /// creation time, so entries at any time of that day are included.
        /// </summary>
        public DataTable GetHoursPackageResumeDay(string idEmployee, DateTime date)
        {
            return GetFromDBDataTable("SELECT idHoursPackageResume, idEmployees, date, minutes, approved, idType, justified, locked FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND date >= @start AND date < @end ORDER BY createdAt",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1)));
        }

        /// <summary>
        /// Creates the row with a new GUID as its key. locked is left unset. Returns that key, or
        /// "-1" only when ExecuteNonQuery reports an error; a result of 0 still returns the key.
        /// </summary>
        public string InsertHoursPackageResume(string idEmployee, int minutes, DateTime date, bool approved, string idType, bool justified)
        {
            string id = Guid.NewGuid().ToString();
            int result = ExecuteNonQuery("INSERT INTO HoursPackageResume (idHoursPackageResume, idEmployees, date, minutes, approved, idType, justified, createdAt) VALUES (@id, @idEmployees, @date, @minutes, @approved, @idType, @justified, @now)",
                new SqlParameter("@id", id), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@date", date), new SqlParameter("@minutes", minutes),
                new SqlParameter("@approved", approved), new SqlParameter("@idType", idType), new SqlParameter("@justified", justified), new SqlParameter("@now", DateTime.Now));
            return result < 0 ? "-1" : id;
        }

        /// <summary>
        /// Changes only the minutes of a live row. Returns the number of rows changed, which is 0
        /// when the id is unknown or already deleted, and -1 on error.
        /// </summary>
        public int UpdateHoursPackageResume(string idHoursPackageResume, int minutes)
        {
            return ExecuteNonQuery("UPDATE HoursPackageResume SET minutes = @minutes, updatedAt = @now WHERE deletedAt IS NULL AND idHoursPackageResume = @id",
                new SqlParameter("@id", idHoursPackageResume), new SqlParameter("@minutes", minutes), new SqlParameter("@now", DateTime.Now));
        }

        /// <summary>
        /// Soft delete. The deletedAt IS NULL filter makes a second call on the same id change
        /// nothing and return 0.
        /// </summary>
        public int DeleteHoursPackageResumeById(string idHoursPackageResume)
        {
            return ExecuteNonQuery("UPDATE HoursPackageResume SET deletedAt = @now WHERE deletedAt IS NULL AND idHoursPackageResume = @id",
                new SqlParameter("@id", idHoursPackageResume), new SqlParameter("@now", DateTime.Now));
        }

        /// <summary>
        /// Matches on employee, month (1-12) and year. Any number of live rows for that month is
        /// returned as is.
        /// </summary>
        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndDate(string idEmployee, int month, int year)
        {
            return GetFromDBDataTable("SELECT idHoursPackage, idEmployees, month, year, balance FROM HoursPackage WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND month = @month AND year = @year",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@month", month), new SqlParameter("@year", year));
        }

        // The months before the date's month, the latest first.
        public DataTable GetAllHoursPackageFiltrerByIdEmployeeAndBeforeDate(string idEmployee, DateTime date)
        {
            // Comparing year first and then month keeps January correct. For a date in month 1,
            // only earlier years qualify, because year = @year AND month < 1 matches nothing.
            return GetFromDBDataTable("SELECT idHoursPackage, idEmployees, month, year, balance FROM HoursPackage WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND (year < @year OR (year = @year AND month < @month)) ORDER BY year DESC, month DESC",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@month", date.Month), new SqlParameter("@year", date.Year));
        }

        // The month's minutes in one row; a day other than -1 is left out of the sum (the day being computed).
        public DataTable GetTotalHoursPackageFromMonthOfEmployee(string idEmployee, int month, int year, int day)
        {
            DateTime start = new DateTime(year, month, 1);
            var parameters = new List<SqlParameter> { new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@start", start), new SqlParameter("@end", start.AddMonths(1)) };
            // The @dayStart and @dayEnd parameters are added only when the SQL below also gets the
            // matching condition. With day -1 the condition is dropped and the whole month is
            // summed.
            if (day != -1)
            {
                parameters.Add(new SqlParameter("@dayStart", new DateTime(year, month, day)));
                parameters.Add(new SqlParameter("@dayEnd", new DateTime(year, month, day).AddDays(1)));
            }
            // COALESCE makes an empty month return one row with 0 instead of NULL. The result is
            // null only when the query fails.
            return GetFromDBDataTable("SELECT COALESCE(SUM(minutes), 0) AS minutes FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND date >= @start AND date < @end"
                + (day == -1 ? "" : " AND (date < @dayStart OR date >= @dayEnd)"), parameters.ToArray());
        }

        // The month's days whose minutes were set by hand: total is the computed value, totalManual the one set.
        public DataTable GetHoursPackageManualFromMonthOfEmployee(string idEmployee, int month, int year)
        {
            // Only rows with a non-null minutesManual are returned, within [1st of the month, 1st
            // of the next month).
            DateTime start = new DateTime(year, month, 1);
            return GetFromDBDataTable("SELECT idHoursPackageResume, date, minutes AS total, minutesManual AS totalManual FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND date >= @start AND date < @end AND minutesManual IS NOT NULL",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@start", start), new SqlParameter("@end", start.AddMonths(1)));
        }

        /// <summary>
        /// Adjustments dated within the month, using the same half-open month window as the other
        /// month queries.
        /// </summary>
        public DataTable GetHoursPackageManualAdjustmentsByDate(string idEmployee, int month, int year)
        {
            DateTime start = new DateTime(year, month, 1);
            return GetFromDBDataTable("SELECT idHoursPackageManualAdjustments, date, balance FROM HoursPackageManualAdjustments WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND date >= @start AND date < @end",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@start", start), new SqlParameter("@end", start.AddMonths(1)));
        }

        /// <summary>
        /// Only date.Month and date.Year are stored, so any day of the month addresses the same
        /// balance. The key is a new GUID. The method returns it, or "-1" on error.
        /// </summary>
        public string InsertHoursPackage(string idEmployee, DateTime date, int totalMinutes)
        {
            string id = Guid.NewGuid().ToString();
            int result = ExecuteNonQuery("INSERT INTO HoursPackage (idHoursPackage, idEmployees, month, year, balance, createdAt) VALUES (@id, @idEmployees, @month, @year, @balance, @now)",
                new SqlParameter("@id", id), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@month", date.Month), new SqlParameter("@year", date.Year),
                new SqlParameter("@balance", totalMinutes), new SqlParameter("@now", DateTime.Now));
            return result < 0 ? "-1" : id;
        }

        /// <summary>
        /// Keyed by employee, month and year rather than by id, so it writes every live row of that
        /// month. It returns 0 when the month has no row yet and -1 on error.
        /// </summary>
        public int UpdateHoursPackage(string idEmployee, DateTime date, int totalMinutes)
        {
            return ExecuteNonQuery("UPDATE HoursPackage SET balance = @balance, updatedAt = @now WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND month = @month AND year = @year",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@month", date.Month), new SqlParameter("@year", date.Year),
                new SqlParameter("@balance", totalMinutes), new SqlParameter("@now", DateTime.Now));
        }

        /// <summary>
        /// All live reason settings, mapping idReasons to numberMinutes, across all employees.
        /// </summary>
        public DataTable GetAllHoursPackageReasonsConfigurations()
        {
            return GetFromDBDataTable("SELECT idHoursPackageReasonsConfigurations, idReasons, numberMinutes FROM HoursPackageReasonsConfigurations WHERE deletedAt IS NULL");
        }

        /// <summary>
        /// Unapproved entries in the interval. BETWEEN includes both ends, so an endDate at
        /// midnight leaves out later times of that day.
        /// </summary>
        public DataTable GetHoursPackageToApprove(string idEmployee, DateTime startDate, DateTime endDate)
        {
            return GetFromDBDataTable("SELECT idHoursPackageResume, date, minutes FROM HoursPackageResume WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND approved = 0 AND date BETWEEN @start AND @end",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        /// <summary>
        /// The employee's own live name/value settings, one row per setting.
        /// </summary>
        public DataTable getEmployeesPackageHours(string idEmployee)
        {
            return GetFromDBDataTable("SELECT idEmployeesPackageHours, name, value FROM EmployeesPackageHours WHERE deletedAt IS NULL AND idEmployees = @idEmployees",
                new SqlParameter("@idEmployees", idEmployee));
        }
    }
}
