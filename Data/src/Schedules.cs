/*
 * Writes and reads the per-day work resume of employees, its extra-hour intervals, the ExtraHours
 * records and the extra-hour type tables, using SQL with named parameters. The full add and change
 * of a work resume zip the WorkResumeColumns list with a values array, so the column names,
 * parameter names and values all follow one order. Smaller updates go through UpdateWorkResume
 * with a fixed SET fragment. Deletes only stamp deletedAt, and the WorkResume and extra-hour
 * queries skip stamped rows. Write, which the sequence methods of this class also use, turns the
 * row-count result into 0 for success or -1 for failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace Data
{
    // The daily work resume of each employee and its extra-hour records.
    public partial class Schedules : MainObject
    {
        // The WorkResume columns that changeWorkResume and addWorkResume write, in the order of their parameters.
        private static readonly string[] WorkResumeColumns = ("idEmployee date idSchedule onAbsences onVacancies changedSchedule isento expectedWorkHours efectiveWorkHours " +
            "extraHours comments resumeInfo late fault lateTime existExceptions expectedBreakHours breakHours absenceHours absenceMinutes removeBreakHour " +
            "fullEfectiveWorkHours hoursPackageTime m1 m2 m3 m4 m5 m6 m7 m8 m9 m10 extraDiurnal extraStart extraEnd extraNight extraNightStart extraNightEnd " +
            "weeklyComplementaryBreakUntil8h weeklyComplementaryBreakAfter8h holidayUntil8h holidayAfter8h compensatoryBreak weeklyRequiredBreakUntil8h " +
            "weeklyRequiredBreakAfter8h meal compensatoryBreakSeconds isPackageHoursDay hasExceptions extraHoursToDisplay textColor backColor absenceDescription " +
            "absenceDescriptionDetails absenceDescriptionCode absenceDescriptionOnlyName startOfDay endOfDay nightWork extraHoursManual extraHoursManualValue " +
            "hasMovementsToApprove hasAbsencesToApprove hasVacationsToApprove hasHoursPackageToApprove isHoliday").Split(' ');

        /// <summary>
        /// Rewrites every column in WorkResumeColumns, plus day, month and year, on one live work
        /// resume. extraHoursAproved, fundament, validationObs and closed are left as they are.
        /// Returns 0 even when no row matches.
        /// </summary>
        public int changeWorkResume(string idWorkResume, string idEmployee, DateTime date, string idSchedule, bool onAbsences, bool onVacancies, bool changedSchedule, bool isento, DateTime expectedWorkHours, DateTime efectiveWorkHours, DateTime extraHours, string comments, string resumeInfo, bool late, bool fault, DateTime lateTime, bool existExceptions, DateTime expectedBreakHours, DateTime breakHours, int absenceHours, int absenceMinutes, bool removeBreakHour, DateTime fullEfectiveWorkHours, DateTime hoursPackage, DateTime m1, DateTime m2, DateTime m3, DateTime m4, DateTime m5, DateTime m6, DateTime m7, DateTime m8, DateTime m9, DateTime m10, DateTime extraDiurnal, DateTime extraStart, DateTime extraEnd, DateTime extraNight, DateTime extraNightStart, DateTime extraNightEnd, DateTime weeklyComplementaryBreakUntil8h, DateTime weeklyComplementaryBreakAfter8h, DateTime holidayUntil8h, DateTime holidayAfter8h, DateTime compensatoryBreak, DateTime weeklyRequiredBreakUntil8h, DateTime weeklyRequiredBreakAfter8h, int meal, int compensatoryBreakSeconds, bool isPackageHoursDay, bool hasExceptions, string extraHoursToDisplay, string textColor, string backColor, string absenceDescription, string absenceDescriptionDetails, string absenceDescriptionCode, string absenceDescriptionOnlyName, DateTime startOfDay, DateTime endOfDay, DateTime nightWork, bool extraHoursManual, DateTime extraHoursManualValue, bool hasMovementsToApprove, bool hasAbsencesToApprove, bool hasVacationsToApprove, bool hasHoursPackageToApprove, bool isHoliday)
        {
            // This array must follow WorkResumeColumns index by index. For example, hoursPackage
            // reaches column hoursPackageTime only through its position. An array shorter than the
            // column list makes WorkResumeParameters throw IndexOutOfRangeException.
            object[] values = { idEmployee, date, idSchedule, onAbsences, onVacancies, changedSchedule, isento, expectedWorkHours, efectiveWorkHours, extraHours, comments, resumeInfo, late, fault, lateTime, existExceptions, expectedBreakHours, breakHours, absenceHours, absenceMinutes, removeBreakHour, fullEfectiveWorkHours, hoursPackage, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, extraDiurnal, extraStart, extraEnd, extraNight, extraNightStart, extraNightEnd, weeklyComplementaryBreakUntil8h, weeklyComplementaryBreakAfter8h, holidayUntil8h, holidayAfter8h, compensatoryBreak, weeklyRequiredBreakUntil8h, weeklyRequiredBreakAfter8h, meal, compensatoryBreakSeconds, isPackageHoursDay, hasExceptions, extraHoursToDisplay, textColor, backColor, absenceDescription, absenceDescriptionDetails, absenceDescriptionCode, absenceDescriptionOnlyName, startOfDay, endOfDay, nightWork, extraHoursManual, extraHoursManualValue, hasMovementsToApprove, hasAbsencesToApprove, hasVacationsToApprove, hasHoursPackageToApprove, isHoliday };
            List<SqlParameter> parameters = WorkResumeParameters(WorkResumeColumns, values, date);
            // Each parameter name without its @ gives the column, so @late yields "late = @late".
            // This includes @day, @month and @year, so those three columns are also set from date.
            string sql = "UPDATE WorkResume SET " + string.Join(", ", parameters.Select(p => p.ParameterName.Substring(1) + " = " + p.ParameterName)) + " WHERE idWorkResume = @idWorkResume AND deletedAt IS NULL";
            // Added after the SET list is built, so idWorkResume appears only in the WHERE clause
            // and is never rewritten.
            parameters.Add(Parameter("@idWorkResume", idWorkResume));
            return Write(sql, parameters.ToArray());
        }

        public string addWorkResume(string idEmployee, DateTime date, string idSchedule, bool onAbsences, bool onVacancies, bool changedSchedule, bool isento, DateTime expectedWorkHours, DateTime efectiveWorkHours, DateTime extraHours, string comments, string resumeInfo, bool late, bool fault, DateTime lateTime, bool existExceptions, DateTime expectedBreakHours, DateTime breakHours, int absenceHours, int absenceMinutes, bool removeBreakHour, bool extraHoursAproved, string fundament, string validationObs, DateTime fullEfectiveWorkHours, DateTime hoursPackage, DateTime m1, DateTime m2, DateTime m3, DateTime m4, DateTime m5, DateTime m6, DateTime m7, DateTime m8, DateTime m9, DateTime m10, DateTime extraDiurnal, DateTime extraStart, DateTime extraEnd, DateTime extraNight, DateTime extraNightStart, DateTime extraNightEnd, DateTime weeklyComplementaryBreakUntil8h, DateTime weeklyComplementaryBreakAfter8h, DateTime holidayUntil8h, DateTime holidayAfter8h, DateTime compensatoryBreak, DateTime weeklyRequiredBreakUntil8h, DateTime weeklyRequiredBreakAfter8h, int meal, int compensatoryBreakSeconds, bool isPackageHoursDay, bool hasExceptions, string extraHoursToDisplay, string textColor, string backColor, string absenceDescription, string absenceDescriptionDetails, string absenceDescriptionCode, string absenceDescriptionOnlyName, DateTime startOfDay, DateTime endOfDay, DateTime nightWork, bool extraHoursManual, DateTime extraHoursManualValue, bool hasMovementsToApprove, bool hasAbsencesToApprove, bool hasVacationsToApprove, bool hasHoursPackageToApprove, bool isHoliday)
        {
            string idWorkResume = Guid.NewGuid().ToString();
            // The four trailing values match, in order, the four names that the next line appends
            // to WorkResumeColumns.
            object[] values = { idEmployee, date, idSchedule, onAbsences, onVacancies, changedSchedule, isento, expectedWorkHours, efectiveWorkHours, extraHours, comments, resumeInfo, late, fault, lateTime, existExceptions, expectedBreakHours, breakHours, absenceHours, absenceMinutes, removeBreakHour, fullEfectiveWorkHours, hoursPackage, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, extraDiurnal, extraStart, extraEnd, extraNight, extraNightStart, extraNightEnd, weeklyComplementaryBreakUntil8h, weeklyComplementaryBreakAfter8h, holidayUntil8h, holidayAfter8h, compensatoryBreak, weeklyRequiredBreakUntil8h, weeklyRequiredBreakAfter8h, meal, compensatoryBreakSeconds, isPackageHoursDay, hasExceptions, extraHoursToDisplay, textColor, backColor, absenceDescription, absenceDescriptionDetails, absenceDescriptionCode, absenceDescriptionOnlyName, startOfDay, endOfDay, nightWork, extraHoursManual, extraHoursManualValue, hasMovementsToApprove, hasAbsencesToApprove, hasVacationsToApprove, hasHoursPackageToApprove, isHoliday, idWorkResume, extraHoursAproved, fundament, validationObs };
            List<SqlParameter> parameters = WorkResumeParameters(WorkResumeColumns.Concat(new[] { "idWorkResume", "extraHoursAproved", "fundament", "validationObs" }).ToArray(), values, date);
            // The column list and the VALUES list are built from the same parameter list, so they
            // stay aligned. day, month and year are inserted from date.
            string sql = "INSERT INTO WorkResume (" + string.Join(", ", parameters.Select(p => p.ParameterName.Substring(1))) + ") VALUES (" + string.Join(", ", parameters.Select(p => p.ParameterName)) + ")";
            return Write(sql, parameters.ToArray()) < 0 ? "-1" : idWorkResume;
        }

        // One parameter per column (named after it), plus the day, month and year of the date.
        private static List<SqlParameter> WorkResumeParameters(string[] columns, object[] values, DateTime date)
        {
            // Parameter i is named "@" + columns[i] and takes values[i]; the two arrays are
            // matched by index only.
            List<SqlParameter> parameters = columns.Select((column, i) => Parameter("@" + column, values[i])).ToList();
            // Appended after the columns. Both callers turn every parameter into a column, so day,
            // month and year are always written. Example: a date on day 7 of month 2 gives @day 7
            // and @month 2.
            parameters.Add(Parameter("@day", date.Day));
            parameters.Add(Parameter("@month", date.Month));
            parameters.Add(Parameter("@year", date.Year));
            return parameters;
        }

        public int changeWorkResumeIsPackageHoursDay(string idWorkResume, bool isPackageHoursDay)
        {
            return UpdateWorkResume(idWorkResume, "isPackageHoursDay = @value", Parameter("@value", isPackageHoursDay));
        }

        public int changeWorkResumeClosedState(string idWorkResume, bool closedState)
        {
            // CheckIfDayIsLocked counts rows with closed = 1.
            return UpdateWorkResume(idWorkResume, "closed = @value", Parameter("@value", closedState));
        }

        public int changeWorkResumeExtraHoursManual(string idWorkResume, bool extraHoursManual, DateTime extraHoursManualValue)
        {
            return UpdateWorkResume(idWorkResume, "extraHoursManual = @manual, extraHoursManualValue = @value", Parameter("@manual", extraHoursManual), Parameter("@value", extraHoursManualValue));
        }

        public int changeWorkResumeExtraHoursToDisplay(string idWorkResume, DateTime extraHours, string extraHoursToDisplay)
        {
            return UpdateWorkResume(idWorkResume, "extraHours = @extraHours, extraHoursToDisplay = @display", Parameter("@extraHours", extraHours), Parameter("@display", extraHoursToDisplay));
        }

        public int changeWorkResumeAbsenceInfo(string idWorkResume, string absenceDescription, string absenceDescriptionDetails, string absenceDescriptionCode, string absenceDescriptionOnlyName, string textColor, string backColor)
        {
            return UpdateWorkResume(idWorkResume, "absenceDescription = @description, absenceDescriptionDetails = @details, absenceDescriptionCode = @code, absenceDescriptionOnlyName = @onlyName, textColor = @textColor, backColor = @backColor",
                Parameter("@description", absenceDescription), Parameter("@details", absenceDescriptionDetails), Parameter("@code", absenceDescriptionCode), Parameter("@onlyName", absenceDescriptionOnlyName), Parameter("@textColor", textColor), Parameter("@backColor", backColor));
        }

        public int UpdateWorkResumeIsHoliday(string idWorkResume, bool isHoliday)
        {
            return UpdateWorkResume(idWorkResume, "isHoliday = @value", Parameter("@value", isHoliday));
        }

        public int delWorkResume(string idWorkResume)
        {
            // Stamps the resume row only; its WorkResumeExtraHours intervals stay live until
            // DeleteWorkResumeExtraHours stamps them.
            return UpdateWorkResume(idWorkResume, "deletedAt = @now", Parameter("@now", DateTime.Now));
        }

        private int UpdateWorkResume(string idWorkResume, string assignments, params SqlParameter[] parameters)
        {
            // assignments is pasted into the SQL text, so it should be a fixed fragment like those
            // above, with every value passed as a parameter. @idWorkResume is appended last, so
            // assignments must not use that name for anything else.
            return Write("UPDATE WorkResume SET " + assignments + " WHERE idWorkResume = @idWorkResume AND deletedAt IS NULL", parameters.Append(Parameter("@idWorkResume", idWorkResume)).ToArray());
        }

        // The work resumes of one employee, or of a quoted list of employees when idEmployee is empty, with the employee's name and
        // the expected, effective and extra hours in minutes.
        public DataTable GetWorkResume(DateTime startDate, DateTime endDate, string idEmployee, string listIdEmployees)
        {
            // @idEmployee is added even when the IN list is used; a parameter the query never
            // references does not change the result.
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@idEmployee", idEmployee), Parameter("@start", startDate), Parameter("@end", endDate) };
            // A null or empty idEmployee switches to the list. The parameters list is handed to
            // InParameters before ToArray is called, so anything InParameters adds goes out with
            // the query.
            string employees = string.IsNullOrEmpty(idEmployee) ? "wr.idEmployee IN (" + InParameters("employee", listIdEmployees, parameters) + ")" : "wr.idEmployee = @idEmployee";
            // idEmployees and minWorkHours repeat idEmployee and expectedWorkHours under other
            // names. The LEFT JOIN keeps resumes whose employee row is missing, giving them a NULL
            // emplName. BETWEEN includes both bounds.
            DataTable dt = GetFromDBDataTable("SELECT wr.*, wr.idEmployee AS idEmployees, wr.expectedWorkHours AS minWorkHours, e.name AS emplName FROM WorkResume wr LEFT JOIN Employees e ON e.idEmployees = wr.idEmployee " +
                "WHERE wr.deletedAt IS NULL AND " + employees + " AND wr.date BETWEEN @start AND @end ORDER BY wr.idEmployee, wr.date",
                parameters.ToArray());
            // A null table from GetFromDBDataTable is passed on as null, not as an empty table.
            if (dt == null)
            {
                return null;
            }
            // Each pair adds an int column of minutes taken from the hour and minute of a time
            // column. For example, 01:45:30 gives 105, and a NULL, which is DBNull rather than
            // DateTime, gives 0. The date part and the seconds are ignored, so the largest
            // possible value is 1439.
            foreach ((string minutes, string time) in new[] { ("HoursExtra", "extraHours"), ("HoursExpectedWork", "expectedWorkHours"), ("HoursEfectiveWork", "efectiveWorkHours") })
            {
                dt.Columns.Add(minutes, typeof(int));
                foreach (DataRow row in dt.Rows)
                {
                    row[minutes] = row[time] is DateTime value ? value.Hour * 60 + value.Minute : 0;
                }
            }
            // Marks the filled rows Unchanged, so the added minute values are not seen as pending
            // edits.
            dt.AcceptChanges();
            return dt;
        }

        public bool CheckIfDayIsLocked(string idEmployee, DateTime date)
        {
            return IsDayLocked("closed", idEmployee, date);
        }

        public bool CheckIfDayIsLockedToEmployees(string idEmployee, DateTime date)
        {
            // closedToEmployees is a separate flag from the closed flag that CheckIfDayIsLocked
            // reads.
            return IsDayLocked("closedToEmployees", idEmployee, date);
        }

        private bool IsDayLocked(string lockColumn, string idEmployee, DateTime date)
        {
            // lockColumn is pasted into the SQL; only the two fixed names above reach it. The
            // range covers the whole calendar day of date, whatever its time: 14:30 on a day gives
            // 00:00:00 to 23:59:59 of that day. One live locked row is enough to lock the day.
            return ExecuteScalar("SELECT COUNT(*) FROM WorkResume WHERE deletedAt IS NULL AND idEmployee = @idEmployee AND date BETWEEN @start AND @end AND " + lockColumn + " = 1",
                Parameter("@idEmployee", idEmployee), Parameter("@start", date.Date), Parameter("@end", date.Date.AddDays(1).AddSeconds(-1))) > 0;
        }

        // The extra-hour intervals of one work resume; toDelete starts at 1 for the caller to mark the intervals it keeps.
        public DataTable GetWorkResumeExtraHoursDetails(string idWorkResume)
        {
            // Rows come back ordered by extraStart, so intervals arrive in time order.
            return GetFromDBDataTable("SELECT idWorkResumeExtraHours, idWorkResume, extraHours, extraStart, extraEnd, extraHoursApproved, CAST(1 AS int) AS toDelete FROM WorkResumeExtraHours " +
                "WHERE deletedAt IS NULL AND idWorkResume = @idWorkResume ORDER BY extraStart", Parameter("@idWorkResume", idWorkResume));
        }

        public int AddWorkResumeExtraHours(string idWorkResume, DateTime extraStart, DateTime extraEnd, DateTime extraHours, bool extraHoursApproved)
        {
            // Returns Write's 0 or -1, not the new interval's id; the id can only be found by
            // reading the details again.
            return Write("INSERT INTO WorkResumeExtraHours (idWorkResumeExtraHours, idWorkResume, extraHours, extraStart, extraEnd, extraHoursApproved) VALUES (@id, @idWorkResume, @extraHours, @extraStart, @extraEnd, @approved)",
                Parameter("@id", Guid.NewGuid().ToString()), Parameter("@idWorkResume", idWorkResume), Parameter("@extraHours", extraHours), Parameter("@extraStart", extraStart), Parameter("@extraEnd", extraEnd), Parameter("@approved", extraHoursApproved));
        }

        public int DeleteWorkResumeExtraHours(string idWorkResume)
        {
            // Stamps every live interval of the work resume, while DeleteWorkResumeExtraHoursById
            // stamps a single interval.
            return Write("UPDATE WorkResumeExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idWorkResume = @id", Parameter("@now", DateTime.Now), Parameter("@id", idWorkResume));
        }

        public int DeleteWorkResumeExtraHoursById(string idWorkResumeExtraHours)
        {
            return Write("UPDATE WorkResumeExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idWorkResumeExtraHours = @id", Parameter("@now", DateTime.Now), Parameter("@id", idWorkResumeExtraHours));
        }

        // quantity is a number of hours as the caller's culture writes it; "NULL" as idTypeExtraHoursByCountry means none.
        public int AddExtraHours(DateTime date, string quantity, string idTypeExtrahours, string idEmployees, string idTypeExtraHoursByCountry, DateTime dateOfProccess)
        {
            // NumberStyles.Float allows a sign, an exponent and a decimal mark but no thousands
            // separator, read in the current culture. In a culture with a comma decimal mark "1,5"
            // is 1.5, but under en-US "1,5" fails, and the method logs and returns -1 without
            // writing.
            if (!double.TryParse(quantity, NumberStyles.Float, CultureInfo.CurrentCulture, out double hours))
            {
                Log.Error("AddExtraHours: quantity is not a number: " + quantity);
                return -1;
            }
            // The parsed double is stored, not the text, and the literal "NULL" becomes a null
            // parameter.
            return Write("INSERT INTO ExtraHours (idExtraHours, idEmployees, date, quantity, idTypeExtraHours, idTypeExtraHoursByCountry, dateOfProccess) VALUES (@id, @idEmployees, @date, @quantity, @idType, @idTypeByCountry, @dateOfProccess)",
                Parameter("@id", Guid.NewGuid().ToString()), Parameter("@idEmployees", idEmployees), Parameter("@date", date), Parameter("@quantity", hours), Parameter("@idType", idTypeExtrahours),
                Parameter("@idTypeByCountry", idTypeExtraHoursByCountry == "NULL" ? null : idTypeExtraHoursByCountry), Parameter("@dateOfProccess", dateOfProccess));
        }

        public int DelExtraHours(string idExtraHours)
        {
            return Write("UPDATE ExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idExtraHours = @id", Parameter("@now", DateTime.Now), Parameter("@id", idExtraHours));
        }

        // The extra hours that the processing of that day wrote.
        public int DelExtraHoursFromEmployeeOnDate(string idEmployees, DateTime date)
        {
            // Filters on dateOfProccess, the processing day, not on the extra-hours date; the
            // range covers the whole of that day.
            return Write("UPDATE ExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND dateOfProccess BETWEEN @start AND @end",
                Parameter("@now", DateTime.Now), Parameter("@idEmployees", idEmployees), Parameter("@start", date.Date), Parameter("@end", date.Date.AddDays(1).AddSeconds(-1)));
        }

        // listIdEmployees: a quoted list of ids; the extra hours that the processing of the period wrote.
        public int DeleteExtraHoursFromEmployeeOnPeriod(string listIdEmployees, DateTime startDate, DateTime endDate)
        {
            List<SqlParameter> parameters = new List<SqlParameter> { Parameter("@now", DateTime.Now), Parameter("@start", startDate), Parameter("@end", endDate) };
            // startDate and endDate are used as given, so an endDate at 00:00 leaves out a record
            // processed at 10:00 on that day.
            return Write("UPDATE ExtraHours SET deletedAt = @now WHERE deletedAt IS NULL AND idEmployees IN (" + InParameters("employee", listIdEmployees, parameters) + ") AND dateOfProccess BETWEEN @start AND @end",
                parameters.ToArray());
        }

        public DataSet GetEmployeeExtraHours(string idEmployees, DateTime date)
        {
            // The range turns date into 00:00:00 to 23:59:59 of that day and filters on date,
            // while the deletes above filter on dateOfProccess.
            return GetFromDB(ExtraHoursSelect + "ORDER BY date", Parameter("@idEmployees", idEmployees), Parameter("@start", date.Date), Parameter("@end", date.Date.AddDays(1).AddSeconds(-1)));
        }

        // idTypeExtraHours: the facade's only caller passes "" and no caller gives it a meaning.
        public DataTable GetEmployeeDatePeriodExtraHours(string idEmployees, DateTime startDate, DateTime endDate, string idTypeExtraHours)
        {
            // startDate and endDate go into the query unchanged, with no widening to whole days.
            return GetFromDBDataTable(ExtraHoursSelect + "ORDER BY date", Parameter("@idEmployees", idEmployees), Parameter("@start", startDate), Parameter("@end", endDate));
        }

        private const string ExtraHoursSelect = "SELECT idExtraHours, idEmployees, date, quantity, idTypeExtraHours, idTypeExtraHoursByCountry, dateOfProccess FROM ExtraHours " +
            "WHERE deletedAt IS NULL AND idEmployees = @idEmployees AND date BETWEEN @start AND @end ";

        // The types of extra hours, their factor and their limit of hours.
        public DataTable GetAllTypeExtraHours()
        {
            return GetFromDBDataTable("SELECT idTypeExtraHours, factor, numberHours FROM TypeExtraHours WHERE deletedAt IS NULL ORDER BY idTypeExtraHours");
        }

        public DataTable GetTypeExtraHoursByCountry(string idCountry)
        {
            // Same columns as GetAllTypeExtraHours, plus idTypeExtraHoursByCountry, the id that
            // AddExtraHours can store.
            return GetFromDBDataTable("SELECT idTypeExtraHoursByCountry, idTypeExtraHours, factor, numberHours FROM TypeExtraHoursByCountry WHERE deletedAt IS NULL AND idCountry = @idCountry ORDER BY idTypeExtraHours",
                Parameter("@idCountry", idCountry));
        }

        public DataTable GetEmployeesTypeExtraHours(string idEmployees)
        {
            // Per-employee rows with the same columns; these three type tables are read separately
            // and never merged here.
            return GetFromDBDataTable("SELECT idTypeExtraHours, factor, numberHours FROM EmployeesTypeExtraHours WHERE deletedAt IS NULL AND idEmployees = @idEmployees ORDER BY idTypeExtraHours",
                Parameter("@idEmployees", idEmployees));
        }

        private int Write(string sql, params SqlParameter[] parameters)
        {
            // Any non-negative count becomes 0, even 0 rows affected, so callers see success when
            // a WHERE matched nothing. Only a negative result becomes -1.
            return ExecuteNonQuery(sql, parameters) < 0 ? -1 : 0;
        }


    }
}
