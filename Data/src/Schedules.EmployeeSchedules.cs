/*
 * Reads schedules, their breaks, and the tables that give an employee a schedule for a day: month
 * schedules by profile, schedule changes, service scales and school schedule scales. Most methods
 * return GetFromDBDataTable's table as it is. GetEmployeeScheduleFromInterval instead reshapes
 * month schedule rows into one row per employee with one Guid column per day. Dates are compared
 * differently by table: separate year, month and day columns, yyyymmdd or yyyymm numbers, or
 * DateTime ranges.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    // Schedules and their breaks, and which schedule an employee has on a day: the month schedule of the employee's profile,
    // a schedule change, a service scale or a school schedule scale.
    public partial class Schedules
    {
        public DataTable GetSchedule(string idSchedules)
        {
            return GetFromDBDataTable("SELECT * FROM Schedules WHERE deletedAt IS NULL AND idSchedules = @idSchedules", Parameter("@idSchedules", idSchedules));
        }

        // filter and the flag: the only caller passes "" and false, and no caller gives them a meaning.
        public DataTable getAllSchedules(string filter, bool flag)
        {
            return GetFromDBDataTable("SELECT * FROM Schedules WHERE deletedAt IS NULL ORDER BY name");
        }

        public DataTable getSchedulesBreaks(string idSchedules)
        {
            return GetFromDBDataTable("SELECT * FROM Breaks WHERE deletedAt IS NULL AND idSchedules = @idSchedules ORDER BY exitHour", Parameter("@idSchedules", idSchedules));
        }

        public DataTable getAllSchedulesBreaks()
        {
            // Sorted by schedule first, so the breaks of one schedule are adjacent and in exitHour
            // order.
            return GetFromDBDataTable("SELECT * FROM Breaks WHERE deletedAt IS NULL ORDER BY idSchedules, exitHour");
        }

        // The schedule that the month schedule of the employee's profile sets on that day.
        public DataTable GetEmployeeScheduleFromDate(string idEmployee, DateTime date)
        {
            // All joins are inner, so the result is empty when the employee, the profile's month
            // schedule for that year and month, its day row or the schedule is absent or deleted.
            return GetFromDBDataTable("SELECT s.* FROM Employees e INNER JOIN MonthSchedule ms ON ms.idProfile = e.idProfile " +
                "INNER JOIN MonthScheduleDays msd ON msd.idMonthSchedule = ms.idMonthSchedule INNER JOIN Schedules s ON s.idSchedules = msd.idSchedule " +
                "WHERE e.deletedAt IS NULL AND ms.deletedAt IS NULL AND s.deletedAt IS NULL AND e.idEmployees = @idEmployee AND ms.year = @year AND ms.month = @month AND msd.day = @day",
                Parameter("@idEmployee", idEmployee), Parameter("@year", date.Year), Parameter("@month", date.Month), Parameter("@day", date.Day));
        }

        public DataTable GetEmployeeScheduleChangeFromDate(string idEmployee, DateTime date)
        {
            return GetFromDBDataTable(SchedulesChangesSelect + "idEmployee = @idEmployee AND year = @year AND month = @month AND day = @day",
                Parameter("@idEmployee", idEmployee), Parameter("@year", date.Year), Parameter("@month", date.Month), Parameter("@day", date.Day));
        }

        public DataTable GetSchedulesChanges(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@start", DayNumber(startDate)), Parameter("@end", DayNumber(endDate)) };
            // The yyyymmdd number built in SQL from year, month and day sorts like the calendar,
            // so BETWEEN on it covers whole days; DayNumber drops the time of startDate and
            // endDate.
            return GetFromDBDataTable(SchedulesChangesSelect + "idEmployee IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND year * 10000 + month * 100 + day BETWEEN @start AND @end ORDER BY idEmployee, year, month, day",
                parameters.ToArray());
        }

        /// <summary>
        /// Ends in "AND " so callers append their own condition straight after it.
        /// </summary>
        private const string SchedulesChangesSelect = "SELECT idSchedulesChanges, idEmployee, day, month, year, idScheduleBefore, idScheduleAfter FROM SchedulesChanges WHERE deletedAt IS NULL AND ";

        private static int DayNumber(DateTime date)
        {
            // Packs the date as yyyymmdd: year Y, month 3, day 5 gives Y * 10000 + 305. Month and
            // day cannot collide because month * 100 + day stays below 10000.
            return date.Year * 10000 + date.Month * 100 + date.Day;
        }

        // One row per employee of the quoted list: idEmployees and, for each day of the interval, a column "yyyy-MM-dd" with the id of the
        // schedule that the month schedule of the employee's profile sets on that day (Guid.Empty when none).
        public DataTable GetEmployeeScheduleFromInterval(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            // Months are compared as year * 100 + month, so every day row of each month the
            // interval touches is read; days outside the interval are dropped below.
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@startMonth", startDate.Year * 100 + startDate.Month), Parameter("@endMonth", endDate.Year * 100 + endDate.Month) };
            // The LEFT JOINs keep employees with no month schedule; their row then has null year,
            // month, day and schedule.
            DataTable days = GetFromDBDataTable("SELECT e.idEmployees, ms.year, ms.month, msd.day, msd.idSchedule FROM Employees e " +
                "LEFT JOIN MonthSchedule ms ON ms.idProfile = e.idProfile AND ms.deletedAt IS NULL AND ms.year * 100 + ms.month BETWEEN @startMonth AND @endMonth " +
                "LEFT JOIN MonthScheduleDays msd ON msd.idMonthSchedule = ms.idMonthSchedule " +
                "WHERE e.deletedAt IS NULL AND e.idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") ORDER BY e.idEmployees",
                parameters.ToArray());
            if (days == null)
            {
                return null;
            }
            DataTable result = new DataTable();
            result.Columns.Add("idEmployees", typeof(string));
            // startDate is cut to midnight but endDate is not, so the last day gets a column
            // whenever its midnight is not after endDate. With a start at 08:00 on one day and an
            // end at 00:00 two days later, three columns are made.
            for (DateTime day = startDate.Date; day <= endDate; day = day.AddDays(1))
            {
                result.Columns.Add(day.ToString("yyyy-MM-dd"), typeof(Guid)).DefaultValue = Guid.Empty;
            }
            // The key on idEmployees lets Rows.Find return the row already made for an employee,
            // so each employee gets exactly one row.
            result.PrimaryKey = new[] { result.Columns["idEmployees"] };
            foreach (DataRow row in days.Rows)
            {
                // Rows.Add with a single value fills idEmployees and leaves every day column at
                // its Guid.Empty default.
                DataRow employee = result.Rows.Find(row["idEmployees"]) ?? result.Rows.Add(row["idEmployees"]);
                // The pattern test skips the null day of an unmatched LEFT JOIN. The DaysInMonth
                // test skips a day number past the month's end, which would make the DateTime
                // constructor throw. TryParse skips a null or unreadable schedule id.
                if (row["day"] is int day && day <= DateTime.DaysInMonth((int)row["year"], (int)row["month"]) && Guid.TryParse(row["idSchedule"].ToString(), out Guid idSchedule))
                {
                    string column = new DateTime((int)row["year"], (int)row["month"], day).ToString("yyyy-MM-dd");
                    // Only days inside the interval have a column; when two rows give the same
                    // day, the one read last wins.
                    if (result.Columns.Contains(column))
                    {
                        employee[column] = idSchedule;
                    }
                }
            }
            // Marks the built rows unchanged, so the table carries no pending additions.
            result.AcceptChanges();
            return result;
        }

        public DataTable GetEmployeesServiceScale(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@start", startDate), Parameter("@end", endDate) };
            // BETWEEN on the date column is inclusive at both ends and uses the DateTime values as
            // given.
            return GetFromDBDataTable("SELECT idScaleServiceSchedules, idScaleServices, idEmployees, date, idSchedules FROM ScaleServiceSchedules " +
                "WHERE deletedAt IS NULL AND idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND date BETWEEN @start AND @end ORDER BY idEmployees, date",
                parameters.ToArray());
        }

        // The schedule of each profile's month schedule on that day.
        public DataTable GetDateIdSchedules(DateTime date)
        {
            // The Schedules join is a LEFT JOIN, so a day whose schedule is absent or deleted
            // still gives a row, with isento null.
            return GetFromDBDataTable("SELECT ms.idProfile, msd.idSchedule, s.isento FROM MonthSchedule ms INNER JOIN MonthScheduleDays msd ON msd.idMonthSchedule = ms.idMonthSchedule " +
                "LEFT JOIN Schedules s ON s.idSchedules = msd.idSchedule AND s.deletedAt IS NULL WHERE ms.deletedAt IS NULL AND ms.year = @year AND ms.month = @month AND msd.day = @day ORDER BY ms.idProfile",
                Parameter("@year", date.Year), Parameter("@month", date.Month), Parameter("@day", date.Day));
        }

        // idUser and date: no table of this code limits a user's employees or dates a profile, so the enabled employees of the profile are all.
        public DataTable GetAllProfileEmployees(string idProfile, string idUser, DateTime date)
        {
            return GetFromDBDataTable("SELECT idEmployees, number, name FROM Employees WHERE deletedAt IS NULL AND enable = 1 AND idProfile = @idProfile ORDER BY number", Parameter("@idProfile", idProfile));
        }

        public DataTable GetAllSchoolSchedules()
        {
            return GetFromDBDataTable("SELECT idSchoolSchedules, startTime, endTime FROM SchoolSchedules WHERE deletedAt IS NULL");
        }

        // The school schedule scale given to the employee for a period that holds the day.
        public DataTable GetSchoolSchedulesScalesByEmployeeAndDate(string idEmployee, DateTime date)
        {
            // The test is an overlap: a period counts if it starts by the day's last second and
            // ends on or after its midnight, and @end is that last second, one before the next
            // midnight. Rows come newest start first, so the first row is the period that began
            // latest.
            return GetFromDBDataTable("SELECT sss.idSchoolSchedulesScales, sss.name, sss.mondaySchoolSchedules, sss.tuesdaySchoolSchedules, sss.wednesdaySchoolSchedules, " +
                "sss.thursdaySchoolSchedules, sss.fridaySchoolSchedules, sss.saturdaySchoolSchedules, sss.sundaySchoolSchedules " +
                "FROM EmployeesSchoolSchedulesScales esss INNER JOIN SchoolSchedulesScales sss ON sss.idSchoolSchedulesScales = esss.idSchoolSchedulesScales " +
                "WHERE esss.deletedAt IS NULL AND sss.deletedAt IS NULL AND esss.idEmployees = @idEmployee AND esss.startDate <= @end AND esss.endDate >= @start ORDER BY esss.startDate DESC",
                Parameter("@idEmployee", idEmployee), Parameter("@start", date.Date), Parameter("@end", date.Date.AddDays(1).AddSeconds(-1)));
        }
    }
}
