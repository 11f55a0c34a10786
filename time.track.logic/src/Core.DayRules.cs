/*
 * Day-level rules of a time-tracking calculation, kept in one part of the partial Core class. They
 * turn one employee's movements for a day (a DataTable with "date" and "movimentType" columns,
 * read row by row in table order) into absences, and they adjust extra hours, effective hours and
 * night work against the employee's schedule and the settings in _logic.Parameters. Absence rules
 * all go through CheckIfCanAddAbsence, which gets the running absence table and total by ref and
 * returns the time it added, so successive calls share and grow the same state. Hour rules take
 * their totals by ref and rewrite them in place, several clamping at zero, and
 * HandleExtraHoursLimits reads earlier days' stored extra minutes from the database through
 * GetWorkResume. Three of the hour rules catch and log errors, prefixing the account id in cloud
 * mode and leaving any partial update in place.
 */
using System;
using System.Data;
using System.Linq;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Finds absences inside one fixed window [startFixedDate, stopFixedDate] from the day's
        /// movements. Gaps before an entry or after an exit that fall inside the window are offered
        /// as absences with the first identifier string. The whole window is offered when the
        /// movements show the employee away for all of it.
        /// </summary>
        private void ProcessFixedSchedule(DataTable todayMoviments, DateTime date, DateTime startFixedDate, DateTime stopFixedDate, string idEmployees, Schedules schedule, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            // A lone movement cannot pair into an in/out span, so the whole window is offered as
            // an absence.
            if (todayMoviments.Rows.Count == 1)
            {
                CheckIfCanAddAbsence(idEmployees, startFixedDate, stopFixedDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
            }
            else
            {
                // Set only when CheckIfCanAddAbsence reports a positive number of minutes. If it
                // stays false, the fallback after the loop checks whether the employee was out
                // across the whole window.
                bool bFoundAbsence = false;
                for (int i = 0; i < todayMoviments.Rows.Count; i++)
                {
                    string typeMov = todayMoviments.Rows[i]["movimentType"].ToString();
                    DateTime datMov = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"]);
                    // Seconds are stripped only for the comparisons against the window. The Select
                    // filters below still use the raw datMov, so their one-second offsets exclude
                    // this movement's own row.
                    DateTime datMovNew = _logic.Parameters.IgnoreSecondsOfMovements ? SharedUtils.IgnoreSeconds(datMov) : datMov;

                    if (SharedUtils.IsEntryMovement(typeMov))
                    {
                        // For an entry strictly inside the window, the absence runs up to the
                        // entry. It starts at the window start, or at the first row returned by
                        // the filter below: a movement after the window start and at least one
                        // second before this entry. Example: window 09:00–13:00 with a first entry
                        // at 09:20 gives 09:00–09:20.
                        if (datMovNew > startFixedDate && datMovNew < stopFixedDate)
                        {
                            // Dates are compared as formatted strings inside the DataTable filter
                            // expression.
                            DataRow[] newStartDate_list = todayMoviments.Select("date > '" + Utils.DateTimeToString(startFixedDate) + "' AND date <= '" + Utils.DateTimeToString(datMov.AddSeconds(-1)) + "'");
                            DateTime start = startFixedDate;
                            if (newStartDate_list.Length > 0)
                            {
                                start = Convert.ToDateTime(newStartDate_list[0]["date"]);
                            }
                            var tsAbsenceTime = CheckIfCanAddAbsence(idEmployees, start, datMovNew, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                            if (tsAbsenceTime.TotalMinutes > 0)
                            {
                                bFoundAbsence = true;
                            }
                        }
                        else if (i == 0 && datMovNew > stopFixedDate)
                        {
                            // The first movement is an entry after the window ends, so no movement
                            // touches the window and all of it is offered.
                            var tsAbsenceTime = CheckIfCanAddAbsence(idEmployees, startFixedDate, stopFixedDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                            if (tsAbsenceTime.TotalMinutes > 0)
                            {
                                bFoundAbsence = true;
                            }
                        }
                    }
                    else if (SharedUtils.IsExitMovement(typeMov))
                    {
                        // For an exit strictly inside the window, the absence runs from the exit
                        // to the first later movement before the window stop, or to the stop when
                        // there is none. Example: window 14:00–18:00 with an exit at 16:00 and an
                        // entry at 16:40 gives 16:00–16:40; with no return it gives 16:00–18:00.
                        if (datMovNew > startFixedDate && datMovNew < stopFixedDate)
                        {
                            DataRow[] newStopDate_list = todayMoviments.Select("date >= '" + Utils.DateTimeToString(datMov.AddSeconds(1)) + "' AND date < '" + Utils.DateTimeToString(stopFixedDate) + "'");
                            DateTime stop = stopFixedDate;
                            if (newStopDate_list.Length > 0)
                            {
                                stop = Convert.ToDateTime(newStopDate_list[0]["date"]);
                                // The row used as the end of this absence is skipped, so it is not
                                // handled again as an entry inside the window.
                                i++;
                            }

                            var tsAbsenceTime = CheckIfCanAddAbsence(idEmployees, datMovNew, stop, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                            if (tsAbsenceTime.TotalMinutes > 0)
                            {
                                bFoundAbsence = true;
                            }
                        }
                        else if (i == todayMoviments.Rows.Count - 1 && datMovNew < startFixedDate)
                        {
                            // The last movement is an exit before the window starts, so the
                            // employee is absent for the whole window.
                            var tsAbsenceTime = CheckIfCanAddAbsence(idEmployees, startFixedDate, stopFixedDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                            if (tsAbsenceTime.TotalMinutes > 0)
                            {
                                bFoundAbsence = true;
                            }
                        }
                    }
                }
                // Fallback when no gap was charged. If the last movement at or before the window
                // start is an exit, and the first movement at or after the window stop is an
                // entry, the employee was out for the entire window and it is offered whole.
                // Example: exit 12:00, entry 15:00, window 13:00–14:00 gives 13:00–14:00.
                if (!bFoundAbsence)
                {
                    DataRow[] previous_list = todayMoviments.Select("date <= '" + Utils.DateTimeToString(startFixedDate) + "'");
                    if (previous_list.Length > 0)
                    {
                        // The last returned row is taken as the latest movement before the window,
                        // which relies on the filter returning rows in date order.
                        string mov_previous = previous_list[previous_list.Length - 1]["movimentType"].ToString();
                        DataRow[] next_list = todayMoviments.Select("date >= '" + Utils.DateTimeToString(stopFixedDate) + "'");
                        if (next_list.Length > 0)
                        {
                            string mov_next = next_list[0]["movimentType"].ToString();
                            if (SharedUtils.IsExitMovement(mov_previous) && SharedUtils.IsEntryMovement(mov_next))
                            {
                                CheckIfCanAddAbsence(idEmployees, startFixedDate, stopFixedDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Charges a fixed window for a day handled without movement rows. It first offers the
        /// whole window, and if CheckIfCanAddAbsence adds nothing, it offers the gaps left between
        /// absences already in dtAbsencessAdded.
        /// </summary>
        private void ProcessFixedScheduleWithoutMovements(DateTime date, DateTime startFixedDate, DateTime stopFixedDate, string idEmployees, Schedules schedule, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            TimeSpan tsAbsenceTime = CheckIfCanAddAbsence(idEmployees, startFixedDate, stopFixedDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
            // Zero minutes back means nothing was added for the full span, so the parts of the
            // window not covered by recorded absences are tried instead.
            if (tsAbsenceTime.TotalMinutes == 0)
            {
                DateTime dateCheckStart = startFixedDate;
                // Walks the recorded absences with a cursor that starts at the window start and
                // jumps to each absence's stop. A gap is tried whenever the cursor lies before the
                // next absence's start, which finds the right gaps only when the rows are ordered
                // by start. Example: window 09:00–18:00 with a recorded 12:00–13:00 absence tries
                // 09:00–12:00 here and 13:00–18:00 after the loop.
                foreach (DataRow dr in dtAbsencessAdded.Rows)
                {
                    DateTime absenceStart = Convert.ToDateTime(dr["start"]);

                    if (dateCheckStart < absenceStart)
                    {
                        CheckIfCanAddAbsence(idEmployees, dateCheckStart, absenceStart, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                    }
                    // The cursor moves to every row's stop, including rows that end before the
                    // window start.
                    dateCheckStart = Convert.ToDateTime(dr["stop"]);
                }

                // Trailing gap between the last recorded absence and the window stop.
                if (dateCheckStart < stopFixedDate)
                {
                    CheckIfCanAddAbsence(idEmployees, dateCheckStart, stopFixedDate, "64696ecc-4ffd-4e76-b646-67b947444cbc", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                }
            }
        }

        /// <summary>
        /// When the setting is on and the day has exactly two movements, an absence with the second
        /// identifier string is offered for each schedule break lying entirely between them.
        /// </summary>
        public void HandleAddAbsenceIfNoBreakMovements(string idEmployees, DataTable todayMoviments, bool isHoliday, bool onVacancies, Schedules schedule, DateTime date, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            // Exactly two movements means one continuous span with no break punches. Row 0 is
            // taken as the entry and row 1 as the exit, without checking their types.
            if (_logic.Parameters.AddAbsenceIfNoBreakMovements && todayMoviments.Rows.Count == 2)
            {
                // A holiday is handled as a normal day only when the holiday setting is on and the
                // employee has a schedule; the same condition appears in most rules below.
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule))
                {
                    if (!onVacancies)
                    {

                        if (schedule.EmployeeHasSchedule)
                        {

                            DateTime entryMouv = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                            DateTime exitMouv = Convert.ToDateTime(todayMoviments.Rows[1]["date"]);

                            foreach (Breaks pause in schedule.BreaksList)
                            {
                                if (entryMouv < pause.EntryHour && exitMouv > pause.ExitHour)
                                {
                                    // The absence lasts TsDuration from the break entry when
                                    // TsInterval exceeds TsDuration; otherwise it runs up to the
                                    // break exit hour. Example: break entry 12:00, TsInterval 2h,
                                    // TsDuration 1h gives 12:00–13:00.
                                    CheckIfCanAddAbsence(idEmployees, pause.EntryHour, pause.TsInterval > pause.TsDuration ? pause.EntryHour.Add(pause.TsDuration) : pause.ExitHour,
                                       "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Penalises breaks longer than allowed. Each exit followed by an entry is matched to a
        /// schedule break via GetCorrectBreak, and the time over its TsDuration is taken from extra
        /// hours and from full effective hours.
        /// </summary>
        public void HandleAddAbsenceIfBreakLongerThanDuration(DataTable todayMoviments, bool isHoliday, bool onVacancies, Schedules schedule, ref TimeSpan tsExtraHours, ref TimeSpan tsFullEffectiveWorkHours, ref TimeSpan tsEffectiveWorkHours, TimeSpan tsExpectedWorkHours, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            try
            {
                if (_logic.Parameters.AddAbsenceIfBreakLongerThanDuration)
                {
                    if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule))
                    {
                        if (!onVacancies)
                        {
                            if (schedule.EmployeeHasSchedule && todayMoviments.Rows.Count > 2)
                            {
                                // The loop starts at row 1 and stops before the last row, so the
                                // day's first row is never read as a break exit and i + 1 always
                                // exists. A break therefore needs at least three movements, as
                                // checked above.
                                for (int i = 1; i < todayMoviments.Rows.Count - 1; i++)
                                {
                                    string mouvType = todayMoviments.Rows[i]["movimentType"].ToString();
                                    string nextMouvType = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                    if (SharedUtils.IsExitMovement(mouvType) && SharedUtils.IsEntryMovement(nextMouvType))
                                    {
                                        DateTime dtBreakExit = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                        DateTime dtBreakEntry = SharedUtils.GetDateTime(todayMoviments.Rows[i + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);

                                        // The break is matched by the exit time; pairs with no
                                        // matching break are ignored.
                                        Breaks correctBreak = GetCorrectBreak(schedule, dtBreakExit);

                                        if (correctBreak != null)
                                        {
                                            TimeSpan tsBreakMov = dtBreakEntry - dtBreakExit;
                                            if (tsBreakMov > correctBreak.TsDuration)
                                            {
                                                // Example: a break from 12:00 to 13:30 against a
                                                // 60-minute duration removes 30 minutes from both
                                                // totals, each floored at zero.
                                                TimeSpan diferenceToRemove = tsBreakMov - correctBreak.TsDuration;
                                                tsExtraHours = tsExtraHours.Add(-diferenceToRemove);
                                                if (tsExtraHours.TotalMinutes < 0)
                                                {
                                                    tsExtraHours = TimeSpan.Zero;
                                                }

                                                tsFullEffectiveWorkHours = tsFullEffectiveWorkHours.Add(-diferenceToRemove);

                                                if (tsFullEffectiveWorkHours.TotalMinutes < 0)
                                                {
                                                    tsFullEffectiveWorkHours = TimeSpan.Zero;
                                                }

                                                // Effective hours take the reduced full value only
                                                // when it falls below the expected hours; otherwise
                                                // tsEffectiveWorkHours keeps its incoming value.
                                                if (tsFullEffectiveWorkHours < tsExpectedWorkHours)
                                                {
                                                    tsEffectiveWorkHours = tsFullEffectiveWorkHours;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so the ref totals keep whatever was changed
                // before the error.
                Shared.Log.Error(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "", e);

            }

        }

        /// <summary>
        /// Applies the per-employee rules that require two or four movements a day. The
        /// four-movement rule is checked only when the two-movement rule is off.
        /// </summary>
        public void HandleMandatoryMovements(string idEmployees, EmployeeParameters employeeParameters, DataTable todayMoviments, Schedules schedule, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences)
        {
            if (schedule.EmployeeHasSchedule)
            {
                if (employeeParameters.MandatoryToMake2Movements)
                {
                    if (todayMoviments.Rows.Count == 1)
                    {
                        // The window starts a quarter of the expected work hours before the exit
                        // hour: the hours are halved, then the minutes are halved again. Example:
                        // ExpectedWorkHours 08:00 gives 240 minutes, halved to 120, so the window
                        // runs from 2 hours before ExitHourDate up to it.
                        TimeSpan workH = new TimeSpan(schedule.ExpectedWorkHours.Hour, schedule.ExpectedWorkHours.Minute, schedule.ExpectedWorkHours.Second);
                        TimeSpan halfInterval = TimeSpan.FromTicks(workH.Ticks / 2);
                        var timeToVerifyHalfWorkedOnAbsence = schedule.ExitHourDate.AddMinutes(-(halfInterval.TotalMinutes / 2));

                        CheckIfCanAddAbsence(idEmployees, timeToVerifyHalfWorkedOnAbsence, schedule.ExitHourDate,
                            "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                    }
                }
                else if (employeeParameters.MandatoryToMake4Movements)
                {
                    if (todayMoviments.Rows.Count == 1)
                    {
                        // A single movement under the four-movement rule charges the whole
                        // scheduled day, from entry hour to exit hour.
                        CheckIfCanAddAbsence(idEmployees, schedule.EntryHourDate, schedule.ExitHourDate,
                            "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                    }
                    else if (todayMoviments.Rows.Count == 2 || todayMoviments.Rows.Count == 3)
                    {
                        TimeSpan workH = new TimeSpan(schedule.ExpectedWorkHours.Hour, schedule.ExpectedWorkHours.Minute, schedule.ExpectedWorkHours.Second);
                        TimeSpan halfInterval = TimeSpan.FromTicks(workH.Ticks / 2);
                        var timeToVerifyHalfWorkedOnAbsence = schedule.ExitHourDate.AddMinutes(-(halfInterval.TotalMinutes / 2));

                        // Two or three movements get the same quarter-length window before the
                        // exit hour, but tagged EAbsenceType.LateEntry rather than the identifier
                        // string.
                        CheckIfCanAddAbsence(idEmployees, timeToVerifyHalfWorkedOnAbsence, schedule.ExitHourDate,
                            EAbsenceType.LateEntry, false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds extra hours as only the time worked outside the schedule. Time before the entry
        /// tolerance window counts up to the entry hour, and time after the exit tolerance window
        /// counts from the exit hour. The incoming tsExtraHours is discarded once the conditions
        /// hold.
        /// </summary>
        public void HandleAllWorkingTimeOutsideTheSchedulePeriodIsConsideredExtraHours(DataTable todayMoviments, bool isHoliday, Schedules schedule, ref TimeSpan tsExtraHours)
        {
            if (_logic.Parameters.AllWorkingTimeOutsideTheSchedulePeriodIsConsideredExtraHours &&
                                    !schedule.Isento && schedule.EmployeeHasSchedule &&
                                    todayMoviments.Rows.Count > 0)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule))
                {
                    if (schedule.EmployeeHasSchedule && todayMoviments.Rows.Count > 0)
                    {
                        // The total is reset so that only the spans summed below remain.
                        tsExtraHours = TimeSpan.Zero;

                        for (int i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            DateTime movTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                            string typeMov = todayMoviments.Rows[i]["movimentType"].ToString();

                            if (SharedUtils.IsEntryMovement(typeMov))
                            {
                                // An entry before StartEntryHourDate counts up to EntryHourDate,
                                // or only up to the next movement when that is an exit still
                                // before the entry hour. Example: entry hour 09:00, entry at 07:30
                                // and exit at 08:00 gives 30 minutes; without that exit it gives
                                // 90 minutes.
                                if (movTimestamp < schedule.StartEntryHourDate)
                                {
                                    DateTime scheduleEntryHour = schedule.EntryHourDate;

                                    if (i + 1 < todayMoviments.Rows.Count)
                                    {
                                        DateTime nextMovTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                        string nextTypeMov = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                        if (nextMovTimestamp < schedule.EntryHourDate && SharedUtils.IsExitMovement(nextTypeMov))
                                        {
                                            scheduleEntryHour = nextMovTimestamp;
                                        }
                                    }

                                    tsExtraHours = tsExtraHours.Add(scheduleEntryHour - movTimestamp);
                                }
                            }
                            else if (SharedUtils.IsExitMovement(typeMov))
                            {
                                // An exit after StopExitHourDate counts from ExitHourDate, or from
                                // the previous movement when that is an entry already after the
                                // exit hour. Example: exit hour 18:00 and exit at 20:00 gives 120
                                // minutes; with a re-entry at 19:00 just before it, 60 minutes.
                                if (movTimestamp > schedule.StopExitHourDate)
                                {
                                    DateTime scheduleExitHour = schedule.ExitHourDate;

                                    if (i > 0)
                                    {
                                        DateTime previousMovTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i - 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                        string previousTypeMov = todayMoviments.Rows[i - 1]["movimentType"].ToString();

                                        if (previousMovTimestamp > schedule.ExitHourDate && SharedUtils.IsEntryMovement(previousTypeMov))
                                        {
                                            scheduleExitHour = previousMovTimestamp;
                                        }
                                    }

                                    tsExtraHours = tsExtraHours.Add(movTimestamp - scheduleExitHour);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes one hour off positive extra hours, at most once per day, when any movement is at
        /// or after 20:00 or falls on a different day of the month than the first movement. The
        /// result is then floored at zero.
        /// </summary>
        public void HandleDiscountOneHourDinnerAfter20h(DataTable todayMoviments, ref TimeSpan tsExtraHours)
        {
            if (_logic.Parameters.DiscountOneHourDinnerAfter20h)
            {
                if (tsExtraHours.TotalSeconds > 0)
                {
                    try
                    {
                        // The DateTime.Now seed is replaced at the first row before any
                        // comparison, and on an empty table the loop does not run.
                        DateTime dtFirstMov = DateTime.Now;
                        for (int i = 0; i < todayMoviments.Rows.Count; i++)
                        {
                            if (i == 0)
                            {
                                dtFirstMov = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                            }

                            DateTime movimentsTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                            // Only Day is compared, so a movement past midnight into the next day
                            // also triggers the discount. The break keeps the subtraction to a
                            // single hour.
                            if (movimentsTimestamp.Hour >= 20 || movimentsTimestamp.Day != dtFirstMov.Day)
                            {
                                tsExtraHours = tsExtraHours.Subtract(TimeSpan.FromHours(1));
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error discountOneHourDinnerAfter20h, for employee(id):  ", ex);
                    }

                    // Example: 40 minutes of extra hours with a movement at 21:00 gives −20 after
                    // the subtraction, floored to zero.
                    if (tsExtraHours.TotalSeconds < 0)
                    {
                        tsExtraHours = TimeSpan.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds effective hours from the full effective hours minus the minutes gained inside
        /// tolerance windows, capped at the expected hours. An early movement inside the entry
        /// window loses the minutes before the entry hour, and a late one inside the exit window
        /// loses the minutes after the exit hour. Holidays also pass here when halfHoliday is set.
        /// </summary>
        public void HandleToleranceTimeDoesNotCountToEffectiveHours(ref TimeSpan tsEffectiveWorkHours, Schedules schedule, bool isHoliday, bool halfHoliday, TimeSpan tsFullEffectiveWorkHours, DataTable todayMoviments, TimeSpan tsExpectedWorkHours)
        {
            if (_logic.Parameters.ToleranceTimeDoesNotCountToEffectiveHours && !schedule.Isento)
                if (!isHoliday || isHoliday & halfHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule))
                {
                    if (schedule.EmployeeHasSchedule)
                    {
                        try
                        {
                            // Starts from the full value. Movement types are not checked, so any
                            // movement inside a window is counted.
                            TimeSpan tsDiferenceToRemove = tsFullEffectiveWorkHours;

                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                DateTime datMouv = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);

                                // Example: entry hour 09:00 and a movement at 08:50 inside the
                                // entry window removes 10 minutes. A movement after 09:00 gives a
                                // negative difference and removes nothing.
                                if (datMouv >= schedule.StartEntryHourDate && datMouv <= schedule.StopEntryHourDate) // ENTRADA NA TOLERA¢ŪNCIA
                                {
                                    double hdif = (schedule.EntryHourDate - datMouv).TotalMinutes;
                                    if (hdif > 0)
                                    {
                                        tsDiferenceToRemove = tsDiferenceToRemove.Subtract(TimeSpan.FromMinutes(hdif));
                                    }
                                }

                                // Example: exit hour 18:00 and a movement at 18:12 inside the exit
                                // window removes 12 minutes.
                                if (datMouv >= schedule.StartExitHourDate && datMouv <= schedule.StopExitHourDate) // SAŪDA NA TOLERA¢ŪNCIA
                                {
                                    double hdif = (datMouv - schedule.ExitHourDate).TotalMinutes;
                                    if (hdif > 0)
                                    {
                                        tsDiferenceToRemove = tsDiferenceToRemove.Subtract(TimeSpan.FromMinutes(hdif));
                                    }
                                }
                            }

                            // The cap keeps effective time from exceeding what the schedule asks
                            // for.
                            if (tsDiferenceToRemove > tsExpectedWorkHours)
                            {
                                tsDiferenceToRemove = tsExpectedWorkHours;
                            }

                            tsEffectiveWorkHours = tsDiferenceToRemove;
                        }
                        catch (Exception ex)
                        {
                            Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error extraHoursDiscountTolerancePeriod:  ", ex);
                        }
                    }
                }
        }

        /// <summary>
        /// Caps today's extra hours in order: a daily cap for scheduled work days, a daily cap for
        /// days without a schedule or holidays, then weekly, monthly and yearly caps. The period
        /// caps subtract the extra minutes already stored for earlier days of the period. Each cap
        /// works on the result of the one before, a setting of zero turns its cap off, and settings
        /// in hours are converted to minutes.
        /// </summary>
        public void HandleExtraHoursLimits(DateTime date, ref TimeSpan tsExtraHours, bool isHoliday, Schedules schedule, string idEmployees)
        {
            int maxExtraHoursMinutes;
            // Example: MaxExtraHoursWorkDays 2 with 150 minutes of extra hours cuts the total to
            // 120.
            if (_logic.Parameters.MaxExtraHoursWorkDays > 0 && schedule.EmployeeHasSchedule)
            {
                if (!isHoliday || (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule))
                {
                    if (tsExtraHours.TotalMinutes > 0)
                    {
                        maxExtraHoursMinutes = _logic.Parameters.MaxExtraHoursWorkDays * 60;
                        if (tsExtraHours.TotalMinutes > maxExtraHoursMinutes)
                        {
                            tsExtraHours = TimeSpan.FromMinutes(maxExtraHoursMinutes);
                        }
                    }
                }
            }

            int maxExtraHoursMinutesNotWorkDay;
            // A holiday handled as a normal day passes both daily checks, so the smaller of the
            // two caps wins.
            if (_logic.Parameters.MaxExtraHoursNotWorkDays > 0 && (!schedule.EmployeeHasSchedule || isHoliday))
            {
                if (tsExtraHours.TotalMinutes > 0)
                {
                    maxExtraHoursMinutesNotWorkDay = _logic.Parameters.MaxExtraHoursNotWorkDays * 60;
                    if (tsExtraHours.TotalMinutes > maxExtraHoursMinutesNotWorkDay)
                    {
                        tsExtraHours = TimeSpan.FromMinutes(maxExtraHoursMinutesNotWorkDay);
                    }
                }
            }

            int maxExtraHoursMinutesWeek;
            if (_logic.Parameters.MaxExtraHoursWeek > 0)
            {
                if (tsExtraHours.TotalMinutes > 0)
                {
                    maxExtraHoursMinutesWeek = _logic.Parameters.MaxExtraHoursWeek * 60;

                    // Weeks start on Sunday because DayOfWeek counts from Sunday = 0. Example: for
                    // a Wednesday, DayOfWeek is 3, so the week starts three days earlier at
                    // midnight.
                    DateTime dsFirstWeek = date.Date.AddDays(-(int)date.DayOfWeek);
                    DateTime dsEndWeek = dsFirstWeek.AddDays(7).AddSeconds(-1);
                    // The end is pulled back to one second before the day's midnight, so only
                    // earlier days of the period are summed.
                    if (dsEndWeek > date)
                    {
                        dsEndWeek = date.Date.AddSeconds(-1);
                    }

                    // HoursExtra of each row is parsed as an integer and summed as minutes, the
                    // same unit as the caps.
                    DataTable dtWorkingResume = _logic.DbMethods.GetWorkResume(dsFirstWeek, dsEndWeek, idEmployees);

                    int totalExtraHoursMinutes = 0;
                    foreach (DataRow row in dtWorkingResume.Rows)
                    {
                        totalExtraHoursMinutes += int.Parse(row["HoursExtra"].ToString());
                    }

                    // Today keeps only the capacity left in the period, never less than zero.
                    // Example: a weekly cap of 10 hours is 600 minutes; with 540 already stored
                    // and 120 today, the sum of 660 exceeds 600, so today becomes 60.
                    if (totalExtraHoursMinutes + tsExtraHours.TotalMinutes > maxExtraHoursMinutesWeek)
                    {
                        int diferenceNumberOfMinutes = maxExtraHoursMinutesWeek - totalExtraHoursMinutes;
                        tsExtraHours = TimeSpan.FromMinutes(Math.Max(0, diferenceNumberOfMinutes));
                    }
                }
            }

            int maxExtraHoursMinutesMonth;
            // Skipped once an earlier cap has brought today's extra hours to zero.
            if (_logic.Parameters.MaxExtraHoursMonth > 0 && tsExtraHours.TotalMinutes > 0)
            {

                maxExtraHoursMinutesMonth = _logic.Parameters.MaxExtraHoursMonth * 60;

                // The month runs from the first at midnight to one second before the next month's
                // first, then is cut back to the day before date, as the week is.
                DateTime dsFirstMonth = new DateTime(date.Year, date.Month, 1, 0, 0, 0);
                DateTime dsEndMonth = dsFirstMonth.AddMonths(1).AddSeconds(-1);
                if (dsEndMonth > date)
                {
                    dsEndMonth = date.Date.AddSeconds(-1);
                }

                DataTable dtWorkingResume = _logic.DbMethods.GetWorkResume(dsFirstMonth, dsEndMonth, idEmployees);

                int totalExtraHoursMinutes = 0;
                foreach (DataRow row in dtWorkingResume.Rows)
                {
                    totalExtraHoursMinutes += int.Parse(row["HoursExtra"].ToString());
                }

                if (totalExtraHoursMinutes + tsExtraHours.TotalMinutes > maxExtraHoursMinutesMonth)
                {
                    int diferenceNumberOfMinutes = maxExtraHoursMinutesMonth - totalExtraHoursMinutes;
                    tsExtraHours = TimeSpan.FromMinutes(Math.Max(0, diferenceNumberOfMinutes));
                }
            }

            int maxExtraHoursMinutesYear;
            // Same remaining-capacity rule over the calendar year, summed from January 1 up to the
            // day before date.
            if (_logic.Parameters.MaxExtraHoursYear > 0 && tsExtraHours.TotalMinutes > 0)
            {
                maxExtraHoursMinutesYear = _logic.Parameters.MaxExtraHoursYear * 60;

                DateTime dsFirstYear = new DateTime(date.Year, 1, 1, 0, 0, 0);
                DateTime dsEndYear = dsFirstYear.AddYears(1).AddSeconds(-1);
                if (dsEndYear > date)
                {
                    dsEndYear = date.Date.AddSeconds(-1);
                }

                DataTable dtWorkingResume = _logic.DbMethods.GetWorkResume(dsFirstYear, dsEndYear, idEmployees);

                int totalExtraHoursMinutes = 0;
                foreach (DataRow row in dtWorkingResume.Rows)
                {
                    totalExtraHoursMinutes += int.Parse(row["HoursExtra"].ToString());
                }

                if (totalExtraHoursMinutes + tsExtraHours.TotalMinutes > maxExtraHoursMinutesYear)
                {
                    int diferenceNumberOfMinutes = maxExtraHoursMinutesYear - totalExtraHoursMinutes;
                    tsExtraHours = TimeSpan.FromMinutes(Math.Max(0, diferenceNumberOfMinutes));
                }
            }
        }

        /// <summary>
        /// Computes night work as a time of day on 2000-01-01, whose hour, minute and second carry
        /// the duration. When numberNocturnalHours is zero, the time is measured from the movements
        /// against two windows bounded by the before and after start/end arguments; otherwise the
        /// given hours are used directly. A result under ToleranceNightWork minutes is reset to
        /// zero.
        /// </summary>
        public DateTime CalculateNightWork(DataTable todayMoviments, double numberNocturnalHours, DateTime beforeNightStart, DateTime beforeNightEnd, DateTime afterNightStart, DateTime afterNightEnd)
        {
            // Midnight of that date stands for zero night work, and each measured span moves the
            // time forward.
            DateTime dtNightWork = new DateTime(2000, 1, 1, 0, 0, 0);

            if (numberNocturnalHours == 0)
            {
                //Vai ao valor das marcašões de maneira a saber qual a quantidade de tempo que teve de horas noturnas       
                if (todayMoviments != null)
                {
                    for (int i = 0; i < todayMoviments.Rows.Count; i++)
                    {
                        DateTime movTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                        string typeMov = todayMoviments.Rows[i]["movimentType"].ToString();

                        if (SharedUtils.IsEntryMovement(typeMov))
                        {
                            // An entry strictly inside a window counts until the next movement
                            // when that is an exit still inside the window, otherwise until the
                            // window end. The matched exit is skipped with i++ so it is not
                            // counted again, and an entry on the last row adds nothing. Example:
                            // window 05:00–07:00, entry 06:00 and exit 06:30 gives 30 minutes;
                            // with the exit at 08:00, 60 minutes up to 07:00.
                            if (movTimestamp > beforeNightStart && movTimestamp < beforeNightEnd)
                            {
                                if(i + 1 < todayMoviments.Rows.Count)
                                {
                                    DateTime movOutTime = beforeNightEnd;
                                    DateTime nextMovimentTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                    if (SharedUtils.IsExitMovement(todayMoviments.Rows[i + 1]["movimentType"].ToString()) && nextMovimentTimestamp < beforeNightEnd)
                                    {
                                        movOutTime = nextMovimentTimestamp;
                                        i++;
                                    }
                                    dtNightWork = dtNightWork.Add(movOutTime- movTimestamp);
                                }
                                
                            }
                            else if (movTimestamp > afterNightStart && movTimestamp < afterNightEnd)
                            {
                                if (i + 1 < todayMoviments.Rows.Count)
                                {
                                    DateTime movOutTime = afterNightEnd;
                                    DateTime nextMovimentTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                    if (SharedUtils.IsExitMovement(todayMoviments.Rows[i + 1]["movimentType"].ToString()) && nextMovimentTimestamp < afterNightEnd)
                                    {
                                        movOutTime = nextMovimentTimestamp;
                                        i++;
                                    }
                                    dtNightWork = dtNightWork.Add(movOutTime - movTimestamp);
                                }
                            }
                        }
                        else if (SharedUtils.IsExitMovement(typeMov))
                        {
                            // An exit strictly inside a window counts from the previous movement
                            // when that is an entry after the window start, otherwise from the
                            // window start. An exit on the first row adds nothing. Example: window
                            // starting 22:00, previous entry 18:00 and exit 23:00 gives 60
                            // minutes.
                            if (movTimestamp > beforeNightStart && movTimestamp < beforeNightEnd)
                            {
                                if (i - 1 >= 0)
                                {
                                    DateTime movInTime = beforeNightStart;
                                    DateTime previousMovimentTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i - 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                    if (SharedUtils.IsEntryMovement(todayMoviments.Rows[i - 1]["movimentType"].ToString()) && previousMovimentTimestamp > beforeNightStart)
                                    {
                                        movInTime = previousMovimentTimestamp;
                                    }
                                    dtNightWork = dtNightWork.Add(movTimestamp - movInTime);
                                }
                            }
                            else if (movTimestamp > afterNightStart && movTimestamp < afterNightEnd)
                            {
                                if (i - 1 >= 0)
                                {
                                    DateTime movInTime = afterNightStart;
                                    DateTime previousMovimentTimestamp = SharedUtils.GetDateTime(todayMoviments.Rows[i - 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                    if (SharedUtils.IsEntryMovement(todayMoviments.Rows[i - 1]["movimentType"].ToString()) && previousMovimentTimestamp > afterNightStart)
                                    {
                                        movInTime = previousMovimentTimestamp;
                                    }
                                    dtNightWork = dtNightWork.Add(movTimestamp - movInTime);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A given number of night hours overrides the movements; AddHours takes a double,
                // so fractions work. Example: 2.5 gives 02:30.
                dtNightWork = dtNightWork.AddHours(numberNocturnalHours);

            }

            // Example: with ToleranceNightWork 30, a measured 20 minutes is reset to zero, while
            // 45 minutes is kept.
            if (_logic.Parameters.ToleranceNightWork > 0)
            {
                TimeSpan temp = new TimeSpan(dtNightWork.Hour, dtNightWork.Minute, dtNightWork.Second);
                if (temp.TotalMinutes < _logic.Parameters.ToleranceNightWork)
                {
                    dtNightWork = new DateTime(2000, 1, 1, 0, 0, 0);
                }
            }

            return dtNightWork;
        }
    }
}
