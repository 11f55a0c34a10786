/*
 * Soft-deletes an employee's absence or vacation in two steps, the link row first and then the
 * record itself. It also lists an employee's unapproved vacations that lie wholly within one
 * calendar day. All the SQL comes from the format strings in the Queries part, filled with
 * quote-escaped ids and a formatted timestamp.
 */
using System;
using System.Data;

namespace Data
{
    // Absences and vacations through the queries kept in Employees.Queries.cs.
    public partial class Employees
    {
        public int delEmployeeAbsences(string idEmployee, string idAbsences)
        {
            // One timestamp stamps both the link row and the record, so the pair shares one
            // deletedAt value.
            string now = SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss");
            if (ExecuteNonQuery(string.Format(SQL_DEL_Employee_Absences, EscapeSql(idEmployee), EscapeSql(idAbsences), now)) < 0)
            {
                return -1;
            }
            // Reached only when the link update did not come back negative; zero rows updated
            // still counts as success here.
            return ExecuteNonQuery(string.Format(SQL_DEL_Absences, EscapeSql(idAbsences), now)) < 0 ? -1 : 0;
        }

        public int delEmployeeVacations(string idEmployee, string idVacations)
        {
            string now = SharedUtils.DateTimeNowToString("yyyy-MM-dd HH:mm:ss");
            if (ExecuteNonQuery(string.Format(SQL_DEL_Employee_Vacations, EscapeSql(idEmployee), EscapeSql(idVacations), now)) < 0)
            {
                return -1;
            }
            return ExecuteNonQuery(string.Format(SQL_DEL_Vacations, EscapeSql(idVacations), now)) < 0 ? -1 : 0;
        }

        // The vacations not yet approved that start and end on the date.
        public DataTable GetVacationsToApproveAdminByDate(string idEmployees, DateTime date)
        {
            return GetFromDBDataTable(string.Format(SQL_GET_Employee_VacationsByPeriodToApprove, EscapeSql(idEmployees), SharedUtils.DateTimeToString(date.Date, "yyyy-MM-dd HH:mm:ss"),
                SharedUtils.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1), "yyyy-MM-dd HH:mm:ss")));
        }
    }
}
