/*
 * Reads and writes absences, each stored as an Absences row plus an EmployeeAbsences row that
 * links it to an employee. Most reads share SelectAbsences and then add text fragments:
 * Overlapping for a date range, OnlyApproved for approval, or a reason filter.
 * EmployeeAbsencesOverlapping and EmployeeYearAbsences put these fragments together for the
 * single-employee queries. Inserts and updates build their parameters with AbsenceParameters, so
 * both statements bind the same names. Reads skip soft-deleted absences and links, and each
 * fragment starts and ends with a space or with AND, so fragments can follow each other directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // The absences of the employees: Absences, linked to an employee by EmployeeAbsences, with the flags and colours of their reason.
    public class EmployeeAbsences : MainObject
    {
        /// <summary>
        /// Ends with a space after the WHERE clause so that "AND ..." can be appended; the join to
        /// Reasons drops any absence whose reason row is missing.
        /// </summary>
        private const string SelectAbsences = "SELECT a.idAbsences, ea.idEmployee, a.startDate, a.endDate, a.numberDays, a.reason AS idReason, a.comments, a.hours, a.minutes, "
            + "a.approved, a.approvedBySuperior, r.name AS nameReason, r.abbreviation, r.backColor, r.textColor, r.differentColorsWhenMovements, r.backColorWhenMovements, "
            + "r.textColorWhenMovements, r.discountFromExpectedHours, r.countToEffectiveHours, r.discountFromCompensatoryBreak, r.absenceTimeIsAddedToTheEffectiveHoursColumn, "
            + "r.addToEffectiveHours, r.discountFromPackageHours "
            + "FROM Absences a INNER JOIN EmployeeAbsences ea ON ea.idAbsences = a.idAbsences INNER JOIN Reasons r ON r.idReasons = a.reason "
            + "WHERE a.deletedAt IS NULL AND ea.deletedAt IS NULL ";

        private const string Overlapping = " AND ((a.startDate >= @start AND a.endDate <= @end) OR (@start BETWEEN a.startDate AND a.endDate) OR (@end BETWEEN a.startDate AND a.endDate)) ";

        /// <summary>
        /// Both the approved flag and the superior's flag must be 1.
        /// </summary>
        private const string OnlyApproved = " AND a.approved = 1 AND a.approvedBySuperior = 1 ";

        /// <summary>
        /// idAbsences is set before the insert and reset to "-1" on failure, so the out value and
        /// the return code always agree.
        /// </summary>
        public int addEmployeeAbsences(string idEmployee, DateTime startDate, DateTime endDate, int numberDays, string idReason, string justification, bool approved, int hours, int minutes,
            string justificationPath, out string idAbsences, bool approvedBySuperior)
        {
            idAbsences = Guid.NewGuid().ToString();
            // Two statements in one batch share @id: the absence row, then its link to the
            // employee. justification is stored in the comments column.
            int result = ExecuteNonQuery("INSERT INTO Absences (idAbsences, startDate, endDate, numberDays, reason, comments, hours, minutes, approved, approvedBySuperior, justificationPath, updatedAt) "
                + "VALUES (@id, @start, @end, @numberDays, @reason, @comments, @hours, @minutes, @approved, @approvedBySuperior, @justificationPath, @now); "
                + "INSERT INTO EmployeeAbsences (idEmployee, idAbsences) VALUES (@idEmployee, @id)",
                AbsenceParameters(idAbsences, startDate, endDate, numberDays, idReason, justification, approved, hours, minutes, justificationPath, approvedBySuperior, new SqlParameter("@idEmployee", idEmployee)));
            // A negative result is the only failure check, and it covers the whole batch.
            if (result < 0)
            {
                idAbsences = "-1";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Rewrites every field of the absence; only rows not soft-deleted are changed, and
        /// updatedAt is reset.
        /// </summary>
        public int updateAbsences(string idAbsences, DateTime startDate, DateTime endDate, int numberDays, string idReason, string justification, bool approved, int hours, int minutes,
            string idEmployee, string justificationPath, bool approvedBySuperior)
        {
            int result = ExecuteNonQuery("UPDATE Absences SET startDate = @start, endDate = @end, numberDays = @numberDays, reason = @reason, comments = @comments, hours = @hours, minutes = @minutes, "
                + "approved = @approved, approvedBySuperior = @approvedBySuperior, justificationPath = @justificationPath, updatedAt = @now WHERE deletedAt IS NULL AND idAbsences = @id",
                AbsenceParameters(idAbsences, startDate, endDate, numberDays, idReason, justification, approved, hours, minutes, justificationPath, approvedBySuperior));
            // Any non-negative result becomes 0.
            return result < 0 ? -1 : 0;
        }

        // The approval settings of the absence's reason.
        public DataTable GetAbsence(string idAbsences)
        {
            // A soft-deleted absence returns no row.
            return GetFromDBDataTable("SELECT a.idAbsences, a.reason AS idReason, r.allSuperiorLevels, r.customApprovalLevels, r.numberOfApprovalsRequired "
                + "FROM Absences a INNER JOIN Reasons r ON r.idReasons = a.reason WHERE a.deletedAt IS NULL AND a.idAbsences = @id", new SqlParameter("@id", idAbsences));
        }

        public DataTable GetAllEmployeesAbsences(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            // @start and @end go in first; InParameters then adds the employee parameters to the
            // same list before ToArray runs, because C# evaluates arguments left to right.
            List<SqlParameter> parameters = new List<SqlParameter> { new SqlParameter("@start", startDate), new SqlParameter("@end", endDate) };
            // Rows are grouped by employee, then ordered by start date within each employee.
            return GetFromDBDataTable(SelectAbsences + "AND ea.idEmployee IN (" + InParameters("employee", listIdEmployees, parameters) + ")" + Overlapping + "ORDER BY ea.idEmployee, a.startDate",
                parameters.ToArray());
        }

        // The absences that overlap [start, stop]: the approved ones, or all of them with allAbsences.
        public DataTable GetEmployeeAbsencesFromDate(string idEmployee, DateTime start, DateTime stop, DateTime date, bool isento, bool allAbsences, bool onlyApproved)
        {
            // Only onlyApproved true with allAbsences false adds the filter; onlyApproved false
            // returns every absence too, whatever allAbsences is.
            return EmployeeAbsencesOverlapping(idEmployee, start, stop, onlyApproved && !allAbsences ? OnlyApproved : "");
        }

        // approvedOption 2 counts the absences not approved too; otherwise only the approved ones count.
        public DataTable GetEmployeeAbsencesFromDateWithOptions(string idEmployee, DateTime start, DateTime stop, DateTime date, bool isento, int approvedOption)
        {
            // For example, approvedOption 0 or 1 both add OnlyApproved.
            return EmployeeAbsencesOverlapping(idEmployee, start, stop, approvedOption == 2 ? "" : OnlyApproved);
        }

        // The absences that the system added (a system-fault reason and no comments) overlapping [start, end].
        public DataTable GetEmployeeAbsencesToRemove(string idEmployee, DateTime start, DateTime end, DateTime date, bool isento)
        {
            // The filter starts with AND and ends with a space so it fits between Overlapping and
            // ORDER BY; its reason list comes from SharedUtils.GetQuerySystemFault.
            return EmployeeAbsencesOverlapping(idEmployee, start, end, "AND a.reason IN (" + SharedUtils.GetQuerySystemFault() + ") AND (a.comments IS NULL OR a.comments = '') ");
        }

        public DataTable GetEmployeeDatePeriodAbsencesWithInclude(string idEmployee, DateTime start, DateTime end)
        {
            // No approval filter: approved and unapproved absences that overlap the range are both
            // returned.
            return EmployeeAbsencesOverlapping(idEmployee, start, end, "");
        }

        public DataTable GetEmployeeDatePeriodAbsencesByReason(string idEmployee, DateTime start, DateTime end, string idReason)
        {
            // Unlike the overlap queries, only the start date has to fall in the range, so an
            // absence that began before start is left out even if it covers the range.
            return GetFromDBDataTable(SelectAbsences + "AND ea.idEmployee = @id AND a.reason = @reason AND a.startDate BETWEEN @start AND @end ORDER BY a.startDate",
                new SqlParameter("@id", idEmployee), new SqlParameter("@reason", idReason), new SqlParameter("@start", start), new SqlParameter("@end", end));
        }

        // The absences of the year whose reason discounts from that year's vacations.
        public DataTable GetEmployeeAbsencesDiscountVacations(string idEmployee, int year, int arg2)
        {
            // Absences are counted by start date only, so one that starts in late December is
            // counted wholly in that year.
            return EmployeeYearAbsences(idEmployee, year, "r.discountFromVacations");
        }

        // The absences of the year whose reason discounts from the next year's vacations.
        public DataTable GetEmployeeAbsencesDiscountVacationsNextYear(string idEmployee, int year, int arg2)
        {
            // Uses the same year window as GetEmployeeAbsencesDiscountVacations, with a different
            // reason flag.
            return EmployeeYearAbsences(idEmployee, year, "r.discountFromVacationsNextYear");
        }

        // The employees (first column) with an absence on the date, and the absence's reason id.
        public DataTable GetEmployeesOnAbsencesFromDate(DateTime date, string idUser)
        {
            // The range spans the whole calendar day of date: a time of 14:30 becomes midnight of
            // that day through 23:59:59. Absences of soft-deleted employees are left out.
            return GetFromDBDataTable("SELECT ea.idEmployee, a.reason FROM Absences a INNER JOIN EmployeeAbsences ea ON ea.idAbsences = a.idAbsences "
                + "INNER JOIN Employees e ON e.idEmployees = ea.idEmployee WHERE a.deletedAt IS NULL AND ea.deletedAt IS NULL AND e.deletedAt IS NULL" + Overlapping + "ORDER BY ea.idEmployee",
                new SqlParameter("@start", date.Date), new SqlParameter("@end", date.Date.AddDays(1).AddSeconds(-1)));
        }

        private DataTable EmployeeAbsencesOverlapping(string idEmployee, DateTime start, DateTime end, string filter)
        {
            // filter is inserted as raw SQL between the overlap test and ORDER BY, so it must
            // begin with AND or a space and end with a space.
            return GetFromDBDataTable(SelectAbsences + "AND ea.idEmployee = @id" + Overlapping + filter + "ORDER BY a.startDate",
                new SqlParameter("@id", idEmployee), new SqlParameter("@start", start), new SqlParameter("@end", end));
        }

        private DataTable EmployeeYearAbsences(string idEmployee, int year, string reasonFlag)
        {
            // reasonFlag is raw column text placed in the SQL; the window runs from 1 January
            // 00:00:00 to 31 December 23:59:59 of the year.
            return GetFromDBDataTable(SelectAbsences + "AND ea.idEmployee = @id AND " + reasonFlag + " = 1 AND a.startDate BETWEEN @start AND @end ORDER BY a.startDate",
                new SqlParameter("@id", idEmployee), new SqlParameter("@start", new DateTime(year, 1, 1)), new SqlParameter("@end", new DateTime(year, 12, 31, 23, 59, 59)));
        }

        private static SqlParameter[] AbsenceParameters(string idAbsences, DateTime startDate, DateTime endDate, int numberDays, string idReason, string justification, bool approved,
            int hours, int minutes, string justificationPath, bool approvedBySuperior, params SqlParameter[] more)
        {
            // @now is taken here, so updatedAt records the moment the parameters are built.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", idAbsences), new SqlParameter("@start", startDate), new SqlParameter("@end", endDate), new SqlParameter("@numberDays", numberDays),
                new SqlParameter("@reason", idReason), new SqlParameter("@comments", justification), new SqlParameter("@hours", hours), new SqlParameter("@minutes", minutes),
                new SqlParameter("@approved", approved), new SqlParameter("@approvedBySuperior", approvedBySuperior), new SqlParameter("@justificationPath", justificationPath),
                new SqlParameter("@now", DateTime.Now),
            };
            // Extra parameters go last, after the fixed ones.
            parameters.AddRange(more);
            // The array is passed straight to ExecuteNonQuery.
            return parameters.ToArray();
        }
    }
}
