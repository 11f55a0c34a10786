/*
 * Each test drives the movement logic through a Logic object built on a LogicScenario database. It
 * punches or adds movements, then reads the stored rows back and compares their time, type prefix
 * and work code. xUnit builds a new instance of the class for each test, so every test starts from
 * its own scenario with the March 2024 schedule already assigned. Settings passed to Logic(...)
 * are written to the scenario before Logic is created. Settings changed during a test go through
 * logic.Parameters on the live object instead. Punch and Add wrap Core.NewMoviment and
 * Core.AddMovement with the scenario's employee, device and schedule, while Movements and Row
 * query the Moviments table directly.
 */
using System;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;

namespace TimeTrack.Tests
{
    // Jobs J1 (punch from a terminal), J2 (store / re-type a movement), J3 (task movements), J4 (automatic attendance start and
    // task close) and J6 (re-classify a day) through Logic on the LogicScenario database (09:00-18:00, windows 00:30, break 13:00-14:00).
    // Movements are read back as "HH:mm:ss type" with the type's first 8 digits and the work code when there is one.
    public class MovementJobsTests
    {
        /// <summary>
        /// Movement type ids as stored in movimentType; Movements shows only their first 8
        /// characters, so InType reads back as "47dbbf47" and OutType as "15fdeb65".
        /// </summary>
        private const string InType = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", OutType = "15fdeb65-f005-4af2-bce3-b65007b2044a";
        private const string BreakOutType = "0570cc01-35b1-4060-a64b-dc047fcb5276";
        private static readonly DateTime Day = new DateTime(2024, 3, 5), Saturday = new DateTime(2024, 3, 9);   // a Tuesday; a day without a schedule
        /// <summary>
        /// Initialised per test instance, so rows written by one test are never seen by another.
        /// </summary>
        private readonly LogicScenario scenario = new LogicScenario();

        public MovementJobsTests()
        {
            // The assignment range covers Day, Saturday and the Friday used in the night-shift
            // test, so every date punched below lies inside it.
            scenario.AssignSchedule(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
        }

        /// <summary>
        /// Example: At(8, 55, 40) is 2024-03-05 08:55:40; the seconds argument lets tests place
        /// punches less than a minute apart.
        /// </summary>
        private static DateTime At(int hours, int minutes = 0, int seconds = 0)
        {
            return Day.Add(new TimeSpan(hours, minutes, seconds));
        }

        /// <summary>
        /// Settings come as name/value pairs read two at a time, e.g. ("TimeBetweenMovs", "60");
        /// they must be written before scenario.Logic() so the new Logic sees them.
        /// </summary>
        private Logic Logic(params string[] settings)
        {
            for (int i = 0; i < settings.Length; i += 2)
            {
                scenario.Setting(settings[i], settings[i + 1]);
            }
            return scenario.Logic();
        }

        // A punch of employee 12 on the terminal, checked against the other movements.
        private static bool Punch(Logic logic, DateTime date, string workCode = "0", int attState = 0, int number = LogicScenario.EmployeeNumber,
            string device = LogicScenario.Device)
        {
            // The bool result is what the tests assert on: true when the punch was stored or
            // applied, false when it was refused.
            return logic.Core.NewMoviment(device, 0, date, number, attState, true, workCode, false, -1);
        }

        /// <summary>
        /// Returns the id of the stored movement, or "-1" when the movement is refused, as the J2
        /// tests expect.
        /// </summary>
        private static string Add(Logic logic, DateTime date, string type, string workCode = "0", string idSchedule = LogicScenario.Schedule)
        {
            return logic.Core.AddMovement(date, LogicScenario.Employee, "Ana", idSchedule, type, LogicScenario.Device, "", "", workCode, -1, null);
        }

        private string[] Movements(DateTime day)
        {
            // Rows are taken from the half-open range [day, day + 1 day) in date order; a row at
            // 10:00 with work code 1234 becomes "10:00:00 84d060d0 1234", and work code "0" adds
            // nothing.
            return scenario.Db.Query("SELECT date, movimentType, workCode FROM Moviments WHERE date >= @p0 AND date < @p1 ORDER BY date", day, day.AddDays(1))
                .Rows.Cast<DataRow>().Select(r => ((DateTime)r[0]).ToString("HH:mm:ss") + " " + r[1].ToString().Substring(0, 8) + (r[2].ToString() == "0" ? "" : " " + r[2])).ToArray();
        }

        private DataRow Row(DateTime date)
        {
            // Matches the exact timestamp and takes the first row, so the asserted movement must
            // exist or the test fails here.
            return scenario.Db.Query("SELECT * FROM Moviments WHERE date = @p0", date).Rows[0];
        }

        [Fact]
        public void J1_PunchesFromATerminalAreClassifiedAndStored()
        {
            // With automatic analysis on, the type comes from the time of day: 08:55 is stored as
            // InType and 18:05 as OutType, each punch by the system user and each adding one
            // MovimentsLogs row, hence the count of 2.
            Logic logic = Logic("AutomaticAnalyseMovs", "1");
            Assert.True(Punch(logic, At(8, 55)));
            Assert.True(Punch(logic, At(18, 5)));

            Assert.Equal(new[] { "08:55:00 47dbbf47", "18:05:00 15fdeb65" }, Movements(Day));
            Assert.Equal(LogicScenario.SystemUser, Row(At(8, 55))["idUser"]);
            Assert.Equal(2, Convert.ToInt32(scenario.Db.Scalar("SELECT COUNT(*) FROM MovimentsLogs")));
        }

        [Fact]
        public void J1_DuplicateTooCloseFutureAndUnknownPunchesAreRefused()
        {
            // TimeBetweenMovs is 60, so any punch within 60 seconds of a stored one is refused;
            // tomorrow is taken from the real clock, so it is refused only while
            // IgnoreMovimentsDateGreaterThanToday is on.
            Logic logic = Logic("AutomaticAnalyseMovs", "1", "TimeBetweenMovs", "60", "IgnoreMovimentsDateGreaterThanToday", "1");
            DateTime tomorrow = DateTime.Today.AddDays(1).AddHours(10);
            Assert.True(Punch(logic, At(8, 55)));
            Assert.False(Punch(logic, At(8, 55)));
            // 40 seconds after and 30 seconds before the 08:55 punch are both inside the 60-second
            // gap, so the gap is checked in both directions.
            Assert.False(Punch(logic, At(8, 55, 40)));
            Assert.False(Punch(logic, At(8, 54, 30)));
            Assert.False(Punch(logic, tomorrow));
            // An unknown device and an unknown employee number are refused too, leaving only the
            // first 08:55 row.
            Assert.False(Punch(logic, At(12), device: "no-such-device"));
            Assert.False(Punch(logic, At(12), number: 99));
            Assert.Equal(new[] { "08:55:00 47dbbf47" }, Movements(Day));

            // Changing the parameter on the live object applies to the very next punch, without
            // rebuilding Logic.
            logic.Parameters.IgnoreMovimentsDateGreaterThanToday = false;
            Assert.True(Punch(logic, tomorrow));
        }

        [Fact]
        public void J1_AutomaticRulesFollowTheScheduleOfThePunch()
        {
            DateTime friday = new DateTime(2024, 3, 15);
            // The NIGHT schedule starts at 22:00 and ends at 06:00; with hourToChangeDay at 12:00,
            // it is assigned to that Friday only.
            scenario.AddSchedule("NIGHT", "Night", LogicScenario.Time(22), LogicScenario.Time(6), LogicScenario.Time(8));
            scenario.Db.Exec("UPDATE Schedules SET hourToChangeDay = @p0 WHERE idSchedules = 'NIGHT'", LogicScenario.Time(12));
            scenario.AssignSchedule(friday, friday, "NIGHT");
            // With fixed entry and exit hours, the 18:05 punch lies in the exit window and is
            // stored as 18:00.
            Logic logic = Logic("AutomaticAnalyseMovs", "1", "ScheduleEntryAndExitHourFixed", "1");
            // friday.AddHours(22.1) is 22:06 and friday.AddHours(30.2) is Saturday 06:12; the
            // latter is stored as 06:00 on the Saturday.
            foreach (DateTime date in new[] { At(8, 55), At(13, 2), At(13, 58), At(18, 5), Saturday.AddHours(9), Saturday.AddHours(12), friday.AddHours(22.1),
                friday.AddHours(30.2) })
            {
                Assert.True(Punch(logic, date));
            }

            // Live, a punch between the windows ends the day (J6 makes it a break later); an exit in its window is stored at the exit hour.
            Assert.Equal(new[] { "08:55:00 47dbbf47", "13:02:00 15fdeb65", "13:58:00 47dbbf47", "18:00:00 15fdeb65" }, Movements(Day));
            // A day without a schedule gives extra hours.
            Assert.Equal(new[] { "09:00:00 efbee471", "12:00:00 537680e4" }, Movements(Saturday));
            // A punch after midnight belongs to the night shift that began the day before.
            Assert.Equal(new[] { "22:06:00 47dbbf47" }, Movements(friday));
            Assert.Equal(new[] { "06:00:00 15fdeb65" }, Movements(friday.AddDays(1)));
        }

        [Fact]
        public void J1_ManualRulesFollowTheTerminalState()
        {
            // With automatic analysis off, the attState sent by the terminal and the punch time
            // together choose the type, as the expected prefixes below show.
            Logic logic = Logic("AutomaticAnalyseMovs", "0");
            foreach ((DateTime date, int attState) in new[] { (At(7, 50), 0), (At(13, 2), 1), (At(13, 58), 0), (At(18, 5), 1), (At(18, 15), 0), (Saturday.AddHours(9), 0),
                (Saturday.AddHours(12), 1), (Day.AddDays(2).AddHours(7.5), 0), (Day.AddDays(2).AddHours(8), 1), (Day.AddDays(2).AddHours(18.25), 1) })
            {
                Assert.True(Punch(logic, date, attState: attState));
            }
            // Without fixed hours an in after an out in the exit window starts extra hours, and an out there keeps its punched time.
            Assert.Equal(new[] { "07:50:00 efbee471", "13:02:00 0570cc01", "13:58:00 e1129b5a", "18:05:00 15fdeb65", "18:15:00 efbee471" }, Movements(Day));
            Assert.Equal(new[] { "09:00:00 efbee471", "12:00:00 537680e4" }, Movements(Saturday));
            Assert.Equal(new[] { "07:30:00 efbee471", "08:00:00 537680e4", "18:15:00 15fdeb65" }, Movements(Day.AddDays(2)));

            // With this flag on, a 07:30 punch on Wednesday is stored as InType, while the same
            // hour on Thursday (flag off) got a different type.
            logic.Parameters.TypologyExtraHoursOnlyOnDaysWithoutSchedule = true;
            Assert.True(Punch(logic, Day.AddDays(1).AddHours(7.5)));
            Assert.Equal(new[] { "07:30:00 47dbbf47" }, Movements(Day.AddDays(1)));
        }

        [Fact]
        public void J1_ATaskNumberPunchedAsAnEmployeeNumberTagsTheLastPunchOnATaskDevice()
        {
            // The device is flagged as an exclusive task device, and task T55 has code 55, so
            // employee number 55 on this device can match it.
            scenario.AddDevice("TASKDEV", 2, true, false);
            scenario.Db.Exec("UPDATE Devices SET exclusiveTaskDevice = 1 WHERE idDevices = 'TASKDEV'");
            scenario.Db.Insert("TaskManagement", "idTaskManagement", "T55", "code", "55", "name", "Packing");
            Logic logic = Logic("AutomaticAnalyseMovs", "1", "TasksAreExportedAsEmployees", "1", "ToleranceForAssigningTasksToEmployees", "60");

            // A plain punch on the task device is stored with the task start type and work code
            // 11.
            Assert.True(Punch(logic, At(10), device: "TASKDEV"));
            Assert.Equal(new[] { "10:00:00 84d060d0 11" }, Movements(Day));
            // Five seconds later, number 55 matches the task code and re-tags the 10:00 movement
            // with 55 instead of adding a row; number 56 matches no task and is refused.
            Assert.True(Punch(logic, At(10, 0, 5), number: 55, device: "TASKDEV"));
            Assert.False(Punch(logic, At(10, 0, 10), number: 56, device: "TASKDEV"));
            Assert.Equal(new[] { "10:00:00 84d060d0 55" }, Movements(Day));
        }

        [Fact]
        public void J2_AMovementIsStoredAndReTyped()
        {
            // The second Add at the same instant with another type is refused with "-1" and does
            // not overwrite the first.
            Logic logic = Logic("RequiredApprovalMovementsOutsideSchedule", "1");
            string id = Add(logic, At(13, 2), OutType);
            Assert.NotEqual("-1", id);
            Assert.Equal("-1", Add(logic, At(13, 2), InType));

            var schedule = new Schedules(logic, LogicScenario.Employee, Day, true, true);
            // UpdateMovement returns the id of the re-typed row, and "-1" for 13:03, where no
            // movement exists; the re-typed break row ends up approved.
            Assert.Equal(id, logic.Core.UpdateMovement(At(13, 2), LogicScenario.Employee, BreakOutType, schedule, null));
            Assert.Equal("-1", logic.Core.UpdateMovement(At(13, 3), LogicScenario.Employee, BreakOutType, schedule, null));
            Assert.Equal(new[] { "13:02:00 0570cc01" }, Movements(Day));
            Assert.True((bool)Row(At(13, 2))["approved"]);
        }

        [Fact]
        public void J2_MovementsOutsideTheScheduleAreLeftUnapprovedWhenApprovalIsRequired()
        {
            Logic logic = Logic("RequiredApprovalMovementsOutsideSchedule", "1");
            // Expected approval follows the windows: 07:00 false, 09:00 true, 11:00 false (break
            // outside its window), 13:05 true.
            Add(logic, At(7), InType);
            Add(logic, At(9), InType);
            Add(logic, At(11), BreakOutType);
            Add(logic, At(13, 5), BreakOutType);
            // A movement on Saturday, stored under another schedule id, stays approved.
            Add(logic, Saturday.AddHours(7), InType, idSchedule: "0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af");
            // With approval no longer required globally, 19:30 is approved.
            logic.Parameters.RequiredApprovalMovementsOutsideSchedule = false;
            Add(logic, At(19, 30), OutType);
            // The employee-level parameter switches the requirement back on for this employee, so
            // 20:00 is unapproved even though the global setting is off.
            scenario.Db.Exec("UPDATE Employees SET differentParameters = 1");
            scenario.Db.Insert("EmployeesParameters", "idEmployeesParameters", "EP1", "idEmployees", LogicScenario.Employee, "name",
                "requiredApprovalMovementsOutsideSchedule", "value", "1");
            Add(logic, At(20), OutType);

            // Outside 08:30-18:30, or a break movement outside its window 12:30-14:30: unapproved.
            Assert.Equal(new object[] { false, true, false, true, true, false },
                new[] { At(7), At(9), At(11), At(13, 5), At(19, 30), At(20) }.Select(date => Row(date)["approved"]));
            Assert.True((bool)Row(Saturday.AddHours(7))["approved"]);
        }

        [Fact]
        public void J2_OnATimeAndAccessDeviceOnlyTheFirstAndLastMovementsCountAsTime()
        {
            // Marking the punch device as an access device is what gives the two middle punches an
            // access type and isTimeMoviment false.
            scenario.Db.Exec("UPDATE Devices SET isAccessDevice = 1 WHERE idDevices = @p0", LogicScenario.Device);
            Logic logic = Logic("AutomaticAnalyseMovs", "1");
            foreach (DateTime date in new[] { At(8, 55), At(13, 2), At(13, 58), At(18, 5) })
            {
                Assert.True(Punch(logic, date));
            }
            Assert.Equal(new[] { "08:55:00 47dbbf47", "13:02:00 36fed3ea", "13:58:00 36fed3ea", "18:05:00 15fdeb65" }, Movements(Day));
            Assert.Equal(new object[] { true, false, false, true }, new[] { At(8, 55), At(13, 2), At(13, 58), At(18, 5) }.Select(date => Row(date)["isTimeMoviment"]));

            // With AccessTimeMovimentWithWorkCode a movement with a work code is access only; with TimeBetweenAccessMovs close movements are.
            logic.Parameters.AccessTimeMovimentWithWorkCode = true;
            Add(logic, At(20), InType, "50");
            logic.Parameters.AccessTimeMovimentWithWorkCode = false;
            // 300 seconds exceeds the 120 seconds between 21:00 and 21:02, so both are
            // access-only; 21:02 still keeps OutType as its type.
            logic.Parameters.TimeBetweenAccessMovs = 300;
            Add(logic, At(21), InType);
            Add(logic, At(21, 2), OutType);
            Assert.Equal(new[] { "20:00:00 36fed3ea 50", "21:00:00 36fed3ea", "21:02:00 15fdeb65" }, Movements(Day).Skip(4));
            Assert.Equal(new object[] { false, false, false }, new[] { At(20), At(21), At(21, 2) }.Select(date => Row(date)["isTimeMoviment"]));
        }

        [Fact]
        public void J2_AWorkCodeWithAReasonRecordsTheGapToTheScheduleAsAnAbsence()
        {
            // The reason's code 50 equals the work code punched below, which links the punches to
            // R1.
            scenario.Db.Insert("Reasons", "idReasons", "R1", "name", "Doctor", "code", "50", "abbreviation", "DR", "minDuration", 0, "maxDuration", 0,
                "minDurationMinutes", 0, "maxDurationMinutes", 0, "adjustFixedPeriod", false, "separateFixedPeriod", false, "discountFromVacations", false,
                "needContingent", false, "deleteVacationDay", false, "addAbsencesOnHolidaysIfHaveSchedule", false, "numberOfApprovalsRequired", 0);
            Logic logic = Logic("AutomaticAnalyseMovs", "1");
            // Against the 09:00-18:00 schedule, entering at 10:30 and leaving at 16:00 with code
            // 50 records the gaps 09:00-10:30 and 16:00-18:00 as R1 absences.
            Assert.True(Punch(logic, At(10, 30), "50"));
            Assert.True(Punch(logic, At(16), "50"));

            Assert.Equal(new[] { "10:30:00 47dbbf47 50", "16:00:00 15fdeb65 50" }, Movements(Day));
            Assert.Equal(new[] { "09:00-10:30 R1", "16:00-18:00 R1" }, scenario.Db.Query("SELECT startDate, endDate, reason FROM Absences ORDER BY startDate").Rows
                .Cast<DataRow>().Select(r => $"{(DateTime)r[0]:HH:mm}-{(DateTime)r[1]:HH:mm} {r[2]}"));
        }

        [Fact]
        public void J3_ATaskIsStartedStoppedAndSwitched()
        {
            // The same code punched twice starts and then stops a task; another code while a task
            // is open closes the open one one second earlier, as 777 at 13:59:59 before 888 at
            // 14:00.
            Logic logic = Logic("AutomaticAnalyseMovs", "1");
            foreach ((DateTime date, string code) in new[] { (At(10), "1234"), (At(12), "1234"), (At(13), "777"), (At(14), "888"), (Saturday.AddHours(10), "1234"),
                (Saturday.AddHours(12), "1234") })
            {
                Assert.True(Punch(logic, date, code));
            }
            Assert.Equal(new[] { "10:00:00 84d060d0 1234", "12:00:00 414bd01e 1234", "13:00:00 84d060d0 777", "13:59:59 414bd01e 777", "14:00:00 84d060d0 888" },
                Movements(Day));
            Assert.Equal(new[] { "10:00:00 84d060d0 1234", "12:00:00 414bd01e 1234" }, Movements(Saturday));
        }

        [Fact]
        public void J3_SimultaneousTasksRepeatedTaskPunchesAndWorkCodeClassification()
        {
            // With simultaneous tasks, 777 starts while 1234 stays open; the second 777 comes 60
            // seconds later, inside TimeIgnoreTaskMovs 120, and both 777 rows are then marked
            // ignored.
            Logic logic = Logic("AutomaticAnalyseMovs", "1", "AllowMultipleTasksSimultaneously", "1", "TimeIgnoreTaskMovs", "120");
            Assert.True(Punch(logic, At(10), "1234"));
            Assert.True(Punch(logic, At(11), "777"));
            Assert.True(Punch(logic, At(11, 1), "777"));
            Assert.Equal(new[] { "10:00:00 84d060d0 1234", "11:00:00 84d060d0 777", "11:01:00 414bd01e 777" }, Movements(Day));
            Assert.Equal(new[] { "11:00", "11:01" }, scenario.Db.Query("SELECT date FROM Moviments WHERE ignored = 1 ORDER BY date").Rows.Cast<DataRow>()
                .Select(r => ((DateTime)r[0]).ToString("HH:mm")));

            // Work codes 1, 3, 5, 7, 9 are entries, the others exits; the movement counts as manually classified.
            logic.Parameters.TimeMovementsClassifiedWithWorkCode = true;
            DateTime wednesday = Day.AddDays(1);
            // Odd work code 3 gives InType and even code 2 gives OutType.
            Assert.True(Punch(logic, wednesday.AddHours(7), "3"));
            Assert.True(Punch(logic, wednesday.AddHours(12), "2"));
            Assert.Equal(new[] { "07:00:00 47dbbf47 3", "12:00:00 15fdeb65 2" }, Movements(wednesday));
            Assert.True((bool)Row(wednesday.AddHours(7))["manualyClassified"]);
        }

        [Fact]
        public void J4_AttendanceStartsAndTheOpenTaskClosesAutomatically()
        {
            // A running task record from 09:00 without an end, which AutomaticCloseTask is
            // expected to close.
            scenario.Db.Insert("TaskManagementEmployeesOrMachinesMovements", "idTaskManagementEmployeesOrMachinesMovements", "RUN1", "idEmployees",
                LogicScenario.Employee, "startDate", At(9), "running", true);
            Logic logic = Logic("AutomaticAnalyseMovs", "1", "AutomaticStartAssiduity", "1", "AutomaticCloseTask", "1");
            // With no attendance open, the 09:00 task punch adds an entry one second earlier, at
            // 08:59:59, on the system device; the 17:00 exit closes task 1234 at 16:59:59 and ends
            // the running record then.
            Assert.True(Punch(logic, At(9), "1234"));
            Assert.True(Punch(logic, At(17)));
            // After the 17:00 exit, attendance is closed again, so this task punch also gets an
            // automatic entry at 18:59:59.
            Assert.True(Punch(logic, At(19), "777"));

            Assert.Equal(new[] { "08:59:59 47dbbf47", "09:00:00 84d060d0 1234", "16:59:59 414bd01e 1234", "17:00:00 15fdeb65", "18:59:59 47dbbf47",
                "19:00:00 84d060d0 777" }, Movements(Day));
            DataRow start = Row(At(8, 59, 59));
            Assert.Equal((LogicScenario.SystemDevice, "Inicio de assiduidade automático"), ((string)start["device"], (string)start["justification"]));
            Assert.Equal(LogicScenario.SystemDevice, Row(At(16, 59, 59))["device"]);
            DataRow run = scenario.Db.Query("SELECT running, endDate FROM TaskManagementEmployeesOrMachinesMovements").Rows[0];
            Assert.Equal((false, At(16, 59, 59)), ((bool)run[0], (DateTime)run[1]));

            // An unapproved movement triggers nothing.
            logic.Core.CheckMovementsParameters(LogicScenario.Employee, "888", At(21), LogicScenario.Device, "", "", new Schedules(logic, LogicScenario.Employee, Day, true), false);
            // Six rows are still there, so the call added no movement.
            Assert.Equal(6, Movements(Day).Length);
        }

        [Fact]
        public void J6_ADaysMovementsAreReClassified()
        {
            Logic logic = Logic("AutomaticAnalyseMovs", "1");
            foreach (DateTime date in new[] { At(8, 55), At(13, 2), At(13, 58), At(18, 5), At(20) })
            {
                Assert.True(Punch(logic, date));
            }
            // Only the 20:00 row is flagged as manually classified before the day is recalculated.
            scenario.Db.Exec("UPDATE Moviments SET manualyClassified = 1 WHERE date = @p0", At(20));
            Assert.Equal(new[] { "08:55:00 47dbbf47", "13:02:00 15fdeb65", "13:58:00 47dbbf47", "18:05:00 15fdeb65", "20:00:00 efbee471" }, Movements(Day));

            var schedule = new Schedules(logic, LogicScenario.Employee, Day, true, true);
            // The recalculation spans the schedule's start and end of day, re-typing the 13:02 and
            // 13:58 movements to break types while the others keep theirs.
            logic.Core.RecalcMovements(LogicScenario.Employee, Day, schedule.StartOfDay, schedule.EndOfDay, schedule);
            Assert.Equal(new[] { "08:55:00 47dbbf47", "13:02:00 0570cc01", "13:58:00 e1129b5a", "18:05:00 15fdeb65", "20:00:00 efbee471" }, Movements(Day));
        }
    }
}
