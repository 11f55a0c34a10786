/*
 * Builds a fresh test database holding one department, one employee, a weekday schedule with a
 * lunch break and a time device. It offers helpers that insert more employees, schedules and
 * devices, map a schedule onto the profile's month calendar and store parameters. Tests create it,
 * add what they need, then call Logic() to get a logic object on the same connection string,
 * signed in as SystemUser.
 */
using System;
using time.track.logic;

namespace TimeTrack.Tests
{
    // A fresh database with one employee on a 09:00-18:00 schedule (break 13:00-14:00, windows of 30 minutes),
    // a time terminal (the system device comes with the schema); settings are added with Setting(...) before Logic() is built.
    public sealed class LogicScenario
    {
        /// <summary>
        /// These ids share the prefix 8b1c6a10, which is what tests see when they print the first
        /// eight characters of an id.
        /// </summary>
        public const string Department = "8b1c6a10-0000-4000-8000-000000000001";
        public const string Profile = "8b1c6a10-0000-4000-8000-000000000002";
        public const string Employee = "8b1c6a10-0000-4000-8000-000000000003";
        public const string Schedule = "8b1c6a10-0000-4000-8000-000000000004";
        public const string Break = "8b1c6a10-0000-4000-8000-000000000005";
        public const string Device = "8b1c6a10-0000-4000-8000-000000000006";
        public const string SystemDevice = "1b427d1e-48e0-43b4-b960-30020af78eaa";
        public const string SystemUser = "4a4ba34f-3395-4544-843c-db227dd9c1fb";
        /// <summary>
        /// Used both as the employee number and as its deviceNumber, and matched by the RFID card
        /// numbered 12 in the task tests.
        /// </summary>
        public const int EmployeeNumber = 12;

        /// <summary>
        /// Each scenario owns a new TestDb, so tests never share rows.
        /// </summary>
        public TestDb Db { get; } = new TestDb();

        public LogicScenario()
        {
            // The department goes in first because AddEmployee names it through the Department
            // constant.
            Db.Insert("Department", "idDepartment", Department, "name", "Production");
            AddEmployee(Employee, EmployeeNumber, "Ana", Profile);
            // Entry 09:00 and exit 18:00 with minWorkHours of eight hours; with 30-minute windows
            // the entry window is 08:30-09:30.
            AddSchedule(Schedule, "Normal", Time(9), Time(18), Time(8));
            Db.Insert("Breaks", "idBreaks", Break, "idSchedules", Schedule, "duration", Time(1), "entryHour", Time(13), "exitHour", Time(14),
                "startEntryHour", Time(0, 30), "stopEntryHour", Time(0, 30), "startExitHour", Time(0, 30), "stopExitHour", Time(0, 30),
                "countToRemoveLunchHour", false, "proccessTimeAndMovs", false);
            AddDevice(Device, 1, true, false);
        }

        // A time of day (or a duration) as the schedules store it: on 2000-01-01.
        public static DateTime Time(int hours, int minutes = 0)
        {
            // Time(0, 30) gives 2000-01-01 00:30, used as a 30-minute width, and Time(13) gives
            // 2000-01-01 13:00.
            return new DateTime(2000, 1, 1).AddHours(hours).AddMinutes(minutes);
        }

        public void AddEmployee(string idEmployees, int number, string name, string idProfile)
        {
            Db.Insert("Employees", "idEmployees", idEmployees, "number", number, "name", name, "idDepartment", Department, "idProfile", idProfile,
                "enable", true, "typeOfApproval", 0, "removeLunchHour", 0, "removeLunchHourWithoutMoviments", 0, "ignoreHolidays", false,
                "ignoreExtraHours", false, "differentParameters", false, "hoursPackage", false, "differentPackageHoursConfigurations", false,
                "differentTypeExtraHours", false, "allowAllZones", true, "deviceNumber", number, "companyEmail", "", "personalEmail", "");
        }

        public void AddSchedule(string idSchedules, string name, DateTime entryHour, DateTime exitHour, DateTime minWorkHours)
        {
            // hourToChangeDay starts at Time(0); the J26 and J28 tests overwrite it with an
            // UPDATE.
            Db.Insert("Schedules", "idSchedules", idSchedules, "name", name, "code", name, "abbreviation", name, "color", "White", "textColor", "Black",
                "minWorkHours", minWorkHours, "entryHour", entryHour, "exitHour", exitHour, "startEntryHour", Time(0, 30), "stopEntryHour", Time(0, 30),
                "startExitHour", Time(0, 30), "stopExitHour", Time(0, 30), "isento", false, "weekSchedule", false, "ignoreBreakHours", false,
                "minWeekWorkHours", Time(0), "hourToChangeDay", Time(0), "startPreviousDay", false, "isentoBreakTime", Time(0), "fixed1", false,
                "fixedStart1", Time(0), "fixedStop1", Time(0), "fixed2", false, "fixedStart2", Time(0), "fixedStop2", Time(0),
                "notDiscountBreakIfWorkLessThan", Time(0), "availableToAllDepartments", true, "enabled", true, "weeklyComplementaryBreak", false,
                "weeklyRequiredBreak", false, "toleranceWeekIsento", Time(0), "monthIsento", false, "minMonthWorkHours", Time(0),
                "toleranceMonthIsento", Time(0), "countAsNightHours", false);
        }

        public void AddDevice(string idDevices, int number, bool isTimeDevice, bool isAccessDevice)
        {
            Db.Insert("Devices", "idDevices", idDevices, "name", "Terminal " + number, "number", number, "enable", true, "type", "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2",
                "isTimeDevice", isTimeDevice, "isAccessDevice", isAccessDevice, "allMovsTimeAndAccess", false, "exclusiveTaskDevice", false);
        }

        // Puts the schedule on the days of the profile's month schedule, from one date to another (weekends left without one).
        public void AssignSchedule(DateTime from, DateTime to, string idSchedule = Schedule, string idProfile = Profile, bool weekdaysOnly = true)
        {
            // Both ends are inclusive and only the date part counts, so 2024-03-01 to 2024-03-31
            // visits 31 days.
            for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1))
            {
                var months = Db.Query("SELECT idMonthSchedule FROM MonthSchedule WHERE idProfile = @p0 AND year = @p1 AND month = @p2", idProfile, day.Year, day.Month);
                // One MonthSchedule row per profile, year and month: an existing one is reused,
                // otherwise a new Guid is made and inserted below.
                string idMonthSchedule = months.Rows.Count > 0 ? months.Rows[0][0].ToString() : Guid.NewGuid().ToString();
                if (months.Rows.Count == 0)
                {
                    Db.Insert("MonthSchedule", "idMonthSchedule", idMonthSchedule, "idProfile", idProfile, "year", day.Year, "month", day.Month);
                }
                // Weekend days still get their month row but no day row, so in March 2024 the 9th
                // and 10th stay without a schedule.
                if (!weekdaysOnly || (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday))
                {
                    // Deleting the day first makes a second assignment replace the schedule
                    // instead of adding a second row for the same day.
                    Db.Exec("DELETE FROM MonthScheduleDays WHERE idMonthSchedule = @p0 AND day = @p1", idMonthSchedule, day.Day);
                    Db.Insert("MonthScheduleDays", "idMonthSchedule", idMonthSchedule, "day", day.Day, "idSchedule", idSchedule);
                }
            }
        }

        public void Setting(string name, object value)
        {
            // The value is stored as text in invariant culture, so 60 becomes "60" and a decimal
            // keeps a dot whatever the machine's culture.
            Db.Insert("Parameters", "idParameters", Guid.NewGuid().ToString(), "name", name, "value", Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        // The logic on this database, acting as the system user.
        public Logic Logic()
        {
            // Each call returns a new Logic on the same database, with the system user id set on
            // its parameters before it is handed out.
            var logic = new Logic(Db.ConnectionString);
            logic.Parameters.UserAutentication.IdUser = SystemUser;
            return logic;
        }
    }
}
