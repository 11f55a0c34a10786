/*
 * Builds the read queries on movements as WHERE fragments and hands them to Select, which adds the
 * shared column list, the deletedAt filter and the date order, and can join Employees for number,
 * name and differentParameters. The "last" queries ask Select for descending order and pass the
 * result to First, which trims the table from its end, so they return the newest movements;
 * ascending queries return the oldest. Every value travels as a SqlParameter. Lists of ids go
 * through InParameters, which is given the parameter list before that list becomes an array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The queries on the movements. Ignored movements are left out unless a method says otherwise.
    public partial class Moviments
    {
        /// <summary>
        /// Ascending order with a strict &gt; means First keeps the numbMovs movements right after
        /// date, and a movement exactly at date is not counted. With numbMovs 2, a date of 08:00
        /// and movements at 09:00, 12:00 and 18:00, the rows at 09:00 and 12:00 remain.
        /// </summary>
        public DataSet GetNextMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            return First(Select("m.ignored = 0 AND m.idEmployees = @id AND m.date > @date", false, false, Parameter("@id", idEmployee), Parameter("@date", date)), numbMovs);
        }

        /// <summary>
        /// Matches the employee, the exact second and the device together; no employee columns are
        /// joined.
        /// </summary>
        public DataSet GetMovimentFromDevice(string idEmployee, DateTime date, string device)
        {
            return Select("m.ignored = 0 AND m.idEmployees = @id AND m.date = @date AND m.device = @device", false, false, Parameter("@id", idEmployee), Parameter("@date", date), Parameter("@device", device));
        }

        // The movement at that second, with the employee's differentParameters.
        public DataTable GetMoviment(string idEmployee, DateTime date)
        {
            // When Select yields null, the ?. returns a null table instead of throwing.
            return Select("m.ignored = 0 AND m.idEmployees = @id AND m.date = @date", true, false, Parameter("@id", idEmployee), Parameter("@date", date))?.Tables[0];
        }

        // Any movement at that second, ignored ones included.
        public DataSet GetMovimentInDB(string idEmployee, DateTime date)
        {
            // Same employee and second as GetMoviment, but returned as a DataSet without the
            // employee columns.
            return Select("m.idEmployees = @id AND m.date = @date", false, false, Parameter("@id", idEmployee), Parameter("@date", date));
        }

        // The movements of the date's day, the last first.
        public DataSet GetLastMovimentFromDate(string idEmployee, DateTime date)
        {
            // The day is half-open, from date.Date up to but not including the next midnight,
            // whatever the time part of date: a date at 14:30 covers 00:00 through the end of that
            // same day. No First is applied, so every movement of the day comes back, newest
            // first.
            return Select("m.ignored = 0 AND m.idEmployees = @id AND m.date >= @day AND m.date < @nextDay", false, true, Parameter("@id", idEmployee), Parameter("@day", date.Date), Parameter("@nextDay", date.Date.AddDays(1)));
        }

        /// <summary>
        /// Same half-open day as GetLastMovimentFromDate, narrowed to one movement type; every
        /// matching movement is returned, newest first, not just one.
        /// </summary>
        public DataSet GetLastMovimentFromDateFiltredByMovimentType(string idEmployee, DateTime date, string idMovimentType)
        {
            return Select("m.ignored = 0 AND m.idEmployees = @id AND m.date >= @day AND m.date < @nextDay AND m.movimentType = @movimentType", false, true,
                Parameter("@id", idEmployee), Parameter("@day", date.Date), Parameter("@nextDay", date.Date.AddDays(1)), Parameter("@movimentType", idMovimentType));
        }

        /// <summary>
        /// TimeMoviment keeps time movements outside the task types; the strict &lt; leaves out a
        /// movement exactly at date, and descending order plus First keeps the numbMovs closest
        /// before it.
        /// </summary>
        public DataSet GetLastTimeMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            return First(Select("m.ignored = 0 AND " + TimeMoviment + " AND m.idEmployees = @id AND m.date < @date", false, true, Parameter("@id", idEmployee), Parameter("@date", date)), numbMovs);
        }

        // The last movements of any type before the date, the last first.
        public DataTable GetLastMovimentFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            // Same trim as GetLastTimeMovimentFromDateTime without the type filter, returned as
            // the first table, or null when Select yields null.
            return First(Select("m.ignored = 0 AND m.idEmployees = @id AND m.date < @date", false, true, Parameter("@id", idEmployee), Parameter("@date", date)), numbMovs)?.Tables[0];
        }

        /// <summary>
        /// BETWEEN includes both startDate and endDate, unlike the half-open day ranges above;
        /// First then keeps the numbMovs newest of the interval.
        /// </summary>
        public DataTable GetLastTimeMovementFromInterval(int numbMovs, string idEmployee, DateTime startDate, DateTime endDate)
        {
            return First(Select("m.ignored = 0 AND " + TimeMoviment + " AND m.idEmployees = @id AND m.date BETWEEN @start AND @end", false, true,
                Parameter("@id", idEmployee), Parameter("@start", startDate), Parameter("@end", endDate)), numbMovs)?.Tables[0];
        }

        /// <summary>
        /// Only task-type movements strictly before date, newest first, cut to numbMovs.
        /// </summary>
        public DataSet GetLastMovimentFromDateTimeExteriorWork(int numbMovs, string idEmployee, DateTime date)
        {
            return First(Select("m.ignored = 0 AND m.movimentType IN " + TaskTypes + " AND m.idEmployees = @id AND m.date < @date", false, true, Parameter("@id", idEmployee), Parameter("@date", date)), numbMovs);
        }

        public DataSet GetLastEmployeeMoviments(string idEmployee, int numberOfMovs)
        {
            // No date bound: the employee's whole history is read, and First then discards all but
            // the numberOfMovs newest rows.
            return First(Select("m.ignored = 0 AND m.idEmployees = @id", false, true, Parameter("@id", idEmployee)), numberOfMovs);
        }

        // Each employee's last movement of the date's day.
        public DataSet GetLastMovimentFromEachEmployee(DateTime date)
        {
            // The correlated subquery finds, for each movement's employee, the latest non-deleted,
            // non-ignored time of that day, and the outer query keeps the movements at exactly
            // that time. Two movements of one employee at the same latest second both come back.
            // The Employees join drops a movement whose employee has no matching row.
            return Select("m.ignored = 0 AND m.date = (SELECT MAX(l.date) FROM Moviments l WHERE l.idEmployees = m.idEmployees AND l.deletedAt IS NULL AND l.ignored = 0 " +
                "AND l.date >= @day AND l.date < @nextDay)", true, true, Parameter("@day", date.Date), Parameter("@nextDay", date.Date.AddDays(1)));
        }

        // The employees a user sees: those whose superior the user is.
        private const string UserEmployees = "m.idEmployees IN (SELECT s.idEmployees FROM EmployeeSuperior s WHERE s.deletedAt IS NULL AND s.idEmployeesSuperior = @idUser)";

        public DataSet GetLastMoviments(int numberOfMovs, string idUser, DateTime startDate, DateTime endDate, bool arg4, int arg5, string idDevices, string arg7)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@idUser", idUser), Parameter("@start", startDate), Parameter("@end", endDate) };
            // The list is handed to InParameters before ToArray below, so whatever it adds reaches
            // the query; null and "" both mean no device filter.
            string devices = string.IsNullOrEmpty(idDevices) ? "" : " AND m.device IN (" + InParameters("device", idDevices, parameters) + ")";
            return First(Select("m.ignored = 0 AND " + UserEmployees + " AND m.date BETWEEN @start AND @end" + devices, true, true, parameters.ToArray()), numberOfMovs);
        }

        public DataSet GetLastMovimentsTasks(int numberOfMovs, string idUser)
        {
            // No date limit: every task movement of the supervised employees is read, then First
            // keeps the numberOfMovs newest.
            return First(Select("m.ignored = 0 AND m.movimentType IN " + TaskTypes + " AND " + UserEmployees, true, true, Parameter("@idUser", idUser)), numberOfMovs);
        }

        public DataSet GetLastEmployeeMovimentsFrominterval(string idEmployee, DateTime start, DateTime end, bool onlyApproved)
        {
            // With onlyApproved false, approved and unapproved movements both come back; the
            // interval is inclusive at both ends and rows run oldest first.
            return Select("m.ignored = 0 AND m.idEmployees = @id AND m.date BETWEEN @start AND @end" + (onlyApproved ? " AND m.approved = 1" : ""), false, false,
                Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end));
        }

        public DataSet GetLastEmployeeMovimentsFromCreatedAt(string idEmployee, DateTime date)
        {
            // Filters on createdAt, the time the row was inserted, not on the movement's date, so
            // a punch inserted late for an earlier time is still returned; rows are ordered by
            // movement date.
            return Select("m.ignored = 0 AND m.idEmployees = @id AND m.createdAt >= @date", false, false, Parameter("@id", idEmployee), Parameter("@date", date));
        }

        // Every movement of the interval, ignored and unapproved ones included.
        public DataSet GetAllLastEmployeeMovimentsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            return Select("m.idEmployees = @id AND m.date BETWEEN @start AND @end", false, false, Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end));
        }

        public DataSet GetEmployeeAllMovimentsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            // Delegates unchanged, so both names return the same rows.
            return GetAllLastEmployeeMovimentsFrominterval(idEmployee, start, end);
        }

        // The movements waiting for approval, of the employee or, when a list is given, of the listed employees.
        public DataSet GetLastEmployeeMovimentsFromintervalToApprove(string idEmployee, DateTime start, DateTime end, string listIdEmployees)
        {
            // The approval test is passed as text, and ToApprove places it between the ignored
            // test and the employee test.
            return ToApprove("m.approved = 0", idEmployee, start, end, listIdEmployees);
        }

        private DataSet ToApprove(string approval, string idEmployee, DateTime start, DateTime end, string listIdEmployees)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end) };
            // A null or empty list tests the single employee in @id; a non-empty list replaces
            // that test with the listed ids.
            string employees = string.IsNullOrEmpty(listIdEmployees) ? "m.idEmployees = @id" : "m.idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ")";
            return Select("m.ignored = 0 AND " + approval + " AND " + employees + " AND m.date BETWEEN @start AND @end", true, false, parameters.ToArray());
        }

        // The approved attendance movements (no task type), time movements only unless access movements are asked for.
        public DataSet GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end, bool accessMoviments)
        {
            // The approval text ends in "AND " because WithoutWorkCode pastes it straight in front
            // of the next condition.
            return WithoutWorkCode("m.approved = 1 AND ", idEmployee, start, end, accessMoviments);
        }

        // ignoreMove is a flag for the caller, which marks there the movements it leaves out of the work hours.
        private DataSet WithoutWorkCode(string approval, string idEmployee, DateTime start, DateTime end, bool accessMoviments)
        {
            // It builds its own SELECT rather than calling Select so it can append the constant
            // ignoreMove column, 0 in every returned row, and so it repeats the deletedAt filter
            // and the ascending date order itself. When accessMoviments is true the isTimeMoviment
            // test is dropped, so access-only movements come back too, still without task types.
            return GetFromDB("SELECT " + MovimentColumns + ", CAST(0 AS bit) AS ignoreMove FROM Moviments m WHERE m.deletedAt IS NULL AND m.ignored = 0 AND " + approval +
                (accessMoviments ? "" : "m.isTimeMoviment = 1 AND ") + "m.movimentType NOT IN " + TaskTypes + " AND m.idEmployees = @id AND m.date BETWEEN @start AND @end ORDER BY m.date",
                Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end));
        }

        // The task movements (work codes) of the interval.
        public DataSet GetLastEmployeeMovimentsWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            // Task types only, in any approval state, oldest first.
            return Select("m.ignored = 0 AND m.movimentType IN " + TaskTypes + " AND m.idEmployees = @id AND m.date BETWEEN @start AND @end", false, false,
                Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end));
        }

        public DataSet GetLastEmployeeMovimentsFromintervalWithWorkCode(string idEmployee, DateTime start, DateTime end, string code)
        {
            // Matches the work code exactly, whatever the movement type or approval.
            return Select("m.ignored = 0 AND m.workCode = @code AND m.idEmployees = @id AND m.date BETWEEN @start AND @end", false, false,
                Parameter("@code", code), Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end));
        }

        // The movements of every employee with that work code in the interval.
        public DataSet GetEmployeeWithWorkCode(string code, DateTime start, DateTime end)
        {
            // Not tied to one employee, so the Employees join adds number and name to each row.
            return Select("m.ignored = 0 AND m.workCode = @code AND m.date BETWEEN @start AND @end", true, false, Parameter("@code", code), Parameter("@start", start), Parameter("@end", end));
        }

        public DataTable GetAccessMovimentsFrominterval(string listIdEmployees, DateTime start, DateTime end)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@start", start), Parameter("@end", end) };
            // C# evaluates arguments left to right, so InParameters has added to the list before
            // parameters.ToArray() runs.
            return Select("m.ignored = 0 AND m.isAccessMoviment = 1 AND m.idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND m.date BETWEEN @start AND @end", true, false,
                parameters.ToArray())?.Tables[0];
        }

        public DataTable GetEmployeeAllMovimentsByListIdEmployeesAndInterval(string listIdEmployees, DateTime start, DateTime end)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@start", start), Parameter("@end", end) };
            // There is no ignored test here, so ignored movements of the listed employees are
            // included.
            return Select("m.idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND m.date BETWEEN @start AND @end", true, false, parameters.ToArray())?.Tables[0];
        }

        public DataSet GetMovimentsByIdDeviceAndDate(string idDevice, DateTime start, DateTime end)
        {
            // Movements of all employees on one device, oldest first, with employee columns.
            return Select("m.ignored = 0 AND m.device = @device AND m.date BETWEEN @start AND @end", true, false, Parameter("@device", idDevice), Parameter("@start", start), Parameter("@end", end));
        }

        public DataSet GetMovimentsFromIntervalByDep(string idDep, DateTime start, DateTime end)
        {
            // Wraps the single id in a list to reuse the list query.
            return GetMovimentsFromIntervalByDepList(new List<string> { idDep }, start, end);
        }

        public DataSet GetMovimentsFromIntervalByDepList(List<string> idDep, DateTime start, DateTime end)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@start", start), Parameter("@end", end) };
            // withEmployee must stay true because the condition reads e.idDepartment, which exists
            // only through the Employees join. A null list becomes an empty string before reaching
            // InParameters.
            return Select("m.ignored = 0 AND e.idDepartment IN (" + InParameters("dep", string.Join(",", idDep ?? new List<string>()), parameters) + ") AND m.date BETWEEN @start AND @end", true, false, parameters.ToArray());
        }

        // The movements of the listed employees, with their number and name (what a recalculation replays).
        public DataSet GetMovimentsFromIntervalByEmpl(List<string> idEmpl, DateTime start, DateTime end)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@start", start), Parameter("@end", end) };
            // A null list is joined as an empty string, as in the department query.
            return Select("m.ignored = 0 AND m.idEmployees IN (" + InParameters("emp", string.Join(",", idEmpl ?? new List<string>()), parameters) + ") AND m.date BETWEEN @start AND @end", true, false, parameters.ToArray());
        }

        public DataSet GetDeviceLastMoviment(string idDevice)
        {
            // Newest first and cut to one row, so the table holds at most the device's latest
            // movement.
            return First(Select("m.ignored = 0 AND m.device = @device", true, true, Parameter("@device", idDevice)), 1);
        }
    }
}
