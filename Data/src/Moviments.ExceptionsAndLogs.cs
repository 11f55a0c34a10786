/*
 * Reads and writes movement exceptions, movement logs, movement types and the movement sets used
 * by the recalculation. Exception reads go through one SELECT that joins Employees and always
 * hides deleted and ignored exceptions. Callers add only a WHERE fragment and its parameters.
 * Exception updates likewise share one UPDATE builder that appends the @id parameter. Lists of
 * employee ids are expanded into numbered parameters by InParameters. Methods that insert a
 * movement log return the row count; methods that insert an exception return a new GUID or "-1".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Data
{
    // Movement exceptions (odd movements...), movement logs, movement types, and the movement reads of the recalculation.
    public partial class Moviments
    {
        /// <summary>
        /// Column list prefixed with the x alias used by SelectExceptions. The employee columns are
        /// added there.
        /// </summary>
        private const string ExceptionColumns = "x.idExceptions, x.date, x.idEmployees, x.idMoviments, x.exceptionType, x.priority, x.description, x.trated, x.ignored, x.createdAt";

        // The exceptions that are neither deleted nor ignored and match the condition, with the employee's number and name, ordered by date.
        private DataSet SelectExceptions(string where, params SqlParameter[] parameters)
        {
            // where is pasted into the SQL as text, so it must be a fixed fragment whose values
            // arrive as parameters. The inner join drops exceptions whose employee row is missing.
            return GetFromDB("SELECT " + ExceptionColumns + ", e.number, e.name, e.idDepartment FROM Exceptions x INNER JOIN Employees e ON e.idEmployees = x.idEmployees " +
                "WHERE x.deletedAt IS NULL AND x.ignored = 0 AND " + where + " ORDER BY x.date, x.priority", parameters);
        }

        public DataSet GetEmployeeExceptionFromDate(string idEmployee, DateTime date)
        {
            // Exceptions within [date.Date, date.Date + 1 day).
            return SelectExceptions("x.idEmployees = @id AND x.date >= @day AND x.date < @nextDay", Parameter("@id", idEmployee), Parameter("@day", date.Date), Parameter("@nextDay", date.Date.AddDays(1)));
        }

        public DataSet GetEmployeeExceptionFromDateInterval(string idEmployee, DateTime start, DateTime stop)
        {
            // Both ends are included by BETWEEN, with full timestamps compared.
            return SelectExceptions("x.idEmployees = @id AND x.date BETWEEN @start AND @stop", Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@stop", stop));
        }

        private const string UserExceptions = "x.trated = 0 AND x.idEmployees IN (SELECT s.idEmployees FROM EmployeeSuperior s WHERE s.deletedAt IS NULL AND s.idEmployeesSuperior = @idUser)";

        // The exceptions not yet treated of the employees whose superior the user is.
        public DataSet GetNotTratedExceptions(string idUser)
        {
            return SelectExceptions(UserExceptions, Parameter("@idUser", idUser));
        }

        // The same, for the employees whose name contains emplName, of the department when one is given, in the interval.
        public DataSet GetNotTratedShowExceptions(string idUser, string emplName, string department, DateTime start, DateTime stop)
        {
            // A null department becomes '' and so matches every department. emplName is wrapped in
            // %, so a null name gives "%%", and any % or _ in it acts as a LIKE wildcard.
            return SelectExceptions(UserExceptions + " AND e.name LIKE @name AND (@department = '' OR e.idDepartment = @department) AND x.date BETWEEN @start AND @stop",
                Parameter("@idUser", idUser), Parameter("@name", "%" + emplName + "%"), Parameter("@department", department ?? ""), Parameter("@start", start), Parameter("@stop", stop));
        }

        public string addException(DateTime date, string idEmployee, string idMoviment, string exceptionType, int priority, string description)
        {
            // New exceptions start with trated = 0 and ignored = 0, so they appear in the
            // untreated lists. Returns the new key, or "-1" on error.
            string idExceptions = Guid.NewGuid().ToString();
            int result = ExecuteNonQuery("INSERT INTO Exceptions (idExceptions, date, idEmployees, idMoviments, exceptionType, priority, description, trated, ignored, createdAt) " +
                "VALUES (@id, @date, @idEmployees, @idMoviments, @exceptionType, @priority, @description, 0, 0, @createdAt)",
                Parameter("@id", idExceptions), Parameter("@date", date), Parameter("@idEmployees", idEmployee), Parameter("@idMoviments", idMoviment), Parameter("@exceptionType", exceptionType), Parameter("@priority", priority),
                Parameter("@description", description), Parameter("@createdAt", DateTime.Now));
            return result < 0 ? "-1" : idExceptions;
        }

        public int changeException(string idException, DateTime date, string idEmployee, string idMoviment, int exceptionType, int priority, string description, bool trated, bool ignored)
        {
            // Rewrites every field of the exception. exceptionType is sent as text, matching
            // addException, which takes it as a string.
            return UpdateException(idException, "date = @date, idEmployees = @idEmployees, idMoviments = @idMoviments, exceptionType = @exceptionType, priority = @priority, " +
                "description = @description, trated = @trated, ignored = @ignored", Parameter("@date", date), Parameter("@idEmployees", idEmployee), Parameter("@idMoviments", idMoviment),
                Parameter("@exceptionType", exceptionType.ToString()), Parameter("@priority", priority), Parameter("@description", description), Parameter("@trated", trated), Parameter("@ignored", ignored));
        }

        public int setExceptionTrated(string idException, bool trated)
        {
            // Treated exceptions drop out of GetNotTratedExceptions and
            // GetNotTratedShowExceptions, since both require trated = 0.
            return UpdateException(idException, "trated = @trated", Parameter("@trated", trated));
        }

        public int setExceptionIgnored(string idException, bool ignored)
        {
            // Ignored exceptions disappear from every read here, because SelectExceptions filters
            // on ignored = 0.
            return UpdateException(idException, "ignored = @ignored", Parameter("@ignored", ignored));
        }

        private int UpdateException(string idException, string set, params SqlParameter[] parameters)
        {
            // Appends @id to the caller's parameters, so the set fragment must not use @id itself.
            // Only live exceptions are changed.
            return ExecuteNonQuery("UPDATE Exceptions SET " + set + " WHERE idExceptions = @id AND deletedAt IS NULL", parameters.Append(Parameter("@id", idException)).ToArray());
        }

        // Soft-deletes the exceptions of the listed employees on the days from start to end, before these days are recalculated.
        public int DeleteExceptions(string listIdEmployees, DateTime start, DateTime end)
        {
            // The range runs from the start day at midnight up to, but not including, the day
            // after end, so the whole end day is covered.
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@now", DateTime.Now), Parameter("@start", start.Date), Parameter("@end", end.Date.AddDays(1)) };
            // C# evaluates arguments left to right, so InParameters fills the list while the query
            // string is built, before parameters.ToArray() copies it. An empty list gives IN
            // (NULL) and deletes nothing.
            return ExecuteNonQuery("UPDATE Exceptions SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND date >= @start AND date < @end",
                parameters.ToArray());
        }

        public int AddMovimentsLogs(string idEmployee, DateTime date, int day, int month, int year, int accessMethod, string idDevice)
        {
            // day, month and year are stored as passed, alongside date, without being derived from
            // it. Returns the number of rows inserted, or -1 on error.
            return ExecuteNonQuery("INSERT INTO MovimentsLogs (idMovimentsLogs, idEmployees, date, day, month, year, accessMethod, idDevice, createdAt) " +
                "VALUES (@id, @idEmployees, @date, @day, @month, @year, @accessMethod, @idDevice, @createdAt)", Parameter("@id", Guid.NewGuid().ToString()), Parameter("@idEmployees", idEmployee),
                Parameter("@date", date), Parameter("@day", day), Parameter("@month", month), Parameter("@year", year), Parameter("@accessMethod", accessMethod), Parameter("@idDevice", idDevice), Parameter("@createdAt", DateTime.Now));
        }

        private DataSet SelectLogs(string where, bool descending, params SqlParameter[] parameters)
        {
            // where is pasted into the SQL as text. Rows are ordered by date, newest first when
            // descending is true.
            return GetFromDB("SELECT idMovimentsLogs, idEmployees, date, day, month, year, accessMethod, idDevice, createdAt FROM MovimentsLogs WHERE " + where +
                " ORDER BY date" + (descending ? " DESC" : ""), parameters);
        }

        public DataSet GetMovimentLog(string idEmployee, DateTime date)
        {
            // The date must match exactly, including its time part.
            return SelectLogs("idEmployees = @id AND date = @date", false, Parameter("@id", idEmployee), Parameter("@date", date));
        }

        public DataSet GetLastMovimentLogFromDateTime(int numbMovs, string idEmployee, DateTime date)
        {
            // Only logs strictly before date, newest first, handed to First together with
            // numbMovs.
            return First(SelectLogs("idEmployees = @id AND date < @date", true, Parameter("@id", idEmployee), Parameter("@date", date)), numbMovs);
        }

        public DataSet GetEmployeeALLMovimentsLogsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            return SelectLogs("idEmployees = @id AND date BETWEEN @start AND @end", false, Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end));
        }

        public DataSet GetLastEmployeeMovimentsLogsFrominterval(string idEmployee, DateTime start, DateTime end)
        {
            // Runs the same query as GetEmployeeALLMovimentsLogsFrominterval with the same
            // arguments.
            return GetEmployeeALLMovimentsLogsFrominterval(idEmployee, start, end);
        }

        public DataSet GetDeviceLastMovimentLog(string idDevice)
        {
            // The device's logs newest first, handed to First with a count of 1.
            return First(SelectLogs("idDevice = @idDevice", true, Parameter("@idDevice", idDevice)), 1);
        }

        public DataSet GetMovimentsTypeToMobile()
        {
            // Every movement type, sorted by name.
            return GetFromDB("SELECT idMovimentsType, name FROM MovimentsType ORDER BY name");
        }

        // The movements of the listed employees in the interval, under both spellings of the employee id, for the recalculation.
        public DataSet GetAllEmployeesMovements(string listIdEmployees, DateTime start, DateTime end)
        {
            // As in DeleteExceptions, InParameters adds the employee parameters while the query
            // string is built, before ToArray runs. An empty list returns no movements.
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@start", start), Parameter("@end", end) };
            return GetFromDB("SELECT " + MovimentColumns + ", m.idEmployees AS idEmployee, e.number, e.name FROM Moviments m INNER JOIN Employees e ON e.idEmployees = m.idEmployees " +
                "WHERE m.deletedAt IS NULL AND m.ignored = 0 AND m.idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND m.date BETWEEN @start AND @end ORDER BY m.date",
                parameters.ToArray());
        }

        // Like GetLastEmployeeMovimentsWithoutWorkCodeFrominterval, unapproved movements included.
        public DataSet GetAllEmployeeMovimentsWithoutWorkCodeFrominterval(string idEmployee, DateTime start, DateTime end, bool accessMoviments)
        {
            // Passes an empty extra condition to WithoutWorkCode.
            return WithoutWorkCode("", idEmployee, start, end, accessMoviments);
        }

        // The movements of the interval but the one at the movement's own date.
        public DataSet GetLastEmployeeMovimentsFromintervalAll(string idEmployee, DateTime start, DateTime end, bool onlyApproved, DateTime date)
        {
            // m.date <> @date compares the full timestamp, so only a movement at exactly that
            // moment is left out. With onlyApproved, only approved movements remain.
            return Select("m.ignored = 0 AND m.idEmployees = @id AND m.date BETWEEN @start AND @end AND m.date <> @date" + (onlyApproved ? " AND m.approved = 1" : ""), false, false,
                Parameter("@id", idEmployee), Parameter("@start", start), Parameter("@end", end), Parameter("@date", date));
        }

        // The movements still to be approved by the employee's superior or by the administration.
        public DataSet GetLastEmployeeMovimentsFromintervalToApproveAdmin(string idEmployee, DateTime start, DateTime end, string listIdEmployees)
        {
            // A movement qualifies when either approval flag is still 0.
            return ToApprove("(m.approved = 0 OR m.approvedBySuperior = 0)", idEmployee, start, end, listIdEmployees);
        }

        // The last movements, of any employee, made on the devices kept for tasks.
        public DataSet GetLastMovimentsExclusiveOfTaskdevices(int numberOfMovs, DateTime start, DateTime end)
        {
            // Limited to movements made on devices whose exclusiveTaskDevice flag is 1, handed to
            // First with numberOfMovs.
            return First(Select("m.ignored = 0 AND m.device IN (SELECT d.idDevices FROM Devices d WHERE d.exclusiveTaskDevice = 1) AND m.date BETWEEN @start AND @end", true, true,
                Parameter("@start", start), Parameter("@end", end)), numberOfMovs);
        }
    }
}
