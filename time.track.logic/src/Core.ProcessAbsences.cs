/*
 * Records one employee's absence over a date range, one calendar day at a time, against that day's
 * schedule. The absence reason is read first, and its duration limits can reject the whole request
 * before anything is written. Each day is then skipped, refused when locked, or turned into a time
 * window: the window is clamped to the schedule and its fixed periods, capped at the expected work
 * hours, and checked against the vacation balance when the reason needs it. For each day that is
 * kept, a four-language audit entry is written, the absence row is added or updated, the
 * contingent values (and the day's data if enabled) are recalculated, and approvals and tracking
 * requests are registered. Each write result or error code is appended to the returned ArrayList,
 * and new absence ids are joined into the out string, each followed by ";".
 */
using DataLayer;
using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {

        /// <summary>
        /// Returns one entry per write or per refused day, or a single negative code when the
        /// duration limits fail. insert chooses between adding rows and updating the row named by
        /// idAbsence. When diasSeguidos is true, days without a schedule still get a one-day
        /// absence stamped at a single instant, and holidays are not skipped.
        /// </summary>
        public ArrayList ProcessAbsencesToDB(string idEmployee, DateTime startDate, DateTime endDate, string reason, string justification, bool approved, bool insert, string idAbsence, bool diasSeguidos, string absenceJustificationPath, bool approvedBySuperior, bool isToApprove, out string idAbsencesList, string idEmployeeToDoTheAction = "", string app="")
        {
            // The out parameter has to be set before any return; the early duration returns
            // therefore hand back an empty list of ids.
            idAbsencesList = "";

            // An empty actor defaults to the authenticated user's employee id. The actor affects
            // the employee-level lock check and is passed to the approval and tracking calls.
            if (idEmployeeToDoTheAction == "")
            {
                idEmployeeToDoTheAction = _logic.Parameters.UserAutentication.IdEmployee;
            }

            // A null, empty or single-space justification becomes a stamp made of a prefix plus
            // the current local time in yyyy-MM-dd HH:mm:ss format. The prefix for inserts differs
            // from the one for edits.
            if (string.IsNullOrEmpty(justification) || justification == " ")
            {
                if (insert)
                {
                    justification = "Criada em " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    justification = "Editada em " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            // actualDate keeps startDate's time of day, and the loop adds whole days to it. For a
            // start at 09:00 and an end two days later at 18:00, the loop runs at 09:00 on each of
            // the three days. With an end at 08:00 on the third day, the third iteration (09:00)
            // is past endDate and is dropped.
            var actualDate = startDate;
            var returnValues = new ArrayList();
            var spansOverDays = false;
            // spansOverDays is true only when the dates differ and more than 24 hours lie between
            // the two instants. 22:00 to 06:00 the next day (8 h) and 09:00 to 09:00 the next day
            // (exactly 24 h) both stay false, so the requested times are used. A longer span uses
            // each day's whole scheduled shift instead.
            if (startDate.Date < endDate.Date)
            {
                TimeSpan diff = endDate - startDate;
                if (diff.TotalHours > 24)
                {
                    spansOverDays = true;
                }
            }


            // The reason's settings come from the first row returned. If the row is missing, every
            // setting keeps its default: zero limits, false flags and an empty code. If a
            // conversion throws, the fields assigned before it keep their values and the rest stay
            // at their defaults.
            var absenceType = _logic.DbMethods.getReasonsById(reason);
            var adjustFixedPeriod = false; //Ajusta ao período fixo
            var separateFixedPeriod = false; //Intervalos fixos em diferentes sem sobreposição
            var discountFromVacations = false; //Desconta das férias
            var minDuration = 0;
            var maxDuration = 0;
            var minDurationMinutes = 0;
            var maxDurationMinutes = 0;
            var deleteVacationDay = false;
            var addAbsencesOnHolidaysIfHaveSchedule = false;
            var absenceCode = "";

            if (absenceType != null && absenceType.Rows.Count > 0)
            {
                try
                {
                    adjustFixedPeriod = Convert.ToBoolean(absenceType.Rows[0]["adjustFixedPeriod"]);
                    separateFixedPeriod = Convert.ToBoolean(absenceType.Rows[0]["separateFixedPeriod"]);
                    discountFromVacations = Convert.ToBoolean(absenceType.Rows[0]["discountFromVacations"]);

                    minDuration = Convert.ToInt32(absenceType.Rows[0]["minDuration"]);
                    maxDuration = Convert.ToInt32(absenceType.Rows[0]["maxDuration"]);
                    minDurationMinutes = Convert.ToInt32(absenceType.Rows[0]["minDurationMinutes"]);
                    maxDurationMinutes = Convert.ToInt32(absenceType.Rows[0]["maxDurationMinutes"]);

                    deleteVacationDay = Convert.ToBoolean(absenceType.Rows[0]["deleteVacationDay"]);
                    addAbsencesOnHolidaysIfHaveSchedule = Convert.ToBoolean(absenceType.Rows[0]["addAbsencesOnHolidaysIfHaveSchedule"]);
                    absenceCode = absenceType.Rows[0]["code"].ToString();
                }
                catch (Exception ex)
                {
                    Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error obtain reasons properties, use false.", ex);
                }
            }

            // Each of the four limits applies only when it is above zero and is checked against
            // the whole span from startDate to endDate, not per day. They are tested in this
            // order: minimum days (-2), maximum days (-3), minimum minutes (-4), maximum minutes
            // (-5). The first one that fails returns a list holding only its code, before any
            // database write or vacation refresh. For example, minDuration 2 with a request from
            // 09:00 to 09:00 the next day (1.0 day) returns -2.
            if (minDuration > 0)
            {
                TimeSpan diff = endDate - startDate;
                if (diff.TotalDays < minDuration)
                {
                    returnValues.Add(-2);
                    return returnValues;
                }
            }

            if (maxDuration > 0)
            {
                TimeSpan diff = endDate - startDate;
                if (diff.TotalDays > maxDuration)
                {
                    returnValues.Add(-3);
                    return returnValues;
                }
            }

            if (minDurationMinutes > 0)
            {
                TimeSpan diff = endDate - startDate;
                if (diff.TotalMinutes < minDurationMinutes)
                {
                    returnValues.Add(-4);
                    return returnValues;
                }
            }

            if (maxDurationMinutes > 0)
            {
                TimeSpan diff = endDate - startDate;
                if (diff.TotalMinutes > maxDurationMinutes)
                {
                    returnValues.Add(-5);
                    return returnValues;
                }
            }

            //#Period_Issue_on_mixed_PeriodSchedule and persons with 0 tolerance time.
            var workResume = _logic.DbMethods.GetWorkResume(startDate.Date.AddDays(-1), 
                endDate.Date.AddDays(2).AddSeconds(-1), idEmployee, "", false, false, false, false, false, false);
            
            // The work resume covers from the day before startDate to the last second of the day
            // after endDate, so rows for shifts that cross midnight at either edge are available
            // to the loop. The employee name for the audit text comes from its first row, or from
            // the employee record when that gives nothing.
            var employeeName = (workResume != null && workResume.Rows.Count > 0) ? workResume.Rows[0]["emplName"].ToString() : "";
            if (string.IsNullOrEmpty(employeeName))
            {
                var employee = _logic.DbMethods.getEmployee(idEmployee, false);
                if (employee != null && employee.Rows.Count > 0)
                {
                    employeeName = employee.Rows[0]["name"].ToString();
                }
            }

            // Each pass handles one calendar step. Every branch that skips a day advances
            // actualDate before continue, and the loop would not end otherwise.
            while (actualDate <= endDate)
            {
                //Change also at Schedules.cs
                DataRow[] workResumeDataRowToUse = null;
                // The work-resume row is used only for partial requests. Multi-day spans are
                // skipped, and so is a single day starting at hour 0 and ending at hour 23, where
                // actualDate itself is the day. The filter picks the work day whose startOfDay to
                // endOfDay window contains the current instant. For a night shift this can be a
                // different calendar date than actualDate.
                if (workResume != null && workResume.Rows.Count > 0 && !spansOverDays && (startDate.Date != endDate.Date || startDate.Hour != 0 || endDate.Hour != 23))
                {
                    workResumeDataRowToUse = workResume.Select(String.Format("'{0}' >= startOfDay AND '{0}' <= endOfDay ", actualDate));
                }

                //#Removing Vacations
                if (deleteVacationDay)
                {
                    // Vacation removal looks at the whole calendar day, from 00:00:00 to 23:59:59,
                    // and takes only the first vacation row found. It runs before the schedule and
                    // lock checks, so a day that is skipped or refused below still has its
                    // vacation removed.
                    var dateStart = new DateTime(actualDate.Year, actualDate.Month, actualDate.Day, 0, 0, 0);
                    var dateEnd = new DateTime(actualDate.Year, actualDate.Month, actualDate.Day, 23, 59, 59);
                    var vacations = _logic.DbMethods.getEmployeeVacationsByPeriod(idEmployee, dateStart, dateEnd);
                    if (vacations != null && vacations.Rows.Count > 0)
                    {
                        var idVacations = vacations.Rows[0]["idVacations"].ToString();
                        var numberDays = Convert.ToDouble(vacations.Rows[0]["numberDays"]);
                        if (numberDays >= 1) //Nao tem horas antes do dia inteiro
                        {
                            _logic.DbMethods.delEmployeeVacations(idEmployee, idVacations);
                            var yearResume = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, actualDate.Year);
                            if (yearResume != null && yearResume.Rows.Count > 0)
                            {
                                // Only used changes when the year resume is rewritten; total,
                                // older, code and notes are passed back unchanged. For example,
                                // used 10 minus a removed numberDays of 1 gives 9.
                                _logic.DbMethods.UpdateVacationsResume(yearResume.Rows[0]["idVacationsResume"].ToString(), idEmployee,
                                    actualDate.Year, Convert.ToDouble(yearResume.Rows[0]["total"]),
                                    Convert.ToDouble(yearResume.Rows[0]["used"]) - numberDays,
                                    Convert.ToDouble(yearResume.Rows[0]["older"]), yearResume.Rows[0]["code"].ToString(), 
                                    yearResume.Rows[0]["notes"].ToString());
                            }
                        }
                    }
                }

                // verifyDate is the work day taken from the matching work-resume row, or else
                // actualDate. All later schedule, holiday, lock and recalculation lookups use
                // verifyDate rather than actualDate.
                var verifyDate = actualDate;
                if (workResumeDataRowToUse != null && workResumeDataRowToUse.Length > 0)
                {
                    // The row's date string is parsed with Convert.ToDateTime, which follows the
                    // current culture.
                    verifyDate = Convert.ToDateTime(workResumeDataRowToUse[0]["date"].ToString());
                }

                var isHolidayFromWorkResume = GetHolidayFromWorkResume(workResumeDataRowToUse != null && workResumeDataRowToUse.Length > 0 ? workResumeDataRowToUse[0] : null, verifyDate.Date, idEmployee);
                // The schedule built for verifyDate supplies every flag and boundary used below:
                // whether there is a schedule, entry and exit, fixed periods, exempt or weekly
                // mode, and expected hours.
                var s = new Schedules(_logic, idEmployee, verifyDate, true, false, false, false);

                //verificar se afecta o dia seguinte tambem
                if (!diasSeguidos)
                {
                    // Outside consecutive-days mode, a scheduled holiday is skipped unless the
                    // reason allows absences on holidays, and a day without a schedule is always
                    // skipped. Either way nothing is added to the results for that day.
                    if (s.EmployeeHasSchedule & isHolidayFromWorkResume)
                    {
                        if (!addAbsencesOnHolidaysIfHaveSchedule)
                        {
                            actualDate = actualDate.AddDays(1);
                            continue;
                        }
                    }
                    else if (!s.EmployeeHasSchedule)
                    {
                        actualDate = actualDate.AddDays(1);
                        continue;
                    }
                }

                // A day locked for everyone is refused. A day locked only for employees is refused
                // only when the employees act on their own records. Each refused day adds -6 and
                // the loop continues, so the other days are still processed.
                if (_logic.DbMethods.CheckIfDayIsLocked(idEmployee, verifyDate) || (idEmployee == idEmployeeToDoTheAction && _logic.DbMethods.CheckIfDayIsLockedToEmployees(idEmployee, verifyDate)))
                {
                    returnValues.Add(-6); //Bloqueado
                    actualDate = actualDate.AddDays(1);
                    continue;
                }

                if (s.EmployeeHasSchedule)
                {
                    // Expected hours are held as a time of day, and 08:00 means eight hours.
                    var expectedWorkHoursUsed = s.ExpectedWorkHours;

                    //#MultiSchedules
                    if (s.WeekSchedule && expectedWorkHoursUsed.Hour == 0 && expectedWorkHoursUsed.Minute == 0 && expectedWorkHoursUsed.Second == 0 &&
                        verifyDate.DayOfWeek != DayOfWeek.Saturday && verifyDate.DayOfWeek != DayOfWeek.Sunday && !isHolidayFromWorkResume
                    )
                    {
                        var minWeekWorkHours = s.MinWeekWorkHours;
                        var hoursPerDay = minWeekWorkHours.TimeOfDay.TotalHours / 5;
                        expectedWorkHoursUsed = expectedWorkHoursUsed.AddHours(hoursPerDay);
                    }

                    // The break comes from the work-resume row's breakHours time of day, or zero
                    // when no row matched. It is passed to each CalculateAbsenceTime call for this
                    // day.
                    var actualBreakApply = new TimeSpan(0, 0, 0, 0);
                    if (workResumeDataRowToUse != null && workResumeDataRowToUse.Length > 0)
                    {
                        var time = Convert.ToDateTime(workResumeDataRowToUse[0]["breakHours"]);
                        actualBreakApply = new TimeSpan(time.Hour, time.Minute, time.Second);
                    }

                    // Multi-day spans take the whole scheduled shift. Otherwise the requested
                    // instants are clamped into the shift's entry and exit. With a 09:00–18:00
                    // shift, a request for 08:00–12:00 becomes 09:00–12:00. A request for
                    // 19:00–20:00 collapses to 18:00–18:00 and has zero length.
                    var constEntryHourDate = spansOverDays ? s.EntryHourDate : startDate;
                    var constExitHourDate = spansOverDays ? s.ExitHourDate : endDate;

                    if(!spansOverDays)
                    {
                        if (constEntryHourDate < s.EntryHourDate)
                        {
                            constEntryHourDate = s.EntryHourDate;
                        }

                        if (constEntryHourDate > s.ExitHourDate)
                        {
                            constEntryHourDate = s.ExitHourDate;
                        }

                        if (constExitHourDate < s.EntryHourDate)
                        {
                            constExitHourDate = s.EntryHourDate;
                        }

                        if (constExitHourDate > s.ExitHourDate)
                        {
                            constExitHourDate = s.ExitHourDate;
                        }
                    }

                    // This step is used only when the reason adjusts to fixed periods; it further
                    // narrows the window to the schedule's fixed periods.
                    if (adjustFixedPeriod)
                    {
                        if (s.Fixed1 && s.Fixed2)
                        {
                            // When both fixed periods exist and must stay separate, each period is
                            // intersected with the clamped window and written as its own absence
                            // when the result is not empty. With periods 09:00–13:00 and
                            // 14:00–18:00 and a window of 11:00–18:00, this gives 11:00–13:00 and
                            // 14:00–18:00. This path adds rows whatever insert is. It ends the day
                            // with continue, so the expected-hours cap, vacation check, approval
                            // and tracking steps below do not run for it.
                            if (separateFixedPeriod)
                            {
                                DateTime startDate1 = s.FixedStart1Date;
                                DateTime stopDate1 = s.FixedStop1Date;

                                if (startDate1 < constEntryHourDate)
                                {
                                    startDate1 = constEntryHourDate;
                                }

                                if (stopDate1 > constExitHourDate)
                                {
                                    stopDate1 = constExitHourDate;
                                }

                                if (startDate1 < stopDate1)
                                {
                                    var absenceTime = CalculateAbsenceTime(s, verifyDate, startDate1, stopDate1, actualBreakApply);
                                    // The same resource template is formatted in each of the four
                                    // languages. The reason code in parentheses is prefixed to the
                                    // start time.
                                    var sentence = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate1), Utils.DateTimeToString(stopDate1), employeeName);
                                    var sentenceEn = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate1), Utils.DateTimeToString(stopDate1), employeeName);
                                    var sentenceFr = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate1), Utils.DateTimeToString(stopDate1), employeeName);
                                    var sentenceEs = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate1), Utils.DateTimeToString(stopDate1), employeeName);

                                    // The audit entry is written before the row. Every add path
                                    // uses this audit key, while the update paths use a different
                                    // one.
                                    addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855", sentence, sentenceEn, sentenceFr, sentenceEs, _logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);
                                    returnValues.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, startDate1, stopDate1,
                                        absenceTime.Days, reason, justification, approved, absenceTime.Hours,
                                        absenceTime.Minutes, absenceJustificationPath, out string newIdAbsence, approvedBySuperior));

                                    // Contingent values are recalculated per period, using that
                                    // period's start.
                                    RecalcEmployeeContingentValues(idEmployee, startDate1, reason);
                                    idAbsencesList += newIdAbsence + ";";
                                }

                                DateTime startDate2 = s.FixedStart2Date;
                                DateTime stopDate2 = s.FixedStop2Date;

                                if (startDate2 < constEntryHourDate)
                                {
                                    startDate2 = constEntryHourDate;
                                }

                                if (stopDate2 > constExitHourDate)
                                {
                                    stopDate2 = constExitHourDate;
                                }

                                if (startDate2 < stopDate2)
                                {
                                    var sentence = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate2), Utils.DateTimeToString(stopDate2), employeeName);
                                    var sentenceEn = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate2), Utils.DateTimeToString(stopDate2), employeeName);
                                    var sentenceFr = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate2), Utils.DateTimeToString(stopDate2), employeeName);
                                    var sentenceEs = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + absenceCode + ") " +
                                        Utils.DateTimeToString(startDate2), Utils.DateTimeToString(stopDate2), employeeName);

                                    var absenceTime = CalculateAbsenceTime(s, verifyDate, startDate2, stopDate2, actualBreakApply);
                                    addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855", sentence, sentenceEn, sentenceFr, sentenceEs, _logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);
                                    returnValues.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, startDate2, stopDate2,
                                        absenceTime.Days, reason, justification, approved, absenceTime.Hours,
                                        absenceTime.Minutes, absenceJustificationPath, out string newIdAbsence, approvedBySuperior));

                                    idAbsencesList += newIdAbsence + ";";

                                    RecalcEmployeeContingentValues(idEmployee, startDate2, reason);
                                }

                                // The day's data is recalculated once, after both periods, and
                                // only when automatic recalculation is on.
                                if (_logic.Parameters.AutomaticRecalcData)
                                {
                                    RecalcData(null, idEmployee, verifyDate, verifyDate, true, false, null);
                                }

                                actualDate = actualDate.AddDays(1);
                                continue;
                            }
                            else
                            {
                                // When the two periods are merged, the window is limited to the
                                // range from the first period's start to the second period's end.
                                // An entry that falls in the gap moves forward to the second
                                // start, and an exit that falls in the gap moves back to the first
                                // stop. With a 13:00–14:00 gap, an entry of 13:30 becomes 14:00
                                // and an exit of 13:30 becomes 13:00.
                                if (constEntryHourDate < s.FixedStart1Date)
                                {
                                    constEntryHourDate = s.FixedStart1Date;
                                }

                                if (constExitHourDate > s.FixedStop2Date)
                                {
                                    constExitHourDate = s.FixedStop2Date;
                                }

                                if (constEntryHourDate > s.FixedStop1Date && constEntryHourDate < s.FixedStart2Date)
                                {
                                    constEntryHourDate = s.FixedStart2Date;
                                }

                                if (constExitHourDate < s.FixedStart2Date && constExitHourDate > s.FixedStop1Date)
                                {
                                    constExitHourDate = s.FixedStop1Date;
                                }
                            }
                        }
                        else if (s.Fixed1)
                        {
                            // With only one fixed period, the window is simply clamped inside it.
                            if (constEntryHourDate < s.FixedStart1Date)
                            {
                                constEntryHourDate = s.FixedStart1Date;
                            }

                            if (constExitHourDate > s.FixedStop1Date)
                            {
                                constExitHourDate = s.FixedStop1Date;
                            }
                        }
                        else if (s.Fixed2)
                        {
                            if (constEntryHourDate < s.FixedStart2Date)
                            {
                                constEntryHourDate = s.FixedStart2Date;
                            }

                            if (constExitHourDate > s.FixedStop2Date)
                            {
                                constExitHourDate = s.FixedStop2Date;
                            }
                        }
                    }

                    // The computed time is capped at the expected hours plus the whole days it
                    // already contains. With 08:00 expected, 9 h becomes 8 h, while 1 day 3 h
                    // stays under the limit of 1 day 8 h.
                    var absenceTimeAux = CalculateAbsenceTime(s, verifyDate, constEntryHourDate, constExitHourDate, actualBreakApply);
                    TimeSpan timeLimit = new TimeSpan(expectedWorkHoursUsed.Hour, expectedWorkHoursUsed.Minute, expectedWorkHoursUsed.Second);
                    timeLimit = timeLimit.Add(TimeSpan.FromDays(absenceTimeAux.Days));

                    if (absenceTimeAux > timeLimit)
                        absenceTimeAux = timeLimit;


                    // The balance is read for startDate's year on every day of the loop. If no
                    // resume exists it is calculated first and then read again. Older days count
                    // only when they are approved.
                    if (discountFromVacations)
                    {
                        var vacations = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
                        if (vacations.Rows.Count < 1)
                        {
                            _logic.Core.CalcVacationsResume(idEmployee, startDate.Year);
                            vacations = _logic.DbMethods.GetEmployeeYearVacationsResume(idEmployee, startDate.Year);
                        }

                        var total = Convert.ToDouble(vacations.Rows[0]["total"]);
                        var older = Convert.ToDouble(vacations.Rows[0]["older"]);

                        if (!Convert.ToBoolean(vacations.Rows[0]["olderApproved"]))
                        {
                            older = 0;
                        }

                        var used = Convert.ToDouble(vacations.Rows[0]["used"]);
                        var available = total + older - used;
                        // A full day, or more than half the expected hours, needs at least one
                        // available day; a shorter absence only needs a positive balance. For
                        // example, total 22, older 3 not approved and used 21.5 leave 0.5
                        // available. A 5 h absence on an 8 h day then gets 99 and is skipped,
                        // while a 3 h absence passes.
                        if (absenceTimeAux.Days > 0 || absenceTimeAux.TotalHours > timeLimit.TotalHours / 2) // full days or halfday or more
                        {
                            if (available < 1)
                            {
                                returnValues.Add(99);
                                actualDate = actualDate.AddDays(1);
                                continue;
                            }
                        }
                        else
                        {
                            if (available <= 0)
                            {
                                returnValues.Add(99);
                                actualDate = actualDate.AddDays(1);
                                continue;
                            }
                        }
                    }

                    // Exempt and weekly schedules rebuild the window from the capped duration. It
                    // is anchored at the exit when the shift starts the previous day, and at the
                    // entry otherwise. An entry of 09:00 with 4 h gives an exit of 13:00. Only
                    // hours, minutes and seconds are used here, not whole days.
                    if (s.Isento || s.WeekSchedule)
                    {
                        if (s.StartPreviousDay)
                        {
                            constEntryHourDate = constExitHourDate.AddHours(-absenceTimeAux.Hours).AddMinutes(-absenceTimeAux.Minutes).AddSeconds(-absenceTimeAux.Seconds);
                        }
                        else
                        {
                            constExitHourDate = constEntryHourDate.AddHours(absenceTimeAux.Hours).AddMinutes(absenceTimeAux.Minutes).AddSeconds(absenceTimeAux.Seconds);
                        }
                    }

                    // On insert the out id overwrites idAbsence, so the approval and tracking
                    // calls below refer to the row just added. On update, every day of the loop
                    // writes to the same idAbsence row.
                    if (insert)
                    {
                        var sentence = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);
                        var sentenceEn = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);
                        var sentenceFr = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);
                        var sentenceEs = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);

                        addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855", sentence, sentenceEn, sentenceFr, sentenceEs, _logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);
                        returnValues.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, constEntryHourDate, constExitHourDate,
                            absenceTimeAux.Days, reason, justification, approved, absenceTimeAux.Hours,
                            absenceTimeAux.Minutes, absenceJustificationPath, out idAbsence, approvedBySuperior));

                        idAbsencesList += idAbsence + ";";
                        // Contingent values and the optional recalculation both use verifyDate,
                        // the work day, not the absence's clamped start.
                        RecalcEmployeeContingentValues(idEmployee, verifyDate, reason);

                        if (_logic.Parameters.AutomaticRecalcData)
                        {
                            RecalcData(null, idEmployee, verifyDate, verifyDate, true, false, null);
                        }
                    }
                    else
                    {
                        var sentence = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);
                        var sentenceEn = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);
                        var sentenceFr = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);
                        var sentenceEs = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constExitHourDate), employeeName);

                        addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b857", sentence, sentenceEn, sentenceFr, sentenceEs, _logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);
                        returnValues.Add(_logic.DbMethods.updateAbsences(idAbsence, constEntryHourDate, constExitHourDate,
                            absenceTimeAux.Days, reason, justification, approved, absenceTimeAux.Hours,
                            absenceTimeAux.Minutes, idEmployee, absenceJustificationPath, approvedBySuperior));

                        RecalcEmployeeContingentValues(idEmployee, verifyDate, reason);

                        if (_logic.Parameters.AutomaticRecalcData)
                        {
                            RecalcData(null, idEmployee, verifyDate, verifyDate, true, false, null);
                        }
                    }

                    // Approval and tracking are registered once per scheduled day that was written
                    // in this branch, using the current idAbsence.
                    AddOrUpdateApprovals("absences", idAbsence, idEmployeeToDoTheAction, idEmployee, approved, isToApprove);
                    CheckTrackingRequests(idAbsence, "absences", idEmployee, approved, false, idEmployeeToDoTheAction);
                }
                else if(diasSeguidos)
                {
                    // Days without a schedule in consecutive-days mode start from noon for the
                    // entry and from midnight of the day for the exit. The exit is then pushed to
                    // the day-change hour taken from the schedule of the previous day, or of the
                    // day before it.
                    var constEntryHourDate = new DateTime(verifyDate.Year, verifyDate.Month, verifyDate.Day, 12, 0, 0);
                    var constExitHourDate = new DateTime(verifyDate.Year, verifyDate.Month, verifyDate.Day, 0, 0, 0);

                    //hoje nao tem horario e para ser feria, temos que olhar para ontem ou anteontem, em alguns horarios o hourToChangeDay pode ser mais tarde que 00:00
                    if (HasEmployeeSchedule(idEmployee, verifyDate.AddDays(-1), out var dtResultAux, out _, out _))
                    {
                        // The change hour and the previous-day flag come from the first row of
                        // that schedule.
                        var ontemHourToChangeDay = Convert.ToDateTime(dtResultAux.Rows[0]["hourToChangeDay"]);
                        var ontemStartPreviousDay = Convert.ToBoolean(dtResultAux.Rows[0]["startPreviousDay"]);

                        // The change instant is the previous date plus the change hour, one more
                        // day back when the shift starts the previous day, then plus one day minus
                        // one second. A change hour of 06:00 gives 05:59:59 today, which is past
                        // midnight, so the exit becomes 06:00 today.
                        var ontemHour = new DateTime(verifyDate.AddDays(-1).Year, verifyDate.AddDays(-1).Month, verifyDate.AddDays(-1).Day, 0, 0, 0).AddHours(ontemHourToChangeDay.Hour).AddMinutes(ontemHourToChangeDay.Minute);
                        if (ontemStartPreviousDay)
                        {
                            ontemHour = ontemHour.AddDays(-1);
                        }

                        ontemHour = ontemHour.AddDays(1).AddSeconds(-1);
                        if (constExitHourDate < ontemHour)
                        {
                            constExitHourDate = ontemHour.AddSeconds(1);
                        }
                    }
                    else if (HasEmployeeSchedule(idEmployee, verifyDate.AddDays(-2), out var dtResultAux2, out _, out _))
                    {
                        var ontemHourToChangeDay = Convert.ToDateTime(dtResultAux2.Rows[0]["hourToChangeDay"]);
                        var ontemStartPreviousDay = Convert.ToBoolean(dtResultAux2.Rows[0]["startPreviousDay"]);

                        // Only the schedule settings come from two days earlier; the instant is
                        // still built on the previous day's date, as above.
                        var ontemHour = new DateTime(verifyDate.AddDays(-1).Year, verifyDate.AddDays(-1).Month, verifyDate.AddDays(-1).Day, 0, 0, 0).AddHours(ontemHourToChangeDay.Hour).AddMinutes(ontemHourToChangeDay.Minute);
                        if (ontemStartPreviousDay)
                        {
                            ontemHour = ontemHour.AddDays(-1);
                        }

                        ontemHour = ontemHour.AddDays(1).AddSeconds(-1);
                        if (constExitHourDate < ontemHour)
                        {
                            constExitHourDate = ontemHour.AddSeconds(1);
                        }
                    }

                    // The absence is stamped at the later of noon and the change instant. A change
                    // hour of 14:00 moves the entry from 12:00 to 14:00, while 06:00 leaves it at
                    // 12:00.
                    if (constEntryHourDate < constExitHourDate)
                    {
                        constEntryHourDate = constExitHourDate;
                    }
                    else if (constEntryHourDate > constExitHourDate.AddDays(1))
                    {
                        constEntryHourDate = constExitHourDate;
                    }

                    if (insert)
                    {
                        var sentence = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);
                        var sentenceEn = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);
                        var sentenceFr = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);
                        var sentenceEs = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);

                        addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b855", sentence, sentenceEn, sentenceFr, sentenceEs, _logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);
                        // Start and end are the same instant, recorded as one day with zero hours
                        // and minutes.
                        returnValues.Add(_logic.DbMethods.addEmployeeAbsences(idEmployee, constEntryHourDate, constEntryHourDate,
                            1, reason, justification, approved, 0, 0, absenceJustificationPath, out idAbsence, approvedBySuperior));

                        idAbsencesList += idAbsence + ";";
                        RecalcEmployeeContingentValues(idEmployee, verifyDate, reason);

                        if (_logic.Parameters.AutomaticRecalcData)
                        {
                            RecalcData(null, idEmployee, verifyDate, verifyDate, true, false, null);
                        }
                    }
                    else
                    {
                        var sentence = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "PT"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);
                        var sentenceEn = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "EN"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);
                        var sentenceFr = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "FR"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);
                        var sentenceEs = string.Format(Shared.Rm_GetString("AbsenceFromToForEmployee", "ES"), "(" + absenceCode + ") " +
                            Utils.DateTimeToString(constEntryHourDate), Utils.DateTimeToString(constEntryHourDate), employeeName);

                        addSystemAudit("4a6e396f-1d89-4f5d-b315-097aa408b857", sentence, sentenceEn, sentenceFr, sentenceEs, _logic.Parameters.UserAutentication.IdUser, app == "" ? "APP" : app);
                        // The update uses the same single-instant, one-day values as the insert.
                        returnValues.Add(_logic.DbMethods.updateAbsences(idAbsence, constEntryHourDate, constEntryHourDate,
                            1, reason, justification, approved, 0, 0, idEmployee, absenceJustificationPath, approvedBySuperior));

                        RecalcEmployeeContingentValues(idEmployee, verifyDate, reason);

                        if (_logic.Parameters.AutomaticRecalcData)
                        {
                            RecalcData(null, idEmployee, verifyDate, verifyDate, true, false, null);
                        }
                    }

                    AddOrUpdateApprovals("absences", idAbsence, idEmployeeToDoTheAction, idEmployee, approved, isToApprove);
                    CheckTrackingRequests(idAbsence, "absences", idEmployee, approved, false, idEmployeeToDoTheAction);
                }
                else
                {
                    Shared.Log.Debug("Does not have schedule and not diasSeguidos");
                }

                // Every day that reaches the end of the loop body advances here; skipped days
                // advanced before their continue.
                actualDate = actualDate.AddDays(1);
            }

            // The vacation resume for startDate's year is refreshed once, after all days,
            // including when some days were refused.
            RefreshVacationsResume(idEmployee, startDate.Year, "-1");
            return returnValues;
        }
    }
}
