/*
 * Checks employee attendance against schedules. It records system absences and extra hours, and
 * measures late entries. The weekly check takes the Monday-to-Sunday week around a date and
 * shrinks the weekly minimum for days that are not expected work. It compares the result with the
 * worked minutes, then writes absences backwards from the end of the week or puts extra hours on
 * the last scheduled day. VerifyLate, GetAbsenceTime, GetCurrentAbsence and GetLateAfterAbsence
 * measure a late entry net of existing absences and breaks. Every absence is written through
 * CheckIfCanAddAbsence. It uses a caller-owned table of intervals already added to skip overlaps,
 * and a ref total of the time recorded.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using time.track.utils;

namespace time.track.logic
{
    public partial class Core
    {


        #region Calculos de faltas e extras
        /// <summary>
        /// Does work only when the schedule is weekly and the
        /// AddAbsencesAndExtraHoursInExemptSchedules parameter is on. It rebuilds the week's system
        /// absences and extra hours from scratch: it deletes them first and then writes either an
        /// absence shortfall or a single extra-hours surplus, never both.
        /// </summary>
        public void CheckAbsencesAndExtraHoursOnWeekSchedule(string idEmployees, DateTime date, Schedules schedule, DataTable dtEmployee)
        {
            if (schedule.WeekSchedule && _logic.Parameters.AddAbsencesAndExtraHoursInExemptSchedules)
            {
                // The window starts at midnight and ends at 23:59:59, so the switch below only has
                // to move whole days.
                DateTime start = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
                DateTime stop = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
                // Moves start back to Monday and stop forward to Sunday. Example: for Wednesday
                // the 10th, start becomes Monday the 8th at 00:00:00 and stop becomes Sunday the
                // 14th at 23:59:59.
                switch (date.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        start = start.AddDays(0);
                        stop = stop.AddDays(6);
                        break;
                    case DayOfWeek.Tuesday:
                        start = start.AddDays(-1);
                        stop = stop.AddDays(5);
                        break;
                    case DayOfWeek.Wednesday:
                        start = start.AddDays(-2);
                        stop = stop.AddDays(4);
                        break;
                    case DayOfWeek.Thursday:
                        start = start.AddDays(-3);
                        stop = stop.AddDays(3);
                        break;
                    case DayOfWeek.Friday:
                        start = start.AddDays(-4);
                        stop = stop.AddDays(2);
                        break;
                    case DayOfWeek.Saturday:
                        start = start.AddDays(-5);
                        stop = stop.AddDays(1);
                        break;
                    case DayOfWeek.Sunday:
                        start = start.AddDays(-6);
                        stop = stop.AddDays(0);
                        break;
                }

                // ts starts as the weekly minimum and is reduced below for every day that is not
                // expected work. Only the time-of-day part of the stored DateTime is read.
                TimeSpan ts = schedule.MinWeekWorkHours.TimeOfDay;
                TimeSpan weekTolerance = schedule.ToleranceWeekIsento.TimeOfDay;
                // The weekly minimum is split over a fixed five days. Example: 20 hours gives 4
                // hours per day, and each excused weekday below subtracts that amount.
                var minHoursProDay = ts.TotalHours / 5;

                #region Obter ts das faltas
                // Applies only when the week began in the previous month. Leading days with no
                // schedule are dropped from the window, up to the given date.
                if (start.Month != date.Month)
                {
                    while (!HasEmployeeSchedule(idEmployees, start, out DataTable dtSchedule, out bool changedSchedule, out bool schoolSchedule) && start < date)
                    {
                        // Only skipped weekdays lower the target, because the five-day split gives
                        // no share to Saturday or Sunday.
                        if (start.DayOfWeek == DayOfWeek.Monday || start.DayOfWeek == DayOfWeek.Tuesday || start.DayOfWeek == DayOfWeek.Wednesday || start.DayOfWeek == DayOfWeek.Thursday || start.DayOfWeek == DayOfWeek.Friday)
                        {
                            ts = ts.Subtract(TimeSpan.FromHours(minHoursProDay));
                        }

                        // Moving start forward also narrows the deletions and the day loop that
                        // follow, so days before the first scheduled day are left untouched.
                        start = start.AddDays(1);
                    }
                }

                // Keeps the possibly advanced start as the lower bound for the backwards absence
                // walk further down.
                var dataFirst = start;
                // Passing null for the absence table makes RemoveFaultToAbsences query the
                // database for the rows to delete.
                RemoveFaultToAbsences(idEmployees, start, stop, start, false, null);

                // The id is sent as a single-quoted literal with any embedded quotes doubled.
                _logic.DbMethods.DeleteExtraHoursFromEmployeeOnPeriod("'" + idEmployees?.Replace("'", "''") + "'", start, stop);
                #endregion

                // x starts at midnight and stop is at 23:59:59, so Sunday is still included.
                for (DateTime x = start; x < stop; x = x.AddDays(1))
                {
                    // A day covered by a different schedule id does not belong to this weekly
                    // schedule. It removes one daily share and is not checked further. A true
                    // result is taken to mean the table has at least one row.
                    if (HasEmployeeSchedule(idEmployees, x, out DataTable dt, out _, out _) && dt.Rows[0]["idSchedules"].ToString() != schedule.IdSchedules)
                    {
                        ts = ts.Subtract(TimeSpan.FromHours(minHoursProDay));
                        continue;
                    }

                    // Reads the absences for the single day x, from 00:00:00 to one second before
                    // the next midnight.
                    DataTable dtAbsences = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployees, x, x.AddDays(1).AddSeconds(-1), x, true, false, true);
                    for (int i = 0; i < dtAbsences.Rows.Count; i++)
                    {
                        // Only absences that are not system faults lower the target. The system
                        // absences this method writes are not counted against itself.
                        if (!SharedUtils.IsSystemFault(dtAbsences.Rows[i]["idReason"].ToString(), true))
                        {
                            int hs = Convert.ToInt32(dtAbsences.Rows[i]["hours"]);
                            int ms = Convert.ToInt32(dtAbsences.Rows[i]["minutes"]);

                            // The stored hours and minutes are subtracted separately. Example: 2 h
                            // 30 m takes 150 minutes off ts.
                            ts = ts.Subtract(TimeSpan.FromHours(hs));
                            ts = ts.Subtract(TimeSpan.FromMinutes(ms));
                        }
                    }

                    // Dias 100% de férias
                    if (IsEmployeeOnVacations(idEmployees, x, out _))
                    {
                        // A vacation day counts as a full excused day and removes one daily share.
                        ts = ts.Subtract(TimeSpan.FromHours(minHoursProDay));
                    }

                    // Weekend holidays are ignored because weekends carry no share of the five-day
                    // split.
                    if (x.DayOfWeek != DayOfWeek.Sunday && x.DayOfWeek != DayOfWeek.Saturday && VerifyHolidays(x, idEmployees))
                    {
                        ts = ts.Subtract(TimeSpan.FromHours(minHoursProDay));
                    }
                }


                // Sums the minutes of effective work plus extra hours over the window. Only the
                // Hour and Minute of each DateTime column are read.
                int totalMins = 0;
                DataTable dtResume = _logic.DbMethods.GetWorkResume(start, stop, idEmployees, "", false, false, false, false, false, false);
                for (int i = 0; i < dtResume.Rows.Count; i++)
                {
                    DateTime ewh = Convert.ToDateTime(dtResume.Rows[i]["efectiveWorkHours"]);
                    DateTime xtr = Convert.ToDateTime(dtResume.Rows[i]["extraHours"]);
                    if (_logic.Parameters.FullEffectiveHours)
                    {
                        // Today's midnight has Hour and Minute zero, so with FullEffectiveHours
                        // on, only effective hours count toward the total.
                        xtr = DateTime.Now.Date;
                    }

                    totalMins += ewh.Hour * 60 + ewh.Minute + (xtr.Hour * 60 + xtr.Minute);
                }

                // A negative value is a shortfall and a positive value a surplus. Example: a
                // target of 960 minutes with 900 worked gives -60.
                int diffMinutes = (int)(totalMins - ts.TotalMinutes);

                // A tolerance of zero disables this step.
                if (weekTolerance.TotalMinutes > 0)
                {
                    // Any difference smaller in size than the tolerance is treated as none.
                    // Example: with a 30-minute tolerance, -20 becomes 0 but -60 is kept.
                    if ((diffMinutes < 0 ? diffMinutes * -1 : diffMinutes) < weekTolerance.TotalMinutes)
                    {
                        diffMinutes = 0;
                    }
                }

                if (diffMinutes < 0) // Faltas
                {
                    // Shortfall absences are written only after the whole week has passed, so a
                    // week still in progress creates none.
                    if (stop < DateTime.Now)
                    {
                        diffMinutes *= -1;
                        // The most minutes of absence written on any one day. Example: a 4-hour
                        // daily share gives 240.
                        int intMinHours = (int)(minHoursProDay * 60);
                        // Walks back from Sunday to dataFirst. Each scheduled day gets up to one
                        // daily share. Example: a 300-minute shortfall with a 240 cap puts 240 on
                        // the last scheduled day and 60 on the one before it.
                        for (DateTime x = stop.Date; x >= dataFirst && diffMinutes > 0; x = x.AddDays(-1))
                        {
                            if (HasEmployeeSchedule(idEmployees, x, out DataTable dtNew, out _, out _))
                            {
                                // Each absence is placed so that it ends at that day's endOfDay.
                                var endOfDay = Convert.ToDateTime(dtNew.Rows[0]["endOfDay"]);

                                int intMinutesToAdd;
                                if (diffMinutes > intMinHours)
                                {
                                    intMinutesToAdd = intMinHours;
                                    diffMinutes -= intMinHours;
                                }
                                else
                                {
                                    intMinutesToAdd = diffMinutes;
                                    diffMinutes = 0;
                                }

                                // A new overlap table is built per day, so the overlap check only
                                // covers this one insert. The total it returns is thrown away.
                                DataTable dt = new DataTable();
                                dt.Columns.Add("start", typeof(DateTime));
                                dt.Columns.Add("stop", typeof(DateTime));
                                TimeSpan totalAbsences = TimeSpan.Zero;
                                // Both break flags are false, so the null schedule is never read.
                                // The interval runs from endOfDay minus the chosen minutes up to
                                // endOfDay, under the fixed reason id.
                                CheckIfCanAddAbsence(idEmployees, endOfDay.AddMinutes(-intMinutesToAdd), endOfDay, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, null, ref dt, ref totalAbsences);
                            }
                        }
                    }
                }
                else if (diffMinutes > 0) // Extras
                {
                    DataTable dtSchedule;
                    // The whole surplus goes onto the last scheduled day of the week, found by
                    // walking back from Sunday. The loop stops after the first one.
                    for (DateTime x = stop.Date; x >= start && diffMinutes > 0; x = x.AddDays(-1))
                    {
                        if (HasEmployeeSchedule(idEmployees, x, out dtSchedule, out _, out _))
                        {
                            // The country id is read from the first row of dtEmployee, so that
                            // table must hold at least one row.
                            AddExtraHoursWeekSchedule(idEmployees, x, TimeSpan.FromMinutes(diffMinutes), dtEmployee, dtEmployee.Rows[0]["idCountry"].ToString());
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the total break time the schedule expects, and sets breakTimeToRemove to the
        /// part that counts for removal. Exempt schedules use their single TsIsentoBreakTime for
        /// both values. Otherwise it adds up every break's TsDuration, and only breaks flagged
        /// CountToRemoveLunchHour add to the out value. Example: breaks of 60 minutes (flagged) and
        /// 15 minutes (not flagged) return 75 minutes with 60 minutes removed. A null or empty
        /// break list gives zero for both.
        /// </summary>
        public TimeSpan GetExpectedBreakTimeFromSchedule(Schedules schedule, out TimeSpan breakTimeToRemove)
        {
            TimeSpan expectedBreakTime = TimeSpan.Zero;
            breakTimeToRemove = TimeSpan.Zero;
            if (schedule.Isento)
            {
                expectedBreakTime = schedule.TsIsentoBreakTime;
                breakTimeToRemove = schedule.TsIsentoBreakTime;
            }
            else
            {
                // Somar a duração dos 'breaks' definidos no horário
                if (schedule.BreaksList != null && schedule.BreaksList.Count > 0)
                {
                    foreach (Breaks brk in schedule.BreaksList)
                    {
                        expectedBreakTime = expectedBreakTime + brk.TsDuration;
                        if (brk.CountToRemoveLunchHour)
                        {
                            breakTimeToRemove = breakTimeToRemove + brk.TsDuration;
                        }
                    }
                }
            }

            return expectedBreakTime;
        }

        #endregion

        #region Verificar Faltas e Atraso

        /// <summary>
        /// Remove as faltas do sistema do colaborador no período indicado.
        /// </summary>
        public void RemoveFaultToAbsences(string idEmployees, DateTime startDate, DateTime endDate, DateTime date, bool isento, DataTable dtAllAbsences)
        {
            //Apagar todas as faltas pendentes do dia 
            if(dtAllAbsences == null)
            {
                // In this branch every row the query returns is deleted, with no IsSystemFault
                // check. The in-memory branch below does check.
                DataTable dt = _logic.DbMethods.GetEmployeeAbsencesToRemove(idEmployees, startDate, endDate, date, isento);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        _logic.DbMethods.delEmployeeAbsences(idEmployees, dr["idAbsences"].ToString());
                    }
                }
            }
            else
            {
                // Picks rows for this employee with empty comments that touch the range: either
                // they start inside it, or the range's start or end falls inside them. The
                // employee id has its quotes doubled before it goes into the filter expression.
                var drAbsences = dtAllAbsences.Select($@"idEmployee = '{idEmployees?.Replace("'", "''")}' 
                AND (comments IS NULL OR comments = '')
                AND ((startDate >= '{SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss")}' AND startDate <= '{SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss")}') 
                    OR ('{SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss")}' >= startDate AND '{SharedUtils.DateTimeToString(startDate, "yyyy-MM-dd HH:mm:ss")}' <= endDate)
                    OR ('{SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss")}' >= startDate AND '{SharedUtils.DateTimeToString(endDate, "yyyy-MM-dd HH:mm:ss")}' <= endDate)
                    )");
                if(drAbsences != null && drAbsences.Length > 0)
                {
                    foreach (DataRow dr in drAbsences)
                    {
                        // Rows that match the filter but are not system faults are kept.
                        if (SharedUtils.IsSystemFault(dr["idReason"].ToString(), true))
                        {
                            _logic.DbMethods.delEmployeeAbsences(idEmployees, dr["idAbsences"].ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns how late the day's first movement is, when that movement is an entry after
        /// StopEntryHourDate. Otherwise it returns zero. Absences in the schedule's
        /// StartOfDay..EndOfDay span are loaded once and passed on to GetAbsenceTime.
        /// </summary>
        public TimeSpan VerifyLate(DataTable dtMovements, Schedules schedule)
        {
            //Se não tiver horario porque é feriado ou falta justificada não tem atraso
            if (!schedule.EmployeeHasSchedule || schedule.Isento)
                return TimeSpan.Zero;

            //verificar falta de entrada
            Absences absences = new Absences(_logic);
            ArrayList absencesList = absences.GetAbsencesArrayList(schedule.StartOfDay, schedule.EndOfDay, schedule.IdEmployees, false);
            // Only the first break of the schedule is taken into account for lateness.
            Breaks brk = schedule.BreaksList?.FirstOrDefault();
            if (dtMovements == null || dtMovements.Rows.Count == 0)
                return TimeSpan.Zero;
            else
            {
                // The loop stops at the first entry movement that is on time (result zero) or at a
                // late entry in row 0. A late entry in a later row does not stop it.
                foreach (DataRow row in dtMovements.Rows)
                {
                    try
                    {
                        //primeiro movimento é entrada
                        if (SharedUtils.IsEntryMovement(row["movimentType"].ToString(), false))
                        {
                            // ToleranceCountToLateEntry chooses where lateness is counted from.
                            // Example: entry at 9:00, tolerance until 9:10, movement at 9:25.
                            // Counting from the entry gives 25 minutes; counting from the end of
                            // tolerance gives 15.
                            DateTime movDate = Convert.ToDateTime(row["date"]);
                            //se for antes ou igual a hora de tolerancia da entrada não existe atraso
                            if (movDate <= schedule.StopEntryHourDate)
                                return TimeSpan.Zero;
                            else if (movDate > schedule.StopEntryHourDate && dtMovements.Rows.IndexOf(row) == 0)
                                return GetAbsenceTime(movDate, _logic.Parameters.ToleranceCountToLateEntry ? schedule.EntryHourDate : schedule.StopEntryHourDate, absencesList, brk);
                        }
                    }
                    catch (Exception ex)
                    {
                        //  log de erro
                        Shared.Log.Error((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "ApplicationCore (verifyFault) - Verifying mov type.", ex);
                    }
                }

                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Works out the late time from stopEntryHour2 to movDate. Time inside a break, or covered
        /// by an absence that already started, is left out. An absence of type LateEntry is ignored
        /// so that it does not cancel the lateness.
        /// </summary>
        public TimeSpan GetAbsenceTime(DateTime movDate, DateTime stopEntryHour2, ArrayList absencesList, Breaks brk)
        {
            bool noAbsence = false;

            if (absencesList == null || absencesList.Count == 0)
                noAbsence = true;

            Absences currentAbsence = null;
            if (!noAbsence)
            {
                currentAbsence = GetCurrentAbsence(absencesList, movDate);
                if (currentAbsence != null && currentAbsence.IdReason == EAbsenceType.LateEntry) // Verificar se tem uma falta para horas extras
                    noAbsence = true;
            }

            if (noAbsence)
            {
                // When breaks count as late time, or there is no break, lateness is the plain
                // difference between movement and reference.
                if (_logic.Parameters.BreakCountToLateTime || brk == null)
                    return movDate - stopEntryHour2;
                else
                {
                    //1º caso break dentro moviemento, apenas calcula o ts desde o final do break
                    DateTime brkEntry = new DateTime(movDate.Year, movDate.Month, movDate.Day, brk.EntryHour.Hour, brk.EntryHour.Minute, 0);
                    // The break times are built on the movement's date. Any that fall before the
                    // reference are moved to the next day, so overnight schedules still compare in
                    // order.
                    DateTime brkExit = new DateTime(movDate.Year, movDate.Month, movDate.Day, brk.ExitHour.Hour, brk.ExitHour.Minute, 0);
                    if (brkEntry < stopEntryHour2)
                        brkEntry = brkEntry.AddDays(1);
                    if (brkExit < stopEntryHour2)
                        brkExit = brkExit.AddDays(1);
                    // Example: reference 9:10, break 12:00 to 13:00. A movement at 12:30 gives
                    // 3h20 minus 30 = 2h50. A movement at 14:00 gives 4h50 minus 1h = 3h50.
                    if (movDate > brkEntry && movDate < brkExit)
                        return movDate - stopEntryHour2 - (movDate - brkEntry);
                    else if (movDate > brkEntry && movDate > brkExit)
                        return movDate - stopEntryHour2 - (brkExit - brkEntry);
                    else
                        return movDate - stopEntryHour2;
                }
            }
            else
            {
                TimeSpan tsLate = TimeSpan.Zero;
                TimeSpan tsLateOfAbsenceStop = TimeSpan.Zero;

                // When no absence started at or before the movement, lateness falls back to the
                // plain difference.
                if (currentAbsence == null)
                    currentAbsence = GetCurrentAbsence(absencesList, movDate);
                if (currentAbsence == null)
                    return movDate - stopEntryHour2;

                // The gap between the reference and a later absence start counts as late time.
                if (currentAbsence.StartDate > stopEntryHour2) //Falta não começa na hora inicial
                {
                    tsLateOfAbsenceStop = currentAbsence.StartDate.Subtract(stopEntryHour2);
                }

                // A movement inside the absence adds only that leading gap.
                if (movDate >= currentAbsence.StartDate && movDate <= currentAbsence.EndDate) //Dentro da falta
                {
                    tsLate = tsLate.Add(tsLateOfAbsenceStop);
                }
                else if (movDate > currentAbsence.EndDate) //Depois da falta, verificar 1º se depois do fim da falta tem break no horário
                {
                    // Example with no break: reference 9:10, absence 9:30 to 10:30, movement
                    // 11:00. The result is 20 minutes before the absence plus 30 after it, 50
                    // minutes.
                    if (brk == null)
                    {
                        TimeSpan tsAbsenceEnd = movDate.Subtract(currentAbsence.EndDate);
                        if (tsLateOfAbsenceStop >= TimeSpan.Zero)
                            tsLate = tsLate.Add(tsLateOfAbsenceStop);
                        if (tsAbsenceEnd >= TimeSpan.Zero)
                            tsLate = tsLate.Add(tsAbsenceEnd);
                    }
                    else
                    {
                        // With a break, the time after the absence comes from GetLateAfterAbsence,
                        // which leaves the break out.
                        TimeSpan tsLateBreak = GetLateAfterAbsence(brk, movDate, currentAbsence.EndDate);
                        if (tsLateOfAbsenceStop >= TimeSpan.Zero)
                            tsLate = tsLate.Add(tsLateOfAbsenceStop);
                        if (tsLateBreak >= TimeSpan.Zero)
                            tsLate = tsLate.Add(tsLateBreak);
                    }
                }

                return tsLate;

            }
        }

        /// <summary>
        /// Returns the first absence, in list order, that started at or before mov. Which absence
        /// wins therefore depends on how the list is ordered. It returns null when none qualifies
        /// or the list is empty.
        /// </summary>
        public Absences GetCurrentAbsence(ArrayList absencesList, DateTime mov)
        {
            foreach (Absences abs in absencesList)
            {
                if (mov >= abs.StartDate)
                    return abs;
            }

            return null;
        }

        /// <summary>
        /// Measures the time from the end of an absence to the movement, leaving out the span
        /// between brk.EntryHour and brk.ExitHour. A movement that falls in no case below gives
        /// zero.
        /// </summary>
        public TimeSpan GetLateAfterAbsence(Breaks brk, DateTime movDate, DateTime absenceStop)
        {
            TimeSpan tsLate = TimeSpan.Zero;

            // The movement comes before EntryHour: the whole gap since the absence ended counts.
            if (movDate <= brk.EntryHour && movDate >= absenceStop)
            {
                tsLate = movDate.Subtract(absenceStop);
            }
            else if (movDate >= brk.EntryHour && movDate <= brk.ExitHour && brk.EntryHour >= absenceStop)
            {
                // The movement is inside the break: only the time from the absence end up to
                // EntryHour counts.
                tsLate = brk.EntryHour.Subtract(absenceStop);
            }
            else if (movDate >= brk.ExitHour)
            {
                // Example: absence ends 10:30, EntryHour 12:00, ExitHour 13:00, movement 14:00.
                // This gives 60 minutes after the break plus 90 before it, 150 minutes.
                tsLate = tsLate.Add(movDate.Subtract(brk.ExitHour));
                if (brk.EntryHour >= absenceStop)
                {
                    tsLate = tsLate.Add(brk.EntryHour.Subtract(absenceStop));
                }
            }

            return tsLate;
        }

        /// <summary>
        /// Returns true when the whole day counts as missing. With no schedule there is never a
        /// fault. An exempt schedule is satisfied by any movement at all. Other schedules need a
        /// movement dated between StartOfDay and EndOfDay, bounds included.
        /// </summary>
        public bool VerifyFault(Schedules schedule, DataTable dtMovements, DateTime date)
        {
            if (!schedule.EmployeeHasSchedule)
            {
                return false;
            }

            if(schedule.Isento)
            {
                if(dtMovements != null && dtMovements.Rows.Count > 0)
                {
                    return false;
                }
                return true;
            }
            else
            {
                if (dtMovements == null || dtMovements.Rows.Count == 0)
                    return true;
                else
                    return !dtMovements.AsEnumerable().Any(row => row.Field<DateTime>("date") >= schedule.StartOfDay && row.Field<DateTime>("date") <= schedule.EndOfDay);
            }
        }

        #endregion

        /// <summary>
        /// Builds a new Schedules bound to _logic on each call and passes its result and out values
        /// straight through.
        /// </summary>
        public Boolean HasEmployeeSchedule(string idEmployee, DateTime date, out DataTable dtSchedule, out bool changedSchedule, out bool schoolSchedule)
        {            
            Schedules sch = new Schedules(_logic);
            return sch.HasEmployeeSchedule(idEmployee, date, out dtSchedule, out changedSchedule, out schoolSchedule);      
        }

        //Se o funcionario não tiver schedule definido será isento       
        public Boolean IsEmployeeScheduleIsento(DataTable dtSchedule)
        {
            // Otherwise only the first row's isento column is read.
            if (dtSchedule == null || dtSchedule.Rows.Count == 0)
                return true;
            else
                return Convert.ToBoolean(dtSchedule.Rows[0]["isento"]);

        }

        /// <summary>
        /// Obter a hora de mudança de dia a partir do horário do dia anterior ou, não existindo, do dia seguinte.
        /// </summary>
        public DateTime VerifyHourToChangeDayWithoutSchedule(string idEmployee, DateTime date, DateTime hourToChangeDay, out bool startPreviousDay) 
        {
            // Tries the previous day first. The next day is tried only when the previous day has
            // no schedule. If neither has one, the incoming hourToChangeDay comes back unchanged
            // with startPreviousDay false.
            startPreviousDay = false;

            if (HasEmployeeSchedule(idEmployee, date.AddDays(-1), out DataTable dt, out _, out _))
            {
                // A schedule found with an empty table also returns the incoming hour, without
                // trying the next day.
                if (dt != null && dt.Rows.Count > 0)
                {
                    hourToChangeDay = Convert.ToDateTime(dt.Rows[0]["hourToChangeDay"]);
                    startPreviousDay = Convert.ToBoolean(dt.Rows[0]["startPreviousDay"]);
                }
            }
            else if (HasEmployeeSchedule(idEmployee, date.AddDays(1), out dt, out _, out _))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    hourToChangeDay = Convert.ToDateTime(dt.Rows[0]["hourToChangeDay"]);
                    startPreviousDay = Convert.ToBoolean(dt.Rows[0]["startPreviousDay"]);
                }
            }

            return hourToChangeDay;
        }


        public bool HasEmployeeAbsences(string idEmployee, DateTime start, DateTime stop, DateTime date, bool isento)
        {
            // In all four branches the result depends only on AbsenceInNotApprove: 2 when it is
            // set, 0 when it is not.
            int approvedOption = 0;
            if (_logic.Parameters.AbsenceInNotApprove && _logic.Parameters.AutomaticApproveSystemFaults)
            {
                approvedOption = 2;
            }
            else if (_logic.Parameters.AbsenceInNotApprove && !_logic.Parameters.AutomaticApproveSystemFaults)
            {
                approvedOption = 2;
            }
            else if (!_logic.Parameters.AbsenceInNotApprove && _logic.Parameters.AutomaticApproveSystemFaults)
            {
                approvedOption = 0;
            }
            else if (!_logic.Parameters.AbsenceInNotApprove && !_logic.Parameters.AutomaticApproveSystemFaults)
            {
                approvedOption = 0;
            }

            DataTable dt = _logic.DbMethods.GetEmployeeAbsencesFromDateWithOptions(idEmployee, start, stop, date, isento, approvedOption);

            // A null table is treated the same as no absences.
            if (dt != null)
            {
                if (dt.Rows.Count == 0)
                    return false;
                return true;
            }
            else
            {
                return false;
            }
        }


        #region Faltas do sistema

        /// <summary>
        /// Writes one system absence for the interval, unless it overlaps an interval already in
        /// dtAbsencessAdded. The caller owns that table, which has start and stop DateTime columns,
        /// and passes it to every call for the day. It returns the computed duration, or zero when
        /// the interval overlaps, and adds to tsTotalAbsences only what it writes.
        /// </summary>
        public TimeSpan CheckIfCanAddAbsence(string idEmployees, DateTime startAbsenceDate, DateTime endAbsenceDate, string idReason, bool checkBreakForLate, bool checkBreakForEarlyExit, Schedules schedule, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences, TimeSpan? ts = null)
        {
            // Counts as overlap when an existing row starts inside [start, end), ends inside
            // (start, end], or fully encloses the new interval.
            if (dtAbsencessAdded.Select($@"(start >= '{Utils.DateTimeToString(startAbsenceDate)}' AND start < '{Utils.DateTimeToString(endAbsenceDate)}') OR (stop > '{Utils.DateTimeToString(startAbsenceDate)}' AND stop <= '{Utils.DateTimeToString(endAbsenceDate)}') OR (start < '{Utils.DateTimeToString(startAbsenceDate)}' AND stop > '{Utils.DateTimeToString(endAbsenceDate)}')").Length == 0)
            {
                TimeSpan tsDur;

                // A ts value from the caller replaces the span length, so the stored duration can
                // differ from end minus start.
                if (ts == null)
                    tsDur = endAbsenceDate - startAbsenceDate;
                else
                    tsDur = ts.Value;

                // Se for atraso entao verificar se existem breaks dentro do periodo da falta
                if (checkBreakForLate && !_logic.Parameters.BreakCountToLateTime)
                {
                    // Only when breaks do not count as late time. A break the absence runs past
                    // takes off its full span; a break it ends inside takes off the part already
                    // elapsed. Both are capped at TsDuration. Example: absence 9:00 to 14:00 with
                    // a 60-minute break 12:00 to 13:00 stores 4 hours. Needs a schedule with a
                    // break list.
                    foreach (Breaks brk in schedule.BreaksList)
                    {
                        if (endAbsenceDate > brk.EntryHour && endAbsenceDate > brk.ExitHour)
                        {
                            TimeSpan breakOverlap = brk.ExitHour - brk.EntryHour;
                            if (breakOverlap > brk.TsDuration) breakOverlap = brk.TsDuration;
                            tsDur -= breakOverlap;
                        }
                        else if (endAbsenceDate > brk.EntryHour && endAbsenceDate < brk.ExitHour)
                        {
                            TimeSpan breakOverlap = endAbsenceDate - brk.EntryHour;
                            if (breakOverlap > brk.TsDuration) breakOverlap = brk.TsDuration;
                            tsDur -= breakOverlap;
                        }
                    }
                }

                // Se for para verificar saida antecipada verificar se existem breaks desde antes da hora de saida até a hora de entrada
                if (checkBreakForEarlyExit)
                {
                    foreach (Breaks brk in schedule.BreaksList)
                    {
                        // An absence starting before ExitHour loses the full break duration.
                        if (startAbsenceDate < brk.ExitHour)
                        {
                            tsDur = tsDur.Subtract(brk.TsDuration);
                        }
                        else if (startAbsenceDate < brk.EntryHour)//falta começa entre a hora da saida e a da entrada do breack
                        {

                            // Between ExitHour and EntryHour, the amount taken off is the smaller
                            // of TsDuration and the time left until EntryHour.
                            TimeSpan tmp = brk.EntryHour - startAbsenceDate;
                            if (tmp > brk.TsDuration)
                                tsDur = tsDur.Subtract(brk.TsDuration);
                            else
                                tsDur = tsDur.Subtract(tmp);
                        }
                    }
                }

                // Nothing under one minute is written, but tsDur is still returned to the caller.
                if (tsDur.TotalMinutes >= 1)
                {
                    // The approval flag is taken from AutomaticApproveSystemFaults. Only the Hours
                    // and Minutes parts of tsDur are stored.
                    _logic.DbMethods.addEmployeeAbsences(idEmployees, startAbsenceDate, endAbsenceDate, 1, idReason, string.Empty, _logic.Parameters.AutomaticApproveSystemFaults, tsDur.Hours, tsDur.Minutes, "", out string idAbsencesAdded, _logic.Parameters.AutomaticApproveSystemFaults);
                    tsTotalAbsences = tsTotalAbsences.Add(tsDur);
                    // Recording the interval makes later calls that share this table skip anything
                    // overlapping it.
                    dtAbsencessAdded.Rows.Add(startAbsenceDate, endAbsenceDate);
                }

                return tsDur;
            }
            // Overlapping intervals write nothing and report zero, so callers subtract nothing
            // from the time they still have to place.
            return new TimeSpan();
        }

        /// <summary>
        /// Places the missing time ts, or the whole scheduled day when full is set, as system
        /// absences. The partial case keeps a remaining amount in tsIntervalAbsence. Each
        /// CheckIfCanAddAbsence call lowers it by what that call returns, and whatever is left is
        /// written as one final absence.
        /// </summary>
        public void addFaultToAbsences(string idEmployee, DateTime date, bool full, TimeSpan ts, DataTable todayMoviments, Schedules schedule, ref DataTable dtAbsencessAdded, ref TimeSpan tsTotalAbsences, DataRow[] drAbsences)
        {
            TimeSpan tsIntervalAbsence = TimeSpan.Zero;
            DateTime startDate = date, endDate = date;

            // Without a schedule the remaining time stays zero, so the method ends at the zero
            // check near the bottom without writing.
            if (schedule.EmployeeHasSchedule)
            {
                //gerar falta completa
                if (full)
                {
                    // Exempt schedules cover their whole StartOfDay..EndOfDay span. Others cover
                    // EntryHourDate to ExitHourDate.
                    if (schedule.Isento)
                    {
                        startDate = schedule.StartOfDay;
                        endDate = schedule.EndOfDay;
                    }
                    else
                    {
                        startDate = schedule.EntryHourDate;
                        endDate = schedule.ExitHourDate;
                    }

                    tsIntervalAbsence = CalculateAbsenceTime(schedule, date.Date, startDate, endDate, new TimeSpan(0));
                }
                else
                {
                    // Partial case: the remaining time starts at the full missing amount.
                    tsIntervalAbsence = ts;

                    //se não existem movimentos falta todo o dia até ao final
                    if (todayMoviments.Rows.Count == 0)
                    {

                        // The branch below handles a day with no movements. For an exempt schedule
                        // the absence starts at StartOfDay.
                        if (schedule.Isento)
                        {
                            startDate = schedule.StartOfDay;
                        }
                        else
                        {
                            //verificar se existem faltas anteriores ao atraso registado
                            if (drAbsences != null && drAbsences.Length > 0)
                            {
                                // Fills the gap between the scheduled entry and each existing
                                // absence that starts later, capped at the remaining time. The
                                // interval written ends one minute before dtStop.
                                foreach (DataRow drAbsence in drAbsences)
                                {
                                    DateTime dtStop;
                                    DateTime absenceStart = Convert.ToDateTime(drAbsence["startDate"]);
                                    if (absenceStart > schedule.EntryHourDate)
                                    {
                                        dtStop = absenceStart.AddMinutes(-1);

                                        if (dtStop - schedule.EntryHourDate > tsIntervalAbsence)
                                        {
                                            dtStop = schedule.EntryHourDate.Add(tsIntervalAbsence);
                                        }

                                        tsIntervalAbsence = tsIntervalAbsence.Add(-1 * CheckIfCanAddAbsence(idEmployee, schedule.EntryHourDate, dtStop.AddMinutes(-1), "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                        if (tsIntervalAbsence.TotalMinutes <= 0)
                                        {
                                            break;
                                        }
                                    }
                                }

                                // Whatever remains is placed so that it ends at the scheduled
                                // exit.
                                if (tsIntervalAbsence.TotalMinutes > 0)
                                {
                                    endDate = schedule.ExitHourDate;
                                    startDate = endDate.AddMinutes(-tsIntervalAbsence.TotalMinutes);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            else
                            {
                                // Example: exit 18:00 with 90 minutes missing gives 16:30 to
                                // 18:00.
                                endDate = schedule.ExitHourDate;
                                startDate = endDate.AddMinutes(-ts.TotalMinutes);
                            }
                        }
                    }
                    else
                    {
                        if (schedule.Isento)
                        {
                            // Exempt days with movements start at StartOfDay and skip the movement
                            // walk.
                            startDate = schedule.StartOfDay;
                        }
                        else
                        {
                            // Goes through the movements in table order. movDate can be moved to a
                            // capped value inside a step, and later steps in the same row see the
                            // moved value.
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                // Seconds are dropped here when IgnoreSecondsOfMovements is on.
                                DateTime movDate = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                string mov = todayMoviments.Rows[i]["movimentType"].ToString();
                                if (SharedUtils.IsEntryMovement(mov, false))
                                {
                                    if (i == 0)
                                    {
                                        // A late first entry records the gap from the scheduled
                                        // entry, shortened so that it never exceeds the remaining
                                        // time.
                                        if (movDate > schedule.EntryHourDate)
                                        {
                                            if (movDate - schedule.EntryHourDate > tsIntervalAbsence)
                                            {
                                                movDate = schedule.EntryHourDate.Add(tsIntervalAbsence);
                                            }

                                            tsIntervalAbsence = tsIntervalAbsence.Add(-1 * CheckIfCanAddAbsence(idEmployee, schedule.EntryHourDate, movDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                            if (tsIntervalAbsence.TotalMinutes <= 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (Breaks brk in schedule.BreaksList)
                                        {
                                            // Each break time is built on the movement's date and
                                            // shifted by a day when needed, so that it falls
                                            // within StartOfDay..EndOfDay.
                                            DateTime startBreak = new DateTime(movDate.Year, movDate.Month, movDate.Day, brk.ExitHour.Hour, brk.ExitHour.Minute, 0);
                                            if (startBreak < schedule.StartOfDay)
                                            {
                                                startBreak = startBreak.AddDays(1);
                                            }

                                            if (startBreak > schedule.EndOfDay)
                                            {
                                                startBreak = startBreak.AddDays(-1);
                                            }

                                            // An entry after that break time records the gap from
                                            // the break time up to the entry.
                                            if (movDate > startBreak)
                                            {
                                                if (movDate - startBreak > tsIntervalAbsence)
                                                {
                                                    movDate = startBreak.Add(tsIntervalAbsence);
                                                }

                                                tsIntervalAbsence = tsIntervalAbsence.Add(-1 * CheckIfCanAddAbsence(idEmployee, startBreak, movDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                if (tsIntervalAbsence.TotalMinutes <= 0)
                                                {
                                                    break;
                                                }
                                            }

                                            // When the entry follows a BreakOUT, any time away
                                            // beyond the break's allowed Duration is charged just
                                            // before the return.
                                            if (i > 0 && todayMoviments.Rows[i - 1]["movimentType"].ToString() == MovimentTypes.BreakOUT.Identifier) //Ultimo registo foi saida e o anterior foi entrada. calcular tempo considerando breaks
                                            {
                                                DateTime breakOutDate = SharedUtils.GetDateTime(todayMoviments.Rows[i - 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                                                TimeSpan difEntryExit = movDate - breakOutDate;
                                                TimeSpan tsBreak = new TimeSpan(brk.Duration.Hour, brk.Duration.Minute, brk.Duration.Second); // tolerancia horario marcado no break

                                                // Example: out 12:00, back 13:20, 60 minutes
                                                // allowed. The 20-minute excess gives 13:00 to
                                                // 13:20, capped at the remaining time. Overlap with
                                                // a gap already written for this break is skipped by
                                                // CheckIfCanAddAbsence.
                                                if (difEntryExit > tsBreak)
                                                {
                                                    TimeSpan tsIsentoBreak = difEntryExit - tsBreak;
                                                    if (tsIsentoBreak > tsIntervalAbsence)
                                                    {
                                                        tsIsentoBreak = tsIntervalAbsence;
                                                    }

                                                    DateTime startRemove = movDate.AddMinutes(-tsIsentoBreak.TotalMinutes);
                                                    if (movDate - startRemove > tsIntervalAbsence)
                                                    {
                                                        startRemove = movDate.Add(-tsIntervalAbsence);
                                                    }

                                                    tsIntervalAbsence = tsIntervalAbsence.Add(-1 * CheckIfCanAddAbsence(idEmployee, startRemove, movDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                    if (tsIntervalAbsence.TotalMinutes <= 0)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (SharedUtils.IsExitMovement(mov, false))
                                {
                                    // The last movement is an exit: gaps up to each break are
                                    // charged first, and then the time left before the scheduled
                                    // exit.
                                    if (i == todayMoviments.Rows.Count - 1) //registo ultimo movimento de saida (verificar se já saiu)
                                    {
                                        foreach (Breaks brk in schedule.BreaksList)
                                        {
                                            DateTime endBreak = new DateTime(movDate.Year, movDate.Month, movDate.Day, brk.EntryHour.Hour, brk.EntryHour.Minute, 0);
                                            if (endBreak < schedule.StartOfDay)
                                            {
                                                endBreak = endBreak.AddDays(1);
                                            }

                                            if (endBreak > schedule.EndOfDay)
                                            {
                                                endBreak = endBreak.AddDays(-1);
                                            }

                                            if (movDate < endBreak)
                                            {
                                                if (endBreak - movDate > tsIntervalAbsence)
                                                {
                                                    endBreak = movDate.Add(tsIntervalAbsence);
                                                }

                                                tsIntervalAbsence = tsIntervalAbsence.Add(-1 * CheckIfCanAddAbsence(idEmployee, movDate, endBreak, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                // After a break gap, the point in time jumps past
                                                // the break by its TsDuration before the next break
                                                // or the exit check.
                                                movDate = endBreak.Add(brk.TsDuration);

                                                if (tsIntervalAbsence.TotalMinutes <= 0)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        // Example: leaving at 17:00 with an 18:00 exit and 30
                                        // minutes remaining. The start moves to 17:30, so 17:30 to
                                        // 18:00 is written at the end of the day.
                                        if (movDate < schedule.ExitHourDate)
                                        {
                                            if (schedule.ExitHourDate - movDate > tsIntervalAbsence)
                                            {
                                                movDate = schedule.ExitHourDate.Add(-tsIntervalAbsence);
                                            }

                                            tsIntervalAbsence = tsIntervalAbsence.Add(-1 * CheckIfCanAddAbsence(idEmployee, movDate, schedule.ExitHourDate, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                            if (tsIntervalAbsence.TotalMinutes <= 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An exit that is not the last movement only charges the
                                        // gap from the exit to each break time.
                                        foreach (Breaks brk in schedule.BreaksList)
                                        {
                                            DateTime endBreak = new DateTime(movDate.Year, movDate.Month, movDate.Day, brk.EntryHour.Hour, brk.EntryHour.Minute, 0);
                                            if (endBreak < schedule.StartOfDay)
                                            {
                                                endBreak = endBreak.AddDays(1);
                                            }

                                            if (endBreak > schedule.EndOfDay)
                                            {
                                                endBreak = endBreak.AddDays(-1);
                                            }

                                            if (movDate < endBreak)
                                            {
                                                if (endBreak - movDate > tsIntervalAbsence)
                                                {
                                                    endBreak = movDate.Add(tsIntervalAbsence);
                                                }

                                                tsIntervalAbsence = tsIntervalAbsence.Add(-1 * CheckIfCanAddAbsence(idEmployee, movDate, endBreak, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences));
                                                if (tsIntervalAbsence.TotalMinutes <= 0)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // The walk stops once all the missing time has been placed.
                                if (tsIntervalAbsence.TotalMinutes <= 0)
                                {
                                    break;
                                }
                            }

                            if (tsIntervalAbsence.TotalMinutes > 0)
                            {
                                // Leftover time starts one second after the last movement and
                                // lasts for the remaining amount.
                                startDate = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]).AddSeconds(1);
                                endDate = startDate.Add(tsIntervalAbsence);
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }

            // Moves the times onto the calendar day of date and keeps their hour, minute and
            // second.
            DateTime newStart = new DateTime(date.Year, date.Month, date.Day, startDate.Hour, startDate.Minute, startDate.Second);
            DateTime newEnd = new DateTime(date.Year, date.Month, date.Day, endDate.Hour, endDate.Minute, endDate.Second);

            // Exempt days keep the real start and end at start plus the remaining time.
            if (schedule.Isento)
            {
                newStart = startDate;
                newEnd = newStart.Add(tsIntervalAbsence);
            }

            // A start before the schedule's StartOfDay belongs to the next day, for schedules that
            // cross midnight.
            if (newStart < schedule.StartOfDay)
            {
                newStart = newStart.AddDays(1);
            }

            // Stops when the remaining time has no whole minutes left in its Hours and Minutes
            // parts.
            if (tsIntervalAbsence.Hours == 0 && tsIntervalAbsence.Minutes == 0)
            {
                return;
            }

            // The remaining time is passed as the explicit duration, so the stored amount is what
            // is still missing and not the span of the interval.
            CheckIfCanAddAbsence(idEmployee, newStart, newEnd, "64696ecc-4ffd-4e76-b646-67b947444cbb", false, false, schedule, ref dtAbsencessAdded, ref tsTotalAbsences, tsIntervalAbsence);
        }

        #endregion
    }
}
