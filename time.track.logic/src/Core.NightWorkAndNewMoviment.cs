/*
 * Turns an employee's recorded movements for one day into extra-hour records and replays stored
 * movements through the movement intake path. HandleNightWork builds two night windows clamped to
 * the schedule's day and measures night hours, either from the expected hours or from entry/exit
 * pairs. It then writes one record per matching extra-hour type, taking its type table from
 * GetExtraHoursType. RecalcMovements loads or receives movement rows and sends each one that is
 * not manually classified through NewMoviment. NewMoviment resolves the device and employee,
 * filters the movement, then hands it to task, workcode, automatic or manual processing. All state
 * is reached through _logic: its Parameters, DbMethods and database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DataLayer;
using static time.track.utils.Shared;

namespace time.track.logic
{
    /// <summary>
    /// Partial class Core, this file contains the logic related to pontos movements
    /// </summary>
    public partial class Core
    {
        /// <summary>
        /// Time Track instance
        /// </summary>

        /// <summary>
        /// Process data related to night work time and extra hours
        /// </summary>
        /// <param name="date">Movement date</param>
        /// <param name="employeeParameters">Employee parameter informations</param>
        /// <param name="schedule">Employee schedule information</param>
        /// <param name="idEmployees">Employee ID</param>
        /// <param name="byCountry">Indicates if employee has extra hours configured by country</param>
        /// <param name="allExtraHoursType">All extra hours configuration</param>
        /// <param name="todayMoviments">All movements from employee in a specific day</param>
        /// <param name="tsFullEffectiveWorkHours">Effective work time</param>
        /// <param name="isHoliday">Indicates if is holiday</param>
        /// <returns>Day start time</returns>
        public DateTime HandleNightWork(DateTime date, EmployeeParameters employeeParameters, Schedules schedule,
            string idEmployees, bool byCountry, DataTable allExtraHoursType, DataTable todayMoviments,
            TimeSpan tsFullEffectiveWorkHours, bool isHoliday)
        {
            // First night window starts on the previous day at the night-shift start time, then is
            // clamped into the schedule's StartOfDay to EndOfDay range. If a window lies wholly
            // outside that range, both of its bounds collapse onto the same limit, so the later
            // start < end tests give it zero length.
            DateTime nindStart = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.ExtraHourNightShift.TimeOfDay).AddDays(-1);
            if (nindStart < schedule.StartOfDay)
                nindStart = schedule.StartOfDay;
            if (nindStart > schedule.EndOfDay)
                nindStart = schedule.EndOfDay;

            // First window ends on the movement day at the night-shift end time. Example: with a
            // shift of 22:00 to 06:00 and a schedule day from 00:00 to next-day 00:00, the first
            // window is day 00:00 to 06:00 and the second is day 22:00 to next-day 00:00.
            DateTime nindEnd = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.ExtraHourNightShiftEnd.TimeOfDay);
            if (nindEnd < schedule.StartOfDay)
                nindEnd = schedule.StartOfDay;
            if (nindEnd > schedule.EndOfDay)
                nindEnd = schedule.EndOfDay;

            DateTime nindStart2 = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.ExtraHourNightShift.TimeOfDay);
            // The comparison is against the already clamped nindEnd. A start time that falls
            // before that end is moved to the next day, so that the second window does not overlap
            // the first.
            if (nindStart2 < nindEnd)
                nindStart2 = nindStart2.AddDays(1);
            if (nindStart2 < schedule.StartOfDay)
                nindStart2 = schedule.StartOfDay;
            if (nindStart2 > schedule.EndOfDay)
                nindStart2 = schedule.EndOfDay;

            DateTime nindEnd2 = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.ExtraHourNightShiftEnd.TimeOfDay);
            // The second window always ends on the following day before clamping, so it covers the
            // night that begins on the movement day.
            nindEnd2 = nindEnd2.AddDays(1);
            if (nindEnd2 < schedule.StartOfDay)
                nindEnd2 = schedule.StartOfDay;
            if (nindEnd2 > schedule.EndOfDay)
                nindEnd2 = schedule.EndOfDay;

            // One running total shared by every row of the type table. Its value after the loop
            // goes to CalculateNightWork together with the four window bounds.
            double nindHours = 0;
            // With a null or empty type table no records are written and nindHours stays 0.
            if (allExtraHoursType != null && allExtraHoursType.Rows.Count > 0)
            {
                //Calculate extra hours
                for (int c = 0; c < allExtraHoursType.Rows.Count; c++)
                {
                    string idTypeExtraHours = allExtraHoursType.Rows[c]["idTypeExtraHours"].ToString();
                    // Convert.ToDecimal throws on DBNull, so a row with an empty factor aborts the
                    // whole method.
                    decimal nFactor = Convert.ToDecimal(allExtraHoursType.Rows[c]["factor"]);
                    
                    //Night hours
                    if (idTypeExtraHours == "20bc091b-dfce-43d9-b09d-d45a989ff210" && nFactor > 0)
                    {
                        // When the schedule counts as night hours, the hours come from the
                        // schedule's expected hours instead of the actual movement times. At least
                        // two movements are needed, otherwise nindHours is left unchanged.
                        if (schedule.CountAsNightHours)
                        {
                            if (todayMoviments.Rows.Count > 1)
                            {
                                //Check start and end movement
                                DateTime firstMovement = SharedUtils.GetDateTime(todayMoviments.Rows[0]["date"],
                                    _logic.Parameters.IgnoreSecondsOfMovements);
                                DateTime lastMovement = SharedUtils.GetDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"],
                                    _logic.Parameters.IgnoreSecondsOfMovements);
                                // First and last movements are taken by row position, so the
                                // table's row order decides which ones are compared. A day that
                                // covers both the entry limit and the exit limit earns the full
                                // expected hours. Otherwise the expected hours are capped by the
                                // effective work time, for example 8h expected with 6.5h effective
                                // gives 6.5.
                                if (firstMovement <= schedule.StopEntryHourDate && lastMovement >= schedule.StartExitHourDate)
                                {
                                    // ExpectedWorkHours is a DateTime whose time of day holds the
                                    // duration, so this figure can never reach 24 hours.
                                    TimeSpan time = new TimeSpan(schedule.ExpectedWorkHours.Hour, schedule.ExpectedWorkHours.Minute, schedule.ExpectedWorkHours.Second);
                                    nindHours = time.TotalHours;
                                }
                                else
                                {
                                    TimeSpan time = new TimeSpan(schedule.ExpectedWorkHours.Hour, schedule.ExpectedWorkHours.Minute, schedule.ExpectedWorkHours.Second);
                                    if (time > tsFullEffectiveWorkHours)
                                    {
                                        time = tsFullEffectiveWorkHours;
                                    }
                                    nindHours = time.TotalHours;
                                }
                            }
                        }
                        else
                        {
                            // Placeholders only. They are always replaced by the first entry
                            // movement before an exit branch reads them.
                            DateTime start = DateTime.Now;
                            DateTime start2 = DateTime.Now;
                            bool isStart = true;
                            // Pairs movements as a small state machine: it waits for an entry,
                            // then for an exit. Any other row while a pair is open keeps the first
                            // entry's times, so a second entry before an exit does not move the
                            // start.
                            for (int ni = 0; ni < todayMoviments.Rows.Count; ni++)
                            {
                                if (isStart)
                                {
                                    if (SharedUtils.IsEntryMovement(todayMoviments.Rows[ni]["movimentType"].ToString()))
                                    {
                                        isStart = false;
                                        // Each entry is clipped separately against both window
                                        // starts. start serves the first window and start2 the
                                        // second.
                                        start = SharedUtils.GetDateTime(todayMoviments.Rows[ni]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                        start2 = start;

                                        //if process start of day
                                        if (start < nindStart)
                                        {
                                            start = nindStart;
                                        }
                                        if (start2 < nindStart2)
                                        {
                                            start2 = nindStart2;
                                        }
                                    }
                                }
                                else
                                {
                                    if (SharedUtils.IsExitMovement(todayMoviments.Rows[ni]["movimentType"].ToString()))
                                    {
                                        isStart = true;

                                        // The exit is clipped against both window ends in the same
                                        // way, so each pair adds only its overlap with each
                                        // window.
                                        DateTime end = SharedUtils.GetDateTime(todayMoviments.Rows[ni]["date"],
                                            _logic.Parameters.IgnoreSecondsOfMovements);
                                        DateTime end2 = end;
                                        //if process end of day
                                        if (end > nindEnd)
                                        {
                                            end = nindEnd;
                                        }
                                        if (end2 > nindEnd2)
                                        {
                                            end2 = nindEnd2;
                                        }
                                        // Example: entry at 21:00 and exit at 23:30 with windows
                                        // 00:00-06:00 and 22:00-24:00. The first window gives
                                        // start 21:00 and end 06:00, which adds nothing. The
                                        // second gives 22:00 to 23:30, so 1.5h is added.
                                        if (start < end)
                                        {
                                            nindHours += (end - start).TotalHours;
                                        }
                                        if (start2 < end2)
                                        {
                                            nindHours += (end2 - start2).TotalHours;
                                        }
                                    }
                                    else
                                    {
                                        //Entry movement, stay same state
                                        isStart = false;
                                    }
                                }
                            }
                        }
                        // ToleranceNightWork is compared in minutes. A total of 0.4h, which is 24
                        // minutes, is discarded when the tolerance is 30.
                        if (_logic.Parameters.ToleranceNightWork > 0 && nindHours > 0)
                        {
                            if (TimeSpan.FromHours(nindHours).TotalMinutes < _logic.Parameters.ToleranceNightWork)
                            {
                                nindHours = 0;
                            }
                        }
                        if (nindHours > 0)
                        {
                            // Hours are sent as double.ToString(), which follows the current
                            // culture's formatting. The country-specific type id is used when
                            // byCountry is set, otherwise the literal string "NULL" is passed.
                            _logic.DbMethods.AddExtraHours(date, nindHours.ToString(),
                                "20bc091b-dfce-43d9-b09d-d45a989ff210", idEmployees,
                                byCountry
                                    ? allExtraHoursType.Rows[c]["idTypeExtraHoursByCountry"].ToString()
                                    : "NULL", date);
                        }
                    }

                    //Holidays
                    if (idTypeExtraHours == "20bc091b-dfce-43d9-b09d-d45a989ff214" && nFactor > 0 && isHoliday)
                    {
                        // Holiday, Sunday and Saturday records all store the full effective work
                        // time. A day that matches several types, such as a holiday on a Sunday,
                        // gets one record for each matching row.
                        _logic.DbMethods.AddExtraHours(date, tsFullEffectiveWorkHours.TotalHours.ToString(),
                            "20bc091b-dfce-43d9-b09d-d45a989ff214", idEmployees,
                            byCountry
                                ? allExtraHoursType.Rows[c]
                                    ["idTypeExtraHoursByCountry"].ToString()
                                : "NULL", date);
                    }

                    //Sundays
                    if (idTypeExtraHours == "20bc091b-dfce-43d9-b09d-d45a989ff215" && nFactor > 0 && date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        _logic.DbMethods.AddExtraHours(date, tsFullEffectiveWorkHours.TotalHours.ToString(),
                            "20bc091b-dfce-43d9-b09d-d45a989ff215", idEmployees,
                            byCountry
                                ? allExtraHoursType.Rows[c]
                                    ["idTypeExtraHoursByCountry"].ToString()
                                : "NULL", date);

                    }

                    //Saturdays
                    if (idTypeExtraHours == "20bc091b-dfce-43d9-b09d-d45a989ff216" && nFactor > 0 && date.DayOfWeek == DayOfWeek.Saturday)
                    {
                        _logic.DbMethods.AddExtraHours(date, tsFullEffectiveWorkHours.TotalHours.ToString(),
                            "20bc091b-dfce-43d9-b09d-d45a989ff216", idEmployees,
                            byCountry ? allExtraHoursType.Rows[c]["idTypeExtraHoursByCountry"].ToString() : "NULL", date);
                    }
                }
            }
            // Receives nindHours as it stands after the last type row, or 0 when no type table was
            // available.
            return CalculateNightWork(todayMoviments, nindHours, nindStart, nindEnd, nindStart2, nindEnd2);
        }

        /// <summary>
        /// Get extra hours configuration
        /// </summary>
        /// <param name="idEmployees">Employee ID</param>
        /// <param name="employeeParameters">Employee parameter informations</param>
        /// <param name="idCountry">Country ID of employee</param>
        /// <returns>Indicates if employee has extra hours description configured by country</returns>
        public (bool byCountry, DataTable allExtraHoursType) GetExtraHoursType(string idEmployees,
            EmployeeParameters employeeParameters, string idCountry)
        {
            // Precedence: employee-specific types come first, then the general table for the one
            // listed country id, then the country's own table. The general table is the fallback
            // when the country table is null or empty. byCountry is true only when a non-empty
            // country table is used, which tells HandleNightWork to read
            // idTypeExtraHoursByCountry.
            bool byCountry = false;
            DataTable allExtraHoursType;
            if (employeeParameters.DifferentTypeExtraHours)
            {
                allExtraHoursType = _logic.DbMethods.GetEmployeesTypeExtraHours(idEmployees);
            }
            else if (idCountry == "45eebe60-f844-40e1-92d5-c1cc1527b450")
            {
                allExtraHoursType = _logic.DbMethods.GetAllTypeExtraHours();
            }
            else
            {
                allExtraHoursType = _logic.DbMethods.GetTypeExtraHoursByCountry(idCountry);
                if (allExtraHoursType == null || allExtraHoursType.Rows.Count == 0)
                {
                    allExtraHoursType = _logic.DbMethods.GetAllTypeExtraHours();
                }
                else
                {
                    byCountry = true;
                }
            }

            return (byCountry, allExtraHoursType);
        }

        /// <summary>
        /// Verify if employee has schedule
        /// </summary>
        /// <param name="date">Verify date</param>
        /// <param name="idEmployees">Employee id</param>
        /// <param name="schedule">Employee schedule</param>
        /// <returns>Indicates if employee has schedule</returns>
        public bool EmployeeHasScheduleAndIsNotHolidaysVacationOrAbsence(DateTime date, string idEmployees, ref Schedules schedule)
        {
            // schedule is passed by ref, so a schedule built here is handed back to the caller for
            // reuse.
            if (schedule == null)
            {
                schedule = new Schedules(_logic, idEmployees, date, true);
            }
            // Without a schedule the method returns false before any holiday, vacation or absence
            // lookup runs.
            if (schedule == null || !schedule.EmployeeHasSchedule)
            {
                return false;
            }

            bool isHoliday = VerifyHolidays(date, idEmployees);
            bool isOnVacations = IsEmployeeOnVacations(idEmployees, date, out _);
            // The absence check is bounded by the schedule's day limits and uses its Isento flag.
            bool isOnAbsence = IsEmployeeOnAbsenceForDate(idEmployees, date, out _,schedule.StartOfDay,schedule.EndOfDay,schedule.Isento);
            // True only when the day is neither a holiday nor a vacation nor an absence.
            return !isHoliday && !isOnVacations && !isOnAbsence;
        }

        /// <summary>
        /// Method to recalc movements of day for an employee id
        /// </summary>
        /// <param name="idEmployee">Employee id</param>
        /// <param name="dateDay">Date of recalc</param>
        /// <param name="start">Start to search movements</param>
        /// <param name="end">End to search movements</param>
        public void RecalcMovements(string idEmployee, DateTime dateDay, DateTime start, DateTime end, Schedules schedule)
        {
            // Any failure is logged and swallowed, so callers get no signal that the recalculation
            // stopped.
            try
            {
                List<string> employees = new List<string> { idEmployee };
                // Loads the one employee's movements between start and end. Select() with no
                // filter returns every row in table order.
                var movementsTable = _logic.DbMethods.GetMovimentsFromIntervalByEmp(employees, start, end);
                if (movementsTable != null)
                {
                    RecalcMovements(movementsTable.Select(), schedule, dateDay);
                }
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }
        }


        /// <summary>
        /// Method to recalc movements of day
        /// </summary>
        /// <param name="drMovements">Movements to recalc</param>
        /// <param name="dateDay">Date of recalc</param>
        public void RecalcMovements(DataRow[] drMovements, Schedules schedule, DateTime dateDay)
        {
            // A single try wraps the whole loop, so an exception on one row skips all rows after
            // it.
            try
            {
                if (drMovements != null && drMovements.Length > 0)
                {
                    foreach (var mov in drMovements)
                    {
                        var idDevice = mov["device"].ToString();
                        // Replayed movements always use 0 for verifyMethod and attState, whatever
                        // the device originally sent.
                        int verifyMethod = 0;
                        var date = Convert.ToDateTime(mov["date"]);
                        int enrollNumber = Convert.ToInt32(mov["number"]);
                        int attState = 0;
                        string workCode = mov["workCode"].ToString();

                        //Only process not manualy classified movements
                        if (!Convert.ToBoolean(mov["manualyClassified"]))
                        {
                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "main.Core.NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true);");
                            Log.Debug(idDevice + " " + verifyMethod + " " + date + " " + enrollNumber + " " + attState + " " + false + " " + workCode + " " + true);

                            // Replays with verifyOtherMovs false, which skips the duplicate and
                            // minimum-interval checks, and with update true and tnaEvent -1.
                            // Employee id and name come from the row, so NewMoviment does no
                            // lookup by number. dateDay becomes pDate, the day used for the
                            // holiday and vacation checks.
                            NewMoviment(idDevice, verifyMethod, date, enrollNumber, attState, false, workCode, true, -1, mov["idEmployees"].ToString(), mov["name"].ToString(), dateDay, schedule);
                        }
                        else
                        {
                            // Manually classified rows keep their classification. Only the
                            // business-rule checks run again, with the row's stored coordinates.
                            CheckMovementsParameters(mov["idEmployees"].ToString(), workCode, date, idDevice, mov["latitude"].ToString(), mov["longitude"].ToString(), schedule);
                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "Moviment manualyClassified");
                            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "idDevice: " + idDevice + " verifyMethod: " + verifyMethod + " date: " + date + " enrollNumber: " + enrollNumber + " attState: " + attState);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("", e);
            }
        }
        /// <summary>
        /// This method is used to create new movement
        /// </summary>
        /// <param name="idDevice"></param>
        /// <param name="verifyMethod"></param>
        /// <param name="movementDate"></param>
        /// <param name="enrollNumber"></param>
        /// <param name="attState"></param>
        /// <param name="verifyOtherMovs"></param>
        /// <param name="workCode"></param>
        /// <param name="update"></param>
        /// <param name="tnaEvent"></param>
        /// <param name="idEmployees"></param>
        /// <param name="nameEmployee"></param>
        /// <param name="pDate"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public bool NewMoviment(string idDevice, int verifyMethod, DateTime movementDate, int enrollNumber, int attState, bool verifyOtherMovs,
            string workCode, bool update, int tnaEvent,
            string idEmployees = "", string nameEmployee = "", DateTime? pDate = null, Schedules schedule = null)
        {
            try
            {
                // pDate defaults to the movement's calendar date. Callers can pass a different
                // schedule day, for example a recalculation day for a movement after midnight.
                if (!pDate.HasValue)
                {
                    pDate = movementDate.Date;
                }
                // Movements stamped later than the local clock are rejected only when this
                // parameter is on.
                if (_logic.Parameters.IgnoreMovimentsDateGreaterThanToday && movementDate > DateTime.Now)
                {
                    Log.Debug(string.Format("New moviment ignored. Date from device ({0:yyyy-MM-dd HH:mm:ss}) is greater than today ({1:yyyy-MM-dd HH:mm:ss}), employee number: {2}, idDevice: {3}", movementDate, DateTime.Now, enrollNumber, idDevice));
                    return false;
                }
                // The device must exist, and its first row supplies the exclusiveTaskDevice flag
                // used below.
                var deviceTable = _logic.DbMethods.getDevicesById(idDevice);
                if (deviceTable == null || deviceTable.Rows.Count == 0)
                {
                    Log.Debug("device not found: " + idDevice);
                    return false;
                }

                //Check employee data
                DataTable lastMoviment = null;
                if (idEmployees == "")
                {
                    // Looks the employee up by device number first. The general number lookup runs
                    // only when that returns an empty, non-null table.
                    DataTable dtEmp = _logic.DbMethods.GetEmployeeFromDeviceNumber(enrollNumber);
                    if (dtEmp != null && dtEmp.Rows.Count == 0)
                    {
                        dtEmp = _logic.DbMethods.GetEmployeeFromNumber(enrollNumber);
                    }
                    if (dtEmp != null && dtEmp.Rows.Count > 0)
                    {
                        idEmployees = dtEmp.Rows[0]["idEmployees"].ToString();
                        nameEmployee = dtEmp.Rows[0]["name"].ToString();
                    }
                }
                // An employee not found here goes to CheckIfTaskAsEmployee with the enrollment
                // number, and that result is returned.
                if (idEmployees != "")
                {
                    //Check if device is exclusive for tasks
                    if (Convert.ToBoolean(deviceTable.Rows[0]["exclusiveTaskDevice"]) && !SharedUtils.IsWorkCodeMovement(workCode))
                    {
                        // On a task-only device, a movement without a workcode continues with the
                        // fixed code "11".
                        workCode = "11";
                        Log.Debug("Device is exclusive for tasks");
                    }

                    // This last movement feeds only the minimum-interval check. It is replaced
                    // later before processing.
                    lastMoviment = _logic.DbMethods.GetLastMovimentFromDateTime(1, idEmployees, movementDate);
                    if (verifyOtherMovs)
                    {
                        //Verify duplicated movs
                        _logic.DbMethods.AddMovimentsLogs(idEmployees, movementDate, movementDate.Day, movementDate.Month, movementDate.Year, verifyMethod, idDevice);
                        // The log entry is written before the duplicate test, so rejected
                        // duplicates are logged as well.
                        if (IsDuplicatedMoviment(movementDate, idEmployees))
                        {
                            Log.Debug(string.Format("Already exist movement in database, number: {0}, date: {1}, idDevice: {2}", enrollNumber, SharedUtils.DateTimeToString(movementDate), idDevice));
                            return false;
                        }

                        //verify min interval between movements
                        if (IgnoreMinInterval(idEmployees, movementDate, lastMoviment))
                        {
                            Log.Debug(string.Format("Already has moviment in tolerance, idEmployees: {0}, number: {1}, date: {2}", idEmployees, enrollNumber, movementDate));
                            return false;
                        }
                    }
                }
                else
                {
                    return CheckIfTaskAsEmployee(enrollNumber.ToString(), movementDate);
                }

                //verify holiday day
                bool isHoliday = VerifyHolidays(pDate.Value, idEmployees);

                //Verify employee is on absence vacations
                bool isOnVacations = IsEmployeeOnVacations(idEmployees, pDate.Value, out int beneficiaryType);

                //Get employee schedule
                if (schedule == null)
                {
                    // A schedule built here is anchored on the movement time, not on pDate.
                    schedule = new Schedules(_logic, idEmployees, movementDate, true, false, false, true);
                }

                //Check for any business rules
                CheckMovementsParameters(idEmployees, workCode, movementDate, idDevice, "", "", schedule);

                // Dispatch order: the workcode-classification parameter comes first, then an
                // unknown workcode as a task, then automatic or manual processing.
                if (_logic.Parameters.TimeMovementsClassifiedWithWorkCode && !SharedUtils.IsWorkCodeMovement(workCode))
                {
                    return ProcessTimeMovementsClassifiedWithWorkCode(enrollNumber.ToString(), workCode, update,
                        movementDate, idEmployees, nameEmployee, schedule, idDevice, tnaEvent);
                }

                //Check workcodes
                var reasons = _logic.DbMethods.getReasonsByCode(workCode);
                // With a null reasons table the null-conditional test yields false, so the code is
                // treated as unknown.
                if (!(reasons?.Rows.Count > 0) && SharedUtils.IsWorkCodeMovement(workCode))
                {
                    return ProcessTaskMovement(idEmployees, workCode, movementDate, idDevice, nameEmployee, schedule,
                        tnaEvent, update);
                }

                // Searches from the schedule's start up to one second before this movement, so a
                // stored row at the same second is excluded.
                lastMoviment = _logic.DbMethods.GetLastTimeMovementFromInterval(1, idEmployees, schedule.StartOfDay, movementDate.AddSeconds(-1));

                //Call methods to treat moviment in database
                if (_logic.Parameters.AutomaticAnalyseMovs)
                {
                    return ProccessAutomaticAnalyseMovements(schedule, isOnVacations, isHoliday, idEmployees, movementDate, lastMoviment,
                        update, nameEmployee, idDevice, workCode, tnaEvent, enrollNumber, reasons);
                }

                return ProccessManualMovements(schedule, isOnVacations, isHoliday, idEmployees, movementDate, lastMoviment,
                        update, nameEmployee, idDevice, workCode, tnaEvent, attState, enrollNumber, reasons);

            }
            catch (Exception e)
            {
                // Every path inside the try returns, so the end-of-movement log and the false
                // result below are reached only after an exception.
                Log.Error("Error processing new moviment: " + e.Message, e);
            }
            Log.Debug((_logic.DbMethods.AccountID != "" ? _logic.DbMethods.AccountID + " " : "") + "New movement end: idDevice: " + idDevice + "; enrollNumber: " + enrollNumber + "; date: " + movementDate);
            return false;
        }
    }
}
