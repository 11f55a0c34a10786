/*
 * Runs jobs of the time-tracking logic on a LogicScenario whose employee has the Normal schedule
 * on every March 2024 weekday. The jobs process task terminal records, create automatic ins and
 * outs, replace rejected out-of-window punches, build a day's schedule and collect a working day's
 * movements. Each test seeds rows directly or through addMoviment, builds a Logic and calls one
 * Core job. It then compares the Moviments table, read back by Moves() as short strings ordered by
 * date, with the expected rows.
 */
using System;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;

namespace TimeTrack.Tests
{
    // J5 (task terminal records), J7 (automatic ins/outs), J8 (a rejected out-of-schedule movement), J26 (the schedule of a
    // day) and J28 (a working day's movements, expected hours), through the logic on the stand-in database.
    public class MovementJobs2Tests
    {
        /// <summary>
        /// Moves() prints only the first eight characters of a type id, so ScheduleIn appears as
        /// 47dbbf47 and TaskStart as 84d060d0 in the expected strings.
        /// </summary>
        private const string ScheduleIn = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
        private const string ScheduleOut = "15fdeb65-f005-4af2-bce3-b65007b2044a";
        private const string BreakOut = "0570cc01-35b1-4060-a64b-dc047fcb5276";
        private const string BreakIn = "e1129b5a-e175-4e50-8a4c-01a4f89d5a53";
        private const string TaskStart = "84d060d0-e5a8-45f9-b867-5f3553d9418c";
        private const string TaskStop = "414bd01e-d4f4-4873-a2f2-30b748b36440";
        /// <summary>
        /// 2024-03-05 is a Tuesday, one of the weekdays AssignSchedule covers.
        /// </summary>
        private static readonly DateTime Tuesday = new DateTime(2024, 3, 5);

        private readonly LogicScenario scenario = new LogicScenario();

        public MovementJobs2Tests()
        {
            // Maps Normal onto March weekdays only, leaving Saturday 03-09 and Sunday 03-10
            // without a schedule.
            scenario.AssignSchedule(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
        }

        private static string Move(Logic logic, DateTime date, string type, bool approved = true)
        {
            // Adds a movement for the scenario employee on the scenario device, as the system
            // user, and returns its id; the J8 tests show an unapproved 07:00 row still listed.
            return logic.DbMethods.addMoviment(date, LogicScenario.Employee, type, LogicScenario.Device, "", LogicScenario.SystemUser, "", "0", "", "", approved, true, false);
        }

        // The stored movements, one "dd HH:mm:ss type-prefix device-prefix workCode" per row, by date.
        private string[] Moves()
        {
            // The type and device ids are cut to eight characters, so the scenario device prints
            // as 8b1c6a10 and SystemDevice as 1b427d1e.
            return scenario.Db.Query("SELECT date, movimentType, device, workCode FROM Moviments ORDER BY date").AsEnumerable()
                .Select(r => $"{(DateTime)r["date"]:dd HH:mm:ss} {r["movimentType"].ToString().Substring(0, 8)} {r["device"].ToString().Substring(0, 8)} {r["workCode"]}").ToArray();
        }

        private void TaskRecord(string id, string card, string task, DateTime date, string ip)
        {
            // Records start with state 0; after processTaskMoviments the tests expect 1 for a
            // record turned into a movement and 2 for one with an unknown card.
            scenario.Db.Insert("TaskManagementMoviments", "idTaskManagementMoviments", id, "cardNumber", card, "taskNumber", task, "date", date, "ip", ip, "state", 0);
        }

        private int State(string id)
        {
            return (int)scenario.Db.Scalar("SELECT state FROM TaskManagementMoviments WHERE idTaskManagementMoviments = @p0", id);
        }

        private void AutomaticInsOuts(string id, DateTime begin, DateTime end, DateTime lastRun, string days, bool onlyIfMovements, bool bySchedule, string time = "", string type = "")
        {
            // Each call adds one rule for the scenario employee; the J7 tests show lastRun moved
            // to the end of the range after a run.
            scenario.Db.Insert("EmployeesAutomaticInsOuts", "idEmployeesAutomaticInsOuts", id, "idEmployee", LogicScenario.Employee, "beginDate", begin, "endDate", end, "lastRun", lastRun,
                "daysToRepeat", days, "onlyAddIfHaveMovements", onlyIfMovements, "accordingToSchedule", bySchedule, "time", time, "movimentType", type);
        }

        private void Breaks(string idBreaks, string idSchedules, DateTime duration, DateTime entryHour, DateTime exitHour)
        {
            DateTime window = LogicScenario.Time(0, 30);
            scenario.Db.Insert("Breaks", "idBreaks", idBreaks, "idSchedules", idSchedules, "duration", duration, "entryHour", entryHour, "exitHour", exitHour,
                "startEntryHour", window, "stopEntryHour", window, "startExitHour", window, "stopExitHour", window, "countToRemoveLunchHour", false, "proccessTimeAndMovs", false);
        }

        private void TaskTerminalSeed()
        {
            // The scenario device gets the IP the task records use and cost centre CC1; card R1,
            // numbered 12, belongs to the employee, and task T55 has code 55 and barcode 9001.
            scenario.Db.Exec("UPDATE Devices SET ipAddress = '10.0.0.5', idCostCenter = 'CC1' WHERE idDevices = @p0", LogicScenario.Device);
            scenario.Db.Insert("RfidCards", "idRfidCards", "R1", "number", 12, "active", true);
            scenario.Db.Insert("EmployeesRfidCards", "idEmployeesRfidCards", "ER1", "idEmployees", LogicScenario.Employee, "idRfidCards", "R1");
            scenario.Db.Insert("TaskManagement", "idTaskManagement", "T55", "code", "55", "name", "Assembly", "barcodeNumber", "9001");
        }

        [Fact]
        public void J5_APendingTaskTerminalRecordBecomesATaskStart()
        {
            TaskTerminalSeed();
            // The card text 0012 and task text T-55% still resolve: the expected row carries work
            // code 55, on the device whose IP matches.
            TaskRecord("M1", "0012", "T-55%", Tuesday.AddHours(10), "10.0.0.5");

            scenario.Logic().Core.processTaskMoviments();

            Assert.Equal(new[] { "05 10:00:00 84d060d0 8b1c6a10 55" }, Moves());
            Assert.Equal(1, State("M1"));
        }

        [Fact]
        public void J5_UnknownCardsBarcodesNewTasksUnknownTerminalsAndASwitchOfTask()
        {
            TaskTerminalSeed();
            TaskRecord("M1", "99", "55", Tuesday.AddHours(9), "10.0.0.5");
            TaskRecord("M2", "12", "9001", Tuesday.AddHours(10), "10.0.0.5");
            // M3 comes from an IP no device has, for a task code not yet stored.
            TaskRecord("M3", "12", "B-77", Tuesday.AddHours(12), "10.9.9.9");

            scenario.Logic().Core.processTaskMoviments();

            // 99 is no one's card; 9001 is task 55's barcode; 77 is a new task, on the default cost centre; the unknown terminal is the system device.
            Assert.Equal((2, 1, 1), (State("M1"), State("M2"), State("M3")));
            Assert.Equal("623e6c22-5f51-469d-851e-818b95d5bf32", scenario.Db.Scalar("SELECT idCostCenter FROM TaskManagement WHERE code = '77' AND name = '77'"));
            // Switching from task 55 to 77 first closes 55 with a TaskStop at 11:59:59, one second
            // before the new start; both are on the system device because the IP is unknown, and
            // M1 adds nothing.
            Assert.Equal(new[] { "05 10:00:00 84d060d0 8b1c6a10 55", "05 11:59:59 414bd01e 1b427d1e 55", "05 12:00:00 84d060d0 1b427d1e 77" }, Moves());
        }

        [Fact]
        public void J7_AutomaticInsOutsFollowTheSchedule()
        {
            // Range 03-01 to 03-05, last run at the end of 03-03, following the schedule without
            // requiring existing movements.
            AutomaticInsOuts("A1", new DateTime(2024, 3, 1), new DateTime(2024, 3, 5), new DateTime(2024, 3, 3, 23, 59, 59), "23456", false, true);

            Assert.True(scenario.Logic().Core.verifyAutomaticInsOuts(LogicScenario.Employee));

            // Only 03-04 and 03-05, the days after lastRun, get an entry at 09:00 and an exit at
            // 18:00 from the schedule, on the system device.
            Assert.Equal(new[] { "04 09:00:00 47dbbf47 1b427d1e 0", "04 18:00:00 15fdeb65 1b427d1e 0", "05 09:00:00 47dbbf47 1b427d1e 0", "05 18:00:00 15fdeb65 1b427d1e 0" }, Moves());
            Assert.Equal(new DateTime(2024, 3, 5, 23, 59, 59), scenario.Db.Scalar("SELECT lastRun FROM EmployeesAutomaticInsOuts"));
            // All four added rows carry the automatic justification and are approved and marked as
            // manually classified.
            Assert.Equal(4, scenario.Db.Scalar("SELECT COUNT(*) FROM Moviments WHERE justification = 'Marcação Automática' AND manualyClassified = 1 AND approved = 1"));
        }

        [Fact]
        public void J7_HolidaysVacationsWeekdaysAndMovementsAlreadyThereAreSkipped()
        {
            scenario.Db.Insert("Holidays", "idHolidays", "H1", "name", "Local", "day", 6, "month", 3, "year", 2024, "fixed", false, "halfDay", false,
                "holidayCity", "34e64f4f-07a3-4723-a660-27a1eef32f0d");
            scenario.Db.Insert("Vacations", "idVacations", "V1", "startDate", new DateTime(2024, 3, 7), "endDate", new DateTime(2024, 3, 7), "numberDays", 1);
            scenario.Db.Insert("EmployeeVacations", "idEmployees", LogicScenario.Employee, "idVacations", "V1");
            AutomaticInsOuts("A1", new DateTime(2024, 3, 1), new DateTime(2024, 3, 8), new DateTime(2024, 3, 4, 23, 59, 59), "3456", false, true);
            Logic logic = scenario.Logic();
            // An approved entry at 09:05 on 03-08 before the run, so that day lacks only its exit.
            Move(logic, new DateTime(2024, 3, 8, 9, 5, 0), ScheduleIn);

            logic.Core.verifyAutomaticInsOuts(LogicScenario.Employee);
            // Rewinding lastRun and running again shows that the added 03-05 pair is not
            // duplicated.
            scenario.Db.Exec("UPDATE EmployeesAutomaticInsOuts SET lastRun = @p0", new DateTime(2024, 3, 1));
            logic.Core.verifyAutomaticInsOuts(LogicScenario.Employee);

            // 03-05 added once, 03-06 a holiday, 03-07 on vacation, 03-08 had its entry (only the exit added), 03-04 (Monday) not a day to repeat.
            Assert.Equal(new[] { "05 09:00:00 47dbbf47 1b427d1e 0", "05 18:00:00 15fdeb65 1b427d1e 0", "08 09:05:00 47dbbf47 8b1c6a10 0", "08 18:00:00 15fdeb65 1b427d1e 0" }, Moves());
        }

        [Fact]
        public void J7_AFixedTimeOnlyOnDaysWithMovementsNotNearAnotherAndNotBeforeTheBeginning()
        {
            // With TimeBetweenMovs at 60, the BreakOut already at 12:30:40 on 03-13 is expected to
            // block a second one at 12:30.
            scenario.Setting("TimeBetweenMovs", "60");
            // From 03-11 to 03-14 on every listed day, only on days that already have movements,
            // at the fixed time 12:30:00 with type BreakOut instead of the schedule.
            AutomaticInsOuts("A1", new DateTime(2024, 3, 11), new DateTime(2024, 3, 14), new DateTime(2024, 3, 1), "1234567", true, false, "12:30:00", BreakOut);
            Logic logic = scenario.Logic();
            foreach (int day in new[] { 10, 12, 13 })
            {
                Move(logic, new DateTime(2024, 3, day, 9, 0, 0), ScheduleIn);
            }
            Move(logic, new DateTime(2024, 3, 13, 12, 30, 40), BreakOut);

            logic.Core.verifyAutomaticInsOuts(LogicScenario.Employee);

            // 03-10 is before beginDate and 03-11 and 03-14 have no movements; 03-13 already has a
            // break out 40 seconds after 12:30, so only 03-12 gets the added 12:30 BreakOut.
            Assert.Equal(new[] { "10 09:00:00 47dbbf47 8b1c6a10 0", "12 09:00:00 47dbbf47 8b1c6a10 0", "12 12:30:00 0570cc01 1b427d1e 0",
                "13 09:00:00 47dbbf47 8b1c6a10 0", "13 12:30:40 0570cc01 8b1c6a10 0" }, Moves());
            // lastRun still advances to the end of 03-14 even though that day got nothing.
            Assert.Equal(new DateTime(2024, 3, 14, 23, 59, 59), scenario.Db.Scalar("SELECT lastRun FROM EmployeesAutomaticInsOuts"));
        }

        [Fact]
        public void J8_ARejectedEntryBeforeTheWindowGivesAnEntryAtTheScheduledHour()
        {
            scenario.Setting("RejectedMovementsOutsideScheduleCreateMovementOnSchedule", "1");
            Logic logic = scenario.Logic();
            // An unapproved entry at 07:00, before the 08:30-09:30 entry window.
            string id = Move(logic, Tuesday.AddHours(7), ScheduleIn, false);

            logic.Core.CheckRejectedMovementsOutsideScheduleCreateMovementOnSchedule(LogicScenario.Employee, id,
                logic.DbMethods.GetLastEmployeeMovimentsFrominterval(LogicScenario.Employee, Tuesday, Tuesday.AddDays(1), false));

            // The rejected 07:00 row stays, and a 09:00 entry on the system device is added.
            Assert.Equal(new[] { "05 07:00:00 47dbbf47 8b1c6a10 0", "05 09:00:00 47dbbf47 1b427d1e 0" }, Moves());
            // The added entry is approved and carries the rejection justification.
            Assert.Equal(1, scenario.Db.Scalar("SELECT COUNT(*) FROM Moviments WHERE date = @p0 AND approved = 1 AND justification = @p1",
                Tuesday.AddHours(9), "Movimento criado com a rejeição de um movimento fora do horário"));
        }

        [Fact]
        public void J8_ExitsAndBreaksOutsideTheirWindowsAFilledWindowTheSettingAndTheEmployeeOverride()
        {
            Logic logic = scenario.Logic();
            // Four unapproved punches, each outside its window: entry 07:00, break out 11:00
            // (window 12:30-13:30), break in 16:00 (window 13:30-14:30) and exit 20:00 (window
            // 17:30-18:30).
            string entry = Move(logic, Tuesday.AddHours(7), ScheduleIn, false);
            string breakOut = Move(logic, Tuesday.AddHours(11), BreakOut, false);
            string breakIn = Move(logic, Tuesday.AddHours(16), BreakIn, false);
            string exit = Move(logic, Tuesday.AddHours(20), ScheduleOut, false);
            // An approved exit at 17:45, inside the exit window.
            Move(logic, Tuesday.AddHours(17).AddMinutes(45), ScheduleOut);
            // The movement list is read again on every call, so punches added by an earlier reject
            // are seen by the next one.
            Action<string> reject = id => logic.Core.CheckRejectedMovementsOutsideScheduleCreateMovementOnSchedule(LogicScenario.Employee, id,
                logic.DbMethods.GetLastEmployeeMovimentsFrominterval(LogicScenario.Employee, Tuesday, Tuesday.AddDays(1), false));

            reject(entry);
            // Without the setting nothing is added: the table still holds the five punches.
            Assert.Equal(5, Moves().Length);

            scenario.Db.Exec("UPDATE Employees SET differentParameters = 1");
            // The employee override is stored in EmployeesParameters with differentParameters set
            // to 1; its name starts lower case, unlike the global Setting name.
            scenario.Db.Insert("EmployeesParameters", "idEmployeesParameters", "EP1", "idEmployees", LogicScenario.Employee, "name", "rejectedMovementsOutsideScheduleCreateMovementOnSchedule", "value", "true");
            foreach (string id in new[] { breakOut, breakIn, exit })
            {
                reject(id);
            }

            // The break punches give the break at 13:00-14:00; the exit window (17:30-18:30) already has 17:45, so no exit is added.
            Assert.Equal(new[] { "05 07:00:00 47dbbf47 8b1c6a10 0", "05 11:00:00 0570cc01 8b1c6a10 0", "05 13:00:00 0570cc01 1b427d1e 0", "05 14:00:00 e1129b5a 1b427d1e 0",
                "05 16:00:00 e1129b5a 8b1c6a10 0", "05 17:45:00 15fdeb65 8b1c6a10 0", "05 20:00:00 15fdeb65 8b1c6a10 0" }, Moves());
        }

        private static string Describe(Schedules s)
        {
            // One line per schedule: the name, the has-schedule and changed flags, the day bounds,
            // then each window as start/hour/stop.
            return $"{s.Name} {s.EmployeeHasSchedule} {s.ChangedSchedule} {s.StartOfDay:dd HH:mm:ss}-{s.EndOfDay:dd HH:mm:ss} "
                + $"in {s.StartEntryHourDate:dd HH:mm}/{s.EntryHourDate:HH:mm}/{s.StopEntryHourDate:HH:mm} out {s.StartExitHourDate:dd HH:mm}/{s.ExitHourDate:HH:mm}/{s.StopExitHourDate:HH:mm}";
        }

        [Fact]
        public void J26_TheScheduleOfADayWithItsWindowsDayBoundsAndBreaks()
        {
            scenario.Db.Exec("UPDATE Schedules SET hourToChangeDay = @p0", LogicScenario.Time(4));

            var schedule = new Schedules(scenario.Logic(), LogicScenario.Employee, Tuesday, true, true);

            // The day runs from 04:00 to 03:59:59 the next day, and each window spans 30 minutes
            // either side of 09:00 and 18:00.
            Assert.Equal("Normal True False 05 04:00:00-06 03:59:59 in 05 08:30/09:00/09:30 out 05 17:30/18:00/18:30", Describe(schedule));
            // Eight hours, matching 09:00-18:00 less the one-hour break.
            Assert.Equal(TimeSpan.FromHours(8), schedule.TsExpectedWorkHours);
            Breaks lunch = Assert.Single(schedule.BreaksList);
            // The break's 13:00 and 14:00 are placed on Tuesday itself, not on 2000-01-01.
            Assert.Equal((Tuesday.AddHours(13), Tuesday.AddHours(14), TimeSpan.FromHours(1)), (lunch.EntryHour, lunch.ExitHour, lunch.TsDuration));
            Assert.Equal("09:00 - 18:00", schedule.GetStartStopSchedule());
        }

        [Fact]
        public void J26_AScheduleChangeWinsADayWithoutScheduleAndTheDayAPunchBelongsTo()
        {
            scenario.Db.Exec("UPDATE Schedules SET hourToChangeDay = @p0", LogicScenario.Time(4));
            scenario.AddSchedule("S2", "Late", LogicScenario.Time(14), LogicScenario.Time(22), LogicScenario.Time(7));
            // A change for 03-06 from Normal to S2 for the scenario employee.
            scenario.Db.Insert("SchedulesChanges", "idSchedulesChanges", "C1", "idEmployee", LogicScenario.Employee, "day", 6, "month", 3, "year", 2024,
                "idScheduleBefore", LogicScenario.Schedule, "idScheduleAfter", "S2");
            Logic logic = scenario.Logic();

            // The change of 03-06 wins over the normal schedule; its day starts after the end of 03-05's (04:00).
            Assert.Equal("Late True True 06 04:00:00-07 03:59:59 in 06 13:30/14:00/14:30 out 06 21:30/22:00/22:30", Describe(new Schedules(logic, LogicScenario.Employee, Tuesday.AddDays(1), true, true)));
            // The changed flag comes back true, and the returned table holds S2's row.
            Assert.True(logic.Core.HasEmployeeSchedule(LogicScenario.Employee, Tuesday.AddDays(1), out DataTable dt, out bool changed, out _) && changed);
            Assert.Equal("S2", dt.Rows[0]["idSchedules"]);

            // Saturday 03-09 has none: no windows, the text "without schedule", and counted as exempt by IsEmployeeScheduleIsento.
            var saturday = new Schedules(logic, LogicScenario.Employee, new DateTime(2024, 3, 9), true, true);
            Assert.Equal((false, "Sem horário", new DateTime(2024, 3, 9, 4, 0, 0), new DateTime(2024, 3, 10, 3, 59, 59)),
                (saturday.EmployeeHasSchedule, saturday.GetStartStopSchedule(), saturday.StartOfDay, saturday.EndOfDay));
            Assert.False(logic.Core.HasEmployeeSchedule(LogicScenario.Employee, new DateTime(2024, 3, 9), out dt, out _, out _));
            // The table from the failed Saturday lookup is passed on as it is.
            Assert.True(logic.Core.IsEmployeeScheduleIsento(dt));
            Assert.Equal(LogicScenario.Time(4), logic.Core.VerifyHourToChangeDayWithoutSchedule(LogicScenario.Employee, new DateTime(2024, 3, 10), LogicScenario.Time(0), out _));

            // A punch: at 03:00 it belongs to the day before (its day ends at 03:59:59); on Saturday there is no schedule.
            Assert.Equal("Normal True False 04 04:00:00-05 03:59:59 in 04 08:30/09:00/09:30 out 04 17:30/18:00/18:30",
                Describe(new Schedules(logic, LogicScenario.Employee, Tuesday.AddHours(3), true, false, false, true)));
            Assert.False(new Schedules(logic, LogicScenario.Employee, new DateTime(2024, 3, 9, 12, 0, 0), true, false, false, true).EmployeeHasSchedule);
            // An employee whose only schedule is a school schedule: a punch finds it, its day from midnight.
            scenario.AddEmployee("K", 20, "Rita", "P2");
            scenario.Db.Insert("SchoolSchedules", "idSchoolSchedules", "SS1", "startTime", "08:00:00", "endTime", "12:00:00");
            scenario.Db.Insert("SchoolSchedulesScales", "idSchoolSchedulesScales", "SC1", "name", "School", "tuesdaySchoolSchedules", "SS1");
            scenario.Db.Insert("EmployeesSchoolSchedulesScales", "idEmployeesSchoolSchedulesScales", "ESC1", "idEmployees", "K", "idSchoolSchedulesScales", "SC1",
                "startDate", Tuesday, "endDate", Tuesday);
            var school = new Schedules(logic, "K", Tuesday.AddHours(10), true, false, false, true);
            // A 10:00 punch finds the 08:00-12:00 school schedule, and its day runs from 00:00 to
            // 23:59:59.
            Assert.Equal((true, true, Tuesday, Tuesday.AddDays(1).AddSeconds(-1)), (school.EmployeeHasSchedule, school.SchoolSchedule, school.StartOfDay, school.EndOfDay));

            logic.Core.VerifyDayBeforeSchedule(LogicScenario.Employee, Tuesday.AddDays(1), out bool dayBeforePasses, out DateTime dayBeforeEnd);
            logic.Core.VerifyDayAfterSchedule(LogicScenario.Employee, Tuesday.AddDays(1), out bool dayAfterPasses, out DateTime dayAfterStart);
            // From Wednesday 03-06, dayBeforePasses is true with an end of 03-06 04:00, while
            // dayAfterPasses is false.
            Assert.Equal((true, Tuesday.AddDays(1).AddHours(4), false), (dayBeforePasses, dayBeforeEnd, dayAfterPasses));
        }

        [Fact]
        public void J28_TheMovementsOfAWorkingDayAndItsExpectedHours()
        {
            // Days change at 06:00 and start on the previous day, so a date D covers D-1 06:00 up
            // to D 05:59:59.
            scenario.Db.Exec("UPDATE Schedules SET hourToChangeDay = @p0, startPreviousDay = 1", LogicScenario.Time(6));
            Breaks("B2", LogicScenario.Schedule, LogicScenario.Time(0, 15), LogicScenario.Time(10), LogicScenario.Time(10, 15));
            Logic logic = scenario.Logic();
            // Entries at 08 05:00, 08 07:00, 09 06:00, 10 02:00, 10 12:00 and 11 06:00.
            foreach (int hours in new[] { 5, 7, 30, 50, 60, 78 })
            {
                Move(logic, new DateTime(2024, 3, 8).AddHours(hours), ScheduleIn);
            }
            // A fresh null dtSchedule is passed by ref on each call, so nothing from one day's
            // call reaches the next.
            Func<int, string> day = d =>
            {
                DataTable dtSchedule = null;
                return string.Join(", ", logic.Core.GetMovimentsFromDate(new DateTime(2024, 3, d), LogicScenario.Employee, true, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, false, ref dtSchedule)
                    .AsEnumerable().Select(r => ((DateTime)r["date"]).ToString("dd HH:mm")));
            };

            // Friday 03-08 runs from 03-07 06:00 to 03-08 05:59:59; Saturday takes Friday's hours, Sunday those of two days back.
            Assert.Equal("08 05:00", day(8));
            Assert.Equal("08 07:00", day(9));
            Assert.Equal("09 06:00, 10 02:00", day(10));
            // 03-11 covers 10 06:00 to 11 05:59:59, so 11 06:00 belongs to 03-12 and is never
            // listed.
            Assert.Equal("10 12:00", day(11));
            DataTable none = null;
            Assert.Equal(1, logic.Core.GetMovimentsFromDate(new DateTime(2024, 3, 9), LogicScenario.Employee, false, LogicScenario.Time(0), DateTime.MinValue, DateTime.MinValue, false, ref none).Rows.Count);

            // 7:45 is 09:00-18:00 less the one-hour and 15-minute breaks.
            Assert.Equal(new TimeSpan(7, 45, 0), logic.Core.GetExpectedWorkHours(LogicScenario.Employee, new DateTime(2024, 3, 8)));
            // Saturday has no schedule and so no expected hours.
            Assert.Equal(TimeSpan.Zero, logic.Core.GetExpectedWorkHours(LogicScenario.Employee, new DateTime(2024, 3, 9)));
            Assert.Equal(new TimeSpan(6, 45, 0), logic.Core.CalculateScheduleWorkDuration(LogicScenario.Time(6), LogicScenario.Time(22), LogicScenario.Schedule));
        }
    }
}
