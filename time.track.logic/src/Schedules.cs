/*
 * Resolves the working schedule that applies to an employee on a day and turns its stored hours,
 * which are times of day, into concrete date-times. Every constructor except the empty one first
 * puts the object into a no-schedule state with InitialiseClassVariables. It then finds a schedule
 * row: by id from the database, by id from the cached AllAuxTab.Schedules, by employee and date
 * through HasEmployeeSchedule (a schedule change first, then the normal assignment, then school
 * schedules), or by a movement timestamp through GetScheduleFromMovementDate. BindClassVariables
 * copies that row into the properties, and BindDate fixes the StartOfDay/EndOfDay window and the
 * entry, exit and fixed dates. It can look at the days before and after, which it builds as new
 * instances with both neighbour lookups turned off, so the recursion stops after one level.
 * LoadScheduleBreaks then places the breaks in that window.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using log4net;
using time.track.utils;

#endregion

namespace time.track.logic
{
    /// <summary>
    /// Each instance is filled once by its constructor; the properties are plain auto-properties,
    /// so changing one later recomputes nothing that was derived from it.
    /// </summary>
    public class Schedules
    {
        /// <summary>
        /// Gives access to the data layer and to the cached tables in Parameters.AllAuxTab.
        /// </summary>
        private readonly Logic _logic;

        /// <summary>
        /// Rebuilt by LoadScheduleBreaks; it is empty when no schedule is bound or the schedule has
        /// no breaks.
        /// </summary>
        public List<Breaks> BreaksList { get; set; }
        public string IdSchedules { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// StartOfDay and EndOfDay bound the span of time that belongs to Date. BindDate sets them,
        /// normally to 24 hours minus one second, but it moves or shortens them to fit the
        /// neighbouring days.
        /// </summary>
        public DateTime StartOfDay { get; set; }
        public DateTime EndOfDay { get; set; }
        /// <summary>
        /// Read from the minWorkHours column; the duration is held as the time of day of a
        /// DateTime, and TsExpectedWorkHours is that same value as a TimeSpan.
        /// </summary>
        public DateTime ExpectedWorkHours { get; set; }
        public TimeSpan TsExpectedWorkHours { get; set; }
        /// <summary>
        /// EntryHour, ExitHour and the tolerance hours are times of day as stored in the row. Each
        /// property ending in Date is the same instant placed inside the StartOfDay–EndOfDay window
        /// by BindDate.
        /// </summary>
        public DateTime EntryHour { get; set; }
        public DateTime EntryHourDate { get; set; }
        public DateTime ExitHour { get; set; }
        public DateTime ExitHourDate { get; set; }
        /// <summary>
        /// The tolerance hours are offsets: BindDate subtracts the time of day of StartEntryHour
        /// from the entry date and adds that of StopEntryHour, so entry 09:00, start 00:30 and stop
        /// 00:15 give a window from 08:30 to 09:15. The exit works the same way.
        /// </summary>
        public DateTime StartEntryHour { get; set; }
        public DateTime StartEntryHourDate { get; set; }
        public DateTime StopEntryHour { get; set; }
        public DateTime StopEntryHourDate { get; set; }
        public DateTime StartExitHour { get; set; }
        public DateTime StartExitHourDate { get; set; }
        public DateTime StopExitHour { get; set; }
        public DateTime StopExitHourDate { get; set; }
        /// <summary>
        /// When set, BindDate ignores the entry and exit hours and stretches all entry dates to
        /// StartOfDay and all exit dates to EndOfDay; GetStartStopSchedule shows the expected hours
        /// instead of a range.
        /// </summary>
        public bool Isento { get; set; }
        public bool WeekSchedule { get; set; }
        public string Color { get; set; }
        public string TextColor { get; set; }
        public string Abbreviation { get; set; }
        public bool IgnoreBreakHours { get; set; }
        public DateTime MinWeekWorkHours { get; set; }
        /// <summary>
        /// The time of day of HourToChangeDay is added to Date to get the start of the day, and
        /// StartPreviousDay moves that start one day earlier.
        /// </summary>
        public DateTime HourToChangeDay { get; set; }
        public bool StartPreviousDay { get; set; }
        public string Code { get; set; }
        public DateTime IsentoBreakTime { get; set; }
        public TimeSpan TsIsentoBreakTime { get; set; }
        public bool Fixed1 { get; set; }
        public DateTime FixedStart1 { get; set; }
        public DateTime FixedStart1Date { get; set; }
        public DateTime FixedStop1 { get; set; }
        public DateTime FixedStop1Date { get; set; }
        public bool Fixed2 { get; set; }
        public DateTime FixedStart2 { get; set; }
        public DateTime FixedStart2Date { get; set; }
        public DateTime FixedStop2 { get; set; }
        public DateTime FixedStop2Date { get; set; }
        public DateTime NotDiscountBreakIfWorkLessThan { get; set; }
        /// <summary>
        /// Derived in BindClassVariables from the hour and minute of
        /// NotDiscountBreakIfWorkLessThan, so 01:30 gives 90.
        /// </summary>
        public int NotDiscountBreakIfWorkLessThanMinutes { get; set; }
        public bool AvailableToAllDepartments { get; set; }
        public bool Enabled { get; set; }
        public bool WeeklyComplementaryBreak { get; set; }
        public bool WeeklyRequiredBreak { get; set; }
        public DateTime ToleranceWeekIsento { get; set; }
        public bool MonthIsento { get; set; }
        public DateTime MinMonthWorkHours { get; set; }
        public DateTime ToleranceMonthIsento { get; set; }
        public bool CountAsNightHours { get; set; }

        /// <summary>
        /// Filled with the schedule's breaks only when LoadScheduleBreaks reads from the database;
        /// otherwise it keeps the empty table set by InitialiseClassVariables.
        /// </summary>
        public DataTable DtBreaks { get; set; }
        /// <summary>
        /// The row last bound. For changed and normal schedules it is a copy that also carries the
        /// startOfDay and endOfDay columns.
        /// </summary>
        public DataRow DrSchedule { get; set; }
        /// <summary>
        /// IsEmpty and EmployeeHasSchedule are opposites whenever BindClassVariables has run, since
        /// both come from comparing the bound id with the default id.
        /// </summary>
        public bool IsEmpty { get; set; }
        public bool EmployeeHasSchedule { get; set; }
        /// <summary>
        /// Set when the database returns null or binding throws; GetStartStopSchedule then returns
        /// empty text instead of a schedule description.
        /// </summary>
        public bool HasErrorOnLoad { get; set; }
        public bool ChangedSchedule { get; set; }
        public bool SchoolSchedule { get; set; }

        public string IdEmployees { get; set; }

        /// <summary>
        ///     Empty schedule
        /// </summary>
        public Schedules(Logic logic)
        {
            // Unlike the other constructors, this one does not call InitialiseClassVariables, so
            // the flags are false, the strings and lists are null and the dates are
            // DateTime.MinValue.
            _logic = logic;
        }

        /// <summary>
        /// Loads a bare schedule by id, with no employee or date. BindDate never runs, so
        /// StartOfDay, EndOfDay and the properties ending in Date keep their defaults, and no
        /// breaks are loaded.
        /// </summary>
        public Schedules(Logic logic, string idSchedules)
        {
            _logic = logic;

            // Defaults come first, so each early return below leaves a complete object in the
            // no-schedule state.
            InitialiseClassVariables();

            var dtSchedulesAux = _logic.DbMethods.GetSchedule(idSchedules);

            // A null result means the query failed, which is kept apart from zero rows: only null
            // sets HasErrorOnLoad.
            if (dtSchedulesAux == null)
            {
                Shared.Log.Error("Error on load Schedules(" + idSchedules + ")");
                HasErrorOnLoad = true;
                EmployeeHasSchedule = false;
                IsEmpty = true;
                return;
            }

            HasErrorOnLoad = false;

            if (dtSchedulesAux.Rows.Count == 0)
            {
                EmployeeHasSchedule = false;
                IsEmpty = true;
                return;
            }

            // Set before binding only for the case where the row cannot be read;
            // BindClassVariables sets it again from the row's id.
            EmployeeHasSchedule = true;

            BindClassVariables(dtSchedulesAux.Rows[0]);
        }

        /// <summary>
        ///     Carrega o schedule do colaborador no dia. Mas não carrega os dias antes e depois
        ///     porque as vezes é usado em cascata chamando os dias antes e depois.T
        /// </summary>
        /// <param name="logic"></param>
        /// <param name="idEmployee"></param>
        /// <param name="date"></param>
        public Schedules(Logic logic, string idEmployee, DateTime date) : this(logic, idEmployee, date, false, false,
            true, false)
        {
        }

        /// <summary>
        /// Binds a schedule that the caller chooses by id, taken from the cached
        /// AllAuxTab.Schedules instead of the employee's assignment. scheduleDayBefore is handed to
        /// BindDate, so a caller walking day by day can pass the previous result instead of having
        /// it rebuilt.
        /// </summary>
        public Schedules(Logic logic, string idEmployee, string idSchedules, DateTime date, Schedules scheduleDayBefore,
            bool changedSchedule)
        {
            _logic = logic;

            InitialiseClassVariables();

            IdEmployees = idEmployee;
            Date = date;

            // Either of these two ids skips the lookup, leaving the object in the no-schedule
            // state from InitialiseClassVariables.
            if (idSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" &&
                idSchedules != "00000000-0000-0000-0000-000000000000")
            {
                var findSchAux = _logic.Parameters.AllAuxTab.Schedules.Select("idSchedules = '" + idSchedules + "'");
                // An id that is not in the cached table also leaves the no-schedule state; the
                // window is still computed below.
                if (findSchAux != null && findSchAux.Length != 0)
                {
                    ChangedSchedule = changedSchedule;
                    SchoolSchedule = false;
                    EmployeeHasSchedule = true;
                    BindClassVariables(findSchAux[0]);
                }
            }

            // The given previous day is used as it is, and no new one is built; the next day is
            // still looked up when no schedule was bound.
            BindDate(true, false, scheduleDayBefore);

            // Breaks come from the cached AllAuxTab.Breaks instead of a new query, placed in the
            // window that BindDate has just computed.
            LoadScheduleBreaks(StartOfDay, EndOfDay, false);
        }

        /// <summary>
        /// Resolves the employee's schedule for date. When isMovement is set, date is taken as a
        /// movement timestamp and the search is by time. Otherwise loadDetails runs BindDate, with
        /// ignoreDayBeforeAndAfter switching both neighbour lookups on or off together, and
        /// loadBreaks reads the breaks from the database.
        /// </summary>
        public Schedules(Logic logic, string idEmployee, DateTime date, bool loadDetails, bool loadBreaks = false,
            bool ignoreDayBeforeAndAfter = false, bool isMovement = false)
        {
            _logic = logic;

            InitialiseClassVariables();

            IdEmployees = idEmployee;
            // Only the date part is kept here; the movement path below still receives the full
            // timestamp.
            Date = date.Date;

            if (isMovement)
            {
                // Returns early, so loadDetails and loadBreaks are ignored for movements;
                // GetScheduleFromMovementDate runs BindDate itself when it binds.
                GetScheduleFromMovementDate(date);
                return;
            }

            // With no schedule found, the object stays in the no-schedule state but still gets a
            // window if loadDetails is set.
            if (HasEmployeeSchedule(idEmployee, date, out var dtSchedule, out var changedSchedule,
                out var schoolSchedule))
            {
                ChangedSchedule = changedSchedule;
                SchoolSchedule = schoolSchedule;
                EmployeeHasSchedule = true;
                BindClassVariables(dtSchedule.Rows[0]);
            }

            // LoadScheduleBreaks places breaks using StartOfDay and EndOfDay, so loadBreaks needs
            // loadDetails for the breaks to land on the right day; without it they are placed
            // against the default window.
            if (loadDetails)
            {
                // One flag drives both neighbours; the three-argument constructor passes false for
                // loadDetails, so it never reaches this call.
                BindDate(ignoreDayBeforeAndAfter, ignoreDayBeforeAndAfter, null);
            }

            if (loadBreaks)
            {
                LoadScheduleBreaks(StartOfDay, EndOfDay);
            }
        }

        /// <summary>
        /// Finds which day's schedule a movement timestamp belongs to. It first tries the
        /// timestamp's own date. If a schedule is found there whose window misses the timestamp, it
        /// tries only the neighbour on the side it missed. If the own date has no schedule, it
        /// tries the day before and then the day after. For example, a schedule on the 10th with
        /// hourToChangeDay 22:00 and startPreviousDay set covers the 9th 22:00 to the 10th
        /// 21:59:59, so a movement at 23:00 on an unscheduled 9th binds to the 10th.
        /// </summary>
        private void GetScheduleFromMovementDate(DateTime movementDate)
        {
            var startOfDay = movementDate.Date;
            var endOfDay = SharedUtils.GetEndDay(startOfDay);

            // On a match this binds and returns; with no match the window values passed by ref may
            // now be those of the date's schedule, which the test below reads.
            var profileFound = CheckAndInitializeSchedule(movementDate, movementDate, ref startOfDay, ref endOfDay);
            if (profileFound)
            {
                return;
            }

            // A schedule found for the date whose window lies after the timestamp sends the search
            // to the day before, and one whose window lies before it sends the search to the day
            // after. That single neighbour is the last try, and no window is computed if it fails.
            if (movementDate > endOfDay || movementDate < startOfDay)
            {
                var auxDate = movementDate > endOfDay ? movementDate.AddDays(1) : movementDate.AddDays(-1);
                CheckAndInitializeSchedule(auxDate, movementDate, ref startOfDay, ref endOfDay);
                return;
            }

            var dayBefore = movementDate.AddDays(-1);
            var dayAfter = movementDate.AddDays(1);

            // The day before is tried first, so a timestamp covered by both neighbours' windows
            // binds to the day before.
            profileFound = CheckAndInitializeSchedule(dayBefore, movementDate, ref startOfDay, ref endOfDay);

            if (!profileFound)
            {
                profileFound = CheckAndInitializeSchedule(dayAfter, movementDate, ref startOfDay, ref endOfDay);
            }

            if (!profileFound)
            {
                // With no neighbour matching, the window is computed for the timestamp's own date,
                // with both neighbour lookups on.
                BindDate(false, false, null);
            }
        }

        /// <summary>
        /// Looks up the schedule of day and, when there is one, writes its window into the ref
        /// arguments even if the timestamp falls outside it, so the caller can tell which side it
        /// missed on. It binds only when movementDate lies inside the window, ends included. Then
        /// Date becomes day, and BindDate runs with both neighbour lookups off, so the window comes
        /// from the same hourToChangeDay and startPreviousDay with no neighbour adjustment.
        /// </summary>
        private bool CheckAndInitializeSchedule(DateTime day, DateTime movementDate, ref DateTime startOfDay, ref DateTime endOfDay)
        {
            var profileFound = HasEmployeeSchedule(IdEmployees, day, out var dtSchedule,
                out var changedSchedule, out var schoolSchedule);

            if (profileFound)
            {
                startOfDay = Convert.ToDateTime(dtSchedule.Rows[0]["startOfDay"]);
                endOfDay = Convert.ToDateTime(dtSchedule.Rows[0]["endOfDay"]);

                if (movementDate >= startOfDay && movementDate <= endOfDay)
                {
                    Date = day.Date;
                    ChangedSchedule = changedSchedule;
                    SchoolSchedule = schoolSchedule;
                    EmployeeHasSchedule = true;
                    BindClassVariables(dtSchedule.Rows[0]);
                    BindDate(true, true, null);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Precedence is: a schedule change for the date whose target schedule loads, then the
        /// normal assignment, then school schedules. The first two return a copy of the row with
        /// startOfDay and endOfDay added, and the out flags tell which source was used. dtSchedule
        /// starts as an empty table, and both flags start false.
        /// </summary>
        public bool HasEmployeeSchedule(string idEmployee, DateTime date, out DataTable dtSchedule,
            out bool changedSchedule, out bool schoolSchedule)
        {
            dtSchedule = new DataTable();

            changedSchedule = false;
            schoolSchedule = false;

            var dtSchAux = _logic.DbMethods.GetEmployeeScheduleFromDate(idEmployee, date);
            var dtChangeAux = _logic.DbMethods.GetEmployeeScheduleChangeFromDate(idEmployee, date);

            // Computed before the change check but used only when no change applies.
            var normalSchedule = GetHasNormalSchedule(dtSchAux);
            if (GetHasSchedulesChanges(dtChangeAux))
            {
                // Only the first change row counts, even if several match the date.
                var idScheduleAfter = dtChangeAux.Rows[0]["idScheduleAfter"].ToString();
                var dtScheduleChangedAux = _logic.DbMethods.GetSchedule(idScheduleAfter);
                // A change whose target schedule cannot be loaded falls through to the normal
                // schedule instead of ending the search.
                if (dtScheduleChangedAux != null && dtScheduleChangedAux.Rows.Count > 0)
                {
                    changedSchedule = true;
                    // The copy keeps the added columns off the table the data layer returned.
                    dtSchedule = AddColumnsStartAndEndOfDay(dtScheduleChangedAux.Copy(), date);
                    return true;
                }
            }

            if (normalSchedule)
            {
                dtSchedule = AddColumnsStartAndEndOfDay(dtSchAux.Copy(), date);
                return true;
            }

            // The school lookup runs inside the try, so an exception there is logged and the
            // method reports no schedule.
            try
            {
                var dtEmployeeSchoolSchedule =
                    _logic.DbMethods.GetSchoolSchedulesScalesByEmployeeAndDate(idEmployee, date);
                if (dtEmployeeSchoolSchedule != null && dtEmployeeSchoolSchedule.Rows.Count > 0)
                {
                    return LoadSchoolSchedule(date, dtEmployeeSchoolSchedule, ref schoolSchedule, ref dtSchedule);
                }
            }
            catch (Exception ex)
            {
                // The message holds the account id only in cloud mode; the exception object
                // carries the details.
                Shared.Log.Error(
                    (_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") ?? "", ex);
            }

            return false;
        }

        /// <summary>
        /// Adds the startOfDay and endOfDay columns when absent and fills them for the first row
        /// only. For the default id the window runs from midnight of date. For any other id it
        /// starts at the hour and minute of hourToChangeDay on date (seconds are dropped), one day
        /// earlier when startPreviousDay is set. For example, date the 10th, hourToChangeDay 06:00
        /// and startPreviousDay set give the 9th 06:00:00 to the 10th 05:59:59.
        /// </summary>
        public DataTable AddColumnsStartAndEndOfDay(DataTable dtSchedule, DateTime date)
        {
            // A null or rowless table comes back unchanged, without the columns.
            if (dtSchedule == null || dtSchedule.Rows.Count == 0)
            {
                return dtSchedule;
            }

            if (!dtSchedule.Columns.Contains("startOfDay"))
            {
                dtSchedule.Columns.Add("startOfDay", typeof(DateTime));
            }

            if (!dtSchedule.Columns.Contains("endOfDay"))
            {
                dtSchedule.Columns.Add("endOfDay", typeof(DateTime));
            }

            var dr = dtSchedule.Rows[0];
            var startOfDay = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            if (dr["idSchedules"].ToString() != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                var hourToChangeDay = Convert.ToDateTime(dr["hourToChangeDay"]);
                var startPreviousDay = SharedUtils.GetBool(dr["startPreviousDay"], false);
                startOfDay = startOfDay.AddHours(hourToChangeDay.Hour)
                    .AddMinutes(hourToChangeDay.Minute);

                if (startPreviousDay)
                {
                    startOfDay = startOfDay.AddDays(-1);
                }
            }

            // Always one day minus one second, so consecutive windows meet without overlapping.
            var endOfDay = startOfDay.AddDays(1).AddSeconds(-1);

            dr["startOfDay"] = startOfDay;
            dr["endOfDay"] = endOfDay;

            return dtSchedule;
        }

        /// <summary>
        ///     Verifica se existe escala alternativa para o funcionario.
        /// </summary>
        private bool GetHasSchedulesChanges(DataTable dtChangeAux)
        {
            // Any row counts as a change; the caller reads only the first.
            if (dtChangeAux == null || dtChangeAux.Rows.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Verifica se existe escala normal para o funcionario.
        /// </summary>
        private bool GetHasNormalSchedule(DataTable dtSchAux)
        {
            // A row holding the default id counts as no normal schedule, so the school schedule
            // lookup still runs.
            if (dtSchAux == null || dtSchAux.Rows.Count == 0 ||
                dtSchAux.Rows[0]["idSchedules"].ToString() == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds BreaksList for the given window. With fromDatabase it queries this schedule's
        /// breaks and keeps them in DtBreaks; otherwise it filters the cached AllAuxTab.Breaks.
        /// Each break's exit and return times go through SharedUtils.CorrectDate with the window
        /// bounds, then the tolerance columns widen them.
        /// </summary>
        public void LoadScheduleBreaks(DateTime startOfDay, DateTime endOfDay, bool fromDatabase = true)
        {
            // Reset first, so a schedule without breaks, or no schedule at all, ends with an empty
            // list rather than a previous one.
            BreaksList = new List<Breaks>();

            if (!EmployeeHasSchedule)
            {
                return;
            }

            DataRow[] drsAux = null;
            if (fromDatabase)
            {
                DtBreaks = _logic.DbMethods.getSchedulesBreaks(IdSchedules);
                if (DtBreaks == null || DtBreaks.Rows.Count == 0)
                {
                    return;
                }

                drsAux = DtBreaks.Select();
            }
            else
            {
                drsAux = _logic.Parameters.AllAuxTab.Breaks.Select("idSchedules = '" + IdSchedules + "'");
            }

            if (drsAux != null && drsAux.Length != 0)
            {
                foreach (var drAux in drsAux)
                {
                    var idBreaks = drAux["idBreaks"].ToString();
                    var duration = Convert.ToDateTime(drAux["duration"]);
                    var exitHour = SharedUtils.CorrectDate(Convert.ToDateTime(drAux["exitHour"]), startOfDay,
                        endOfDay);

                    // The exit of the break is widened with the startEntryHour and stopEntryHour
                    // columns: exit 12:00 with 00:10 and 00:05 gives 11:50 to 12:05.
                    var expecExitHour = exitHour.Add(-Convert.ToDateTime(drAux["startEntryHour"]).TimeOfDay);
                    var expecExitHourMax = exitHour.Add(Convert.ToDateTime(drAux["stopEntryHour"]).TimeOfDay);

                    var entryHour = SharedUtils.CorrectDate(Convert.ToDateTime(drAux["entryHour"]), startOfDay,
                        endOfDay);

                    // The return from the break uses startExitHour and stopExitHour in the same
                    // way: return 13:00 with 00:05 and 00:10 gives 12:55 to 13:10.
                    var expecEntryHour = entryHour.Add(-Convert.ToDateTime(drAux["startExitHour"]).TimeOfDay);
                    var expecEntryHourMax = entryHour.Add(Convert.ToDateTime(drAux["stopExitHour"]).TimeOfDay);

                    // The return window comes before the exit window in the Breaks constructor's
                    // argument order.
                    BreaksList.Add(new Breaks(
                        idBreaks, duration, exitHour, entryHour, expecEntryHour, expecEntryHourMax, expecExitHour,
                        expecExitHourMax,
                        SharedUtils.GetBool(drAux["countToRemoveLunchHour"], false),
                        SharedUtils.GetBool(drAux["proccessTimeAndMovs"], false)
                    ));
                }
            }
        }

        /// <summary>
        /// Display text: empty on a load error, the localized "without schedule" text when none is
        /// bound, the "free" text plus the expected hours for exempt schedules, and otherwise
        /// "entry - exit" built from the stored times of day, not from the properties ending in
        /// Date.
        /// </summary>
        public string GetStartStopSchedule()
        {
            if (HasErrorOnLoad)
            {
                return string.Empty;
            }

            if (!EmployeeHasSchedule || IsEmpty)
            {
                return Resources.Localization.Resx.WithoutSchedule;
            }

            if (Isento)
            {
                return Resources.Localization.Resx.Free + " " + Utils.DateTimeToStringOnlyHourAbbreviated(ExpectedWorkHours);
            }

            return Utils.DateTimeToStringOnlyHourAbbreviated(EntryHour) + " - " +
                   Utils.DateTimeToStringOnlyHourAbbreviated(ExitHour);
        }

        /// <summary>
        /// Puts every property into the no-schedule state, which all constructors except the empty
        /// one rely on before any lookup.
        /// </summary>
        private void InitialiseClassVariables()
        {
            // The same id that BindClassVariables, GetHasNormalSchedule and
            // AddColumnsStartAndEndOfDay treat as meaning no schedule.
            IdSchedules = "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
            IdEmployees = "2f890c23-f934-4b95-ad6d-8a7cbda52b22";

            EmployeeHasSchedule = false;
            IsEmpty = true;
            HasErrorOnLoad = false;
            ChangedSchedule = false;
            SchoolSchedule = false;

            Name = Resources.Localization.Resx.WithoutSchedule;
            ExpectedWorkHours = SharedUtils.GetMinimunDate();
            TsExpectedWorkHours = TimeSpan.Zero;
            EntryHour = SharedUtils.GetMinimunDate();
            ExitHour = SharedUtils.GetMinimunDate();
            StartEntryHour = SharedUtils.GetMinimunDate();
            StopEntryHour = SharedUtils.GetMinimunDate();
            StartExitHour = SharedUtils.GetMinimunDate();
            StopExitHour = SharedUtils.GetMinimunDate();
            Isento = false;
            WeekSchedule = false;
            Color = "White";
            TextColor = "Black";
            Abbreviation = string.Empty;
            IgnoreBreakHours = false;
            MinWeekWorkHours = SharedUtils.GetMinimunDate();
            HourToChangeDay = SharedUtils.GetMinimunDate();
            StartPreviousDay = false;
            Code = string.Empty;
            IsentoBreakTime = SharedUtils.GetMinimunDate();
            TsIsentoBreakTime = TimeSpan.Zero;
            Fixed1 = false;
            FixedStart1 = SharedUtils.GetMinimunDate();
            FixedStop1 = SharedUtils.GetMinimunDate();
            Fixed2 = false;
            FixedStart2 = SharedUtils.GetMinimunDate();
            FixedStop2 = SharedUtils.GetMinimunDate();
            NotDiscountBreakIfWorkLessThan = SharedUtils.GetMinimunDate();
            NotDiscountBreakIfWorkLessThanMinutes = 0;
            // Some flags default to true here, matching the fallbacks that BindClassVariables
            // passes for them.
            AvailableToAllDepartments = true;
            Enabled = true;
            WeeklyComplementaryBreak = false;
            WeeklyRequiredBreak = false;
            ToleranceWeekIsento = SharedUtils.GetMinimunDate();
            MonthIsento = false;
            MinMonthWorkHours = SharedUtils.GetMinimunDate();
            ToleranceMonthIsento = SharedUtils.GetMinimunDate();
            CountAsNightHours = false;

            BreaksList = new List<Breaks>();
            DtBreaks = new DataTable();

            Date = SharedUtils.GetMinimunDate();
            StartOfDay = SharedUtils.GetMinimunDate();
            // The default window keeps BindDate's rule: 23:59:59 after the start.
            EndOfDay = StartOfDay.Add(new TimeSpan(23, 59, 59));
            EntryHourDate = SharedUtils.GetMinimunDate();
            StartEntryHourDate = SharedUtils.GetMinimunDate();
            StopEntryHourDate = SharedUtils.GetMinimunDate();
            ExitHourDate = SharedUtils.GetMinimunDate();
            StartExitHourDate = SharedUtils.GetMinimunDate();
            StopExitHourDate = SharedUtils.GetMinimunDate();
            FixedStart1Date = SharedUtils.GetMinimunDate();
            FixedStop1Date = SharedUtils.GetMinimunDate();
            FixedStart2Date = SharedUtils.GetMinimunDate();
            FixedStop2Date = SharedUtils.GetMinimunDate();
        }

        /// <summary>
        /// Copies one schedule row into the properties. A missing or unreadable column throws, and
        /// the exception is caught, logged and recorded in HasErrorOnLoad. Properties bound before
        /// the failure keep their new values and the rest keep their defaults, so IsEmpty and
        /// EmployeeHasSchedule may already reflect the row.
        /// </summary>
        private void BindClassVariables(DataRow dr)
        {
            try
            {
                DrSchedule = dr;

                IdSchedules = DrSchedule["idSchedules"].ToString();

                // Overrides whatever flags the constructor set before the call, since they come
                // from the row's own id here.
                IsEmpty = IdSchedules == "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";
                EmployeeHasSchedule = IdSchedules != "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af";

                Name = IsEmpty ? Resources.Localization.Resx.WithoutSchedule : DrSchedule["name"].ToString();
                // Durations and hours are read with false as the second argument of
                // SharedUtils.GetDateTime, and only their time of day is used later.
                ExpectedWorkHours = SharedUtils.GetDateTime(DrSchedule["minWorkHours"], false);
                TsExpectedWorkHours = ExpectedWorkHours.TimeOfDay;
                EntryHour = SharedUtils.GetDateTime(DrSchedule["entryHour"], false);
                ExitHour = SharedUtils.GetDateTime(DrSchedule["exitHour"], false);
                StartEntryHour = SharedUtils.GetDateTime(DrSchedule["startEntryHour"], false);
                StopEntryHour = SharedUtils.GetDateTime(DrSchedule["stopEntryHour"], false);
                StartExitHour = SharedUtils.GetDateTime(DrSchedule["startExitHour"], false);
                StopExitHour = SharedUtils.GetDateTime(DrSchedule["stopExitHour"], false);
                Isento = SharedUtils.GetBool(DrSchedule["isento"], false);
                WeekSchedule = SharedUtils.GetBool(DrSchedule["weekSchedule"], false);
                Color = DrSchedule["color"].ToString();
                TextColor = DrSchedule["textColor"].ToString();
                Abbreviation = DrSchedule["abbreviation"].ToString();
                IgnoreBreakHours = SharedUtils.GetBool(DrSchedule["ignoreBreakHours"], false);
                MinWeekWorkHours = SharedUtils.GetDateTime(DrSchedule["minWeekWorkHours"], false);
                HourToChangeDay = SharedUtils.GetDateTime(DrSchedule["hourToChangeDay"], false);
                StartPreviousDay = SharedUtils.GetBool(DrSchedule["startPreviousDay"], false);
                Code = DrSchedule["code"].ToString();
                IsentoBreakTime = SharedUtils.GetDateTime(DrSchedule["isentoBreakTime"], false);
                TsIsentoBreakTime = IsentoBreakTime.TimeOfDay;
                Fixed1 = SharedUtils.GetBool(DrSchedule["fixed1"], false);
                FixedStart1 = SharedUtils.GetDateTime(DrSchedule["fixedStart1"], false);
                FixedStop1 = SharedUtils.GetDateTime(DrSchedule["fixedStop1"], false);
                Fixed2 = SharedUtils.GetBool(DrSchedule["fixed2"], false);
                FixedStart2 = SharedUtils.GetDateTime(DrSchedule["fixedStart2"], false);
                FixedStop2 = SharedUtils.GetDateTime(DrSchedule["fixedStop2"], false);
                NotDiscountBreakIfWorkLessThan = SharedUtils.GetDateTime(DrSchedule["notDiscountBreakIfWorkLessThan"], false);
                // Only hour and minute count, so 01:30:45 gives 90.
                NotDiscountBreakIfWorkLessThanMinutes =
                    NotDiscountBreakIfWorkLessThan.Hour * 60 + NotDiscountBreakIfWorkLessThan.Minute;
                // A value that does not convert falls back to true for these three flags and to
                // false for most others.
                AvailableToAllDepartments =
                    SharedUtils.GetBool(DrSchedule["availableToAllDepartments"], true);
                Enabled = SharedUtils.GetBool(DrSchedule["enabled"], true);
                WeeklyComplementaryBreak = SharedUtils.GetBool(DrSchedule["weeklyComplementaryBreak"], true);
                WeeklyRequiredBreak = SharedUtils.GetBool(DrSchedule["weeklyRequiredBreak"], false);
                ToleranceWeekIsento = SharedUtils.GetDateTime(DrSchedule["toleranceWeekIsento"], false);
                MonthIsento = SharedUtils.GetBool(DrSchedule["monthIsento"], false);
                MinMonthWorkHours = SharedUtils.GetDateTime(DrSchedule["minMonthWorkHours"], false);
                ToleranceMonthIsento = SharedUtils.GetDateTime(DrSchedule["toleranceMonthIsento"], false);
                CountAsNightHours = SharedUtils.GetBool(DrSchedule["countAsNightHours"], false);
            }
            catch (Exception ex)
            {
                Shared.Log.Error("Error on bind Schedules(" + IdSchedules + ")", ex);
                HasErrorOnLoad = true;
            }
        }

        /// <summary>
        /// Computes the StartOfDay–EndOfDay window for Date and the entry, exit and fixed dates
        /// inside it. The start is Date plus HourToChangeDay, a day earlier when StartPreviousDay
        /// is set. It moves forward when it overlaps the previous day, then the end is set to
        /// 23:59:59 later. A day with no schedule stretches its end up to the next scheduled day's
        /// start.
        /// </summary>
        private void BindDate(bool ignoreDayBefore, bool ignoreDayAfter, Schedules scheduleDayBefore)
        {
            // The previous day is built with both neighbour lookups off, which keeps the recursion
            // to one level.
            if (!ignoreDayBefore)
            {
                // vai buscar o dia anterior para procurar horarios iniciados em dias anteriores e que ja fazem parte do día em causa
                scheduleDayBefore = new Schedules(_logic, IdEmployees, Date.AddDays(-1), true, false, true, false);
            }

            // start of the day
            StartOfDay = Date.Add(HourToChangeDay.TimeOfDay).AddDays(StartPreviousDay ? -1 : 0);
            // Overlap goes to the previous day when that day has a schedule or this one has none.
            // For example, a previous window ending on the 10th at 05:59:59 and a start here of
            // the 10th 00:00 move the start to 06:00:00.
            if (scheduleDayBefore != null && StartOfDay < scheduleDayBefore.EndOfDay &&
                (scheduleDayBefore.EmployeeHasSchedule || !EmployeeHasSchedule))
            {
                StartOfDay = scheduleDayBefore.EndOfDay.AddSeconds(1);
            }

            // end of the day
            EndOfDay = StartOfDay.Add(new TimeSpan(23, 59, 59));

            // Exempt schedules have no fixed hours, so the entry dates sit at the window start and
            // the exit dates at its end; the fixed dates are not set in this case and keep their
            // defaults.
            if (Isento)
            {
                EntryHourDate = StartOfDay;
                StartEntryHourDate = StartOfDay;
                StopEntryHourDate = StartOfDay;
                ExitHourDate = EndOfDay;
                StartExitHourDate = EndOfDay;
                StopExitHourDate = EndOfDay;
            }
            else
            {
                // The stored time of day is placed using the window bounds through
                // SharedUtils.CorrectDate, and the tolerance dates are then derived from that
                // placed value by offset.
                EntryHourDate = SharedUtils.CorrectDate(EntryHour, StartOfDay, EndOfDay);
                StartEntryHourDate = EntryHourDate.Add(-StartEntryHour.TimeOfDay);
                StopEntryHourDate = EntryHourDate.Add(StopEntryHour.TimeOfDay);

                ExitHourDate = SharedUtils.CorrectDate(ExitHour, StartOfDay, EndOfDay);
                StartExitHourDate = ExitHourDate.Add(-StartExitHour.TimeOfDay);
                StopExitHourDate = ExitHourDate.Add(StopExitHour.TimeOfDay);

                FixedStart1Date = SharedUtils.CorrectDate(FixedStart1, StartOfDay, EndOfDay);
                FixedStop1Date = SharedUtils.CorrectDate(FixedStop1, StartOfDay, EndOfDay);
                FixedStart2Date = SharedUtils.CorrectDate(FixedStart2, StartOfDay, EndOfDay);
                FixedStop2Date = SharedUtils.CorrectDate(FixedStop2, StartOfDay, EndOfDay);
            }

            // A day without a schedule gives the time up to the next scheduled day to itself, so
            // the next day is built here, with its own neighbours off, to read its start.
            if (!EmployeeHasSchedule && !ignoreDayAfter)
            {
                // vai buscar o dia seguinte para extender as 24 horas
                var scheduleDayAfter = new Schedules(_logic, IdEmployees, Date.AddDays(1), true, false, true, false);
                if (scheduleDayAfter != null && scheduleDayAfter.EmployeeHasSchedule)
                {
                    EndOfDay = scheduleDayAfter.StartOfDay.AddSeconds(-1);

                    // When the previous day has no schedule either, a stretched span of 24 hours
                    // or more is cut to the last 23:59:59 before EndOfDay. For example, start the
                    // 10th 00:00 and next start the 11th 06:00 give an end of the 11th 05:59:59;
                    // the span of about 30 hours moves the start to the 10th 06:00:00.
                    if (scheduleDayBefore == null || !scheduleDayBefore.EmployeeHasSchedule)
                    {
                        // Se ambos os dias não tem horario então 24 horas entre os dois dias
                        if ((EndOfDay - StartOfDay).TotalHours >= 24)
                        {
                            StartOfDay = EndOfDay.Add(-new TimeSpan(23, 59, 59));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-row schedule table from the school schedules listed for date's weekday. The
        /// work time is the sum of the lesson durations, kept as a time of day on date; the entry
        /// is the earliest start and the exit the latest end. For example, 08:00–10:00 and
        /// 14:00–16:30 give a work time of 04:30, entry 08:00 and exit 16:30. It returns true
        /// whenever the catalogue of school schedules has rows, even if no lesson was usable; then
        /// the work time, entry and exit are all midnight of date.
        /// </summary>
        private bool LoadSchoolSchedule(DateTime date, DataTable dtEmployeeSchoolSchedule, ref bool schoolSchedule,
            ref DataTable dtSchedule)
        {
            dtSchedule = new DataTable();
            ConfigureScheduleDataTable(dtSchedule);

            var workTime = date.Date;
            var startWorkTime = date.Date;
            var endWorkTime = date.Date;
            var isFirstRow = true;

            var dtAllSchoolSchedules = _logic.DbMethods.GetAllSchoolSchedules();
            if (dtAllSchoolSchedules != null && dtAllSchoolSchedules.Rows.Count > 0)
            {
                // Ids that are missing from the catalogue, or whose start or end is not exactly
                // HH:mm:ss, are skipped below.
                var splitArray = GetSplitArray(date.DayOfWeek, dtEmployeeSchoolSchedule);

                foreach (var itm in splitArray)
                {
                    var findSchoolSchedule = dtAllSchoolSchedules.Select("idSchoolSchedules = '" + itm.Trim() + "'");
                    if (findSchoolSchedule.Length == 0)
                    {
                        continue;
                    }

                    if (!DateTime.TryParseExact(findSchoolSchedule[0]["startTime"].ToString(), "HH:mm:ss",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out var startTime))
                    {
                        continue;
                    }

                    if (!DateTime.TryParseExact(findSchoolSchedule[0]["endTime"].ToString(), "HH:mm:ss",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out var endTime))
                    {
                        continue;
                    }

                    // Only the time of day of each lesson is kept, placed on date.
                    startTime = date.Date.Add(startTime.TimeOfDay);
                    endTime = date.Date.Add(endTime.TimeOfDay);
                    // The first usable lesson seeds the earliest start and latest end; later ones
                    // only widen them.
                    if (isFirstRow)
                    {
                        startWorkTime = startTime;
                        endWorkTime = endTime;
                        workTime = workTime.Add(endTime - startTime);
                        isFirstRow = false;
                    }
                    else
                    {
                        workTime = workTime.Add(endTime - startTime);
                        if (startTime < startWorkTime)
                        {
                            startWorkTime = startTime;
                        }

                        if (endTime > endWorkTime)
                        {
                            endWorkTime = endTime;
                        }
                    }
                }

                // Values are added by position in the column order of ConfigureScheduleDataTable.
                // The id and name are the scale's, and hourToChangeDay is midnight of date written
                // as text, so AddColumnsStartAndEndOfDay gives a window from 00:00:00 to 23:59:59.
                dtSchedule.Rows.Add(
                    dtEmployeeSchoolSchedule.Rows[0]["idSchoolSchedulesScales"].ToString(),
                    dtEmployeeSchoolSchedule.Rows[0]["name"].ToString(),
                    workTime,
                    startWorkTime,
                    endWorkTime,
                    date.Date,
                    date.Date,
                    date.Date,
                    date.Date,
                    false,
                    "",
                    0,
                    false,
                    date.Date,
                    date.Date.ToString("yyyy-MM-dd HH:mm:ss"),
                    false,
                    0,
                    0,
                    "",
                    "White",
                    "Black",
                    date.Date,
                    false,
                    date.Date,
                    date.Date,
                    false,
                    date.Date,
                    date.Date,
                    "",
                    date.Date,
                    true,
                    true,
                    false,
                    false,
                    date.Date,
                    false,
                    date.Date,
                    date.Date,
                    false);

                // Adds the same window columns as for the other sources.
                dtSchedule = AddColumnsStartAndEndOfDay(dtSchedule, date);
                schoolSchedule = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The Rows.Add call in LoadSchoolSchedule fills these columns by position, so adding,
        /// removing or reordering a column here must be matched there. The names are those
        /// BindClassVariables reads.
        /// </summary>
        private void ConfigureScheduleDataTable(DataTable dtSchedule)
        {
            dtSchedule.Columns.Add("idSchedules");
            dtSchedule.Columns.Add("name");
            dtSchedule.Columns.Add("minWorkHours", typeof(DateTime));
            dtSchedule.Columns.Add("entryHour", typeof(DateTime));
            dtSchedule.Columns.Add("exitHour", typeof(DateTime));
            dtSchedule.Columns.Add("startEntryHour", typeof(DateTime));
            dtSchedule.Columns.Add("stopEntryHour", typeof(DateTime));
            dtSchedule.Columns.Add("startExitHour", typeof(DateTime));
            dtSchedule.Columns.Add("stopExitHour", typeof(DateTime));
            dtSchedule.Columns.Add("isento", typeof(bool));
            dtSchedule.Columns.Add("idProfile");
            dtSchedule.Columns.Add("ignoreBreakHours", typeof(int));
            dtSchedule.Columns.Add("weekSchedule", typeof(bool));
            dtSchedule.Columns.Add("minWeekWorkHours", typeof(DateTime));
            dtSchedule.Columns.Add("hourToChangeDay");
            dtSchedule.Columns.Add("startPreviousDay", typeof(bool));
            dtSchedule.Columns.Add("minEmpQuant", typeof(int));
            dtSchedule.Columns.Add("maxEmpQuant", typeof(int));
            dtSchedule.Columns.Add("abbreviation");
            dtSchedule.Columns.Add("color");
            dtSchedule.Columns.Add("textColor");
            dtSchedule.Columns.Add("isentoBreakTime", typeof(DateTime));
            dtSchedule.Columns.Add("fixed1", typeof(bool));
            dtSchedule.Columns.Add("fixedStart1", typeof(DateTime));
            dtSchedule.Columns.Add("fixedStop1", typeof(DateTime));
            dtSchedule.Columns.Add("fixed2", typeof(bool));
            dtSchedule.Columns.Add("fixedStart2", typeof(DateTime));
            dtSchedule.Columns.Add("fixedStop2", typeof(DateTime));
            dtSchedule.Columns.Add("code");
            dtSchedule.Columns.Add("notDiscountBreakIfWorkLessThan", typeof(DateTime));
            dtSchedule.Columns.Add("availableToAllDepartments", typeof(bool));
            dtSchedule.Columns.Add("enabled", typeof(bool));
            dtSchedule.Columns.Add("weeklyComplementaryBreak", typeof(bool));
            dtSchedule.Columns.Add("weeklyRequiredBreak", typeof(bool));
            dtSchedule.Columns.Add("toleranceWeekIsento", typeof(DateTime));
            dtSchedule.Columns.Add("monthIsento", typeof(bool));
            dtSchedule.Columns.Add("minMonthWorkHours", typeof(DateTime));
            dtSchedule.Columns.Add("toleranceMonthIsento", typeof(DateTime));
            dtSchedule.Columns.Add("countAsNightHours", typeof(bool));
        }

        /// <summary>
        /// Picks the first scale row's column for the weekday and splits its value on commas; the
        /// caller trims each id. An empty value gives an empty array.
        /// </summary>
        private string[] GetSplitArray(DayOfWeek dayOfWeek, DataTable dtEmployeeSchoolSchedule)
        {
            string day = "";
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    day = "mondaySchoolSchedules";
                    break;
                case DayOfWeek.Tuesday:
                    day = "tuesdaySchoolSchedules";
                    break;
                case DayOfWeek.Wednesday:
                    day = "wednesdaySchoolSchedules";
                    break;
                case DayOfWeek.Thursday:
                    day = "thursdaySchoolSchedules";
                    break;
                case DayOfWeek.Friday:
                    day = "fridaySchoolSchedules";
                    break;
                case DayOfWeek.Saturday:
                    day = "saturdaySchoolSchedules";
                    break;
                case DayOfWeek.Sunday:
                    day = "sundaySchoolSchedules";
                    break;
            }

            if (!string.IsNullOrEmpty(day))
            {
                string inSchedules = dtEmployeeSchoolSchedule.Rows[0][day].ToString();
                if (!string.IsNullOrEmpty(inSchedules))
                {
                    return inSchedules.Split(',');
                }
            }

            return new string[0];
        }
    }
}
