/*
 * Runs Logic's period recalculation, through Core.RecalcData and ReportRecalData, and the
 * single-day Core.ResumeWorkHours over punches written into a LogicScenario database. It then
 * reads WorkResume, Absences, ExtraHours and HoursPackageResume back with SQL. Each Recalc builds
 * a new Logic, so the settings and rows written before it are what the calculation sees. Values,
 * Absences and Extras turn rows into short strings so the expectations compare as plain arrays.
 * Several tests recalculate twice to check that a rerun replaces what the previous run wrote
 * instead of adding to it.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;

namespace TimeTrack.Tests
{
    // J9-J14, J27, J30: the period recalculation and the day's work resume with what it calls, through Logic on the stand-in database.
    public class WorkResumeJobsTests
    {
        /// <summary>
        /// Ids used as movement types, absence reasons and extra-hour types in the punches and
        /// assertions. E is the scenario's employee.
        /// </summary>
        private const string In = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", Out = "15fdeb65-f005-4af2-bce3-b65007b2044a";
        private const string BreakOut = "0570cc01-35b1-4060-a64b-dc047fcb5276", BreakIn = "e1129b5a-e175-4e50-8a4c-01a4f89d5a53";
        private const string SystemFault = "64696ecc-4ffd-4e76-b646-67b947444cbb", Compensated = "ecc9338f-64ed-4ce0-84df-4be195cd4757";
        private const string CatchAll = "053cca18-f573-4429-aef3-dec5258c3a5b", National = "34e64f4f-07a3-4723-a660-27a1eef32f0d";
        private const string ExtraStatus = "54a695ab-7a75-4aa3-864d-2058e8ac9d67", E = LogicScenario.Employee;
        /// <summary>
        /// Monday, 4 March 2024. Mon.AddDays(n) walks the week, and AddDays(5) is Saturday the 9th.
        /// </summary>
        private static readonly DateTime Mon = new DateTime(2024, 3, 4);

        // The scenario's employee on the 09:00-18:00 schedule for two weeks from Mon, night from 22:00 to 07:00.
        private static LogicScenario Scenario(params (string name, object value)[] settings)
        {
            var s = new LogicScenario();
            // The schedule covers Mon through Mon+13. Later schedule assignments in a test can
            // replace days in this range.
            s.AssignSchedule(Mon, Mon.AddDays(13));
            s.Setting("ExtraHourNightShift", "22:00");
            s.Setting("ExtraHourNightShiftEnd", "07:00");
            foreach (var (name, value) in settings)
                s.Setting(name, value);
            return s;
        }

        private static void Punch(LogicScenario s, DateTime day, params (int h, int m, string type)[] punches)
        {
            Punch(s, E, day, punches);
        }

        private static void Punch(LogicScenario s, string idEmployee, DateTime day, params (int h, int m, string type)[] punches)
        {
            // Each punch is approved, marked as a time movement, not ignored, and from the
            // scenario's device, so the recalculation counts all of them.
            foreach (var (h, m, type) in punches)
                s.Db.Insert("Moviments", "idMoviments", Guid.NewGuid().ToString(), "date", day.AddHours(h).AddMinutes(m), "idEmployees", idEmployee, "movimentType", type,
                    "device", LogicScenario.Device, "approved", true, "approvedBySuperior", true, "isTimeMoviment", true, "isAccessMoviment", false, "insertType", 0,
                    "manualyClassified", false, "ignored", false, "ignoreToBreakTime", false);
        }

        private static void FullDay(LogicScenario s, DateTime day, int exitHour, int exitMinute = 0)
        {
            // A morning of 09:00-13:00, a break of 13:00-14:00 and an afternoon to the given exit.
            // An 18:00 exit gives exactly the 8 scheduled hours.
            Punch(s, day, (9, 0, In), (13, 0, BreakOut), (14, 0, BreakIn), (exitHour, exitMinute, Out));
        }

        // Of the extra-hour types the schema brings, only these count (the others get factor 0).
        private static void OnlyExtraTypes(LogicScenario s, params string[] ids)
        {
            // The kept ids are joined into a quoted SQL list. Every other type gets factor 0.
            s.Db.Exec("UPDATE TypeExtraHours SET factor = 0 WHERE idTypeExtraHours NOT IN ('" + string.Join("', '", ids) + "')");
        }

        private static Logic Recalc(LogicScenario s, DateTime from, DateTime to)
        {
            Logic logic = s.Logic();
            // RecalcData for E from `from` to `to`, with both ends included.
            logic.Core.RecalcData(null, E, from, to, true, false, null);
            return logic;
        }

        private static DataRow Resume(LogicScenario s, DateTime day, string idEmployee = E)
        {
            // This returns null when the day has no resume, which the Sunday check in J10 relies
            // on.
            return s.Db.Query("SELECT * FROM WorkResume WHERE idEmployee = @p0 AND date = @p1", idEmployee, day).Rows.Cast<DataRow>().SingleOrDefault();
        }

        private static object[] Values(DataRow row, params string[] columns)
        {
            // A DateTime in the year 2000 is a time-only column and is shown as HH:mm, so 7 h 45
            // becomes "07:45". Other values pass through unchanged.
            return columns.Select(c => row[c] is DateTime d && d.Year == 2000 ? (object)d.ToString("HH:mm") : row[c]).ToArray();
        }

        private static string[] Absences(LogicScenario s)
        {
            // Only absences whose absence row and relation row are both live are listed, in start
            // order, as "MM-dd start-end reason hoursHminutes". The reason is cut to its first 8
            // characters.
            return s.Db.Query("SELECT a.startDate, a.endDate, a.reason, a.hours, a.minutes FROM Absences a JOIN EmployeeAbsences ea ON ea.idAbsences = a.idAbsences " +
                "WHERE a.deletedAt IS NULL AND ea.deletedAt IS NULL ORDER BY a.startDate").Rows.Cast<DataRow>()
                .Select(r => $"{r[0]:MM-dd HH:mm:ss}-{r[1]:HH:mm:ss} {r[2].ToString().Substring(0, 8)} {r[3]}h{r[4]}").ToArray();
        }

        private static string[] Extras(LogicScenario s)
        {
            // Ids starting with "20bc" share their first 8 characters, so they are kept whole to
            // tell them apart. Other ids are cut to 8 characters.
            return s.Db.Query("SELECT date, quantity, idTypeExtraHours FROM ExtraHours WHERE deletedAt IS NULL ORDER BY date, idTypeExtraHours").Rows.Cast<DataRow>()
                .Select(r => $"{r[0]:MM-dd} {r[1]} {(r[2].ToString().StartsWith("20bc") ? r[2] : r[2].ToString().Substring(0, 8))}").ToArray();
        }

        [Fact]
        public void J9_ReportRecalDataResumesEachEmployeeAndDay()
        {
            var s = Scenario(("AutomaticAnalyseMovs", 1));
            s.AddEmployee("E2", 13, "Rui", LogicScenario.Profile);
            FullDay(s, Mon, 18);
            // E2 has only an entry, on Tuesday.
            Punch(s, "E2", Mon.AddDays(1), (8, 55, In));

            s.Logic().Core.ReportRecalData(new ArrayList { E, "E2" }, Mon, Mon.AddDays(1));

            // E's Monday is exactly 8 h with no extra. Tuesday has no punches, so it is a fault
            // with 0 effective hours.
            Assert.Equal(new object[] { "08:00", "08:00", "00:00", false }, Values(Resume(s, Mon), "expectedWorkHours", "efectiveWorkHours", "extraHours", "fault"));
            Assert.Equal(new object[] { "00:00", true }, Values(Resume(s, Mon.AddDays(1)), "efectiveWorkHours", "fault"));
            // E2's empty Monday is a fault without an exception. Tuesday's lone entry is not a
            // fault but records an exception, of the type checked below.
            Assert.Equal(new object[] { true, false }, Values(Resume(s, Mon, "E2"), "fault", "existExceptions"));
            Assert.Equal(new object[] { false, true }, Values(Resume(s, Mon.AddDays(1), "E2"), "fault", "existExceptions"));
            Assert.Equal("24c92363-f52f-44f1-b8c0-c10a09961cd8", s.Db.Scalar("SELECT exceptionType FROM Exceptions WHERE idEmployees = 'E2'"));
            // The movement read takes a quoted list and returns rows for both employees, E first.
            Assert.Equal(new object[] { E, "E2" }, s.Logic().DbMethods.GetAllEmployeesMovements("'" + E + "','E2'", Mon, Mon.AddDays(2)).Rows.Cast<DataRow>().Select(r => r["idEmployees"]).Distinct());
        }

        [Fact]
        public void J9_ClosedDaysStayAndARecalcReplacesWhatTheLastOneWrote()
        {
            var s = Scenario();
            // A closed Monday with 3 h extra, which the recalculation must leave as it is.
            s.Db.Insert("WorkResume", "idWorkResume", "W1", "idEmployee", E, "date", Mon, "closed", true, "extraHours", LogicScenario.Time(3));
            FullDay(s, Mon, 18);
            FullDay(s, Mon.AddDays(1), 19);

            Recalc(s, Mon, Mon.AddDays(2));
            // The second run must replace the first run's extra hours and absences, not add to
            // them.
            Logic logic = Recalc(s, Mon, Mon.AddDays(2));

            Assert.True(logic.Core.IgnoredRecalc);
            // The closed day keeps its 03:00, and expectedWorkHours stays null because the
            // recalculation never wrote it.
            Assert.Equal(new object[] { true, "03:00", DBNull.Value }, Values(Resume(s, Mon), "closed", "extraHours", "expectedWorkHours"));
            // Tuesday's exit at 19:00 gives 1 h extra, present once after two runs.
            Assert.Equal(new[] { "03-05 1 20bc091b-dfce-43d9-b09d-d45a989ff211" }, Extras(s));
            // Wednesday has no punches, so it gets one absence covering the 09:00-18:00 schedule.
            Assert.Equal(new[] { "03-06 09:00:00-18:00:00 64696ecc 8h0" }, Absences(s));
            // Three resumes: the closed Monday, plus Tuesday and Wednesday from the inclusive
            // range.
            Assert.Equal(3, Convert.ToInt32(s.Db.Scalar("SELECT COUNT(*) FROM WorkResume")));
        }

        [Fact]
        public void J9_FlexibleChangesAndTheServiceScaleSetTheDaysSchedule()
        {
            var s = Scenario();
            const string Late = "8b1c6a10-0000-4000-8000-0000000000b2";
            s.AddSchedule(Late, "Late", LogicScenario.Time(14), LogicScenario.Time(22), LogicScenario.Time(8));
            // Tuesday, 5 March, changes from the default schedule to Late.
            s.Db.Insert("SchedulesChanges", "idSchedulesChanges", "SC1", "idEmployee", E, "day", 5, "month", 3, "year", 2024, "idScheduleBefore", LogicScenario.Schedule, "idScheduleAfter", Late);
            // The service scale sets Late on Saturday, Mon+5.
            s.Db.Insert("ScaleServiceSchedules", "idScaleServiceSchedules", "SS1", "idScaleServices", "S1", "idEmployees", E, "date", Mon.AddDays(5), "idSchedules", Late);
            Punch(s, Mon.AddDays(1), (14, 0, In), (22, 0, Out));
            Punch(s, Mon.AddDays(5), (14, 0, In), (22, 0, Out));
            // A deleted employee first in the list, and another one's change on Monday: neither touches E's schedules.
            s.AddEmployee("E0", 11, "Eva", LogicScenario.Profile);
            s.Db.Exec("UPDATE Employees SET deletedAt = @p0 WHERE idEmployees = 'E0'", Mon);
            s.AddEmployee("E2", 13, "Rui", LogicScenario.Profile);
            s.Db.Insert("SchedulesChanges", "idSchedulesChanges", "SC2", "idEmployee", "E2", "day", 4, "month", 3, "year", 2024, "idScheduleBefore", LogicScenario.Schedule, "idScheduleAfter", Late);

            // Only Tuesday to Saturday are recalculated.
            Logic logic = Recalc(s, Mon.AddDays(1), Mon.AddDays(5));

            // The list is quoted. The days run from Mon to Mon+6, with wider bounds one day either
            // side.
            EmployeesWorkResumeInformation days = logic.Core.BuildEmployeesDataToWorkResume("'E0', '" + E + "', 'E2'", Mon, Mon.AddDays(6), Mon.AddDays(-1), Mon.AddDays(7)).Single(x => x.IdEmployees == E);
            // Seven days from Monday: Tuesday and Saturday get Late. Sunday gets the same id that
            // J10's unscheduled Saturday shows.
            Assert.Equal(new[] { LogicScenario.Schedule, Late, LogicScenario.Schedule, LogicScenario.Schedule, LogicScenario.Schedule, Late, "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" }, days.ListSchedules.Select(x => x.IdSchedules));
            // Only Tuesday is marked as changed. E2's Monday change does not mark E's Monday.
            Assert.Equal(new[] { false, true, false }, days.ListSchedules.Take(3).Select(x => x.ChangedSchedule));
            foreach (DateTime day in new[] { Mon.AddDays(1), Mon.AddDays(5) })
                Assert.Equal(new object[] { Late, "08:00", "08:00", "00:00", false }, Values(Resume(s, day), "idSchedule", "expectedWorkHours", "efectiveWorkHours", "extraHours", "fault"));
        }

        [Fact]
        public void J10_ResumeWorkHoursOfANormalDay()
        {
            var s = Scenario();
            Punch(s, Mon, (9, 5, In), (13, 0, BreakOut), (14, 0, BreakIn), (18, 30, Out));
            Logic logic = s.Logic();
            var employeeParameters = new EmployeeParameters(logic);
            DataTable dtEmployee = logic.DbMethods.getEmployee(E, false);
            employeeParameters.GetEmployeeParameters(dtEmployee, E, true, true);
            // No absences are seeded, so this table is empty.
            DataTable none = logic.DbMethods.GetAllEmployeesAbsences("'" + E + "'", Mon, Mon.AddDays(1));

            // ResumeWorkHours is given the preloaded employee, parameters, absences, vacations,
            // movements and resume tables, and returns true for the day.
            Assert.True(logic.Core.ResumeWorkHours(E, Mon, true, false, dtEmployee, employeeParameters, null, none,
                logic.DbMethods.GetAllEmployeesVacations("'" + E + "'", Mon, Mon.AddDays(1)), logic.DbMethods.GetAllEmployeesMovements("'" + E + "'", Mon, Mon.AddDays(1)),
                logic.DbMethods.GetWorkResume(Mon, Mon.AddDays(1), "", "'" + E + "'", false, false, false, false, false, false)));

            // 09:05-13:00 plus 14:00-18:30 is 8 h 25 of full work. Effective time is capped at the
            // expected 8 h, and the other 25 minutes are extra. An entry 5 minutes late is not
            // flagged as late.
            Assert.Equal(new object[] { "08:00", "08:00", "08:25", "00:25", "01:00", "01:00", false, false, ExtraStatus, "00:25", "00:00", 1 },
                Values(Resume(s, Mon), "expectedWorkHours", "efectiveWorkHours", "fullEfectiveWorkHours", "extraHours", "breakHours", "expectedBreakHours", "late", "fault",
                    "resumeInfo", "extraHoursToDisplay", "nightWork", "meal"));
            // Punch times in hours, rounded to 2 places: 09:05 gives 9.08.
            Assert.Equal(new[] { 9.08, 13, 14, 18.5 }, Values(Resume(s, Mon), "m1", "m2", "m3", "m4").Select(m => Math.Round(((DateTime)m).TimeOfDay.TotalHours, 2)));
            DataRow detail = s.Db.Query("SELECT extraStart, extraEnd FROM WorkResumeExtraHours").Rows.Cast<DataRow>().Single();
            // The extra starts at 18:05, once 8 h of work since 09:05 are reached, and runs to the
            // 18:30 exit.
            Assert.Equal(new object[] { Mon.AddHours(18).AddMinutes(5), Mon.AddHours(18).AddMinutes(30) }, detail.ItemArray);
        }

        [Fact]
        public void J10_LateEntryMissingDayAndDayWithoutSchedule()
        {
            var s = Scenario();
            Punch(s, Mon, (9, 45, In), (13, 0, BreakOut), (14, 0, BreakIn), (18, 0, Out));
            Punch(s, Mon.AddDays(5), (10, 0, In), (14, 0, Out));

            Recalc(s, Mon, Mon.AddDays(6));

            // Late beyond the 30-minute window: the delay counts from the window's end.
            Assert.Equal(new object[] { "08:00", "07:15", "00:00", true, "00:15", false, "cf4d81d2-7c9f-46bb-86ac-6b89ff6b267a" },
                Values(Resume(s, Mon), "expectedWorkHours", "efectiveWorkHours", "extraHours", "late", "lateTime", "fault", "resumeInfo"));
            // No punch on a scheduled day: a fault and a system-fault absence over the schedule.
            Assert.Equal(new object[] { "08:00", "00:00", true, true }, Values(Resume(s, Mon.AddDays(1)), "expectedWorkHours", "efectiveWorkHours", "fault", "onAbsences"));
            Assert.Equal("03-05 09:00:00-18:00:00 64696ecc 8h0", Absences(s)[0]);
            // A Saturday without a schedule: everything is extra.
            Assert.Equal(new object[] { "00:00", "00:00", "04:00", "04:00", false, ExtraStatus, "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af" },
                Values(Resume(s, Mon.AddDays(5)), "expectedWorkHours", "efectiveWorkHours", "fullEfectiveWorkHours", "extraHours", "fault", "resumeInfo", "idSchedule"));
            // Sunday has neither punches nor a schedule, so no resume row is written.
            Assert.Null(Resume(s, Mon.AddDays(6)));
        }

        [Fact]
        public void J10_ToleranceCountToLateEntryCountsTheDelayFromTheScheduledEntry()
        {
            var s = Scenario(("ToleranceCountToLateEntry", 1));
            Punch(s, Mon, (9, 45, In), (13, 0, BreakOut), (14, 0, BreakIn), (18, 0, Out));

            Recalc(s, Mon, Mon);

            // Here the delay counts from 09:00, which makes 45 minutes.
            Assert.Equal(new object[] { true, "00:45" }, Values(Resume(s, Mon), "late", "lateTime"));
        }

        [Fact]
        public void J10_AnOpenDayIsClosedAtTheScheduledExit()
        {
            var s = Scenario(("AutomaticOutOnDayEnd", 1));
            Punch(s, Mon, (9, 0, In));

            Recalc(s, Mon, Mon);

            // The automatic exit is the only movement from the system device. It is placed at the
            // 18:00 scheduled exit, with the justification text asserted.
            DataRow exit = s.Db.Query("SELECT date, movimentType, justification FROM Moviments WHERE device = @p0", LogicScenario.SystemDevice).Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { Mon.AddHours(18), Out, "Saída automática de horário" }, exit.ItemArray);
            // 09:00 to 18:00 with no break punches gives 9 h of full work and no exception.
            Assert.Equal(new object[] { "09:00", false }, Values(Resume(s, Mon), "fullEfectiveWorkHours", "existExceptions"));
        }

        [Fact]
        public void J11_FullAndPartialSystemFaults()
        {
            var s = Scenario(("AbsenceInNotFullWork", 1), ("AutomaticApproveSystemFaults", 1), ("MaxAbsencesWorkDays", 30));
            Punch(s, Mon, (9, 45, In), (13, 0, BreakOut), (14, 0, BreakIn), (18, 0, Out));
            FullDay(s, Mon.AddDays(1), 17);
            // Tuesday leaves an hour early, and Wednesday leaves 15 minutes early.
            FullDay(s, Mon.AddDays(2), 17, 45);

            // The second run changes the work resumes the first one added (the colours go through both).
            Recalc(s, Mon, Mon.AddDays(3));
            Logic logic = Recalc(s, Mon, Mon.AddDays(3));

            // Monday's late entry, Tuesday's last hour and Thursday's whole day become absences.
            // Wednesday's 15 minutes short do not.
            Assert.Equal(new[] { "03-04 09:00:00-09:45:00 64696ecc 0h45", "03-05 17:00:00-18:00:00 64696ecc 1h0", "03-07 09:00:00-18:00:00 64696ecc 8h0" }, Absences(s));
            // This read takes the bare employee id, not a quoted list.
            Assert.Equal(new[] { "System fault", "System fault", "System fault" },
                logic.DbMethods.GetAllEmployeesAbsences(E, Mon, Mon.AddDays(4)).Rows.Cast<DataRow>().Select(r => r["nameReason"]));
            Assert.Equal(new object[] { true, true, "System fault 09:00-09:45", "White", "Red" }, Values(Resume(s, Mon), "fault", "onAbsences", "absenceDescription", "textColor", "backColor"));
            // Wednesday's 17:45 exit leaves 7 h 45 effective and no fault.
            Assert.Equal(new object[] { false, "07:45" }, Values(Resume(s, Mon.AddDays(2)), "fault", "efectiveWorkHours"));

            // A day without its last exit: the missing time runs from just after the last punch.
            Punch(s, Mon.AddDays(4), (9, 0, In), (13, 0, BreakOut), (14, 0, BreakIn));
            Recalc(s, Mon.AddDays(4), Mon.AddDays(4));
            // Friday the 8th: 4 h from 14:00:01, one second after the last punch.
            Assert.Equal("03-08 14:00:01-18:00:01 64696ecc 4h0", Absences(s).Last());
        }

        [Fact]
        public void J11_LateEntryAndEarlyExitAbsences()
        {
            var s = Scenario(("FaultInCaseOfLateEntryOrEarlyExit", 1));
            Punch(s, Mon, (9, 45, In), (13, 0, BreakOut), (14, 0, BreakIn), (17, 0, Out));

            Recalc(s, Mon, Mon);

            // The 15-minute late entry runs from the window's end at 09:30 and uses a different
            // reason from the hour lost at the 17:00 exit.
            Assert.Equal(new[] { "03-04 09:30:00-09:45:00 de0032ab 0h15", "03-04 17:00:00-18:00:00 64696ecc 1h0" }, Absences(s));
            Assert.Equal(new object[] { true, "00:15", true }, Values(Resume(s, Mon), "late", "lateTime", "fault"));
        }

        [Fact]
        public void J10_BreakOverrunRepeatedBadgeAndPartOfADayOfVacation()
        {
            var s = Scenario(("MovementsInBreakToleranceCountToWork", 1));
            Punch(s, Mon, (9, 0, In), (13, 0, BreakOut), (15, 0, BreakIn), (18, 0, Out));
            Punch(s, Mon.AddDays(1), (9, 0, In), (13, 0, BreakOut), (14, 0, BreakIn), (14, 5, BreakIn), (18, 0, Out));
            s.Db.Insert("Vacations", "idVacations", "V1", "startDate", Mon.AddDays(2).AddHours(9), "endDate", Mon.AddDays(2).AddHours(15), "numberDays", 0.75,
                "approved", true, "approvedBySuperior", true, "approvedByAdmin", true);
            s.Db.Insert("EmployeeVacations", "idEmployees", E, "idVacations", "V1");

            Recalc(s, Mon, Mon.AddDays(2));

            // An hour past the break's length is beyond its 30-minute window: not work; a repeated return counts the break once; 6 h of vacation leave 2 h.
            Assert.Equal("07:00", Values(Resume(s, Mon), "fullEfectiveWorkHours")[0]);
            Assert.Equal("01:00", Values(Resume(s, Mon.AddDays(1)), "breakHours")[0]);
            Assert.Equal("02:00", Values(Resume(s, Mon.AddDays(2)), "expectedWorkHours")[0]);
        }

        [Fact]
        public void J11_AMissedFixedPeriodIsAFaultOnItsDayOnce()
        {
            var s = Scenario(("FaultInCaseOfMissingFixedSchedule", 1));
            // Every schedule gets a fixed period from 10:00 to 12:00.
            s.Db.Exec("UPDATE Schedules SET fixed1 = 1, fixedStart1 = @p0, fixedStop1 = @p1", LogicScenario.Time(10), LogicScenario.Time(12));
            Punch(s, Mon, (10, 30, In), (13, 0, BreakOut), (14, 0, BreakIn), (18, 0, Out));

            Recalc(s, Mon, Mon);
            Recalc(s, Mon, Mon);

            // Entering at 10:30 misses 30 minutes of the fixed period. After two runs the absence
            // still exists only once.
            Assert.Equal(new[] { "03-04 10:00:00-10:30:00 64696ecc 0h30" }, Absences(s));
            // Its reason is the id asserted here, not SystemFault.
            Assert.Equal("64696ecc-4ffd-4e76-b646-67b947444cbc", s.Db.Scalar("SELECT reason FROM Absences WHERE deletedAt IS NULL"));
        }

        [Fact]
        public void J12_TheSchemasTypesFillTheMonthlyAllowancePassItAndTakeASaturdayAsADayOff()
        {
            var s = Scenario();
            FullDay(s, Mon, 23);
            FullDay(s, Mon.AddDays(1), 23);
            Punch(s, Mon.AddDays(5), (9, 0, In), (12, 30, Out));

            // Saturday's 09:00-12:30 gives 3.5 h, booked under two Saturday types.
            Recalc(s, Mon, Mon.AddDays(5));

            // Each evening has 1 h of night work; Monday's 6 h (5 extra, 1 night) leave 2 of the monthly allowance of 8 for Tuesday, its other 3 go past it.
            Assert.Equal(new[] { "03-04 1 20bc091b-dfce-43d9-b09d-d45a989ff210", "03-04 5 20bc091b-dfce-43d9-b09d-d45a989ff211", "03-05 1 20bc091b-dfce-43d9-b09d-d45a989ff210",
                "03-05 2 20bc091b-dfce-43d9-b09d-d45a989ff211", "03-05 3 20bc091b-dfce-43d9-b09d-d45a989ff212", "03-09 3.5 20bc091b-dfce-43d9-b09d-d45a989ff213",
                "03-09 3.5 20bc091b-dfce-43d9-b09d-d45a989ff216" }, Extras(s));
        }

        [Fact]
        public void J12_ExtraHoursByTypeNightWorkRoundingAndCaps()
        {
            var s = Scenario(("RoundParamExtraHours", 1), ("MinTimeForExtraHours", 15), ("MaxExtraHoursWorkDays", 4));
            // Only these four types keep a factor, so only they can receive hours.
            OnlyExtraTypes(s, "b529c03c-e0a1-4eac-923b-180d5942bc6b", "20bc091b-dfce-43d9-b09d-d45a989ff29f", "20bc091b-dfce-43d9-b09d-d45a989ff210", CatchAll);
            FullDay(s, Mon, 18, 25);
            FullDay(s, Mon.AddDays(1), 23);
            Punch(s, Mon.AddDays(2), (9, 0, In), (13, 0, BreakOut), (14, 0, BreakIn), (14, 5, BreakIn), (23, 0, Out));
            Punch(s, Mon.AddDays(5), (9, 0, In), (11, 45, Out));

            Recalc(s, Mon, Mon.AddDays(5));

            // 00:25 rounds down to a quarter; 5 h past the exit are capped at 4 h, 1 h of them at night (also 1 h of night work);
            // Wednesday's repeated break in keeps its hour of night work; a Saturday's 2 h 45 go to the Saturday type; the types set to factor 0 are left out.
            Assert.Equal(new[] { "03-04 0.25 053cca18", "03-05 3 053cca18", "03-05 1 20bc091b-dfce-43d9-b09d-d45a989ff210", "03-05 1 20bc091b-dfce-43d9-b09d-d45a989ff29f",
                "03-06 3 053cca18", "03-06 1 20bc091b-dfce-43d9-b09d-d45a989ff210", "03-06 1 20bc091b-dfce-43d9-b09d-d45a989ff29f", "03-09 2.75 b529c03c" }, Extras(s));
            Assert.Equal(new object[] { "04:00", "04:00", "01:00" }, Values(Resume(s, Mon.AddDays(1)), "extraHours", "extraHoursToDisplay", "nightWork"));
            // The resume keeps Monday's 00:25 unrounded, while the ExtraHours row above holds
            // 0.25.
            Assert.Equal(new object[] { "00:25", "02:45" }, new[] { Values(Resume(s, Mon), "extraHours")[0], Values(Resume(s, Mon.AddDays(5)), "extraHours")[0] });
        }

        [Fact]
        public void J12_AWeekAlreadyPastItsLimitAndANightPastItsEndWithoutSchedule()
        {
            var s = Scenario(("MaxExtraHoursWeek", 2), ("MaxExtraHoursNotWorkDays", 2));
            OnlyExtraTypes(s, "20bc091b-dfce-43d9-b09d-d45a989ff29f", CatchAll);
            // A closed Monday with 3 h extra already exceeds the weekly cap of 2 h.
            s.Db.Insert("WorkResume", "idWorkResume", "W1", "idEmployee", E, "date", Mon, "closed", true, "extraHours", LogicScenario.Time(3));
            FullDay(s, Mon.AddDays(1), 19);
            // A night schedule on the next Friday, its day changing at noon: the Saturday without schedule runs to Sunday noon.
            const string Night = "8b1c6a10-0000-4000-8000-0000000000b3";
            s.AddSchedule(Night, "Night", LogicScenario.Time(22), LogicScenario.Time(6), LogicScenario.Time(8));
            s.Db.Exec("UPDATE Schedules SET hourToChangeDay = @p0 WHERE idSchedules = @p1", LogicScenario.Time(12), Night);
            DateTime friday = Mon.AddDays(11), saturday = Mon.AddDays(12);
            s.AssignSchedule(friday, friday, Night);
            // 20:00 Saturday to 34 h, which is 10:00 Sunday: 14 h worked, capped at 2.
            Punch(s, saturday, (20, 0, In), (34, 0, Out));

            Recalc(s, Mon, Mon.AddDays(1));
            // Only Saturday the 16th is recalculated for the night case.
            Recalc(s, saturday, saturday);

            // Monday's 3 h leave nothing of the weekly 2 h; the Saturday's 2 h (capped) are its last ones, after the night's end at 07:00: none at night.
            Assert.Equal("00:00", Values(Resume(s, Mon.AddDays(1)), "extraHours")[0]);
            Assert.Equal(new[] { "03-16 2 053cca18" }, Extras(s));
        }

        [Fact]
        public void J12_HolidayDayOffAndTieredTypesOfTheEmployeesCountry()
        {
            var s = Scenario();
            s.Db.Exec("UPDATE Employees SET idCountry = 'PT'");
            foreach (string type in new[] { "ba0153ee-e7a4-462d-85c2-6fc198109114", "20bc091b-dfce-43d9-b09d-d45a989ff214", "20bc091b-dfce-43d9-b09d-d45a989ff213",
                "61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d", "79435897-22bf-496a-a950-08b513743935", "195c9bcd-dd1d-4396-b276-58519eb3b540" })
                s.Db.Insert("TypeExtraHoursByCountry", "idTypeExtraHoursByCountry", "PT-" + type.Substring(32), "idTypeExtraHours", type, "idCountry", "PT", "factor", 1.5, "numberHours", 0);
            // A holiday on Monday, 4 March 2024, that applies nationally.
            s.Db.Insert("Holidays", "idHolidays", "H1", "name", "Holiday", "day", 4, "month", 3, "year", 2024, "fixed", false, "halfDay", false, "holidayCity", National);
            Punch(s, Mon, (9, 0, In), (13, 0, Out));
            // An exit at 21:30 gives 3 h 30 extra on Tuesday, split into 1, 1.5 and 1.
            FullDay(s, Mon.AddDays(1), 21, 30);
            Punch(s, Mon.AddDays(5), (9, 0, In), (12, 30, Out));

            Recalc(s, Mon, Mon.AddDays(5));

            // A holiday's 4 h go to the holiday type and, whole, to the holiday-work type; 3 h 30 on a weekday split over the tiers; a day without a schedule is a day off.
            Assert.Equal(new[] { "03-04 4 PT-f214", "03-04 4 PT-9114", "03-05 1 PT-b540", "03-05 1.5 PT-3e0d", "03-05 1 PT-3935", "03-09 3.5 PT-f213" },
                s.Db.Query("SELECT date, quantity, idTypeExtraHoursByCountry FROM ExtraHours WHERE deletedAt IS NULL ORDER BY date, idTypeExtraHours").Rows.Cast<DataRow>()
                    .Select(r => $"{r[0]:MM-dd} {r[1]} {r[2]}"));
            // On the holiday nothing is expected, so the 4 h worked are all extra.
            Assert.Equal(new object[] { "00:00", "04:00", true }, Values(Resume(s, Mon), "expectedWorkHours", "extraHours", "isHoliday"));
        }

        /// <summary>
        /// The id of the exempt week schedule that WeekScenario assigns.
        /// </summary>
        private const string WeekSchedule = "8b1c6a10-0000-4000-8000-0000000000a1";

        // An exempt week schedule (4 h a day, at least 20 h a week) on the weekdays of the week from monday.
        private static LogicScenario WeekScenario(DateTime monday, params (string name, object value)[] settings)
        {
            // AddAbsencesAndExtraHoursInExemptSchedules is added to every week scenario's
            // settings.
            var s = Scenario(settings.Append(("AddAbsencesAndExtraHoursInExemptSchedules", 1)).ToArray());
            s.AddSchedule(WeekSchedule, "Week", LogicScenario.Time(9), LogicScenario.Time(18), LogicScenario.Time(4));
            // The weekly minimum is stored as a time of day: 20:00 stands for 20 h.
            s.Db.Exec("UPDATE Schedules SET weekSchedule = 1, isento = 1, minWeekWorkHours = @p0 WHERE idSchedules = @p1", new DateTime(2001, 1, 1, 20, 0, 0), WeekSchedule);
            // The week schedule covers Monday to Sunday, replacing the default schedule on those
            // days.
            s.AssignSchedule(monday, monday.AddDays(6), WeekSchedule);
            return s;
        }

        [Fact]
        public void J13_AWeekOverItsMinimumGivesExtraHoursOnItsLastScheduledDay()
        {
            var s = WeekScenario(Mon);
            for (int i = 0; i < 5; i++)
                Punch(s, Mon.AddDays(i), (9, 0, In), (13, 12, Out));

            Recalc(s, Mon, Mon.AddDays(6));

            // The hour lands on Friday the 8th. The weekend rows hold 0.
            Assert.Equal(new[] { "03-08 1 20bc091b-dfce-43d9-b09d-d45a989ff211", "03-09 0 20bc091b-dfce-43d9-b09d-d45a989ff216", "03-10 0 20bc091b-dfce-43d9-b09d-d45a989ff215" }, Extras(s));
            // Friday's resume shows 4 h effective and the day's own 12 minutes extra.
            Assert.Equal(new object[] { "04:00", "00:12" }, Values(Resume(s, Mon.AddDays(4)), "efectiveWorkHours", "extraHours"));
        }

        [Fact]
        public void J13_AnEndedWeekUnderItsMinimumGivesFaultsAtTheEndOfItsDaysAnOpenWeekNone()
        {
            var s = WeekScenario(Mon);
            Punch(s, Mon, (9, 0, In), (11, 0, Out));
            // (DayOfWeek + 6) % 7 counts the days since Monday. Sunday, which is 0, gives 6.
            DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            var open = WeekScenario(monday);
            Punch(open, monday, (9, 0, In), (11, 0, Out));

            Recalc(s, Mon, Mon.AddDays(6));
            Recalc(open, monday, DateTime.Today);

            // Monday's 2 h short end at 23:59:59. Friday's whole 4 h are the last absence.
            Assert.Equal(new[] { "03-04 21:59:59-23:59:59 64696ecc 2h0", "03-08 19:59:59-23:59:59 64696ecc 4h0" }, new[] { Absences(s).First(), Absences(s).Last() });
            // 2 h worked against a 20 h minimum leaves 18 h of absences in total.
            Assert.Equal(18 * 60, s.Db.Query("SELECT hours, minutes FROM Absences WHERE deletedAt IS NULL").Rows.Cast<DataRow>().Sum(r => Convert.ToInt32(r[0]) * 60 + Convert.ToInt32(r[1])));
            // The current week has not ended, so no absence is written for it.
            Assert.Empty(Absences(open));
        }

        [Fact]
        public void J14_HoursBankTakesAPositiveDayAndPaysANegativeOne()
        {
            var s = Scenario(("UseHourPackage", 1), ("HourPackageDayToUse", "23456"), ("HourPackageDayToUseNegative", "23456"), ("HourPackageUseAutomaticallyAbsences", 1),
                ("AbsenceInNotFullWork", 1), ("AutomaticApproveSystemFaults", 1), ("HoursPackageAutomaticallyApproved", 1));
            s.Db.Exec("UPDATE Employees SET hoursPackage = 1");
            // A balance of 120 for the current month. The assertion below reads March 2024's row,
            // not this one.
            s.Db.Insert("HoursPackage", "idHoursPackage", "HP", "idEmployees", E, "month", DateTime.Now.Month, "year", DateTime.Now.Year, "balance", 120);
            FullDay(s, Mon, 19, 30);
            // Monday's exit at 19:30 banks 90 minutes. Tuesday's exit at 17:00 owes 60.
            FullDay(s, Mon.AddDays(1), 17);

            // A second run keeps the one compensated fault and pays it once.
            Recalc(s, Mon, Mon.AddDays(1));
            Recalc(s, Mon, Mon.AddDays(1));

            Assert.Equal(new object[] { 90L, -60L }, s.Db.Query("SELECT minutes FROM HoursPackageResume WHERE deletedAt IS NULL ORDER BY date").Rows.Cast<DataRow>().Select(r => (object)Convert.ToInt64(r[0])));
            Assert.Equal(new[] { "03-05 17:00:00-18:00:00 " + Compensated.Substring(0, 8) + " 1h0" }, Absences(s));
            // 90 minutes in and 60 minutes out leave 30 for March 2024.
            Assert.Equal(30, Convert.ToInt32(s.Db.Scalar("SELECT balance FROM HoursPackage WHERE year = 2024 AND month = 3")));
            // Monday's 01:30 went to the bank, so nothing is displayed as extra.
            Assert.Equal(new object[] { "01:30", "00:00" }, Values(Resume(s, Mon), "extraHours", "extraHoursToDisplay"));
        }

        [Fact]
        public void J14_AWeekScheduleSettlesItsWeekInTheBankOnSunday()
        {
            var s = WeekScenario(Mon, ("UseHourPackage", 1), ("HourPackageDayToUse", "23456"));
            s.Db.Exec("UPDATE Employees SET hoursPackage = 1");
            for (int i = 0; i < 5; i++)
                Punch(s, Mon.AddDays(i), (9, 0, In), (13, 12, Out));

            Recalc(s, Mon, Mon.AddDays(6));

            DataRow week = s.Db.Query("SELECT date, minutes FROM HoursPackageResume WHERE deletedAt IS NULL").Rows.Cast<DataRow>().Single();
            // The week is settled at 23:59:59 on Sunday, with the 60 minutes over the 20 h
            // minimum.
            Assert.Equal(new object[] { Mon.AddDays(7).AddSeconds(-1), 60 }, new[] { week[0], Convert.ToInt32(week[1]) });
            Assert.Equal(60, Convert.ToInt32(s.Db.Scalar("SELECT balance FROM HoursPackage WHERE year = 2024 AND month = 3")));

            // A week begun in December whose schedule starts on January 1: its two December weekdays come off the minimum (12 h 36 - 12 h).
            DateTime newYear = new DateTime(2025, 1, 1);
            var y = WeekScenario(newYear, ("UseHourPackage", 1), ("HourPackageDayToUse", "23456"));
            y.Db.Exec("UPDATE Employees SET hoursPackage = 1");
            for (int i = 0; i < 3; i++)
                Punch(y, newYear.AddDays(i), (9, 0, In), (13, 12, Out));
            Recalc(y, newYear.AddDays(-2), newYear.AddDays(4));
            // Three days of 4 h 12 make 12 h 36. December 30 and 31 take 2 × 4 h off the 20 h
            // minimum, leaving 12 h, so 36 minutes are banked.
            Assert.Equal(36, Convert.ToInt32(y.Db.Scalar("SELECT minutes FROM HoursPackageResume WHERE deletedAt IS NULL")));
        }

        [Fact]
        public void J14_TieredPercentagesAndTheMonthlyNegativeCap()
        {
            var s = Scenario(("UseHourPackage", 1), ("HourPackageDayToUse", "23456"), ("HourPackageDayToUseNegative", "23456"),
                ("HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork", 1), ("HourPackageMaxMonthMinutesNegative", 30), ("HourPackageSecondHourPercentage", 200));
            s.Db.Exec("UPDATE Employees SET hoursPackage = 1");
            FullDay(s, Mon, 17);
            FullDay(s, Mon.AddDays(1), 20, 30);

            Recalc(s, Mon, Mon.AddDays(1));

            // The hour short is capped at the month's 30 minutes (set as a positive number); of 2 h 30 extra the first hour counts whole, the rest twice.
            Assert.Equal(new object[] { -30L, 240L }, s.Db.Query("SELECT minutes FROM HoursPackageResume WHERE deletedAt IS NULL ORDER BY date").Rows.Cast<DataRow>().Select(r => (object)Convert.ToInt64(r[0])));
        }

        [Fact]
        public void J27_HolidaysVacationsAndAbsencesOnTheCalendar()
        {
            var s = Scenario(("VacationsBackColor", "Green"));
            // A fixed Christmas holiday entered with year 2020. It still matches in 2025.
            s.Db.Insert("Holidays", "idHolidays", "H1", "name", "Christmas", "day", 25, "month", 12, "year", 2020, "fixed", true, "halfDay", false, "holidayCity", National);
            s.Db.Insert("Holidays", "idHolidays", "H2", "name", "Half", "day", 5, "month", 3, "year", 2024, "fixed", false, "halfDay", true, "holidayCity", National);
            s.Db.Insert("Holidays", "idHolidays", "H3", "name", "City", "day", 13, "month", 6, "year", 2024, "fixed", false, "halfDay", false, "holidayCity", "LIS");
            s.AddEmployee("E2", 13, "Rui", LogicScenario.Profile);
            // E2 ignores holidays, and E3 works in LIS, the city of the June holiday.
            s.Db.Exec("UPDATE Employees SET ignoreHolidays = 1 WHERE idEmployees = 'E2'");
            s.AddEmployee("E3", 14, "Eva", LogicScenario.Profile);
            s.Db.Exec("UPDATE Employees SET workCity = 'LIS' WHERE idEmployees = 'E3'");
            s.Db.Insert("Vacations", "idVacations", "V1", "startDate", Mon, "endDate", Mon.AddHours(23), "numberDays", 1, "approved", true, "approvedBySuperior", true, "approvedByAdmin", true);
            s.Db.Insert("EmployeeVacations", "idEmployees", E, "idVacations", "V1");
            s.Db.Insert("Reasons", "idReasons", "R1", "name", "Doctor", "discountFromExpectedHours", true, "countToEffectiveHours", false);
            foreach (var (id, day, reason) in new[] { ("A1", 2, "R1"), ("A2", 3, SystemFault) })
            {
                s.Db.Insert("Absences", "idAbsences", id, "startDate", Mon.AddDays(day).AddHours(9), "endDate", Mon.AddDays(day).AddHours(11), "numberDays", 1, "reason", reason,
                    "hours", 2, "minutes", 0, "approved", true, "approvedBySuperior", true);
                s.Db.Insert("EmployeeAbsences", "idEmployee", E, "idAbsences", id);
            }
            Punch(s, Mon.AddDays(1), (9, 0, In), (13, 30, Out));
            Core core = Recalc(s, Mon, Mon.AddDays(1)).Core;

            // E gets the Christmas holiday as a full day. E2, which ignores holidays, gets
            // nothing.
            Assert.Equal((true, false), core.VerifyHolidaysWithHalfDay(new DateTime(2025, 12, 25), E));
            Assert.Equal((false, false), core.VerifyHolidaysWithHalfDay(new DateTime(2025, 12, 25), "E2"));
            Assert.Equal(new[] { false, true }, new[] { core.VerifyHolidays(new DateTime(2024, 6, 13), E), core.VerifyHolidays(new DateTime(2024, 6, 13), "E3") });
            // A holiday gives "8", Monday gives "2" and Sunday gives "1".
            Assert.Equal(new[] { "8", "2", "1" }, new[] { core.GetDayOfWeek(E, new DateTime(2025, 12, 25)), core.GetDayOfWeek(E, Mon), core.GetDayOfWeek(E, Mon.AddDays(6)) });
            Assert.True(core.IsEmployeeOnVacations(E, Mon, out int days) && days == 1 && !core.IsEmployeeOnVacations(E, Mon.AddDays(1), out _));
            DateTime wed = Mon.AddDays(2), thu = Mon.AddDays(3);
            // The Doctor absence on Wednesday counts. Thursday's system-fault absence does not.
            Assert.True(core.IsEmployeeOnAbsenceForDate(E, wed, out _, wed, wed.AddHours(23), false) && !core.IsEmployeeOnAbsenceForDate(E, thu, out _, thu, thu.AddHours(23), false));
            // The 2 h absence block covering 10:00 is returned.
            Assert.True(core.isEmployeeOnAbcence(E, wed.AddHours(10), out TimeSpan block, wed, wed.AddHours(23), false) && block == TimeSpan.FromHours(2));
            Assert.False(core.isEmployeeOnAbcence(E, thu.AddHours(10), out _, thu, thu.AddHours(23), false));
            Assert.True(core.HasEmployeeAbsences(E, wed, wed.AddHours(23), wed, false) && !core.HasEmployeeAbsences(E, Mon.AddDays(4), Mon.AddDays(4).AddHours(23), Mon.AddDays(4), false));
            Schedules[] schedules = new Schedules[4];
            // Monday is vacation, Wednesday an absence and Saturday has no schedule. Only Friday
            // qualifies.
            Assert.Equal(new[] { false, false, true, false }, new[] { Mon, wed, Mon.AddDays(4), Mon.AddDays(5) }.Select((d, i) => core.EmployeeHasScheduleAndIsNotHolidaysVacationOrAbsence(d, E, ref schedules[i])));

            // The work resumes: a vacation day expects nothing, a half holiday half the day.
            Assert.Equal(new object[] { "00:00", true, "Green", "Férias" }, Values(Resume(s, Mon), "expectedWorkHours", "onVacancies", "backColor", "absenceDescription"));
            // The half holiday expects 4 h. 4 h 30 worked give 4 h effective and 30 minutes extra.
            Assert.Equal(new object[] { "04:00", "04:00", "00:30", true }, Values(Resume(s, Mon.AddDays(1)), "expectedWorkHours", "efectiveWorkHours", "extraHours", "isHoliday"));
            s.Db.Exec("UPDATE WorkResume SET isHoliday = NULL");
            // With isHoliday cleared, the check works the holiday out again from the date and
            // writes it back, as the next check reads.
            Assert.True(core.GetHolidayFromWorkResume(s.Db.Query("SELECT idWorkResume, isHoliday FROM WorkResume WHERE date = @p0", Mon.AddDays(1)).Rows[0], Mon.AddDays(1), E));
            Assert.Equal(true, Resume(s, Mon.AddDays(1))["isHoliday"]);
        }

        [Fact]
        public void J30_GridCellColours()
        {
            var s = Scenario(("VacationsBackColor", "#00FF00"), ("VacationsTextColor", "Green"));
            Core core = s.Logic().Core;

            // The flag picks the background colour (true) or the text colour (false): the F codes
            // give the vacation colours set above, and an unknown code gives white or black.
            // Colours are compared as 8 hex ARGB digits.
            Assert.Equal(new[] { "ff00ff00", "ff008000", "ffffffff", "ff7c92ca", "ffffffff", "ffe74e34", "ffea843e", "ffead84f", "ff7c92ca", "ffb063a8", "ffffffff", "ff000000" },
                new[] { ("F. 3", true), ("f.3", false), ("J-1", true), ("j-1", false), ("i-2", true), ("I-2", false), ("h-1", true), ("f-1", false), ("a-2", true), ("E", false), ("x", true), ("x", false) }
                    .Select(c => core.GetColorForCell(c.Item1, c.Item2).ToArgb().ToString("x8")));
        }
    }
}
