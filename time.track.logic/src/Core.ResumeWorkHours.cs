/*
 * Recomputes the stored daily work summary for one employee, either for a single day or across a
 * range of days. RecalcEmployeeData walks the range one day at a time and, for each day up to
 * today, calls ResumeWorkHours and then refreshes contingent values. ResumeWorkHours takes its
 * existing summary row, movements, absences and vacations from the preloaded tables it is given.
 * It also calls AddMonthAbsence, DiscountVacationsDayIfWork and other helpers, which read and
 * write the database directly. It then takes one of three branches (scheduled workday, workday
 * with no schedule, vacation or holiday) to derive expected, effective, overtime and break times,
 * and passes them to SaveWorkResume. Exceptions are logged with the account id as a prefix in
 * cloud mode and are then swallowed, so callers receive false or nothing at all.
 */
using System;
using System.Data;
using System.Linq;
using time.track.utils;
using System.Diagnostics;
using Utils = time.track.utils.Utils;

namespace time.track.logic
{
    public partial class Core
    {

        /// <summary>
        /// Runs ResumeWorkHours and the contingent refresh for each day from startDate through
        /// endDate, sharing one employee table and one EmployeeParameters instance across all of
        /// those days.
        /// </summary>
        private void RecalcEmployeeData(string idEmployees, DateTime startDate, DateTime endDate, bool closeDays, bool recalcMovements, EmployeesWorkResumeInformation
            employeesWorkResumeInformation,
            DataTable dtAllAbsences, DataTable dtAllVacations, DataTable dtAllMovements, DataTable dtAllWorkResumes)
        {
            try
            {
                // Truncating to midnight keeps every later value of startDate at midnight, because
                // the loop only ever adds whole days.
                startDate = startDate.Date;
                // Moves endDate to the last second of its day, so an end date given at 14:30
                // becomes 23:59:59 of that same day.
                endDate = endDate.Date.AddDays(1.0).AddSeconds(-1.0);
                // Looks for the employee in the cached auxiliary table first and falls back to the
                // database only when no cached row matches. The id is concatenated straight into
                // the filter expression.
                DataRow[] employeeRows = _logic.Parameters.AllAuxTab.Employees.Select("idEmployees = '" + idEmployees +
                    "'");
                DataTable dtEmployee = employeeRows.Length == 0 ? _logic.DbMethods.getEmployee(idEmployees, false) :
                    employeeRows.CopyToDataTable();
                EmployeeParameters employeeParameters = new EmployeeParameters(_logic);
                // The parameters are loaded once, before the loop, and every day in the range
                // reuses them.
                employeeParameters.GetEmployeeParameters(dtEmployee, idEmployees, true, true);
                DataTable employeeContingent = _logic.DbMethods.getEmployeeContingent(idEmployees);
                // The bound is the end date's midnight plus one minute, and startDate is always at
                // midnight. The last day is therefore included and the day after it is not.
                while (startDate <= endDate.Date.AddMinutes(1.0))
                {
                    // Days later than today get no summary, but the loop still advances past them.
                    if (startDate <= DateTime.Now.Date)
                    {
                        ResumeWorkHours(idEmployees, startDate, closeDays, recalcMovements, dtEmployee,
                            employeeParameters, employeesWorkResumeInformation, dtAllAbsences, dtAllVacations,
                            dtAllMovements, dtAllWorkResumes);
                        // This inner try ensures that a contingent failure on one day is logged
                        // without stopping the days after it.
                        try
                        {
                            if (employeeContingent != null && employeeContingent.Rows.Count > 0)
                            {
                                // The contingent totals for the day are computed first. After
                                // that, each reason linked to each contingent is recalculated for
                                // the same day.
                                CalcEmployeeContingent(idEmployees, employeeContingent, startDate);
                                foreach (DataRow contingentRow in employeeContingent.Rows)
                                {
                                    DataTable reasonsContingentByContigent = _logic.DbMethods.getReasonsContingentByContigent(contingentRow["idContingent"].ToString());
                                    if (reasonsContingentByContigent != null && reasonsContingentByContigent.Rows.Count > 0)
                                    {
                                        foreach (DataRow reasonRow in reasonsContingentByContigent.Rows)
                                            RecalcEmployeeContingentValues(idEmployees, startDate, reasonRow["idReasons"].ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
                        }
                    }
                    startDate = startDate.AddDays(1.0);
                }
            }
            catch (Exception ex)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
        }

        /// <summary>
        /// Only on the first day of a month, and only when AddMonthlyAbsence is set, this compares
        /// the previous month's worked minutes with its expected minutes. It records a shortfall of
        /// less than one day as an absence that ends at the month's last second.
        /// </summary>
        private void AddMonthAbsence(string idEmployees, DateTime date)
        {
            try
            {
                if (!_logic.Parameters.AddMonthlyAbsence || date.Day != 1)
                    return;
                // For the first day of a month this gives the first day of the month before. In
                // January, AddMonths also rolls the year back.
                DateTime dateMonthBefore = new DateTime(date.AddMonths(-1).Year, date.AddMonths(-1).Month, 1);
                // One month minus one second gives the last second of the previous month.
                DateTime dateEndMonth = dateMonthBefore.AddMonths(1).AddSeconds(-1.0);
                DataTable dtWorkResume = _logic.DbMethods.GetWorkResume(dateMonthBefore, dateEndMonth, idEmployees, "", false, false, false, false, false, false);
                int expectedHours = 0;
                int workHours = 0;
                // Earlier uncommented absences with this reason id are deleted first, so a rerun
                // on the same day replaces them instead of stacking a second one.
                ProcessExistingAbsences(idEmployees, dateEndMonth, date);
                CalculateWorkAndExpectedHours(dtWorkResume, ref expectedHours, ref workHours);
                AdjustWorkHoursForAbsences(idEmployees, dateMonthBefore, dateEndMonth, ref workHours, date);
                // The totals here are in minutes, because the shortfall is read back with
                // TimeSpan.FromMinutes. For example, 9600 expected and 9480 worked give a
                // difference of -120.
                int difference = workHours - expectedHours;
                if (difference >= 0)
                    return;
                TimeSpan missingTime = TimeSpan.FromMinutes(difference * -1);
                // A shortfall of 1440 minutes or more leaves the method without adding anything.
                if (missingTime.Days >= 1)
                    return;
                string msg;
                // The absence starts at the month end shifted back by the shortfall and ends at
                // the month end. With a difference of -120 it runs from two hours before the last
                // second, with 2 hours and 0 minutes.
                _logic.DbMethods.addEmployeeAbsences(idEmployees, dateEndMonth.AddMinutes(difference), dateEndMonth, 1,
                    "64696ecc-4ffd-4e76-b646-67b947444cbd", string.Empty, _logic.Parameters.AutomaticApproveSystemFaults,
                    missingTime.Hours, missingTime.Minutes, string.Empty, out msg, _logic.Parameters.AutomaticApproveSystemFaults);
            }
            catch (Exception ex)
            {
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", ex);
            }
        }
        /// <summary>
        /// Deletes the absences in the day before the month end that carry this reason id and have
        /// empty comments. Absences that have comments are kept.
        /// </summary>
        private void ProcessExistingAbsences(string idEmployees, DateTime dateEndMonth, DateTime date)
        {
            DataTable employeeAbsencesFromDate = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployees, dateEndMonth.AddDays(-1.0), dateEndMonth, date, false, true, false);
            // A null table or an empty table both return early here, because the null-conditional
            // comparison is false in either case.
            if (!(employeeAbsencesFromDate?.Rows.Count > 0))
                return;
            foreach (DataRow row in employeeAbsencesFromDate.Rows)
            {
                if (row["idReason"].ToString() == "64696ecc-4ffd-4e76-b646-67b947444cbd" && string.IsNullOrEmpty(row["comments"].ToString()))
                    _logic.DbMethods.delEmployeeAbsences(idEmployees, row["idAbsences"].ToString());
            }
        }

        /// <summary>
        /// Adds each summary row's expected and effective values to the totals passed by reference.
        /// When FullEffectiveHours is off, extra hours are also counted as worked.
        /// </summary>
        private void CalculateWorkAndExpectedHours(DataTable dtWorkResume, ref int expectedHours, ref int workHours)
        {
            // With no table, both totals stay at zero, so AddMonthAbsence sees no shortfall.
            if (dtWorkResume == null)
                return;
            foreach (DataRow row in dtWorkResume.Rows)
            {
                // int.Parse throws on a value that is not an integer, including the empty text
                // produced by DBNull. The exception ends AddMonthAbsence through its catch block.
                expectedHours += int.Parse(row["HoursExpectedWork"].ToString());
                workHours += int.Parse(row["HoursEfectiveWork"].ToString());
                if (!_logic.Parameters.FullEffectiveHours)
                    workHours += int.Parse(row["HoursExtra"].ToString());
            }
        }

        /// <summary>
        /// Adds to the worked total every absence in the month that is flagged to count as
        /// effective time, converted to minutes. For example, 1 hour 30 adds 90.
        /// </summary>
        private void AdjustWorkHoursForAbsences(string idEmployees, DateTime dateMonthBefore, DateTime dateEndMonth, ref int workHours, DateTime date)
        {
            DataTable employeeAbsencesFromDate = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployees, dateMonthBefore, dateEndMonth, date, false, true, false);
            if (!(employeeAbsencesFromDate?.Rows.Count > 0))
                return;
            foreach (DataRow row in employeeAbsencesFromDate.Rows)
            {
                // Rows whose flag is missing fall back to false and are not counted.
                if (SharedUtils.GetBool(row["countToEffectiveHours"], false))
                    workHours += Convert.ToInt32(row["hours"]) * 60 + Convert.ToInt32(row["minutes"]);
            }
        }

        /// <summary>
        /// When the employee has movements on a vacation day and DiscountVacationsIfWork is set,
        /// this deletes a vacation of one or more days and returns its days to the yearly balance.
        /// It then clears the caller's vacation flag.
        /// </summary>
        private void DiscountVacationsDayIfWork(string idEmployees, ref bool onVacancies, bool haveMovs, DateTime date, DataRow[] drVacations)
        {
            if (!onVacancies || !_logic.Parameters.DiscountVacationsIfWork || !haveMovs)
                return;
            string idVacations = drVacations[0]["idVacations"].ToString();
            double numberDays = Convert.ToDouble(drVacations[0]["numberDays"]);
            // Partial-day vacations, with numberDays below 1, are left in place and the flag stays
            // set.
            if (numberDays < 1.0)
                return;
            // Only the first matching vacation row is considered.
            _logic.DbMethods.delEmployeeVacations(idEmployees, idVacations);
            DataTable employeeYearVacationsResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployees, date.Year);
            if (employeeYearVacationsResume != null && employeeYearVacationsResume.Rows.Count > 0)
            {
                // Total, older, code and notes are written back unchanged, while used goes down by
                // the deleted days. For example, 10 used and a 1-day vacation leave 9.
                _logic.DbMethods.UpdateVacationsResume(employeeYearVacationsResume.Rows[0]["idVacationsResume"].ToString(), idEmployees, date.Year, Convert.ToDouble(employeeYearVacationsResume.Rows[0]["total"]), Convert.ToDouble(employeeYearVacationsResume.Rows[0]["used"]) - numberDays, Convert.ToDouble(employeeYearVacationsResume.Rows[0]["older"]), employeeYearVacationsResume.Rows[0]["code"].ToString(), employeeYearVacationsResume.Rows[0]["notes"].ToString());
            }
            // The flag is cleared whether or not a yearly summary row was found, so the caller
            // handles the day as a normal workday.
            onVacancies = false;
        }
        /// <summary>
        /// Computes and saves one day's summary. It returns true for a closed day, the result of
        /// SaveWorkResume in every calculated branch, and false when the employee is missing or an
        /// exception is caught.
        /// </summary>
        public bool ResumeWorkHours(string idEmployees, DateTime date, bool closeDays, bool recalcMovements, DataTable dtEmployee, EmployeeParameters employeeParameters, EmployeesWorkResumeInformation employeesWorkResumeInformation, DataTable dtAllAbsences, DataTable dtAllVacations, DataTable dtAllMovements, DataTable dtAllWorkResumes)
        {
            try
            {
                // Picks the employee's summary rows dated between the day's midnight and the end
                // of the day given by GetEndDay.
                DataRow[] workResumeRows = dtAllWorkResumes.Select("idEmployees = '" + idEmployees + "' AND date >= '" + SharedUtils.DateTimeToString(date,"yyyy-MM-dd HH:mm:ss") + "' AND date <= '" + SharedUtils.DateTimeToString(SharedUtils.GetEndDay(date),"yyyy-MM-dd HH:mm:ss") + "' ");
                string idWorkResume = "0";
                string notes = string.Empty;
                bool closed = false;
                DateTime extraHoursManualValue = new DateTime(2000, 1, 1, 0, 0, 0);
                // Rows after the first are deleted from the database, but they stay in
                // workResumeRows, which is still passed on to SaveWorkResume.
                if (workResumeRows.Length > 1)
                {
                    for (int index = 1; index < workResumeRows.Length; ++index)
                        _logic.DbMethods.delWorkResume(workResumeRows[index]["idWorkResume"].ToString());
                }
                bool extraHoursManual = false;
                bool drive = false;
                // With an existing row, its id is kept for the save, its notes start with the
                // recalculated marker, and its closed, drive and manual-extra values are carried
                // over.
                if (workResumeRows != null && workResumeRows.Length != 0)
                {
                    DataRow workResumeRow = workResumeRows[0];
                    idWorkResume = workResumeRow["idWorkResume"].ToString();
                    notes = "RECALCULATED ||";
                    closed = SharedUtils.GetBoolFromString(workResumeRow["closed"].ToString(), false);
                    drive = SharedUtils.GetBoolFromString(workResumeRow["driveHour"].ToString(), false);
                    extraHoursManual = SharedUtils.GetBoolFromString(workResumeRow["extraHoursManual"].ToString(), false);
                    extraHoursManualValue = SharedUtils.GetDateTimeFromString(workResumeRow["extraHoursManualValue"].ToString(), false);
                }
                // A closed day is not recalculated. IgnoredRecalc is set and the method reports
                // success.
                if (closed)
                {
                    IgnoredRecalc = true;
                    return true;
                }
                if (dtEmployee == null)
                    dtEmployee = _logic.DbMethods.getEmployee(idEmployees, false);
                if (dtEmployee != null && dtEmployee.Rows.Count > 0)
                {
                    DataRow employeeRow = dtEmployee.Rows[0];

                    Shared.Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + string.Format("CALCULATE WORK HOURS - employee ({0}, {1}, {2}) on date {3}", idEmployees, employeeRow["number"], employeeRow["name"], Utils.DateTimeToStringOnlyDate(date)));
                    Schedules schedules = null;
                    // Reuses a schedule already built for this exact date when the caller supplied
                    // one, and otherwise builds a new one.
                    if (employeesWorkResumeInformation != null)
                        schedules = employeesWorkResumeInformation.ListSchedules.Where(x => x.Date == date).FirstOrDefault();
                    if (schedules == null)
                        schedules = new Schedules(_logic, idEmployees, date, true, true, false, false);
                    // Both calls change absences in the database before this day's absences are
                    // selected below from the preloaded dtAllAbsences table.
                    RemoveFaultToAbsences(idEmployees, schedules.StartOfDay, schedules.EndOfDay, date, schedules.Isento, dtAllAbsences);
                    AddMonthAbsence(idEmployees, date);
                    TimeSpan expectedWorkHours = schedules.TsExpectedWorkHours;
                    TimeSpan tsToRemove;
                    // tsToRemove starts as the value derived from the schedule. The
                    // GetAbsencesTotalTimeForDay calls further down overwrite it.
                    TimeSpan expectedBreakTimeFromSchedule = GetExpectedBreakTimeFromSchedule(schedules, out tsToRemove);
                    bool onAbsences = false;
                    bool fault = false;
                    bool onVacations = false;
                    bool isLate = false;
                    bool isExceptionDay = false;
                    TimeSpan late = new TimeSpan(0L);
                    // Initial status id, which stays in place unless a later branch assigns
                    // another.
                    string idStatus = "787b6557-0ebc-4309-9545-93c15d26323a";
                    TimeSpan breakHours = new TimeSpan(0L);
                    TimeSpan tsOvertime = new TimeSpan(0L);
                    TimeSpan totalWorkHours = new TimeSpan(0L);
                    TimeSpan effectiveWorkHours = new TimeSpan(0L);
                    TimeSpan absencesTotalTime = new TimeSpan(0L);
                    bool removeLunchHour = SharedUtils.GetBool(employeeRow["removeLunchHour"], true);
                    bool removeLunchHourWithoutMoviments = SharedUtils.GetBool(employeeRow["removeLunchHourWithoutMoviments"], true);
                    TimeSpan tsDiscountFromCompensatoryBreak = new TimeSpan(0L);
                    bool hasMovements = false;
                    // Movements from the preloaded table within the schedule's start and end of
                    // day. They feed the optional recalculation and are also handed to
                    // SaveWorkResume.
                    DataRow[] drMove = dtAllMovements.Select("idEmployee = '" + idEmployees + "' AND date >= '" + SharedUtils.DateTimeToString(schedules.StartOfDay,"yyyy-MM-dd HH:mm:ss") + "' AND date <= '" + SharedUtils.DateTimeToString(schedules.EndOfDay,"yyyy-MM-dd HH:mm:ss") + "' ");
                    if (recalcMovements && drMove.Length != 0)
                    {
                        RecalcMovements(drMove, schedules, date);
                    }
                    // Movements are read again from the database after the optional recalculation.
                    // From here on this table, not drMove, drives the calculation.
                    DataTable movements = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, schedules.StartOfDay, schedules.EndOfDay, false);
                    if (movements != null && movements.Rows.Count > 0)
                    {
                        hasMovements = true;
                        // An odd count, for example 3 movements, leaves one entry without an exit.
                        // When automatic day-end exits are enabled and closeDays is set,
                        // AutomaticCloseDays runs and the list is reloaded.
                        if (_logic.Parameters.AutomaticOutOnDayEnd && movements.Rows.Count % 2 != 0 && closeDays)
                        {
                            AutomaticCloseDays(idEmployees, movements, schedules, drive);
                            movements = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(idEmployees, schedules.StartOfDay, schedules.EndOfDay,
                                false);
                        }
                    }
                    bool hasExceptions = CheckExceptions(idEmployees, date, movements);
                    var (isHoliday, isHalfDay) = VerifyHolidaysWithHalfDay(date, idEmployees);
                    // The hour package for the day depends on whether the day is a holiday, so it
                    // is loaded after the holiday check.
                    employeeParameters.LoadPackageHourDay(isHoliday, date);
                    // Only absences that both start and end inside the schedule's day window are
                    // selected.
                    DataRow[] drAbsences = dtAllAbsences.Select("idEmployee = '" + idEmployees + "' AND startDate >= '" +
                        SharedUtils.DateTimeToString(schedules.StartOfDay,"yyyy-MM-dd HH:mm:ss") + "' AND startDate <= '" + SharedUtils.DateTimeToString(schedules.EndOfDay,"yyyy-MM-dd HH:mm:ss") + "' AND endDate >= '" +
                        SharedUtils.DateTimeToString(schedules.StartOfDay,"yyyy-MM-dd HH:mm:ss") + "' AND endDate <= '" + SharedUtils.DateTimeToString(schedules.EndOfDay,"yyyy-MM-dd HH:mm:ss") + "'");
                    onAbsences = drAbsences.Length != 0;
                    TimeSpan tsTotalAbsences = new TimeSpan();
                    DataTable dtAbsencesAdded = new DataTable();
                    dtAbsencesAdded.Columns.Add("start", typeof(DateTime));
                    dtAbsencesAdded.Columns.Add("stop", typeof(DateTime));
                    bool systemFaultOnDay = false;
                    if (onAbsences)
                    {
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " is on absences on date:" + Utils.DateTimeToString(date));
                        foreach (DataRow absenceRow in drAbsences)
                        {
                            // Every selected absence, system fault or not, is recorded with its
                            // start and stop in dtAbsencesAdded, which goes to SaveWorkResume.
                            dtAbsencesAdded.Rows.Add(Convert.ToDateTime(absenceRow["startDate"]), Convert.ToDateTime(absenceRow["endDate"]));
                            string idReason = absenceRow["idReason"].ToString();
                            int hours = Convert.ToInt32(absenceRow["hours"]);
                            int minutes = Convert.ToInt32(absenceRow["minutes"]);
                            TimeSpan absenceTime = new TimeSpan(hours, minutes, 0);
                            // Absences that are not system faults add to absencesTotalTime and,
                            // unless discountFromExpectedHours is false, reduce the expected time.
                            // For example, 8h expected with a 2h30 absence leaves 5h30. A system
                            // fault only sets systemFaultOnDay.
                            if (!SharedUtils.IsSystemFault(idReason, true))
                            {
                                if (SharedUtils.GetBool(absenceRow["discountFromExpectedHours"], true))
                                    expectedWorkHours -= absenceTime;
                                absencesTotalTime += absenceTime;
                            }
                            else
                                systemFaultOnDay = true;
                        }
                        // Absences longer than the expected time leave it at zero rather than
                        // negative.
                        if (expectedWorkHours.TotalMinutes < 0.0)
                            expectedWorkHours = TimeSpan.Zero;
                    }
                    else
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " isnt on absences on date:" + Utils.DateTimeToString(date));
                    // Only vacations whose start falls on this day are selected.
                    DataRow[] drVacations = dtAllVacations.Select("idEmployees = '" + idEmployees + "' AND startDate >= '" +
                        SharedUtils.DateTimeToString(date,"yyyy-MM-dd HH:mm:ss") + "' AND startDate <= '" + SharedUtils.DateTimeToString(SharedUtils.GetEndDay(date.Date),"yyyy-MM-dd HH:mm:ss") + "'");
                    onVacations = drVacations.Length != 0;
                    if (onVacations)
                    {
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " is on vacations on date:" + Utils.DateTimeToString(date));
                        // This may clear onVacations, which sends a worked full vacation day
                        // through the workday branch below.
                        this.DiscountVacationsDayIfWork(idEmployees, ref onVacations, hasMovements, date, drVacations);
                    }
                    else
                        Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " isnt on vacations on date:" + Utils.DateTimeToString(date));
                    // Workday branch: the employee is not on vacation, and either the day is not a
                    // holiday or it is a holiday treated as a normal day because the employee has
                    // a schedule and HolidayAsNormalDayIfEmployeeHasSchedule is set.
                    if (!onVacations && (!isHoliday || isHoliday && this._logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule &&
                        schedules.EmployeeHasSchedule))
                    {
                        if (schedules.EmployeeHasSchedule)
                        {
                            // This can change movements, tsTotalAbsences and dtAbsencesAdded
                            // through their references, so later steps see the adjusted values.
                            ProccessTimeAndMovsFromBreaks(idEmployees,schedules,ref movements,ref tsTotalAbsences,ref dtAbsencesAdded);
                            // Counts the movements not marked to be ignored for break time, or
                            // gives 0 with no table. Below, a count of 2 means a single entry and
                            // exit pair.
                            int count = movements != null ? movements.Select("ignoreToBreakTime = 'False'").Length : 0;
                            Shared.Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - employee:" + idEmployees + " success selecting schedule details from scheduleID:" + schedules.IdSchedules);
                            if (hasMovements)
                            {
                                // Worked time starts as both the total and the effective value.
                                // Break discounts and overtime then reduce the effective value
                                // only.
                                totalWorkHours = effectiveWorkHours = this.CalculateWorkHours(movements, schedules, drive);
                                breakHours = (schedules.IgnoreBreakHours)
                                    ? TimeSpan.Zero
                                    : CalculateBreakHours(movements, date, schedules.EndOfDay);
                                bool endsAfterBreak = false;
                                bool startsBeforeBreak = false;
                                // The first and last rows of the movements table are taken as the
                                // day's first and last movements.
                                DateTime firstMovement = Convert.ToDateTime(movements.Rows[0]["date"]);
                                DateTime lastMovement = Convert.ToDateTime(movements.Rows[movements.Rows.Count - 1]["date"]);
                                // startsBeforeBreak is set when the first movement comes before
                                // any break's entry hour. endsAfterBreak is set when the last
                                // movement comes after any break's exit hour.
                                if (!schedules.Isento && schedules.BreaksList.Count > 0)
                                {
                                    foreach (Breaks breaks in schedules.BreaksList)
                                    {
                                        if (firstMovement < breaks.EntryHour)
                                            startsBeforeBreak = true;
                                        if (lastMovement > breaks.ExitHour)
                                            endsAfterBreak = true;
                                    }
                                }

                                // Because && binds tighter than ||, this holds when
                                // removeLunchHour is set. It also holds when
                                // removeLunchHourWithoutMoviments is set, no break was clocked,
                                // there are exactly two movements, and the employee is Isento or
                                // the day spans a break.
                                if (removeLunchHour || removeLunchHourWithoutMoviments && breakHours.TotalMinutes == 0.0 && count == 2 && (schedules.Isento
                                    || endsAfterBreak && startsBeforeBreak))
                                {
                                    bool discountBreak = true;
                                    // A short single-pair day keeps its break. For example, with a
                                    // 300-minute threshold, 240 minutes worked skips the discount.
                                    if (schedules.NotDiscountBreakIfWorkLessThanMinutes > 0 && count == 2 && effectiveWorkHours.TotalMinutes < schedules.NotDiscountBreakIfWorkLessThanMinutes)
                                        discountBreak = false;
                                    // The single & evaluates both sides, with the same result as
                                    // &&. With exactly one break, the discount is skipped if the
                                    // day ended before the break window's start or began after its
                                    // stop.
                                    if (!schedules.Isento & discountBreak && removeLunchHour && schedules.BreaksList.Count == 1)
                                    {
                                        Breaks breaks = schedules.BreaksList[0];
                                        if (lastMovement < breaks.StartEntryHour)
                                            discountBreak = false;
                                        if (firstMovement > breaks.StopExitHour)
                                            discountBreak = false;
                                    }
                                    // Only the part of the scheduled break not already clocked is
                                    // removed, with a floor of zero. For example, tsToRemove 60
                                    // minutes and 20 minutes clocked remove 40 minutes.
                                    if (discountBreak && breakHours < tsToRemove)
                                    {
                                        isExceptionDay = true;
                                        effectiveWorkHours = effectiveWorkHours - (tsToRemove - breakHours) <= TimeSpan.Zero ? TimeSpan.Zero : effectiveWorkHours - (tsToRemove - breakHours);
                                    }
                                }
                                totalWorkHours = effectiveWorkHours;
                                // A schedule with no expected time keeps the plain worked status
                                // and adds a note.
                                if (schedules.TsExpectedWorkHours == TimeSpan.Zero)
                                {
                                    Shared.Log.Debug((_logic.DbMethods.UseCloud
                                        ? _logic.DbMethods.AccountID + " "
                                        : "") + "CALCULATE WORK HOURS - employee:" + idEmployees +
                                                                " doesnt have min work hours from schedule(" +
                                                                schedules.IdSchedules + ") on date:" +
                                                                Utils.DateTimeToString(date) + "!");
                                    notes += " || doesnt have min work hours";
                                    idStatus = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                }
                                else
                                {
                                    Shared.Log.Debug((_logic.DbMethods.UseCloud
                                        ? _logic.DbMethods.AccountID + " "
                                        : "") + "CALCULATE WORK HOURS - employee:" + idEmployees +
                                                                " have min work hours (" +
                                                                schedules.TsExpectedWorkHours + ") from schedule(" +
                                                                schedules.IdSchedules + ") on date:" +
                                                                Utils.DateTimeToString(date) + "!");
                                    idStatus = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                    // Below the expected time, absences may make up the
                                    // difference. GetAbsencesTotalTimeForDay also overwrites
                                    // tsToRemove and tsDiscountFromCompensatoryBreak, which are
                                    // saved later.
                                    if (effectiveWorkHours < expectedWorkHours)
                                    {
                                        TimeSpan absencesTime = this.GetAbsencesTotalTimeForDay(drAbsences, date,
                                            out tsToRemove, out tsDiscountFromCompensatoryBreak);
                                        // The target is the expected time plus the break to
                                        // remove, and absence time is capped at that target.
                                        TimeSpan expectedWithRemoved = expectedWorkHours.Add(tsToRemove);
                                        if (absencesTime > expectedWithRemoved)
                                            absencesTime = expectedWithRemoved;
                                        // For example, with 6h effective, 2h30 of absences, an 8h
                                        // target and nothing to remove, the sum of 8h30 meets the
                                        // target. That leaves 30m of overtime and 5h30 of
                                        // effective time.
                                        if (effectiveWorkHours.Add(absencesTime) >= expectedWithRemoved)
                                        {
                                            tsOvertime = effectiveWorkHours.Add(absencesTime).Subtract(expectedWithRemoved);
                                            // Effective time is reduced only when it is larger
                                            // than the overtime, so it never goes negative.
                                            if (effectiveWorkHours > tsOvertime)
                                                effectiveWorkHours -= tsOvertime;
                                            notes += "|| Work Extra Hours";
                                            idStatus = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                        }
                                        else
                                        {
                                            notes += "|| not Work Expected Hours";
                                            idStatus = "cf4d81d2-7c9f-46bb-86ac-6b89ff6b267a";
                                        }
                                    }
                                    else if (effectiveWorkHours > expectedWorkHours)
                                    {
                                        TimeSpan absencesTime = this.GetAbsencesTotalTimeForDay(drAbsences, date,
                                            out tsToRemove, out tsDiscountFromCompensatoryBreak);
                                        TimeSpan expectedWithRemoved = expectedWorkHours.Add(tsToRemove);
                                        // With absences present, the same rule as above applies.
                                        // Otherwise the whole surplus becomes overtime and
                                        // effective time is capped at expected, so 9h worked
                                        // against 8h gives 1h overtime and 8h effective.
                                        if (absencesTime.TotalMinutes > 0.0 && effectiveWorkHours.Add(absencesTime) >= expectedWithRemoved)
                                        {
                                            tsOvertime = effectiveWorkHours.Add(absencesTime).Subtract(expectedWithRemoved);
                                            if (effectiveWorkHours > tsOvertime)
                                                effectiveWorkHours -= tsOvertime;
                                            notes += "|| Work Extra Hours";
                                            idStatus = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                        }
                                        else
                                        {
                                            notes += "|| Work Extra Hours";
                                            tsOvertime = effectiveWorkHours - expectedWorkHours;
                                            effectiveWorkHours -= tsOvertime;
                                            idStatus = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                                        }
                                    }
                                    else
                                        idStatus = "01f7bd9e-0211-4f53-bfb3-66cd91691d40";
                                }
                                // Fault and lateness are checked only on days that have movements.
                                fault = this.VerifyFault(schedules, movements, date);
                                late = this.VerifyLate(movements, schedules);
                                if (TimeSpan.Zero != late)
                                    isLate = true;
                            }
                            else if (!schedules.WeekSchedule && !schedules.MonthIsento && absencesTotalTime.TotalMinutes == 0.0)
                                fault = true;
                            // Every scheduled workday ends here. Without movements, fault was set
                            // just above only when the schedule is neither WeekSchedule nor
                            // MonthIsento and there is no non-fault absence time. Worked, break
                            // and overtime values then stay at zero.
                            return this.SaveWorkResume(idWorkResume, workResumeRows, idEmployees, date, onAbsences, onVacations, expectedWorkHours, effectiveWorkHours,
                                expectedBreakTimeFromSchedule, breakHours, tsOvertime, notes, idStatus, isLate, fault,
                                late, hasExceptions, movements, isExceptionDay, totalWorkHours, dtEmployee, tsDiscountFromCompensatoryBreak,
                                extraHoursManual, extraHoursManualValue, isHoliday, isHalfDay, schedules, tsTotalAbsences, dtAbsencesAdded,
                                employeeParameters,drAbsences,drMove,systemFaultOnDay);
                        }
                        // Reached on a workday when the employee has no schedule.
                        Shared.Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - Employee dont have any schedule selected");
                        if (hasMovements)
                        {
                            // With no schedule, all worked time counts as overtime and
                            // effectiveWorkHours stays at zero.
                            totalWorkHours = tsOvertime = this.CalculateWorkHours(movements, schedules,drive);
                            if (schedules.IgnoreBreakHours)
                                breakHours = TimeSpan.Zero;
                            else
                                breakHours = this.CalculateBreakHours(movements, date, schedules.EndOfDay);
                            if (tsOvertime.TotalMinutes > 0.0)
                                idStatus = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                            notes += "|| employee work and dont have expected schedule";
                            // A fixed deduction applies once worked minutes exceed the threshold.
                            // For example, with 30 to remove and a threshold of 360, 7h worked
                            // becomes 6h30 for both the total and the overtime.
                            if (_logic.Parameters.TimeToRemoveOnDayWithoutSchedule > 0 && totalWorkHours.TotalMinutes > _logic.Parameters.MinWorkTimeOnDayWithoutScheduleToRemoveTime)
                            {
                                totalWorkHours = totalWorkHours.Add(-TimeSpan.FromMinutes(_logic.Parameters.TimeToRemoveOnDayWithoutSchedule));
                                tsOvertime = totalWorkHours;
                            }
                            return this.SaveWorkResume(idWorkResume, workResumeRows, idEmployees, date, onAbsences, onVacations, expectedWorkHours, effectiveWorkHours,
                                expectedBreakTimeFromSchedule, breakHours, tsOvertime, notes, idStatus, isLate, false, late,
                                hasExceptions, movements, false, totalWorkHours, dtEmployee, tsDiscountFromCompensatoryBreak,
                                extraHoursManual, extraHoursManualValue, isHoliday, isHalfDay, schedules, tsTotalAbsences, dtAbsencesAdded,
                                employeeParameters,drAbsences,drMove,systemFaultOnDay);
                        }
                        // No schedule and no movements: the day is saved with zero times and the
                        // initial status.
                        return this.SaveWorkResume(idWorkResume, workResumeRows, idEmployees, date, onAbsences, onVacations, expectedWorkHours, effectiveWorkHours,
                            expectedBreakTimeFromSchedule, breakHours, tsOvertime, notes, idStatus, isLate, fault, late,
                            hasExceptions, movements, false, totalWorkHours, dtEmployee, tsDiscountFromCompensatoryBreak,
                            extraHoursManual, extraHoursManualValue, isHoliday, isHalfDay, schedules, tsTotalAbsences, dtAbsencesAdded,
                            employeeParameters,drAbsences, drMove,systemFaultOnDay);
                    }
                    // Reached when the employee is on vacation, or on a holiday that is not
                    // treated as a normal day.
                    bool partialVacation = false;
                    if (drVacations != null && drVacations.Length != 0)
                    {
                        // A vacation of less than one day reduces the expected time by its own
                        // length, while a full vacation day sets the expected time to zero.
                        if (Convert.ToDouble(drVacations[0]["numberDays"]) < 1)
                        {
                            partialVacation = true;
                            DateTime vacationStart = Convert.ToDateTime(drVacations[0]["startDate"]);
                            DateTime vacationEnd = Convert.ToDateTime(drVacations[0]["endDate"]);
                            TimeSpan vacationTime = vacationEnd - vacationStart;
                            // A zero-length span, or one whose hour component is 23, counts as
                            // half the expected time, so 8h expected gives 4h.
                            if (vacationTime.TotalMinutes == 0.0 || vacationTime.Hours == 23)
                            {
                                vacationTime = new TimeSpan(expectedWorkHours.Ticks / 2L);
                            }
                            else if (schedules.BreaksList.Count > 1)
                            {
                                // With more than one break, the length of each break that ends
                                // before the vacation ends is taken off. A 9:00–13:00 span with a
                                // 15-minute break ending at 10:45 counts as 3h45.
                                foreach (Breaks breaks in schedules.BreaksList)
                                {
                                    if (breaks.ExitHour < vacationEnd)
                                        vacationTime -= breaks.ExitHour - breaks.EntryHour;
                                }
                            }
                            // A vacation longer than the expected time leaves it at zero.
                            expectedWorkHours = expectedWorkHours.Add(-vacationTime);
                            if (expectedWorkHours < TimeSpan.Zero)
                                expectedWorkHours = TimeSpan.Zero;
                        }
                        else
                            expectedWorkHours = TimeSpan.Zero;
                    }
                    // Applied after the vacation adjustment: a half holiday halves the remaining
                    // expected time and a full holiday sets it to zero.
                    if (isHoliday)
                    {
                        if (isHalfDay)
                            expectedWorkHours = new TimeSpan(expectedWorkHours.Ticks / 2L);
                        else
                            expectedWorkHours = TimeSpan.Zero;
                    }
                    if (hasMovements)
                    {
                        totalWorkHours = this.CalculateWorkHours(movements, schedules,drive);
                        // The single | evaluates both flags. On a partial vacation or half
                        // holiday, worked time up to the expected time is effective and the rest
                        // is overtime, so 5h worked against 4h gives 1h overtime.
                        if (partialVacation | isHalfDay)
                        {
                            effectiveWorkHours = totalWorkHours;
                            if (effectiveWorkHours > expectedWorkHours)
                            {
                                tsOvertime = effectiveWorkHours - expectedWorkHours;
                                effectiveWorkHours -= tsOvertime;
                            }
                        }
                        else
                        {
                            // On other vacation or holiday days, all worked time, after the same
                            // fixed deduction used for days without a schedule, is overtime and
                            // effective time stays at zero.
                            if (_logic.Parameters.TimeToRemoveOnDayWithoutSchedule > 0 && totalWorkHours.TotalMinutes > _logic.Parameters.MinWorkTimeOnDayWithoutScheduleToRemoveTime)
                            {
                                totalWorkHours = totalWorkHours.Add(-TimeSpan.FromMinutes(_logic.Parameters.TimeToRemoveOnDayWithoutSchedule));
                            }
                            tsOvertime = totalWorkHours;
                        }
                        if (schedules.IgnoreBreakHours)
                            breakHours = TimeSpan.Zero;
                        else
                            breakHours = this.CalculateBreakHours(movements, date, schedules.EndOfDay);
                        // Only the hours, minutes and seconds components are compared, so overtime
                        // below one second does not change the status.
                        if (new TimeSpan(tsOvertime.Hours, tsOvertime.Minutes, tsOvertime.Seconds) > TimeSpan.Zero)
                            idStatus = "54a695ab-7a75-4aa3-864d-2058e8ac9d67";
                        notes += "|| employee work and is on vacations or in absences";
                        return this.SaveWorkResume(idWorkResume, workResumeRows, idEmployees, date, onAbsences, onVacations, expectedWorkHours, effectiveWorkHours,
                            expectedBreakTimeFromSchedule, breakHours, tsOvertime, notes, idStatus, isLate, false, late, hasExceptions,
                            movements, false, totalWorkHours, dtEmployee, tsDiscountFromCompensatoryBreak, extraHoursManual, extraHoursManualValue,
                            isHoliday, isHalfDay, schedules, tsTotalAbsences, dtAbsencesAdded, employeeParameters,drAbsences,drMove,systemFaultOnDay);
                    }
                    // Vacation or holiday with no movements: the adjusted expected time is saved
                    // with zero worked time.
                    return this.SaveWorkResume(idWorkResume, workResumeRows, idEmployees, date, onAbsences, onVacations, expectedWorkHours, effectiveWorkHours,
                        expectedBreakTimeFromSchedule, breakHours, tsOvertime, notes, idStatus, isLate, fault, late,
                        hasExceptions, movements, false, totalWorkHours, dtEmployee, tsDiscountFromCompensatoryBreak, extraHoursManual,
                        extraHoursManualValue, isHoliday, isHalfDay, schedules, tsTotalAbsences, dtAbsencesAdded, employeeParameters,
                        drAbsences,drMove,systemFaultOnDay);
                }
                // Reached only when no employee row was found, and the method then returns false.
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "CALCULATE WORK HOURS - Employee:" + idEmployees + " not found!");
            }
            catch (Exception ex)
            {
                Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error getting resumeWorkHours from employee with ID: " + idEmployees + "  message error: " + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true when any absence returned for the window is not a system fault. The table
        /// is passed out whether or not the result is true.
        /// </summary>
        public bool IsEmployeeOnAbsenceForDate(string idEmployee, DateTime date, out DataTable employeeAbsences, DateTime start, DateTime stop, bool isento)
        {
            employeeAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, start, stop, date, isento, false, true);
            if (employeeAbsences != null && employeeAbsences.Rows.Count > 0)
            {
                for (int index = 0; index < employeeAbsences.Rows.Count; ++index)
                {
                    if (!SharedUtils.IsSystemFault(employeeAbsences.Rows[index]["idReason"].ToString(), true))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports whether a vacation is found for the date and passes out the first row's
        /// numberDays, which is 0 when none is found.
        /// </summary>
        public bool IsEmployeeOnVacations(string idEmployee, DateTime date, out int numberOfDays)
        {
            numberOfDays = 0;
            DataTable employeeVacationFromDate = _logic.DbMethods.GetEmployeeVacationFromDate(idEmployee, date);
            if (!(employeeVacationFromDate?.Rows.Count > 0))
                return false;
            numberOfDays = Convert.ToInt32(employeeVacationFromDate.Rows[0]["numberDays"]);
            return true;
        }

        /// <summary>
        /// Takes the previous day's schedule and moves its hourToChangeDay time of day onto
        /// selectedDate. The flag is set when that hour is after midnight and the schedule does not
        /// start on the previous day. For example, 06:00 gives 06:00 on selectedDate and sets the
        /// flag.
        /// </summary>
        public void VerifyDayBeforeSchedule(string idEmployee, DateTime selectedDate, out bool dayBeforeSchedulePassToThisDay, out DateTime startExitHourBeforeSchedule)
        {
            dayBeforeSchedulePassToThisDay = false;
            startExitHourBeforeSchedule = new DateTime();
            DataTable scheduleTable;
            // Without a schedule for the previous day, the flag stays false and the time stays at
            // the DateTime default.
            if (!HasEmployeeSchedule(idEmployee, selectedDate.AddDays(-1.0), out scheduleTable, out var _, out var _))
                return;
            startExitHourBeforeSchedule = Convert.ToDateTime(scheduleTable.Rows[0]["hourToChangeDay"]);
            bool startPreviousDay = false;
            // An empty startPreviousDay value is treated as false.
            if (scheduleTable.Rows[0]["startPreviousDay"].ToString() != "")
                startPreviousDay = Convert.ToBoolean(scheduleTable.Rows[0]["startPreviousDay"]);
            startExitHourBeforeSchedule = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, startExitHourBeforeSchedule.Hour, startExitHourBeforeSchedule.Minute, startExitHourBeforeSchedule.Second);
            if (startExitHourBeforeSchedule.Hour <= 0 || startPreviousDay)
                return;
            dayBeforeSchedulePassToThisDay = true;
        }
    }
}
