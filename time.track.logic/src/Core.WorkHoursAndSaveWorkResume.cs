/*
 * Turns a day's movement rows, schedule, breaks and absences into the figures stored in the daily
 * work resume. CalculateWorkHours pairs entry and exit movements after CheckMovementParameters has
 * clamped or snapped each time to the schedule, and GetCorrectBreak lets it credit part of an
 * over-long break. CalculateBreakHours measures the gaps from exits to entries, and the two
 * absence totals split absence rows by their flags. SaveWorkResume runs the whole pipeline in
 * order: extra-hour adjustments, absence handlers passing totals by ref, extra-hour and night-work
 * booking, derived values, then insert, change or delete of the record. Every method reads its
 * settings from _logic.Parameters and stores through _logic.DbMethods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace time.track.logic
{
    /// <summary>
    /// Contem toda a logica critica do sistema
    /// </summary>
    public partial class Core
    {

        /// <summary>
        /// Verifica se é preciso adicionar as horas que passaram à meia-noite para o dia em questão caso o dia do
        /// dia seguinte esteja definido para que estas horas passem ao dia seguinte
        /// Só calcula as horas que passaram à meia-noite para o dia atual, se o employee já tiver as horas de
        /// entrada para o próximo dia, senão só no dia seguinte irão calcular as horas que passaram à meia-noite para
        /// Este dia
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="selectedDate"></param>
        /// <param name="dayAfterSchedulePassToThisDay"></param>
        /// <param name="startEntryHour"></param>
        public void VerifyDayAfterSchedule(string idEmployee, DateTime selectedDate,
            out bool dayAfterSchedulePassToThisDay, out DateTime startEntryHour)
        {
            // Both out values get their defaults before any early return, so callers always
            // receive false and DateTime.MinValue when the next day has no schedule.
            dayAfterSchedulePassToThisDay = false;
            startEntryHour = new DateTime();
            // Only the next day's schedule matters here, since that schedule decides whether its
            // early hours belong to selectedDate.
            if (!HasEmployeeSchedule(idEmployee, selectedDate.AddDays(1), out var dtEmployeeDefaultScheduleNextDay,
                    out _, out _)) return;
            startEntryHour = Convert.ToDateTime(dtEmployeeDefaultScheduleNextDay.Rows[0]["hourToChangeDay"]);
            var startPrevDay = false;
            // A DBNull value gives an empty string from ToString, so a missing startPreviousDay
            // leaves the flag false instead of failing in Convert.ToBoolean.
            if (dtEmployeeDefaultScheduleNextDay.Rows[0]["startPreviousDay"].ToString() != "")
            {
                startPrevDay = Convert.ToBoolean(dtEmployeeDefaultScheduleNextDay.Rows[0]["startPreviousDay"]);
            }

            // With a change hour of 06:00 and a selectedDate of the 10th, startEntryHour becomes
            // 06:00 on the 10th, whatever date the stored value carried.
            startEntryHour = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day,
                startEntryHour.Hour, startEntryHour.Minute, startEntryHour.Second);

            // Only the hour component is tested, so a change time of 00:45 never sets the flag,
            // even when startPreviousDay is true.
            if (startEntryHour.Hour > 0 & startPrevDay)
            {
                dayAfterSchedulePassToThisDay =
                    true; // Neste caso o horario do dia seguinte passa a dia 00:00 até ao necessário e portanto as horas contam para hoje
            }
        }

        /// <summary>
        /// Calcula as horas de trabalho através dos registos
        /// </summary>
        /// <param name="moviments"></param>
        /// <param name="schedule"></param>
        /// <param name="driveHour"></param>
        /// <returns></returns>
        public TimeSpan CalculateWorkHours(DataTable moviments, Schedules schedule, bool driveHour)
        {
            // Entries and exits are paired in row order; waitEntryMoviment is true while the loop
            // looks for the entry that opens the next interval.
            var tsResult = TimeSpan.Zero;
            var entryMoment = new DateTime();
            var waitEntryMoviment = true;

            foreach (DataRow row in moviments.Rows)
            {
                // The ignoreMove column is optional; when it is present, flagged rows are skipped
                // entirely and unreadable values count as not ignored.
                if (moviments.Columns.Contains("ignoreMove") &&
                    SharedUtils.GetBool(row["ignoreMove"], false))
                {
                    continue;
                }

                var codMov = row["movimentType"].ToString();
                var movDate = SharedUtils.GetDateTime(row["date"], _logic.Parameters.IgnoreSecondsOfMovements);

                // schedule must not be null here, because CheckMovementParameters reads its
                // members before anything else.
                movDate = CheckMovementParameters(movDate, schedule);

                // A second entry before any exit replaces the pending one. Entries at 08:00 and
                // 08:05 followed by an exit at 12:00 give 3:55, not 4:00.
                if (SharedUtils.IsEntryMovement(codMov, false))
                {
                    waitEntryMoviment = false;
                    entryMoment = movDate;
                }
                else if (SharedUtils.IsExitMovement(codMov, false) && !waitEntryMoviment)
                {
                    waitEntryMoviment = true;
                    tsResult += movDate - entryMoment;
                }
            }


            // This second pass credits part of over-long breaks. It reads the raw row dates,
            // without CheckMovementParameters and without skipping ignoreMove rows.
            if (schedule != null && _logic.Parameters.MovementsInBreakToleranceCountToWork &&
                moviments.Rows.Count > 2)
            {
                // The loop starts at row 1 and stops one before the last, so the first row is
                // never taken as a break exit, and the entry that follows always exists.
                for (var i = 1; i < moviments.Rows.Count - 1; i++)
                {
                    var firstMoviment = moviments.Rows[i]["movimentType"].ToString();
                    var secondMoviment = moviments.Rows[i + 1]["movimentType"].ToString();

                    if (SharedUtils.IsExitMovement(firstMoviment, false) && SharedUtils.IsEntryMovement(secondMoviment, false))
                    {
                        var exitDate = SharedUtils.GetDateTime(moviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                        var entryDate = SharedUtils.GetDateTime(moviments.Rows[i + 1]["date"], _logic.Parameters.IgnoreSecondsOfMovements);

                        Breaks scheduleBreak = GetCorrectBreak(schedule, exitDate);

                        if (scheduleBreak != null)
                        {
                            var breakTime = entryDate - exitDate;
                            // Only the time beyond the break's own duration is considered. With a
                            // 1-hour duration, an exit at 12:00 and a return at 13:10, the excess
                            // is 10 minutes.
                            if (breakTime > scheduleBreak.TsDuration)
                            {
                                var effectiveBreakTime = breakTime - scheduleBreak.TsDuration;
                                // The excess counts as work only when it is shorter than the
                                // break's exit tolerance, StopExitHour minus ExitHour. With a
                                // 15-minute tolerance, 10 minutes are added and 20 minutes are
                                // not.
                                if (effectiveBreakTime.TotalMinutes <
                                    (scheduleBreak.StopExitHour - scheduleBreak.ExitHour).TotalMinutes)
                                {
                                    tsResult = tsResult.Add(effectiveBreakTime);
                                }
                            }
                        }
                    }
                }
            }

            // The drive hour adds exactly one hour before rounding, so rounding applies to the
            // total that includes it.
            if (driveHour)
            {
                tsResult = tsResult.Add(TimeSpan.FromHours(1));
            }

            return Utils.RoundEffectiveHours(_logic, tsResult);
        }

        private DateTime CheckMovementParameters(DateTime movDate, Schedules schedule)
        {
            // Exempt employees and employees without a schedule get their movement times back
            // unchanged.
            if (schedule.EmployeeHasSchedule && schedule.Isento == false)
            {
                // Clamping comes first. With the earliest entry at 07:00, a movement at 06:30
                // counts from 07:00, and one past StopExitHourDate counts only up to it.
                if (_logic.Parameters.WorkHoursOnlyInScheduleTime)
                {
                    if (movDate < schedule.StartEntryHourDate)
                    {
                        movDate = schedule.StartEntryHourDate;
                    }

                    if (movDate > schedule.StopExitHourDate)
                    {
                        movDate = schedule.StopExitHourDate;
                    }
                }

                #region Margens de tolerância não contam para as horas efetivas

                // This snap uses the time alone and not the movement type. Any movement between
                // the entry hour and the end of the entry tolerance moves back to the entry hour,
                // so an 08:10 arrival for an 08:00 start counts from 08:00.
                if (_logic.Parameters.MovementsInToleranceCountToWork)
                {
                    if (movDate >= schedule.EntryHourDate && movDate <= schedule.StopEntryHourDate)
                    {
                        movDate = schedule.EntryHourDate;
                    }

                    // Likewise, a movement in the early-exit tolerance, between StartExitHourDate
                    // and the exit hour, moves forward to the exit hour.
                    if (movDate <= schedule.ExitHourDate & movDate >= schedule.StartExitHourDate)
                    {
                        movDate = schedule.ExitHourDate;
                    }
                }

                #endregion

                // This runs after the previous block and uses wider windows, the full entry
                // tolerance on both sides and the full exit tolerance. With both settings on, this
                // one decides the result.
                if (_logic.Parameters.UseScheduleTimeIfMovementsInTolerancePeriod)
                {
                    if (movDate >= schedule.StartEntryHourDate && movDate <= schedule.StopEntryHourDate)
                    {
                        movDate = schedule.EntryHourDate;
                    }

                    if (movDate <= schedule.StopExitHourDate & movDate >= schedule.StartExitHourDate)
                    {
                        movDate = schedule.ExitHourDate;
                    }
                }
            }

            return movDate;
        }


        /// <summary>
        /// Verifies ausencias around date from others work mode
        /// </summary>
        /// <param name="drAbsences"></param>
        /// <param name="date"></param>
        /// <param name="discountHours"></param>
        /// <param name="discountFromCompensatoryBreak"></param>
        /// <returns></returns>
        public TimeSpan GetAbsencesTotalTimeForDay(DataRow[] drAbsences, DateTime date,
            out TimeSpan discountHours, out TimeSpan discountFromCompensatoryBreak)
        {
            // The out totals are set before the early return, so callers get zeros for a null or
            // empty array.
            discountHours = TimeSpan.Zero;
            discountFromCompensatoryBreak = TimeSpan.Zero;
            var tsResult = TimeSpan.Zero;
            if (drAbsences == null || drAbsences.Length == 0)
            {
                return TimeSpan.Zero;
            }

            foreach (var drAbsence in drAbsences)
            {
                var idReason = drAbsence["idReason"].ToString();
                // All three flags fall back to true when the column can't be read, so an absence
                // with unreadable flags counts toward every total.
                var countToEffectiveWork = SharedUtils.GetBool(drAbsence["countToEffectiveHours"], true);
                var discountFromExpectedHours = SharedUtils.GetBool(drAbsence["discountFromExpectedHours"], true);
                var discountFromCompensatoryBreakAux =
                    SharedUtils.GetBool(drAbsence["discountFromCompensatoryBreak"], true);
                // The duration is built from the hours and minutes columns only, with missing
                // values taken as zero. For example, 2 and 30 give 2:30.
                var tsAbsenceTotalTime = new TimeSpan(SharedUtils.GetInt(drAbsence["hours"], 0),
                    SharedUtils.GetInt(drAbsence["minutes"], 0), 0);

                // Absences with this one reason id never count toward effective work, whatever
                // their countToEffectiveHours flag says.
                if (idReason != "ecc9338f-64ed-4ce0-84df-4be195cd4757" & countToEffectiveWork)
                {
                    tsResult = tsResult.Add(tsAbsenceTotalTime);
                }

                // The three totals are independent, so one absence can add its duration to the
                // returned value and to both out totals.
                if (discountFromExpectedHours)
                {
                    discountHours = discountHours.Add(tsAbsenceTotalTime);
                }

                if (discountFromCompensatoryBreakAux)
                {
                    discountFromCompensatoryBreak = discountFromCompensatoryBreak.Add(tsAbsenceTotalTime);
                }
            }

            return tsResult;
        }


        /// <summary>
        /// Verifies ausencias total time
        /// </summary>
        /// <param name="drAbsences"></param>
        /// <returns></returns>
        public TimeSpan GetTotalAbsencesForDay(DataRow[] drAbsences)
        {
            // Unlike GetAbsencesTotalTimeForDay, only absences that do not discount from expected
            // hours are summed. SaveWorkResume subtracts this total from the day's shortfall.
            var tsResult = TimeSpan.Zero;
            if (drAbsences == null || drAbsences.Length == 0)
            {
                return TimeSpan.Zero;
            }

            foreach (var drAbsence in drAbsences)
            {
                var discountFromExpectedHours = SharedUtils.GetBool(drAbsence["discountFromExpectedHours"], true);

                // A flag that can't be read falls back to true, so such an absence is left out of
                // this total.
                if (!discountFromExpectedHours)
                {
                    var tsAbsenceTotalTime = new TimeSpan(SharedUtils.GetInt(drAbsence["hours"], 0),
                        SharedUtils.GetInt(drAbsence["minutes"], 0), 0);
                    tsResult = tsResult.Add(tsAbsenceTotalTime);
                }
            }

            return tsResult;
        }


        /// <summary>
        /// This method verify if it's use automatic close for a employee and, if passed a certain hour in the day,
        /// the employee is put as section finished. If the employee enter in 08:00 and the automatic close was configured
        /// to 12:00 the employee will not be a logic in the rooms until the next day.
        /// </summary>
        /// <param name="idEmployee"></param>
        /// <param name="dtMoviments"></param>
        /// <param name="schedule"></param>
        /// <param name="driveHour"></param>
        /// <returns></returns>
        public bool AutomaticCloseDays(string idEmployee, DataTable dtMoviments, Schedules schedule, bool driveHour)
        {
            // Only the last movement row decides; the table must hold at least one row.
            string lastMvType = dtMoviments.Rows[dtMoviments.Rows.Count - 1]["movimentType"].ToString();

            // The automatic exit is considered only while the employee's last movement is an
            // entry, which means they are still clocked in, and only when a schedule exists.
            if (SharedUtils.IsEntryMovement(lastMvType, false) && schedule.EmployeeHasSchedule)
            {
                if (schedule.Isento)
                {
                    // Exempt employees have no fixed exit, so the exit is placed where the
                    // expected hours would be complete.
                    var workHours = CalculateWorkHours(dtMoviments, schedule, driveHour);
                    if (schedule.TsExpectedWorkHours > workHours)
                    {
                        TimeSpan tsAux = schedule.TsExpectedWorkHours - workHours;
                        DateTime exitDateTime = Convert.ToDateTime(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["date"]);
                        // With 8:00 expected, 6:30 already worked and a last entry at 14:00, the
                        // exit is set at 15:30. Only the hours, minutes and seconds of the
                        // remainder are added.
                        exitDateTime = exitDateTime.AddHours(tsAux.Hours).AddMinutes(tsAux.Minutes).AddSeconds(tsAux.Seconds);

                        // The exit is not written when a movement already exists at that moment,
                        // so running this again adds no second exit.
                        if (!IsDuplicatedMoviment(exitDateTime, idEmployee, false))
                        {
                            _logic.DbMethods.addMoviment(exitDateTime, idEmployee, MovimentTypes.ScheduleOUT.Identifier,
                                                        "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty, _logic.Parameters.UserAutentication.IdUser,
                                                        "Saída automática de horário", "0", "", "", true, true, false, true, 0, true, "");

                            utils.Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}ApplicationCore (automaticOutEmployee) - automatic schedule out moviment added for employee ({idEmployee})!");
                        }
                    }
                }
            else
            {
                // Scheduled employees get an exit at the schedule's exit hour, but only when the
                // last movement came before the exit tolerance opened and nothing is already
                // recorded at that hour.
                if (Convert.ToDateTime(dtMoviments.Rows[dtMoviments.Rows.Count - 1]["date"]) < schedule.StartExitHourDate &&
                    !IsDuplicatedMoviment(schedule.ExitHourDate, idEmployee, false))
                {
                    if (_logic.Parameters.AutomaticCloseTask)
                    {
                        // The search ends one second before the exit hour, so it finds the last
                        // movement the employee made before the automatic exit.
                        var lastMoviment = _logic.DbMethods.GetLastMovimentFromDateTime(1, idEmployee, schedule.ExitHourDate.AddSeconds(-1));
                        if (lastMoviment != null && lastMoviment.Rows.Count > 0)
                        {
                            var codmovimentToCheck = lastMoviment.Rows[0]["movimentType"].ToString();

                            // When that movement is one of these two types, a task is still open
                            // and gets closed automatically with the work code of the last
                            // exterior-work movement.
                            if (codmovimentToCheck == "9143b070-d77b-4109-9998-0f3fa0d3e3f6" || codmovimentToCheck == "84d060d0-e5a8-45f9-b867-5f3553d9418c")
                            {
                                utils.Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Last employee moviment is entry task, forgot to close task. Automatic close");
                                var lastMovimentExteriorWork = _logic.DbMethods.GetLastMovimentFromDateTimeExteriorWork(1, idEmployee, schedule.ExitHourDate);
                                if (lastMovimentExteriorWork != null && lastMovimentExteriorWork.Rows.Count > 0)
                                {
                                    var workCode = lastMovimentExteriorWork.Rows[0]["workCode"].ToString();
                                    // The task close goes one second before the schedule exit, so
                                    // it sorts ahead of the exit movement added below.
                                    var exitMovimentDateTime = schedule.ExitHourDate.AddSeconds(-1);
                                    if (!IsDuplicatedMoviment(exitMovimentDateTime, idEmployee, false))
                                    {
                                        _logic.DbMethods.addMoviment(exitMovimentDateTime, idEmployee,
                                                                    "414bd01e-d4f4-4873-a2f2-30b748b36440",
                                                                    "1b427d1e-48e0-43b4-b960-30020af78eaa", "",
                                                                    "4a4ba34f-3395-4544-843c-db227dd9c1fb",
                                                                    "Fecho de tarefa automático com movimento de assiduidade", workCode, "", "", true, true,
                                                                    false, true, 0, true, "");
                                    }
                                }
                            }
                        }
                    }

                    _logic.DbMethods.addMoviment(schedule.ExitHourDate, idEmployee, MovimentTypes.ScheduleOUT.Identifier, "1b427d1e-48e0-43b4-b960-30020af78eaa", string.Empty, _logic.Parameters.UserAutentication.IdUser,
                        "Saída automática de horário", "0", "", "", true, true, false, true, 0, true, "");

                    utils.Shared.Log.Debug($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}ApplicationCore (automaticOutEmployee) - automatic schedule out moviment added for employee ({idEmployee})!");
                }
            }
            }

            // The result is true in every case, whether or not a movement was added.
            return true;
        }


        /// <summary>
        /// Calcula o tempo de pausa
        /// </summary>
        /// <param name="moviments"></param>
        /// <param name="date"></param>
        /// <param name="exitHourScheduleNextDay"></param>
        /// <returns></returns>
        public TimeSpan CalculateBreakHours(DataTable moviments, DateTime date, DateTime exitHourScheduleNextDay)
        {
            // Movements after 23:59:59 belong to the next day. They are cut off only once they are
            // also past the next day's schedule exit given by the caller.
            var endOfDay = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);

            var tsResult = TimeSpan.Zero;
            var exitMovimentDate = new DateTime();
            var waitEntry = true;
            // lastDayMove is true when the last processed movement was an exit, and also at the
            // start, before any entry has been processed.
            var lastDayMove = true;

            for (var i = 0; i < moviments.Rows.Count; i++)
            {
                // Rows flagged ignoreToBreakTime are skipped. The empty-string check lets a DBNull
                // value through as not ignored instead of failing in Convert.ToBoolean.
                if (moviments.Columns.Contains("ignoreToBreakTime") &&
                    moviments.Rows[i]["ignoreToBreakTime"].ToString() != "" &&
                    Convert.ToBoolean(moviments.Rows[i]["ignoreToBreakTime"]))
                {
                    continue;
                }

                var codMov = moviments.Rows[i]["movimentType"].ToString();
                var movDate = SharedUtils.GetDateTime(moviments.Rows[i]["date"], _logic.Parameters.IgnoreSecondsOfMovements);
                var movDateBd = Convert.ToDateTime(moviments.Rows[i]["date"]);

                // Movements before the first entry are ignored, so a leading exit never opens a
                // break.
                if (waitEntry)
                {
                    if (SharedUtils.IsEntryMovement(codMov, false))
                    {
                        waitEntry = false;
                    }
                    else
                    {
                        continue;
                    }
                }

                if (lastDayMove)
                {
                    // After an exit, any movement past both the end of the day and the next-day
                    // limit ends the scan, so next-day movements are not counted as breaks.
                    if (endOfDay < movDate && exitHourScheduleNextDay < movDate)
                    {
                        // if there is none break moviments next day, the code finish the cicle to prevent laguage a lot of time
                        break;
                    }
                }

                // An entry past both limits also ends the scan, even when the previous movement
                // was an entry.
                if (endOfDay < movDate && SharedUtils.IsEntryMovement(codMov, false) &&
                    exitHourScheduleNextDay < movDate)
                {
                    break;
                }

                if (SharedUtils.IsEntryMovement(codMov, false))
                {
                    lastDayMove = false;
                    // new DateTime() marks "no open break". An exit at 12:00 followed by an entry
                    // at 13:00 adds 1:00 and clears the mark.
                    if (exitMovimentDate != new DateTime())
                    {
                        tsResult = tsResult.Add(movDate - exitMovimentDate);
                        exitMovimentDate = new DateTime();
                    }
                }
                else if (SharedUtils.IsExitMovement(codMov, false))
                {
                    // A second exit without an entry in between replaces the break start. A final
                    // exit that is never followed by an entry adds nothing.
                    lastDayMove = true;
                    exitMovimentDate = movDate;
                }
            }

            return tsResult;
        }


        /// <summary>
        /// Gets the ogrrect schedule for a given moviment
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="dateMoviment"></param>
        /// <returns></returns>
        public Breaks GetCorrectBreak(Schedules schedule, DateTime dateMoviment)
        {
            // A single break is returned no matter when the movement happened. An empty list falls
            // through and yields null.
            if (schedule.BreaksList.Count == 1)
            {
                return schedule.BreaksList[0];
            }

            // The first break, in list order, whose full window from StartEntryHour to
            // StopExitHour contains the movement is preferred.
            var breaks = schedule.BreaksList
                        .Where(br => dateMoviment >= br.StartEntryHour && dateMoviment <= br.StopExitHour);

            if (breaks.Any())
            {
                return breaks.First();
            }
            else
            {
                // If no window contains the movement, the break whose EntryHour is nearest and
                // under 60 minutes away is chosen, or null if none is that close. A movement at
                // 11:20 matches a break entering at 12:00, because the distance is 40 minutes.
                return schedule.BreaksList
                                .Select(br => new { Break = br, Difference = Math.Abs((br.EntryHour - dateMoviment).TotalMinutes) })
                                .Where(x => x.Difference < 60)
                                .OrderBy(x => x.Difference)
                                .Select(x => x.Break)
                                .FirstOrDefault();
            }
        }


        public bool SaveWorkResume(
            string idWorkResume,
            DataRow[] drWorkResumes,
            string idEmployees,
            DateTime date,
            bool onAbsences,
            bool onVacancies,
            TimeSpan tsExpectedWorkHours,
            TimeSpan tsEffectiveWorkHours,
            TimeSpan tsExpectedBreakHours,
            TimeSpan tsBreakHours,
            TimeSpan tsExtraHours,
            string comments,
            string resumeInfo,
            bool late,
            bool fault,
            TimeSpan lateTime,
            bool existExceptions,
            DataTable todayMoviments,
            bool removeBreakHour,
            TimeSpan tsFullEffectiveWorkHours,
            DataTable dtEmployee,
            TimeSpan discountFromCompensatoryBreakTime,
            bool extraHoursManual,
            DateTime extraHoursManualValue,
            bool isHoliday,
            bool halfHoliday,
            Schedules schedule,
            TimeSpan tsTotalAbsences,
            DataTable dtAbsencessAdded,
            EmployeeParameters employeeParameters,
            DataRow[] drAbsences,
            DataRow[] drMovements,
            bool hasSystemFault)
        {
            // A date later than now is skipped and nothing is saved. The comparison includes the
            // time, so today's date at midnight is still processed.
            if (date > DateTime.Now)
            {
                utils.Shared.Log.Info($"{(_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "")}Save work resume skiped because date ({date}) > DateTime.Now ({DateTime.Now})");
                return false;
            }

            // When the effective hours exactly match the expected hours, late time is still taken
            // off, with zero as the floor. For example, 8:00 with 0:20 late becomes 7:40.
            if (_logic.Parameters.AlwaysDiscountLateTime &&
                tsExpectedWorkHours == tsEffectiveWorkHours)
            {
                if (lateTime < tsEffectiveWorkHours)
                {
                    tsEffectiveWorkHours = tsEffectiveWorkHours.Subtract(lateTime);
                }
                else
                {
                    tsEffectiveWorkHours = TimeSpan.Zero;
                }
            }

            // Guarda resumo com base nas 'expectedWorkHours' recebidas por parametro. Se por exemplo seja feriado
            // e próximo dia ser dia de trabalho e tenha a propriedade dos parametros 
            var saveRecord = ((tsExpectedWorkHours.TotalMinutes != 0 || tsEffectiveWorkHours.TotalMinutes != 0 ||
                               tsExtraHours.TotalMinutes != 0)
                              || onAbsences || onVacancies || schedule.Isento)
                              || late || fault || drMovements.Length != 0;

            // saveRecord has already been taken from the extra hours before the adjustments below,
            // so a day whose extra hours are cut to zero here is still saved.
            var ignoreExtraHours = _logic.Parameters.IgnoreExtraHours;

            // The employee's own setting overrides the global one, and the global value is the
            // fallback when the column can't be read.
            if (dtEmployee != null && dtEmployee.Rows.Count > 0)
            {
                ignoreExtraHours = SharedUtils.GetBool(dtEmployee.Rows[0]["ignoreExtraHours"],
                                    _logic.Parameters.IgnoreExtraHours);
            }

            if (ignoreExtraHours)
            {
                tsExtraHours = TimeSpan.Zero;
            }
            else
            {
                // Apply tolerance adjustments to extra hours
                tsExtraHours = ApplyExtraHoursDiscountTolerance(tsExtraHours, isHoliday, halfHoliday, schedule, todayMoviments);

                // Remove time that falls within tolerance margins
                tsExtraHours = RemoveToleranceTimeFromExtraHours(tsExtraHours, isHoliday, halfHoliday, schedule, todayMoviments);

                // Apply minimum threshold for extra hours
                if (_logic.Parameters.MinExtraHoursWorkDays > 0)
                {
                    // The minimum is in minutes. With a minimum of 30, 25 minutes become zero and
                    // 40 minutes stay 40.
                    if (tsExtraHours.TotalMinutes < _logic.Parameters.MinExtraHoursWorkDays)
                    {
                        tsExtraHours = TimeSpan.Zero;
                    }
                }

                // Apply fixed discount to extra hours
                if (_logic.Parameters.ValueToDiscountFromExtraHours > 0)
                {
                    // The fixed discount is also in minutes. With 15, 40 minutes become 25 and 10
                    // minutes become zero.
                    if (tsExtraHours.TotalMinutes < _logic.Parameters.ValueToDiscountFromExtraHours)
                    {
                        tsExtraHours = TimeSpan.Zero;
                    }
                    else
                    {
                        tsExtraHours = tsExtraHours.Subtract(TimeSpan.FromMinutes(_logic.Parameters.ValueToDiscountFromExtraHours));
                    }
                }
            }

            // Handle maximum late time in a month using the new Core method
            HandleMaxLateMonth(
                idEmployees,
                date,
                late,
                schedule,
                todayMoviments,
                ref dtAbsencessAdded,
                ref tsTotalAbsences);

            // NOVA LÓGICA PARA MARCAÇÕES ATRASADAS/SAÍDAS ANTECIPADAS
            HandleLateEntryOrEarlyExit(
                idEmployees,
                date,
                isHoliday,
                halfHoliday,
                onVacancies,
                ref late,
                ref lateTime,
                schedule,
                todayMoviments,
                ref dtAbsencessAdded,
                ref tsTotalAbsences);

            // NOVA LÓGICA PARA SCHEDULES FIXOS
            HandleFixedSchedules(
                todayMoviments,
                date,
                isHoliday,
                onVacancies,
                schedule,
                idEmployees,
                ref dtAbsencessAdded,
                ref tsTotalAbsences);


            // NOVA LÓGICA PARA FALTA COM NENHUMA MARCAÇÃO DE PAUSA
            HandleAddAbsenceIfNoBreakMovements(
                idEmployees,
                todayMoviments,
                isHoliday,
                onVacancies,
                schedule,
                date,
                ref dtAbsencessAdded,
                ref tsTotalAbsences);


            // ADD ABSENCE TYPE BREAK
            // Se alguma pausa exceder o tempo permitido, a falta será criada baseada na(s) pausa(s) e tempo superior
            HandleAddAbsenceIfBreakLongerThanDuration(
                todayMoviments,
                isHoliday,
                onVacancies,
                schedule,
                ref tsExtraHours,
                ref tsFullEffectiveWorkHours,
                ref tsEffectiveWorkHours,
                tsExpectedWorkHours,
                ref dtAbsencessAdded,
                ref tsTotalAbsences);


            #region "Adiciona ou remove faltas caso as horas de trabalho efetivo sejas mais ou menos que o esperado"

            // fault is passed by value to the handlers above, so only the caller's value decides
            // this branch. On a half holiday the expected hours are passed as the absence amount;
            // otherwise zero is passed with the flag set.
            if (fault)
            {
                addFaultToAbsences(idEmployees, date, !halfHoliday,
                    halfHoliday ? tsExpectedWorkHours : TimeSpan.Zero, todayMoviments, schedule, ref dtAbsencessAdded,
                    ref tsTotalAbsences, drAbsences);
            }
            else
            {
                // Without a fault, a shortfall becomes an absence only when effective hours are
                // below expected hours and AbsenceInNotFullWork is on.
                if (tsEffectiveWorkHours < tsExpectedWorkHours && _logic.Parameters.AbsenceInNotFullWork)
                {
                    // Holidays qualify only when they are treated as normal days for an employee
                    // with a schedule, or when they are half holidays.
                    if (!isHoliday ||
                        (isHoliday && _logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule) ||
                        (isHoliday & halfHoliday))
                    {
                        var addAbsence = true;
                        // Existing absences that don't discount from expected hours, and the
                        // absences the handlers above added through tsTotalAbsences, are both
                        // subtracted. With 8:00 expected, 6:00 worked, 0:30 of each kind, 1:00 is
                        // left to add.
                        var totalToAdd = tsExpectedWorkHours - tsEffectiveWorkHours - GetTotalAbsencesForDay(drAbsences) - tsTotalAbsences;
                        if (totalToAdd.TotalMinutes > 0)
                        {
                            // MaxAbsencesWorkDays is in minutes. With 15, a 10-minute shortfall
                            // creates no absence.
                            if (_logic.Parameters.MaxAbsencesWorkDays > 0)
                            {
                                var ts = TimeSpan.FromMinutes(_logic.Parameters.MaxAbsencesWorkDays);
                                if (totalToAdd < ts)
                                {
                                    addAbsence = false;
                                }
                            }

                            if (addAbsence)
                            {
                                // Setting fault here also makes onAbsences true further down.
                                fault = true;
                                addFaultToAbsences(idEmployees, date, false, totalToAdd, todayMoviments, schedule, ref dtAbsencessAdded, ref tsTotalAbsences, drAbsences);
                            }
                        }
                    }
                }
            }
            #endregion

            #region "Verificar se os movimentos obrigatórios estão presentes"

            // Mandatory movements are checked after the shortfall absence, so any absence added
            // here is not part of the shortfall just computed.
            HandleMandatoryMovements(idEmployees, employeeParameters, todayMoviments, schedule, ref dtAbsencessAdded, ref tsTotalAbsences);

            #endregion

            #region Tempo de trabalho para além do horário conta a extra
            HandleAllWorkingTimeOutsideTheSchedulePeriodIsConsideredExtraHours(todayMoviments, isHoliday, schedule, ref tsExtraHours);
            #endregion


            // Discount one hour dinner after 20h
            HandleDiscountOneHourDinnerAfter20h(todayMoviments, ref tsExtraHours);

            // Limits apply after every other adjustment to tsExtraHours, so the amount booked
            // below and the stored value are already limited.
            HandleExtraHoursLimits(date, ref tsExtraHours, isHoliday, schedule, idEmployees);
            (bool extraHoursIsCredit, DataTable extraHoursCredDeb) = GetExtraHoursType(idEmployees, employeeParameters, dtEmployee != null && dtEmployee.Rows.Count > 0 ? dtEmployee.Rows[0]["idCountry"].ToString() : "");
            
            // Extra hours are booked unless they are hidden for scheduled days. Days with absences
            // or vacancies, and full holidays that aren't treated as normal days, are still booked
            // even then.
            if ((!_logic.Parameters.HiddeExtraHoursOnDayWithSchedule || !schedule.EmployeeHasSchedule)
                || onAbsences || onVacancies ||
                (isHoliday && (!_logic.Parameters.HolidayAsNormalDayIfEmployeeHasSchedule || !schedule.EmployeeHasSchedule) && !halfHoliday))
            {
                // A manual value replaces the computed amount, and only its time of day is used.
                var tsHoursExtraToAdd = tsExtraHours;
                if (extraHoursManual)
                    tsHoursExtraToAdd = extraHoursManualValue.TimeOfDay;

                // Zero or negative amounts are never booked.
                if (tsHoursExtraToAdd > TimeSpan.Zero)
                {
                    AddExtraHours(
                        idEmployees, date, tsHoursExtraToAdd, schedule.EmployeeHasSchedule, todayMoviments,
                        employeeParameters, schedule, schedule.StartOfDay, schedule.EndOfDay, removeBreakHour,
                        extraHoursIsCredit, extraHoursCredDeb, isHoliday);
                }
            }

            // Handle night work. Calculates the hours between the night start and the night ends and adds an extra (time extra)
            var haveNightWork = HandleNightWork(date, employeeParameters, schedule, idEmployees, extraHoursIsCredit, extraHoursCredDeb, todayMoviments, tsFullEffectiveWorkHours, isHoliday);


            (List<DateTime> dtList, DateTime lastMove) = GetListMovements(todayMoviments);
            // Exactly ten movement slots are read, so GetListMovements must return a list with at
            // least ten entries.
            DateTime dateTimeMov1 = dtList[0];
            DateTime dateTimeMov2 = dtList[1];
            DateTime dateTimeMov3 = dtList[2];
            DateTime dateTimeMov4 = dtList[3];
            DateTime dateTimeMov5 = dtList[4];
            DateTime dateTimeMov6 = dtList[5];
            DateTime dateTimeMov7 = dtList[6];
            DateTime dateTimeMov8 = dtList[7];
            DateTime dateTimeMov9 = dtList[8];
            DateTime dateTimeMov10 = dtList[9];

        (var extraDiurnal, var hourPackageMinimumDay, var hourPackageMaximumDay, var extraNight, 
        var hourPackageCountNightWork, var hourPackageNotCountNightWork, var weeklyComplementaryBreakUntil8h, (var weeklyComplementaryBreakAfter8h,
        var holidayUntil8h, var holidayAfter8h, var requiredBreakUntil8h, var requiredBreakAfter8h)) = 
            CalculateDateTimes(tsFullEffectiveWorkHours, tsExpectedWorkHours, isHoliday, schedule, date, employeeParameters, lastMove);


            #region "Tempo compensatório para cálculos de descanso semanal"

            // The compensatory break is worked out from the extra, holiday and weekly-break values
            // just computed, and uses the employee's compensatory discount.
            var compesatoryBreakMinutes = CalculateCompensatoryBreakMinutes(extraDiurnal, extraNight,
                weeklyComplementaryBreakUntil8h, weeklyComplementaryBreakAfter8h, holidayUntil8h, holidayAfter8h, schedule, date,
                idEmployees);

            var (compensatoryBreakSeconds, compensatoryBreakDate) = CalculateCompensatoryBreak(employeeParameters, schedule, compesatoryBreakMinutes, extraNight, discountFromCompensatoryBreakTime);

            // The meal is counted from the effective hours before absences are added below, so
            // absence time never earns a meal.
            var mealCounted = CalculateMeal(tsFullEffectiveWorkHours, tsExpectedWorkHours, schedule);

            #endregion

            #region "Somar ao tempo de trabalho as ausencias que contam como tempo de trabalho efetivo"

            // Absences flagged this way add their time to both effective totals only after extra
            // hours, night work and the derived values are fixed, so those figures exclude it.
            if (drAbsences != null && drAbsences.Length > 0)
            {
                foreach (var drAbsence in drAbsences)
                {
                    if (SharedUtils.GetBool(drAbsence["absenceTimeIsAddedToTheEffectiveHoursColumn"], false))
                    {
                        var tsAbsenceTotalTime = TimeSpan.FromMinutes((Convert.ToInt32(drAbsence["hours"]) * 60) + Convert.ToInt32(drAbsence["minutes"]));
                        tsEffectiveWorkHours = tsEffectiveWorkHours.Add(tsAbsenceTotalTime);
                        tsFullEffectiveWorkHours = tsFullEffectiveWorkHours.Add(tsAbsenceTotalTime);
                    }
                }
            }

            #endregion

            #region Conaliza falta no resumo do dia

            if (!fault)
            {
                // An absence added by any handler above, or a system fault, marks the day as a
                // fault.
                if (hasSystemFault || tsTotalAbsences.TotalMinutes > 0)
                {
                    fault = true;
                }
            }

            if (!onAbsences)
            {
                // A fault always marks the day as on absences, but never the other way round.
                if (fault)
                {
                    onAbsences = true;
                }
            }

            #endregion

            #region Verifica os estados de aprovação do dia

            (bool hasMovementsToApprove, bool hasAbsencesToApprove, bool hasVacationsToApprove, bool hasHoursPackageToApprove) = GetApprovalStatus(idEmployees, schedule.StartOfDay, schedule.EndOfDay, date);

            #endregion

            #region Busca as info de ausências e inclui nos resumos
            // The day's absences are read again, and the four summaries are built from this one
            // table with different flags.
            var dtAbsencessTemp = _logic.DbMethods.GetEmployeeAbsencesFromDate(idEmployees, schedule.StartOfDay, schedule.EndOfDay, date, schedule.Isento, false, true);
            var resumeAbsencesInfo = Utils.BuildAbsenceInfo(dtAbsencessTemp);
            var resumeAbsencesTypeInfo = Utils.BuildAbsenceInfo(dtAbsencessTemp, true);
            var resumeAbsencesDiscountInfo = Utils.BuildAbsenceInfo(dtAbsencessTemp, false, true);
            var resumeAbsencesDiscountTypeInfo = Utils.BuildAbsenceInfo(dtAbsencessTemp, false, false, true);
            #endregion


            #region Determinar a cor a ser exibida
            (string textColor, string backColor) = DetermineColors(
                dtAbsencessTemp,
                onVacancies,
                existExceptions,
                hasMovementsToApprove,
                hasAbsencesToApprove,
                hasVacationsToApprove,
                hasHoursPackageToApprove,
                isHoliday,
                date,
                todayMoviments,
                ref resumeAbsencesInfo);
            #endregion


            #region Determinar as horas extras
            // resumeInfo is passed by ref, so it may change before it is stored below.
            var resumeExtraHours = DetermineExtraHoursToDisplay(extraHoursManual, extraHoursManualValue, ignoreExtraHours, employeeParameters, tsExtraHours, ref resumeInfo);
            #endregion

            #region Tempo de tolerância não conta para as horas efetivas
            // This runs after saveRecord was computed, so it changes the stored effective hours
            // but not whether a record is saved.
            HandleToleranceTimeDoesNotCountToEffectiveHours(ref tsEffectiveWorkHours, schedule, isHoliday, halfHoliday, tsFullEffectiveWorkHours, todayMoviments, tsExpectedWorkHours);
            #endregion


            // int.MinValue marks that nothing was saved; the method returns true only when this
            // ends as 0.
            int hasRecordSaved = int.MinValue;
            // "0" means no resume exists yet. A day that doesn't need a record is simply not
            // inserted, and nothing is deleted.
            if (idWorkResume == "0")
            {
                if (saveRecord)
                {
                    // Durations are stored as the minimum date plus the span. FullEffectiveHours
                    // chooses which effective total goes in the effective column, while the full
                    // total is always stored on its own as well.
                    idWorkResume = _logic.DbMethods.addWorkResume(idEmployees, date, schedule.IdSchedules, onAbsences, onVacancies,
                        schedule.ChangedSchedule, schedule.Isento,
                        SharedUtils.GetMinimunDate().Add(tsExpectedWorkHours),
                        _logic.Parameters.FullEffectiveHours
                            ? SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours)
                            : SharedUtils.GetMinimunDate().Add(tsEffectiveWorkHours),
                        SharedUtils.GetMinimunDate().Add(tsExtraHours),
                        comments, resumeInfo, late, fault, SharedUtils.GetMinimunDate().Add(lateTime),
                        existExceptions, SharedUtils.GetMinimunDate().Add(tsExpectedBreakHours),
                        SharedUtils.GetMinimunDate().Add(tsBreakHours),
                        0, 0, removeBreakHour,
                        !_logic.Parameters.ApprovalExtraHoursRequired, "", "",
                        SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours),
                        SharedUtils.GetMinimunDate(),
                        dateTimeMov1, dateTimeMov2, dateTimeMov3, dateTimeMov4, dateTimeMov5, dateTimeMov6, dateTimeMov7, dateTimeMov8, dateTimeMov9, dateTimeMov10,
                        extraDiurnal, hourPackageMinimumDay, hourPackageMaximumDay, extraNight, hourPackageCountNightWork, hourPackageNotCountNightWork, weeklyComplementaryBreakUntil8h, weeklyComplementaryBreakAfter8h,
                        holidayUntil8h, holidayAfter8h, compensatoryBreakDate, requiredBreakUntil8h, requiredBreakAfter8h, mealCounted, compensatoryBreakSeconds, employeeParameters.PackageHourDay, existExceptions, resumeExtraHours, textColor, backColor, resumeAbsencesInfo,
                        resumeAbsencesTypeInfo, resumeAbsencesDiscountInfo, resumeAbsencesDiscountTypeInfo, schedule.StartOfDay, schedule.EndOfDay, haveNightWork, extraHoursManual, extraHoursManualValue,
                        hasMovementsToApprove, hasAbsencesToApprove, hasVacationsToApprove, hasHoursPackageToApprove, isHoliday);
                    
                    // Only a returned id of "-1" counts as a failed insert.
                    if (idWorkResume != "-1") hasRecordSaved = 0;
                }
                
            }
            else
            {
                // An existing resume is rewritten when the day needs a record and deleted
                // otherwise. Both return codes feed the result, so a deletion returning 0 makes
                // the method return true.
                if (saveRecord)
                {
                    hasRecordSaved = _logic.DbMethods.changeWorkResume(idWorkResume, idEmployees, date, schedule.IdSchedules,
                        onAbsences, onVacancies, schedule.ChangedSchedule, schedule.Isento,
                        SharedUtils.GetMinimunDate().Add(tsExpectedWorkHours),
                        _logic.Parameters.FullEffectiveHours
                            ? SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours)
                            : SharedUtils.GetMinimunDate().Add(tsEffectiveWorkHours),
                        SharedUtils.GetMinimunDate().Add(tsExtraHours),
                        comments,
                        resumeInfo, late, fault, SharedUtils.GetMinimunDate().Add(lateTime), existExceptions,
                        SharedUtils.GetMinimunDate().Add(tsExpectedBreakHours), SharedUtils.GetMinimunDate().Add(tsBreakHours),
                        0, 0, removeBreakHour, SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours), SharedUtils.GetMinimunDate(),
                        dateTimeMov1, dateTimeMov2, dateTimeMov3, dateTimeMov4, dateTimeMov5, dateTimeMov6, dateTimeMov7, dateTimeMov8, dateTimeMov9, dateTimeMov10,
                        extraDiurnal, hourPackageMinimumDay, hourPackageMaximumDay, extraNight, hourPackageCountNightWork, hourPackageNotCountNightWork, weeklyComplementaryBreakUntil8h, weeklyComplementaryBreakAfter8h,
                        holidayUntil8h, holidayAfter8h, compensatoryBreakDate, requiredBreakUntil8h, requiredBreakAfter8h, mealCounted, compensatoryBreakSeconds, 
                        employeeParameters.PackageHourDay, existExceptions, resumeExtraHours, textColor, backColor, resumeAbsencesInfo,
                        resumeAbsencesTypeInfo, resumeAbsencesDiscountInfo, resumeAbsencesDiscountTypeInfo, schedule.StartOfDay, schedule.EndOfDay,
                        haveNightWork, extraHoursManual, extraHoursManualValue, hasMovementsToApprove, hasAbsencesToApprove, hasVacationsToApprove, hasHoursPackageToApprove, isHoliday);
                }
                else
                    hasRecordSaved = _logic.DbMethods.delWorkResume(idWorkResume);
            }

            // Check every schedule day to see if a movement was added out of the employee schedule/shift
            CheckAbsencesAndExtraHoursOnWeekSchedule(idEmployees, date, schedule, dtEmployee);

            // Saves the worktime extra details if it is configurated to show in work resume and if the work resume is save/change/create too
            SaveWorkResumeExtraHoursDetails(saveRecord, idWorkResume, tsExtraHours, drWorkResumes, schedule, isHoliday, todayMoviments, removeBreakHour);

            // Package hours are worked out whether or not a record was saved, with idWorkResume as
            // it stands, which can still be "0" or "-1".
            ResumePackageHours(idEmployees, date, dtEmployee, schedule, isHoliday, idWorkResume, SharedUtils.GetMinimunDate().Add(tsExtraHours), extraNight, SharedUtils.GetMinimunDate().Add(tsExpectedWorkHours), SharedUtils.GetMinimunDate().Add(tsFullEffectiveWorkHours), employeeParameters);
            
            // Success depends only on the insert, change or delete result, not on the steps that
            // run after it.
            if (hasRecordSaved == 0) return true;

            return false;
        }
    }
}
