/*
 * Sorts employees into lists for the current day (present, late, late out, on break, fault,
 * vacation, absence, extra hours and other) and stores those lists as one statistics row.
 * calcStatistics resets the nine shared lists on _logic.Core and drains past entries from the
 * shared Operations queue to find ended and not-started schedules. It seeds vacations, absences
 * and faults from the day information, then calls LoadEmployeesInfoBasedOnTheLastMovs, which
 * places each remaining employee by the last movement read through DbMethods. The lists are then
 * pruned in a fixed precedence order and passed to addStatisticsToDB, which inserts or updates the
 * row. GetExpectedWorkHours and CalculateScheduleWorkDuration derive a schedule's working time net
 * of breaks, and isEmployeeOnAbcence tests absence for a date.
 */
using DataLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using time.track.utils;
using static time.track.utils.Shared;

namespace time.track.logic
{
    /// <summary>
    /// Class to make the core operations..
    /// </summary>
    public partial class Core
    {
        #region Variables

        /// <summary>
        /// Class to make operations to the DB.
        /// </summary>


        #endregion Variables

        #region Methods

        /// <summary>
        /// Action to add statistics
        /// </summary>
        public void addStatisticsToDB(ArrayList EmployeesIN, ArrayList EmployeesLATE, ArrayList EmployeesLATEOUT, ArrayList EmployeesFAULTS, ArrayList EmployeesONBREAK,
            ArrayList EmployeesVACANCIES, ArrayList EmployeesABCENSES, ArrayList EmployeesEXTRAHOURS, string strConnectedDevices, ArrayList EmployeesOthers)
        {
            // Each list is flattened to one string by Utils.putIdEmployessOnString before storage,
            // and the lists themselves are left as they are. The nine strings are built before the
            // lookup, so an exception thrown here happens before any database write.
            string listStrEmployeesIN = Utils.putIdEmployessOnString(EmployeesIN);
            string listStrEmployeesLATE = Utils.putIdEmployessOnString(EmployeesLATE);
            string listStrEmployeesLATEOUT = Utils.putIdEmployessOnString(EmployeesLATEOUT);
            string listStrEmployeesFAULTS = Utils.putIdEmployessOnString(EmployeesFAULTS);
            string listStrEmployeesONBREAK = Utils.putIdEmployessOnString(EmployeesONBREAK);
            string listStrEmployeesVACANCIES = Utils.putIdEmployessOnString(EmployeesVACANCIES);
            string listStrEmployeesABCENSES = Utils.putIdEmployessOnString(EmployeesABCENSES);
            string listStrEmployeesEXTRAHOURS = Utils.putIdEmployessOnString(EmployeesEXTRAHOURS);
            string listStrEmployeesOthers = Utils.putIdEmployessOnString(EmployeesOthers);
            // A null result is handled the same as an empty table, so a failed lookup leads to an
            // insert rather than an update. When rows do exist, only the first returned row is
            // updated and any others are left untouched.
            DataTable dtStatistic = _logic.DbMethods.GetStatisticsFromDate(DateTime.Now);
            if (dtStatistic == null || dtStatistic.Rows.Count == 0)
            {
                // Both database calls take the ONBREAK string before the FAULTS string, which is
                // the reverse of this method's own parameter order. Keep that argument order if
                // either signature changes. The connected devices string is passed through
                // unchanged.
                _logic.DbMethods.addStatistic(DateTime.Now, listStrEmployeesIN, listStrEmployeesLATE, listStrEmployeesLATEOUT, listStrEmployeesONBREAK, listStrEmployeesFAULTS,
                    listStrEmployeesVACANCIES, listStrEmployeesABCENSES, listStrEmployeesEXTRAHOURS, strConnectedDevices, listStrEmployeesOthers);
            }
            else
            {
                // The existing row is identified by its idStatistics value, passed as a string.
                // DateTime.Now is sent as the row's new time, together with the freshly built
                // lists.
                _logic.DbMethods.changeStatistics(dtStatistic.Rows[0]["idStatistics"].ToString(), DateTime.Now, listStrEmployeesIN, listStrEmployeesLATE, listStrEmployeesLATEOUT,
                       listStrEmployeesONBREAK, listStrEmployeesFAULTS, listStrEmployeesVACANCIES, listStrEmployeesABCENSES, listStrEmployeesEXTRAHOURS, strConnectedDevices, listStrEmployeesOthers);
            }
        }

        /// <summary>
        /// Method to load module information
        /// </summary>
        /// <param name="schedulesUnfinished">Schedules Unfinished</param>
        /// <param name="notStartedSchedulesCoreId">Not Started Schedules CoreId</param>
        /// <param name="dateToday">Date today</param>
        /// <param name="employeesIN">Employee IN</param>
        /// <param name="employeesLATE">Employee LATE</param>
        /// <param name="employeesLATEOUT">Employee LATEOUT</param>
        /// <param name="employeesONBREAK">Employee ONBREAK</param>
        /// <param name="employeesFAULTS">Employee FAULTS</param>
        /// <param name="employeesVACANCIES">Employee VACANCIES</param>
        /// <param name="employeesABCENSES">Employee ABCENSES</param>
        /// <param name="employeesEXTRAHOURS">Employee EXTRAHOURS</param>
        /// <param name="employeesOthers">Employee Others</param>
        public void LoadEmployeesInfoBasedOnTheLastMovs(ArrayList schedulesUnfinished, ArrayList notStartedSchedulesCoreId, DateTime dateToday,
            ref ArrayList employeesIN, ref ArrayList employeesLATE, ref ArrayList employeesLATEOUT, ref ArrayList employeesONBREAK,
            ref ArrayList employeesFAULTS, ref ArrayList employeesVACANCIES, ref ArrayList employeesABCENSES, ref ArrayList employeesEXTRAHOURS,
            ref ArrayList employeesOthers)
        {
            // The employee table is cached on Parameters.AllAuxTab and loaded only when it is
            // null. Later runs reuse the cached rows, so employees added afterwards appear only
            // after something clears that cache.
            if (_logic.Parameters.AllAuxTab.Employees == null)
                _logic.Parameters.AllAuxTab.Employees = _logic.DbMethods.getAllEmployeesDetails(_logic.Parameters.UserAutentication.IdUser, false, false);

            // Working set of ids to classify: every cached employee except those already in
            // employeesVACANCIES, which calcStatistics fills before this call. An id leaves this
            // set when a schedule first handles it, and whatever remains is classified by the
            // final loop below.
            ArrayList employees = new ArrayList();
            for (int i = 0; i < _logic.Parameters.AllAuxTab.Employees.Rows.Count; i++)
            {
                string worker = _logic.Parameters.AllAuxTab.Employees.Rows[i]["id"].ToString();
                if (!employeesVACANCIES.Contains(worker))
                    employees.Add(worker);
            }
            // The loop walks a copy because removing items from an ArrayList while enumerating it
            // throws InvalidOperationException. The removal changes the caller's list as well.
            var newListSchedulesUnfinished = new ArrayList();
            newListSchedulesUnfinished.AddRange(schedulesUnfinished);
            foreach (CoreSchedules schedule in newListSchedulesUnfinished)
            {
                // The ids are boxed ints, so this foreach unboxes each entry. Any schedule whose
                // Id appears here is dropped and is not evaluated below.
                foreach (int coreId in notStartedSchedulesCoreId)
                {
                    if (schedule.Id == coreId)
                    {
                        schedulesUnfinished.Remove(schedule);
                        break;
                    }
                }
            }
            // Schedules are handled in list order. A worker listed in several schedules is
            // classified by the first one only, because employees.Remove takes the id out of the
            // working set. Schedules with no rows are skipped, which leaves their workers for the
            // final loop.
            foreach (CoreSchedules schedule in schedulesUnfinished)
            {
                if (schedule.Schedule.Rows.Count > 0)
                {
                    DateTime hourToChangeDay;
                    // Midnight of the schedule date, used as the fallback when hourToChangeDay
                    // cannot be read.
                    DateTime scheduleDate = new DateTime(schedule.Date.Year, schedule.Date.Month, schedule.Date.Day, 0, 0, 0);
                    try
                    {
                        // A missing or unconvertible hourToChangeDay throws here. The exception is
                        // logged and the midnight fallback is used instead.
                        hourToChangeDay = Convert.ToDateTime(schedule.Schedule.Rows[0]["hourToChangeDay"]);
                    }
                    catch (Exception ex)
                    {
                        Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + "Error: hourToChangeDay not defined. Use default (00:00)", ex);
                        hourToChangeDay = scheduleDate;
                    }
                    // Only the time of day is kept, moved onto the schedule date. For example, a
                    // stored 05:00 becomes 05:00 on that date, and that is the start of every
                    // movement query for this schedule.
                    hourToChangeDay = new DateTime(schedule.Date.Year, schedule.Date.Month, schedule.Date.Day, hourToChangeDay.Hour, hourToChangeDay.Minute, hourToChangeDay.Second);
                    // In this branch there is no entry window, so workers are classified only by
                    // their last movement since hourToChangeDay.
                    if (Convert.ToBoolean(schedule.Schedule.Rows[0]["isento"]))
                    {
                        foreach (string worker in schedule.Employees)
                        {
                            if (employees.Contains(worker))
                            {
                                employees.Remove(worker);
                                bool changeEmployeeAux = true;

                                // Movements come from hourToChangeDay up to now. Only the final
                                // row of the result is read, and a null or empty result sends the
                                // worker to Others.
                                DataTable movimentsEmployee = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(worker, hourToChangeDay, DateTime.Now, false);
                                if (movimentsEmployee != null && movimentsEmployee.Rows.Count != 0)
                                {
                                    string movimentType = movimentsEmployee.Rows[movimentsEmployee.Rows.Count - 1]["movimentType"].ToString();
                                    DateTime dMov = Convert.ToDateTime(movimentsEmployee.Rows[movimentsEmployee.Rows.Count - 1]["date"]);
                                    // A ScheduleIN counts as IN only when its date equals
                                    // dateToday's date. Otherwise changeEmployeeAux stays true and
                                    // the worker lands in Others.
                                    if (movimentType == MovimentTypes.ScheduleIN.Identifier)
                                    {
                                        if (dMov.Date == dateToday.Date)
                                        {
                                            employeesIN.Add(worker);
                                            changeEmployeeAux = false;
                                        }
                                    }
                                    else if (movimentType == MovimentTypes.BreakIN.Identifier)
                                    {
                                        // The continue skips the Others step, so the worker is
                                        // logged and ends up in no list at all. It has already
                                        // been removed from the working set.
                                        Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + "ApplicationCore (LoadEmployeesInfoBasedOnTheLastMovs) - the employee can´t have this moviment(type " + 3 + ")...");
                                        continue;
                                    }
                                    else if (movimentType == MovimentTypes.BreakOUT.Identifier)
                                    {
                                        Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + "ApplicationCore (LoadEmployeesInfoBasedOnTheLastMovs) - the employee can´t have this moviment(type " + 4 + ")...");
                                        continue;
                                    }
                                }
                                // Any worker not marked IN here, including one whose last movement
                                // is an out, is counted as Others.
                                if (changeEmployeeAux)
                                {
                                    employeesOthers.Add(worker);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The entry window is entryHour placed on the schedule date, minus
                        // startEntryHour's time of day and plus stopEntryHour's. For example,
                        // entry 09:00 with 00:30 and 00:15 gives a window from 08:30 to 09:15.
                        DateTime entryHour = Convert.ToDateTime(schedule.Schedule.Rows[0]["entryHour"]);
                        DateTime entryHourDate = new DateTime(schedule.Date.Year, schedule.Date.Month, schedule.Date.Day, entryHour.Hour, entryHour.Minute, entryHour.Second);
                        DateTime startEntryHour = Convert.ToDateTime(schedule.Schedule.Rows[0]["startEntryHour"]);
                        DateTime dateStartEntryHour = entryHourDate;
                        dateStartEntryHour = dateStartEntryHour.AddHours(-startEntryHour.Hour);
                        dateStartEntryHour = dateStartEntryHour.AddMinutes(-startEntryHour.Minute);
                        dateStartEntryHour = dateStartEntryHour.AddSeconds(-startEntryHour.Second);
                        DateTime stopEntryHour = Convert.ToDateTime(schedule.Schedule.Rows[0]["stopEntryHour"]);
                        DateTime dateStopEntryHour = entryHourDate;
                        dateStopEntryHour = dateStopEntryHour.AddHours(stopEntryHour.Hour);
                        dateStopEntryHour = dateStopEntryHour.AddMinutes(stopEntryHour.Minute);
                        dateStopEntryHour = dateStopEntryHour.AddSeconds(stopEntryHour.Second);

                        // The exit window is built the same way around exitHour. For example, exit
                        // 18:00 with 00:30 and 00:15 gives 17:30 to 18:15.
                        DateTime exitHour = Convert.ToDateTime(schedule.Schedule.Rows[0]["exitHour"]);
                        DateTime exitHourDate = new DateTime(schedule.Date.Year, schedule.Date.Month, schedule.Date.Day, exitHour.Hour, exitHour.Minute, exitHour.Second);
                        DateTime startExitHour = Convert.ToDateTime(schedule.Schedule.Rows[0]["startExitHour"]);
                        DateTime dateStartExitHour = exitHourDate;
                        dateStartExitHour = dateStartExitHour.AddHours(-startExitHour.Hour);
                        dateStartExitHour = dateStartExitHour.AddMinutes(-startExitHour.Minute);
                        dateStartExitHour = dateStartExitHour.AddSeconds(-startExitHour.Second);
                        DateTime stopExitHour = Convert.ToDateTime(schedule.Schedule.Rows[0]["stopExitHour"]);
                        DateTime dateStopExitHour = exitHourDate;
                        dateStopExitHour = dateStopExitHour.AddHours(stopExitHour.Hour);
                        dateStopExitHour = dateStopExitHour.AddMinutes(stopExitHour.Minute);
                        dateStopExitHour = dateStopExitHour.AddSeconds(stopExitHour.Second);
                        // Workers are classified here only after the entry window has opened.
                        // Before that they stay in the working set, and the final loop judges them
                        // by their movements since midnight.
                        if (dateStartEntryHour < dateToday)
                        {
                            foreach (string worker in schedule.Employees)
                            {
                                if (employees.Contains(worker))
                                {
                                    employees.Remove(worker);
                                    // The query uses the same interval as the exempt branch: from
                                    // hourToChangeDay to now, reading the final row only.
                                    DataTable movimentsEmployee = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(worker, hourToChangeDay, DateTime.Now, false);
                                    bool employeeInWork = false;
                                    bool employeeOut = false;
                                    bool employeeOnExtraHours = false;
                                    bool changeEmployeeAux = true;
                                    if (movimentsEmployee != null && movimentsEmployee.Rows.Count != 0)
                                    {
                                        string movimentType = movimentsEmployee.Rows[movimentsEmployee.Rows.Count - 1]["movimentType"].ToString();
                                        DateTime dMov = Convert.ToDateTime(movimentsEmployee.Rows[movimentsEmployee.Rows.Count - 1]["date"]);
                                        // The last movement is older than the start of yesterday.
                                        // A worker already in ABCENSES or FAULTS is skipped
                                        // entirely and stays only in those lists. Any other worker
                                        // keeps every flag false, so it becomes LATEOUT once the
                                        // window has closed, or Others before that.
                                        if (dMov < DateTime.Now.Date.AddDays(-1))
                                        {
                                            if (employeesABCENSES.Contains(worker) || employeesFAULTS.Contains(worker))
                                                continue;
                                        }
                                        else if (movimentType == MovimentTypes.ScheduleIN.Identifier || movimentType == MovimentTypes.BreakIN.Identifier) // se estiver a trabalhar
                                        {
                                            // ScheduleIN and BreakIN both count as working. The id
                                            // is removed from FAULTS because a movement today
                                            // shows presence, and employeeInWork feeds the LATE
                                            // test below.
                                            employeesIN.Add(worker);
                                            employeeInWork = true;
                                            changeEmployeeAux = false;
                                            if (employeesFAULTS.Contains(worker))
                                                employeesFAULTS.Remove(worker);
                                        }
                                        else if (movimentType == MovimentTypes.BreakOUT.Identifier)
                                        {
                                            // BreakOUT puts the worker in ONBREAK. It still counts
                                            // as working for the LATE test, so a worker can be
                                            // both on break and late.
                                            employeesONBREAK.Add(worker);
                                            employeeInWork = true;
                                            changeEmployeeAux = false;
                                            if (employeesFAULTS.Contains(worker))
                                                employeesFAULTS.Remove(worker);
                                        }
                                        else if (movimentType == MovimentTypes.WorkIN.Identifier)
                                        {
                                            // A WorkIN marks extra hours. That excludes the worker
                                            // from LATEOUT, and the worker is never tested for
                                            // LATE.
                                            employeeOnExtraHours = true;
                                            employeesEXTRAHOURS.Add(worker);
                                            changeEmployeeAux = false;
                                            if (employeesFAULTS.Contains(worker))
                                                employeesFAULTS.Remove(worker);
                                        }
                                        else if (movimentType == MovimentTypes.ScheduleOUT.Identifier || movimentType == MovimentTypes.WorkOUT.Identifier)
                                        {
                                            // An out only blocks LATEOUT. With changeEmployeeAux
                                            // still true, the worker ends in Others.
                                            employeeOut = true;
                                        }
                                    }
                                    // Once the entry window has closed, a worker who is working
                                    // now but has no movement between the day change and the
                                    // window close is LATE. A worker who is not working, and whose
                                    // last movement is neither an extra-hours in nor an out, is
                                    // LATEOUT.
                                    if (dateStopEntryHour < dateToday)
                                    {
                                        if (employeeInWork)
                                        {
                                            // This checks whether any movement falls between the
                                            // day change and the window close. For example, with a
                                            // window closing at 09:15 and a single ScheduleIN at
                                            // 09:40, the result is empty, so the worker is LATE
                                            // and also stays in IN.
                                            DataTable movsEmployeeCurrentDay = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(worker, hourToChangeDay, dateStopEntryHour, false);
                                            if (movsEmployeeCurrentDay == null || movsEmployeeCurrentDay.Rows.Count == 0)
                                            {
                                                employeesLATE.Add(worker);
                                                changeEmployeeAux = false;
                                            }
                                        }
                                        else if (employeeOnExtraHours == false && employeeOut == false)
                                        {
                                            employeesLATEOUT.Add(worker);
                                            changeEmployeeAux = false;
                                        }
                                    }
                                    // Others collects workers with no other outcome, for example a
                                    // worker who is not working while the entry window is still
                                    // open.
                                    if (changeEmployeeAux)
                                        employeesOthers.Add(worker);
                                }
                            }
                        }
                    }
                }
            }
            // The remaining workers are those with no schedule handled above, or whose entry
            // window has not opened yet. Their query starts at midnight today instead of
            // hourToChangeDay. A null result leaves the worker in no list.
            foreach (string worker in employees)
            {
                DataTable movimentEmployee = _logic.DbMethods.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval(worker, DateTime.Now.Date, DateTime.Now, false);
                if (movimentEmployee != null)
                {
                    if (movimentEmployee.Rows.Count != 0)
                    {
                        // Like the schedule branches, this branch reads the last row.
                        string movimentType = movimentEmployee.Rows[movimentEmployee.Rows.Count - 1]["movimentType"].ToString();
                        // Only the final row is read, matching the schedule branches.
                        DateTime dMov = Convert.ToDateTime(movimentEmployee.Rows[movimentEmployee.Rows.Count - 1]["date"]);
                        // A last movement older than the start of yesterday counts as Others.
                        if (dMov < DateTime.Now.Date.AddDays(-1))
                        {
                            employeesOthers.Add(worker);
                        }
                        else if (movimentType == MovimentTypes.ScheduleIN.Identifier || movimentType == MovimentTypes.BreakIN.Identifier)
                        {
                            employeesIN.Add(worker);
                            if (employeesFAULTS.Contains(worker))
                                employeesFAULTS.Remove(worker);
                        }
                        else if (movimentType == MovimentTypes.BreakOUT.Identifier)
                        {
                            // Unlike the IN and WorkIN cases, this case does not touch FAULTS
                            // here. The ONBREAK pass in calcStatistics removes the id from FAULTS
                            // later.
                            employeesONBREAK.Add(worker);
                        }
                        else if (movimentType == MovimentTypes.WorkIN.Identifier)
                        {
                            employeesEXTRAHOURS.Add(worker);
                            if (employeesFAULTS.Contains(worker))
                                employeesFAULTS.Remove(worker);
                        }
                        else
                        {
                            // Any other movement type, including the outs, goes to Others.
                            employeesOthers.Add(worker);
                        }
                    }
                    else
                    {
                        // An empty result, meaning no movement since midnight, also goes to
                        // Others.
                        employeesOthers.Add(worker);
                    }
                }
            }
        }

        /// <summary>
        /// Method to remove employees on absences or on vacations
        /// </summary>
        /// <param name="employees">Employees</param>
        /// <param name="date">Date</param>
        /// <param name="isento">isento</param>
        /// <returns>Employees are Working</returns>
        private ArrayList RemoveEmployeesOnAbsencesOrOnVacations(DataTable employees, DateTime date, bool isento)
        {
            // Absence is checked over the whole day, from 00:00:00 to 23:59:59 of the given date.
            // A worker is kept only when neither the absence check nor the vacation check matches,
            // and the vacation day count is discarded.
            ArrayList employeesWorking = new ArrayList();
            for (int i = 0; i < employees.Rows.Count; i++)
            {

                // The id is read from the idEmployees column, unlike the id column used for the
                // cached employee table.
                string worker = employees.Rows[i]["idEmployees"].ToString();
                TimeSpan timeOfAbsenceBlock;
                if (!isEmployeeOnAbcence(worker, date, out timeOfAbsenceBlock, new DateTime(date.Year, date.Month, date.Day, 0, 0, 0), new DateTime(date.Year, date.Month, date.Day, 23, 59, 59), isento) && !IsEmployeeOnVacations(worker, date, out int _))
                {
                    employeesWorking.Add(worker);
                }
            }
            return employeesWorking;
        }

        /// <summary>
        /// Method to know if the worker is on absence
        /// </summary>
        /// <param name="idEmployee">Id Employee</param>
        /// <param name="date">Date</param>
        /// <param name="timeOfAbsenceBlock">Time Of Absence Block</param>
        /// <param name="start">Start</param>
        /// <param name="stop">Stop</param>
        /// <param name="isento">isento</param>
        /// <returns>true if the worker is on absence</returns>
        public bool isEmployeeOnAbcence(string idEmployee, DateTime date, out TimeSpan timeOfAbsenceBlock, DateTime start, DateTime stop, bool isento)
        {
            // The start and stop parameters bound the database query. The same locals are then
            // reused to hold each row's own start and end.
            DateTime dStart = start;
            DateTime dStop = stop;
            // The block length stays zero unless a matching row is found, and that includes every
            // false return.
            timeOfAbsenceBlock = new TimeSpan(0, 0, 0);
            DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployee, dStart, dStop, date, isento, false, true);
            if (dtAbsences != null)
            {
                // An empty result returns false with a zero block length.
                if (dtAbsences.Rows.Count == 0)
                    return false;
                bool inAbsence = false;
                for (int i = 0; i < dtAbsences.Rows.Count; i++)
                {
                    // Only rows for which SharedUtils.IsSystemFault returns false are considered,
                    // and the others are ignored.
                    if (!SharedUtils.IsSystemFault(dtAbsences.Rows[i]["idReason"].ToString(), false))
                    {
                        DataRow drAbs = dtAbsences.Rows[i];
                        dStart = Convert.ToDateTime(drAbs["startDate"]);
                        dStop = Convert.ToDateTime(drAbs["endDate"]);
                        // Both bounds are inclusive. A later matching row overwrites
                        // timeOfAbsenceBlock, so the last match wins. For example, a row from
                        // 08:00 to 12:00 tested at 10:00 returns true with a block of 04:00.
                        if (date >= dStart && date <= dStop)
                        {
                            timeOfAbsenceBlock = dStop.Subtract(dStart);
                            inAbsence = true;
                        }
                    }
                }
                return inAbsence;
            }
            // A null table is logged and reported as not absent, so a failed query cannot be told
            // apart from having no absence.
            Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Error quering database for the absences of the employee: " + idEmployee + " for " + date.ToString() + "!");
            return false;
        }

        /// <summary>
        /// Method to get epected work hours
        /// </summary>
        /// <param name="idEmployee">Id Employee</param>
        /// <param name="date">Date</param>
        /// <returns>expected work hours</returns>
        public TimeSpan GetExpectedWorkHours(string idEmployee, DateTime date)
        {
            try
            {
                // Only the first schedule row is used, and its id is needed to look up that
                // schedule's breaks.
                string idSchedule = "0";
                if (HasEmployeeSchedule(idEmployee, date, out DataTable schedules, out _, out _))
                {
                    idSchedule = schedules.Rows[0]["idSchedules"].ToString();
                    DateTime entryHour = Convert.ToDateTime(schedules.Rows[0]["entryHour"]);
                    DateTime exitHour = Convert.ToDateTime(schedules.Rows[0]["exitHour"]);
                    // Exit time is passed before entry time. The result can be TimeSpan.MinValue
                    // when the breaks cannot be read, and that value is passed straight back to
                    // the caller.
                    return CalculateScheduleWorkDuration(exitHour, entryHour, idSchedule);
                }
                else
                    return new TimeSpan(0, 0, 0);
            }
            catch (Exception e)
            {
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Error GetExpectedWorkHours - Application Core!", e);
                // Any exception, for example an unconvertible hour, is logged and yields zero, the
                // same as having no schedule.
                return new TimeSpan(0, 0, 0);
            }
        }

        /// <summary>
        /// Method to calculate schedule work duration
        /// </summary>
        /// <param name="exitHour">Exit Hour</param>
        /// <param name="entryHour">Entry Hour</param>
        /// <param name="idSchedule">Id Schedules</param>
        /// <returns>schedule work duration</returns>
        public TimeSpan CalculateScheduleWorkDuration(DateTime exitHour, DateTime entryHour, string idSchedule)
        {
            // MinValue is what comes back when the breaks table is null, or when an exception is
            // thrown before the span is computed. An exception inside the break loop instead
            // returns the span minus the breaks subtracted so far.
            TimeSpan duration = TimeSpan.MinValue;
            // Seconds are dropped from both times, so 09:00:45 is treated as 09:00.
            DateTime exitTime = new DateTime(1, 1, 1, exitHour.Hour, exitHour.Minute, 0);
            DateTime entryTime = new DateTime(1, 1, 1, entryHour.Hour, entryHour.Minute, 0);

            // A null breaks table is logged as fatal and returns MinValue. An empty table returns
            // the full span with nothing subtracted.
            DataTable breaks = _logic.DbMethods.getSchedulesBreaks(idSchedule);
            if (breaks != null)
            {
                try
                {
                    // Both times sit on 0001-01-01 without seconds, so only the time of day
                    // counts. Entry 09:00, exit 18:00 and breaks of 01:00 and 00:15 give 07:45. An
                    // exit earlier than the entry is on the next day (a night shift).
                    duration = (exitTime < entryTime ? exitTime.AddDays(1) : exitTime) - entryTime;
                    for (int j = 0; j < breaks.Rows.Count; j++)
                    {
                        // [CLOUD VERSION] If overlaps with next day the duration exceeds a day (DateTime conversion overlaps)
                        TimeSpan breakDuration = TimeSpan.Parse(Convert.ToDateTime(breaks.Rows[j]["duration"]).ToString("HH:mm"));
                        duration -= breakDuration;
                    }
                    return duration;
                }
                catch (Exception e)
                {
                    Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Error calculating efective work Hours adding Schedule...", e);
                }
                return duration;
            }
            else
            {
                Log.Fatal("ERROR GETTING SCHEDULE BREAKS!!!");
                return duration;
            }
        }

        /// <summary>
        /// Method to calc statistics
        /// </summary>
        public void calcStatistics()
        {
            try
            {
                Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + " Start Recalc statistics " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // Operations persists across runs and is created only when null. It must exist
                // before AddNewOperations appends to it.
                if (Operations == null)
                    Operations = new ArrayList();

                // Every run starts from nine fresh lists. The locals taken below alias these same
                // objects, so an exception partway through leaves the shared lists partly filled.
                this._logic.Core.EmployeesIN = new ArrayList();
                this._logic.Core.EmployeesLATE = new ArrayList();
                this._logic.Core.EmployeesONBREAK = new ArrayList();
                this._logic.Core.EmployeesLATEOUT = new ArrayList();
                this._logic.Core.EmployeesFAULTS = new ArrayList();
                this._logic.Core.EmployeesEXTRAHOURS = new ArrayList();
                this._logic.Core.EmployeesVACANCIES = new ArrayList();
                this._logic.Core.EmployeesABCENSES = new ArrayList();
                this._logic.Core.EmployeesOthers = new ArrayList();

                ArrayList endedSchedulesCoreId = new ArrayList();
                ArrayList notStartedSchedulesCoreId = new ArrayList();
                // The day information for DateToday supplies the schedules, vacations, absences
                // and faults used below.
                DaysInformation newDay = _logic.Core.LoadDayInformation(_logic.Core.DateToday);
                AddNewOperations(newDay);
                // Sorting in ascending order puts the earliest operation first, which the draining
                // loop relies on.
                Operations.Sort(new OperationComparer(SortDirection.Asc));
                if (Operations.Count != 0)
                {
                    CoreOperations operation = (CoreOperations)Operations[0];
                    // Operations earlier than DateToday are removed permanently from the shared
                    // queue, and the schedule ids of type 2 operations are collected as ended. The
                    // loop stops at the first operation not in the past, or when the queue is
                    // empty.
                    while (_logic.Core.DateToday > operation.OperationTime)
                    {
                        if (operation.OperationType == 2)
                        {
                            endedSchedulesCoreId.Add(operation.IdCoreSchedule);
                        }
                        Operations.Remove(Operations[0]);
                        if (Operations.Count <= 0)
                            break;
                        operation = (CoreOperations)Operations[0];
                    }
                    // Operations still queued with type 3 mark their schedule ids as not started.
                    for (int i = 0; i < Operations.Count; i++)
                    {
                        CoreOperations op = (CoreOperations)Operations[i];
                        if (op.OperationType == 3)
                        {
                            notStartedSchedulesCoreId.Add(op.IdCoreSchedule);
                        }
                    }
                }
                //Add vacancies and abscences
                this._logic.Core.EmployeesVACANCIES.AddRange(newDay.EmployeesOnVacations);
                this._logic.Core.EmployeesABCENSES.AddRange(newDay.EmployeesOnAbsences);
                // Faults are seeded here as well. The classification below may remove workers from
                // FAULTS once it finds a working movement.
                this._logic.Core.EmployeesFAULTS.AddRange(newDay.EmployeesFault);

                // The copy is what gets edited and passed on, while the original is enumerated, so
                // no list changes during its own enumeration.
                ArrayList schedulesUnfinished = new ArrayList();
                schedulesUnfinished.AddRange(newDay.CoreSchedules);
                ArrayList schedulesUnfinishedCopy = new ArrayList();
                schedulesUnfinishedCopy.AddRange(schedulesUnfinished);
                foreach (CoreSchedules schedule in schedulesUnfinished)
                {
                    // Exempt schedules dated before DateToday skip the ended check and stay in the
                    // copy. Those dated after DateToday are marked not started. Those dated today
                    // continue to the ended check.
                    if (schedule.Schedule.Rows.Count > 0 &&
                    Convert.ToBoolean(schedule.Schedule.Rows[0]["isento"]) == true)
                    {
                        if (schedule.Date.Date < _logic.Core.DateToday.Date)
                            continue;
                        if (schedule.Date.Date > _logic.Core.DateToday.Date)
                            notStartedSchedulesCoreId.Add(schedule.Id);
                    }
                    foreach (int coreId in endedSchedulesCoreId)
                    {
                        if (schedule.Id == coreId)
                        {
                            schedulesUnfinishedCopy.Remove(schedule);
                            break;
                        }
                    }
                }
                // The locals alias the shared lists and are passed by ref, so the callee could
                // even replace them. The write-back below stores whichever lists the locals end up
                // holding.
                ArrayList employeesIN = _logic.Core.EmployeesIN;
                ArrayList employeesLATE = _logic.Core.EmployeesLATE;
                ArrayList employeesLATEOUT = _logic.Core.EmployeesLATEOUT;
                ArrayList employeesONBREAK = _logic.Core.EmployeesONBREAK;
                ArrayList employeesFAULTS = _logic.Core.EmployeesFAULTS;
                ArrayList employeesVACANCIES = _logic.Core.EmployeesVACANCIES;
                ArrayList employeesABCENSES = _logic.Core.EmployeesABCENSES;
                ArrayList employeesEXTRAHOURS = _logic.Core.EmployeesEXTRAHOURS;
                ArrayList employeesOthers = _logic.Core.EmployeesOthers;
                _logic.Core.LoadEmployeesInfoBasedOnTheLastMovs(schedulesUnfinishedCopy, notStartedSchedulesCoreId, _logic.Core.DateToday,
                    ref employeesIN, ref employeesLATE, ref employeesLATEOUT, ref employeesONBREAK, ref employeesFAULTS, ref employeesVACANCIES,
                    ref employeesABCENSES, ref employeesEXTRAHOURS, ref employeesOthers);

                // The pruning passes apply a precedence order: IN, ONBREAK, EXTRAHOURS, VACANCIES,
                // ABCENSES, FAULTS, LATE, LATEOUT, Others. Each pass removes its ids only from
                // other lists, never from the list it is enumerating, which would throw. LATE is
                // not cleared by the first three passes, so a late worker also stays in IN or
                // ONBREAK.
                foreach (string id in employeesIN)
                {
                    if (employeesLATEOUT.Contains(id))
                        employeesLATEOUT.Remove(id);
                    if (employeesONBREAK.Contains(id))
                        employeesONBREAK.Remove(id);
                    if (employeesFAULTS.Contains(id))
                        employeesFAULTS.Remove(id);
                    if (employeesVACANCIES.Contains(id))
                        employeesVACANCIES.Remove(id);
                    if (employeesABCENSES.Contains(id))
                        employeesABCENSES.Remove(id);
                    if (employeesEXTRAHOURS.Contains(id))
                        employeesEXTRAHOURS.Remove(id);
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }

                // This pass leaves IN alone. Ids that are in both IN and ONBREAK were already
                // taken out of ONBREAK by the IN pass.
                foreach (string id in employeesONBREAK)
                {
                    if (employeesLATEOUT.Contains(id))
                        employeesLATEOUT.Remove(id);
                    if (employeesFAULTS.Contains(id))
                        employeesFAULTS.Remove(id);
                    if (employeesVACANCIES.Contains(id))
                        employeesVACANCIES.Remove(id);
                    if (employeesABCENSES.Contains(id))
                        employeesABCENSES.Remove(id);
                    if (employeesEXTRAHOURS.Contains(id))
                        employeesEXTRAHOURS.Remove(id);
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }
                // Extra-hours ids are removed from the lower lists but kept alongside IN and
                // ONBREAK, since those passes already ran.
                foreach (string id in employeesEXTRAHOURS)
                {
                    if (employeesLATEOUT.Contains(id))
                        employeesLATEOUT.Remove(id);
                    if (employeesFAULTS.Contains(id))
                        employeesFAULTS.Remove(id);
                    if (employeesVACANCIES.Contains(id))
                        employeesVACANCIES.Remove(id);
                    if (employeesABCENSES.Contains(id))
                        employeesABCENSES.Remove(id);
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }
                // From this pass onward LATE is cleared as well, so a worker on vacation, absent
                // or at fault is never reported as late.
                foreach (string id in employeesVACANCIES)
                {
                    if (employeesLATE.Contains(id))
                        employeesLATE.Remove(id);
                    if (employeesLATEOUT.Contains(id))
                        employeesLATEOUT.Remove(id);
                    if (employeesFAULTS.Contains(id))
                        employeesFAULTS.Remove(id);
                    if (employeesABCENSES.Contains(id))
                        employeesABCENSES.Remove(id);
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }
                foreach (string id in employeesABCENSES)
                {
                    if (employeesLATE.Contains(id))
                        employeesLATE.Remove(id);
                    if (employeesLATEOUT.Contains(id))
                        employeesLATEOUT.Remove(id);
                    if (employeesFAULTS.Contains(id))
                        employeesFAULTS.Remove(id);
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }
                foreach (string id in employeesFAULTS)
                {
                    if (employeesLATE.Contains(id))
                        employeesLATE.Remove(id);
                    if (employeesLATEOUT.Contains(id))
                        employeesLATEOUT.Remove(id);
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }
                // A late worker is kept out of LATEOUT and Others.
                foreach (string id in employeesLATE)
                {
                    if (employeesLATEOUT.Contains(id))
                        employeesLATEOUT.Remove(id);
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }
                foreach (string id in employeesLATEOUT)
                {
                    if (employeesOthers.Contains(id))
                        employeesOthers.Remove(id);
                }
                // The shared lists are written back from the locals, which matters if the callee
                // replaced any list through ref.
                this._logic.Core.EmployeesIN = employeesIN;
                this._logic.Core.EmployeesLATE = employeesLATE;
                this._logic.Core.EmployeesLATEOUT = employeesLATEOUT;
                this._logic.Core.EmployeesONBREAK = employeesONBREAK;
                this._logic.Core.EmployeesFAULTS = employeesFAULTS;
                this._logic.Core.EmployeesVACANCIES = employeesVACANCIES;
                this._logic.Core.EmployeesABCENSES = employeesABCENSES;
                this._logic.Core.EmployeesEXTRAHOURS = employeesEXTRAHOURS;
                this._logic.Core.EmployeesOthers = employeesOthers;

                string strConnectedDevices = string.Empty; //NÃO TEMOS MULTIDEVICES

                // The pruned lists are stored, with an empty connected-devices string.
                this._logic.Core.addStatisticsToDB(this._logic.Core.EmployeesIN, this._logic.Core.EmployeesLATE, this._logic.Core.EmployeesLATEOUT, this._logic.Core.EmployeesFAULTS, this._logic.Core.EmployeesONBREAK,
                    this._logic.Core.EmployeesVACANCIES, this._logic.Core.EmployeesABCENSES, this._logic.Core.EmployeesEXTRAHOURS, strConnectedDevices, this._logic.Core.EmployeesOthers);
            }
            catch (Exception err)
            {
                // Exceptions are logged and swallowed, so callers never see a failure. The finally
                // block logs the finish time either way.
                Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Error calc statistics: " + err.Message, err);
            }
            finally
            {
                Log.Info((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID : "") + " Finish Recalc statistics " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }

        /// <summary>
        /// Method to add new operations
        /// </summary>
        /// <param name="newDay">New day</param>
        public void AddNewOperations(DaysInformation newDay)
        {
            // Every schedule that has operations appends all of them to the shared queue, and this
            // method does no duplicate check. Operations must be non-null before the call.
            for (int i = 0; i < newDay.CoreSchedules.Count; i++)
            {
                CoreSchedules schedule = (CoreSchedules)newDay.CoreSchedules[i];
                if (schedule.Operations != null)
                {
                    Operations.AddRange(schedule.Operations);
                }
            }
        }

        #endregion Methods
    }
}
