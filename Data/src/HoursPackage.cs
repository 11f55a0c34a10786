/*
 * Keeps the real-time hour balance: individual minute entries per employee, type and date in
 * HoursPackageRealTime, and one running balance per employee and type in
 * HoursPackageRealTimeResume. Reads filter out soft-deleted rows and return null on a database
 * error. Inserts return a new GUID key or "-1", and updates and deletes return the row count or
 * -1. The entry queries share one SELECT prefix and append their own conditions. The balance-row
 * methods write HoursPackageRealTimeResume directly, apart from the entries.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The real-time hour balance: the entries of minutes per employee, type and date (HoursPackageRealTime),
    // and the balance kept per employee and type (HoursPackageRealTimeResume).
    public partial class HoursPackage : MainObject
    {
        private const string SQL_GET_RealTime = "SELECT idHoursPackageRealTime, idEmployees, idType, date, minutes FROM HoursPackageRealTime WHERE deletedAt IS NULL AND idEmployees = @idEmployees ";

        /// <summary>
        /// Turns the key returned by InsertHourPackageRealTimeDB into -1 on error and 1 otherwise.
        /// </summary>
        public int InsertHourBalanceDate(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            return InsertHourPackageRealTimeDB(idEmployee, idType, date, nMinutes) == "-1" ? -1 : 1;
        }

        public DataTable GetRealHourBalanceByEmployeeBetweenDate(string idEmployee, DateTime startDate, DateTime endDate)
        {
            // Entries from startDate to endDate, both included by BETWEEN, in date order.
            return GetFromDBDataTable(SQL_GET_RealTime + "AND date BETWEEN @start AND @end ORDER BY date",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate));
        }

        public DataTable GetRealHourBalanceByEmployeeDate(string idEmployee, DateTime date)
        {
            // Entries within [date.Date, date.Date + 1 day), so the time part of date is ignored.
            return GetFromDBDataTable(SQL_GET_RealTime + "AND date >= @start AND date < @end ORDER BY date",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1)));
        }

        public DataTable GetRealHourBalanceByEmployeeDateType(string idEmployee, DateTime date, string idType)
        {
            // Like the single-day read, additionally limited to one idType.
            return GetFromDBDataTable(SQL_GET_RealTime + "AND idType = @idType AND date >= @start AND date < @end ORDER BY date",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", idType), new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1)));
        }

        /// <summary>
        /// Inserts one entry with a new GUID key and returns the key, or "-1" when ExecuteNonQuery
        /// reports an error.
        /// </summary>
        public string InsertHourPackageRealTimeDB(string idEmployee, string idType, DateTime date, int nMinutes)
        {
            string id = Guid.NewGuid().ToString();
            int result = ExecuteNonQuery("INSERT INTO HoursPackageRealTime (idHoursPackageRealTime, idEmployees, idType, date, minutes, createdAt) VALUES (@id, @idEmployees, @idType, @date, @minutes, @now)",
                new SqlParameter("@id", id), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", idType), new SqlParameter("@date", date),
                new SqlParameter("@minutes", nMinutes), new SqlParameter("@now", DateTime.Now));
            return result < 0 ? "-1" : id;
        }

        public int UpdateHourPackageRealDB(string id, string idEmployee, string idType, DateTime date, int nMinutes)
        {
            // Overwrites every field of a live entry, including its employee and date. Returns the
            // rows changed: 0 for an unknown or deleted id, -1 on error.
            return ExecuteNonQuery("UPDATE HoursPackageRealTime SET idEmployees = @idEmployees, idType = @idType, date = @date, minutes = @minutes, updatedAt = @now WHERE deletedAt IS NULL AND idHoursPackageRealTime = @id",
                new SqlParameter("@id", id), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", idType), new SqlParameter("@date", date),
                new SqlParameter("@minutes", nMinutes), new SqlParameter("@now", DateTime.Now));
        }

        public int DeleteHourPackageRealDB(string id)
        {
            // Soft delete. An entry already deleted is not matched again, so the call returns 0.
            return ExecuteNonQuery("UPDATE HoursPackageRealTime SET deletedAt = @now WHERE deletedAt IS NULL AND idHoursPackageRealTime = @id",
                new SqlParameter("@id", id), new SqlParameter("@now", DateTime.Now));
        }

        // The minutes of one type up to the date: one row (idType, minutes), none when there is no entry.
        public DataTable GetRealHourBalanceByEmployeeTotalByTypeDT(string idEmployee, string type, DateTime date)
        {
            // date <= @date compares the full timestamp, so entries later on the same day as a
            // midnight date are left out.
            return GetFromDBDataTable("SELECT idType, SUM(minutes) AS minutes FROM HoursPackageRealTime WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND idType = @idType AND date <= @date GROUP BY idType",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", type), new SqlParameter("@date", date));
        }

        // All the minutes of one type (0 when none, -1 on error).
        public int GetRealHourBalanceByEmployeeTotalByType(string idEmployee, int type)
        {
            // The int type is sent as text with ToString, because it is compared with the idType
            // column the other methods fill from strings.
            return ExecuteScalar("SELECT COALESCE(SUM(minutes), 0) FROM HoursPackageRealTime WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND idType = @idType",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", type.ToString()));
        }

        // The balances kept for the employee, one row per type.
        public DataTable GetRealHourBalanceByEmployeeTotal(string idEmployee)
        {
            // The balance rows, not the individual entries, ordered by idType.
            return GetFromDBDataTable("SELECT idHoursPackageRealTimeResume, idEmployees, idType, minutes, date FROM HoursPackageRealTimeResume WHERE deletedAt IS NULL AND idEmployees = @idEmployees ORDER BY idType",
                new SqlParameter("@idEmployees", idEmployee));
        }

        public string InsertHourPackageRealTimeResumeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            string id = Guid.NewGuid().ToString();
            // Creates a balance row keyed by a new GUID. The method does not check for an existing
            // row of the same employee and type.
            int result = ExecuteNonQuery("INSERT INTO HoursPackageRealTimeResume (idHoursPackageRealTimeResume, idEmployees, idType, minutes, date, createdAt) VALUES (@id, @idEmployees, @idType, @minutes, @date, @now)",
                new SqlParameter("@id", id), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", idType), new SqlParameter("@minutes", nMinutes),
                new SqlParameter("@date", date), new SqlParameter("@now", DateTime.Now));
            return result < 0 ? "-1" : id;
        }

        public string UpdateHourPackageRealResumeDB(string id, string idEmployee, string idType, int nMinutes)
        {
            // Unlike UpdateHourPackageRealResumeOfEmpAndTypeDB, this leaves the date column
            // unchanged.
            int result = ExecuteNonQuery("UPDATE HoursPackageRealTimeResume SET idEmployees = @idEmployees, idType = @idType, minutes = @minutes, updatedAt = @now WHERE deletedAt IS NULL AND idHoursPackageRealTimeResume = @id",
                new SqlParameter("@id", id), new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", idType), new SqlParameter("@minutes", nMinutes),
                new SqlParameter("@now", DateTime.Now));
            // Only an error gives "-1". The id is returned even when no live row had it and
            // nothing changed.
            return result < 0 ? "-1" : id;
        }

        // Updates the balance of the employee and type; the id of that balance, or "-1" when there is none (or on error).
        public string UpdateHourPackageRealResumeOfEmpAndTypeDB(string idEmployee, string idType, int nMinutes, DateTime date)
        {
            DataTable resume = GetFromDBDataTable("SELECT idHoursPackageRealTimeResume FROM HoursPackageRealTimeResume WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND idType = @idType",
                new SqlParameter("@idEmployees", idEmployee), new SqlParameter("@idType", idType));
            if (resume == null || resume.Rows.Count == 0)
            {
                return "-1";
            }
            string id = resume.Rows[0][0].ToString();
            // Writes the row found above by its id, setting minutes and date together.
            int result = ExecuteNonQuery("UPDATE HoursPackageRealTimeResume SET minutes = @minutes, date = @date, updatedAt = @now WHERE idHoursPackageRealTimeResume = @id",
                new SqlParameter("@id", id), new SqlParameter("@minutes", nMinutes), new SqlParameter("@date", date), new SqlParameter("@now", DateTime.Now));
            return result < 0 ? "-1" : id;
        }

        public int DeleteHourPackageRealResumeDB(string id)
        {
            // Soft delete of a balance row. Returns 0 when the id is unknown or already deleted.
            return ExecuteNonQuery("UPDATE HoursPackageRealTimeResume SET deletedAt = @now WHERE deletedAt IS NULL AND idHoursPackageRealTimeResume = @id",
                new SqlParameter("@id", id), new SqlParameter("@now", DateTime.Now));
        }
    }
}
