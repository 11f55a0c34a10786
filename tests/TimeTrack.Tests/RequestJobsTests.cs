/*
 * Checks absence requests end to end on a May 2024 weekday schedule: how ProcessAbsencesToDB
 * clamps, splits, refuses and stores them, how CheckReasonsContingent checks reasons against
 * vacation balances and quotas, how contingent values and vacation summaries are calculated, and
 * how approvals and the tracking log build up. Helpers seed Reasons, Contingent, WorkResume,
 * VacationsResume and superior rows with overridable defaults. Thin wrappers fix the employee and
 * most arguments of the Core calls. Refusal messages are compared with the localized resource text
 * for employee number "12", which is the number Check passes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using time.track.logic;
using Xunit;

namespace TimeTrack.Tests
{
    // Jobs J15-J20 through Logic on a fresh database: absence requests, their validation, quotas, vacation balances,
    // approvals and the tracking log. The scenario's schedule is on the weekdays of May 2024.
    public class RequestJobsTests
    {
        /// <summary>
        /// Short alias for the scenario employee that every request and check targets.
        /// </summary>
        private const string E = LogicScenario.Employee;
        private const string S1 = "8b1c6a10-0000-4000-8000-000000000101", S2 = "8b1c6a10-0000-4000-8000-000000000102", S3 = "8b1c6a10-0000-4000-8000-000000000103";
        /// <summary>
        /// Monday 6 May 2024, a scheduled weekday. The tests count the following days from it:
        /// Tuesday the 7th, Wednesday the 8th and so on.
        /// </summary>
        private static readonly DateTime Mon = new DateTime(2024, 5, 6);
        private readonly LogicScenario scenario = new LogicScenario();
        private TestDb Db => scenario.Db;

        /// <summary>
        /// Runs before each test, since xUnit makes a new instance per test, so every test has the
        /// May schedule.
        /// </summary>
        public RequestJobsTests()
        {
            scenario.AssignSchedule(new DateTime(2024, 5, 1), new DateTime(2024, 5, 31));
        }

        // A reason with no limits, flags off; changes are column/value pairs.
        private void Reason(string id, params object[] changes)
        {
            // Default columns: no duration limits, no vacation discount, no contingent needed, all
            // superior levels and colours Red/White. J15 later reads these colours back from
            // WorkResume.
            var columns = new List<object> { "idReasons", id, "name", "Reason " + id, "code", id, "abbreviation", id, "backColor", "Red", "textColor", "White",
                "adjustFixedPeriod", false, "separateFixedPeriod", false, "discountFromVacations", false, "discountFromVacationsNextYear", false, "minDuration", 0,
                "maxDuration", 0, "minDurationMinutes", 0, "maxDurationMinutes", 0, "deleteVacationDay", false, "addAbsencesOnHolidaysIfHaveSchedule", false,
                "needContingent", false, "allSuperiorLevels", true, "numberOfApprovalsRequired", 0 };
            // Each change is a column name followed by its value, and it replaces the value just
            // after that name. Only columns in this list can be changed. Others, such as
            // customApprovalLevels, are set later with UPDATE.
            for (int i = 0; i < changes.Length; i += 2)
            {
                columns[columns.IndexOf(changes[i]) + 1] = changes[i + 1];
            }
            Db.Insert("Reasons", columns.ToArray());
        }

        // A contingent of 2024 for the employee, drawn on by the reason given.
        private void Contingent(string id, int calcValues, double fixedValue, int period, int daysOrHours, string reason = null)
        {
            Db.Insert("Contingent", "idContingent", id, "calcValues", calcValues, "fixedValue", fixedValue, "period", period, "daysOrHours", daysOrHours);
            Db.Insert("EmployeesContingent", "idEmployeesContingent", "EC" + id, "idEmployees", E, "idContingent", id, "startDate", new DateTime(2024, 1, 1), "endDate", new DateTime(2024, 12, 31));
            if (reason != null)
            {
                Db.Insert("ReasonsContingent", "idReasonsContingent", "RC" + id, "idReasons", reason, "idContingent", id);
            }
        }

        /// <summary>
        /// The live value row of a contingent. Rows[0] throws if no row exists yet.
        /// </summary>
        private DataRow Value(string idContingent) => Db.Query("SELECT * FROM EmployeesContingentValues WHERE deletedAt IS NULL AND idContingent = @p0", idContingent).Rows[0];

        /// <summary>
        /// A day summary spanning 00:00 to 23:59:59, e.g. 6 May gives an end of 6 May 23:59:59.
        /// Extra column/value pairs are appended to the defaults.
        /// </summary>
        private void WorkResume(DateTime day, params object[] more)
        {
            Db.Insert("WorkResume", new object[] { "idWorkResume", "W" + day.ToString("yyyyMMdd"), "idEmployee", E, "date", day, "startOfDay", day, "endOfDay", day.AddDays(1).AddSeconds(-1),
                "breakHours", LogicScenario.Time(1), "isento", false, "backColor", "White", "textColor", "Black" }.Concat(more).ToArray());
        }

        /// <summary>
        /// One vacation summary for the year. total minus used is the balance the vacation checks
        /// draw on, and older starts at 0.
        /// </summary>
        private void VacationsResume(int year, double total, double used)
        {
            Db.Insert("VacationsResume", "idVacationsResume", "VR" + year, "idEmployee", E, "year", year, "total", total, "used", used, "older", 0.0, "olderApproved", true,
                "manualyClassified", false, "code", "", "notes", "");
        }

        private DataRow Resume(int year) => Db.Query("SELECT * FROM VacationsResume WHERE year = @p0", year).Rows[0];

        /// <summary>
        /// Three superiors at levels 1, 2 and 3, with employee numbers 21 to 23. No typeOfLevel is
        /// set.
        /// </summary>
        private void Superiors()
        {
            foreach ((string id, int level) in new[] { (S1, 1), (S2, 2), (S3, 3) })
            {
                scenario.AddEmployee(id, 20 + level, "Superior " + level, LogicScenario.Profile);
                Db.Insert("EmployeeSuperior", "idEmployees", E, "idEmployeesSuperior", id, "level", level);
            }
        }

        /// <summary>
        /// Returns one status code per day or record processed: 0 when stored, and negatives for
        /// refusals (-2 for a duration limit, -6 for a locked day in J15). ids receives the new
        /// absence ids, each followed by ';'.
        /// </summary>
        private static object[] Request(Logic logic, string reason, DateTime start, DateTime end, out string ids, bool diasSeguidos = false, bool insert = true, string idAbsence = "-1",
            string actor = "")
        {
            return logic.Core.ProcessAbsencesToDB(E, start, end, reason, "", true, insert, idAbsence, diasSeguidos, "", true, false, out ids, actor).ToArray();
        }

        /// <summary>
        /// Live absences in start order, so index 1 is the second stored day.
        /// </summary>
        private DataRow[] Absences() => Db.Query("SELECT * FROM Absences WHERE deletedAt IS NULL ORDER BY startDate").Rows.Cast<DataRow>().ToArray();

        private static object[] Columns(DataRow row, params string[] names) => names.Select(n => row[n]).ToArray();

        /// <summary>
        /// Returns "" when the reason may be used, and otherwise a refusal message. With insert
        /// true, an accepted check also charges the quota.
        /// </summary>
        private static string Check(Logic logic, string reason, DateTime start, DateTime end, bool insert = true, bool reasonChanged = false)
        {
            return logic.Core.CheckReasonsContingent(E, "12", reason, start, end, false, insert, reasonChanged);
        }

        /// <summary>
        /// The expected refusal is the resource text followed by " 12!", which matches the employee
        /// number that Check passes.
        /// </summary>
        private static string Refusal(string name)
        {
            return new ResourceManager("time.track.logic.Resources.Localization.Resx", typeof(Logic).Assembly).GetString(name) + " 12!";
        }

        [Fact]
        public void J15_ARequestIsClampedToTheScheduleWindowAndStoredWithItsApprovalTrackingAndAudit()
        {
            Reason("R");
            Logic logic = scenario.Logic();

            // A 07:00-20:00 request is clamped to the 09:00-18:00 schedule and gives a single
            // success code.
            Assert.Equal(new object[] { 0 }, Request(logic, "R", Mon.AddHours(7), Mon.AddHours(20), out string ids));

            DataRow absence = Assert.Single(Absences());
            string id = absence["idAbsences"].ToString();
            Assert.Equal(id + ";", ids);
            // The clamped request is stored as a partial day: 0 days and 8 hours. It is approved
            // at once because no approval setting is on.
            Assert.Equal(new object[] { Mon.AddHours(9), Mon.AddHours(18), 0.0, 8, 0, "R", true }, Columns(absence, "startDate", "endDate", "numberDays", "hours", "minutes", "reason", "approved"));
            Assert.StartsWith("Criada em ", absence["comments"].ToString());
            Assert.Equal(E, Db.Scalar("SELECT idEmployee FROM EmployeeAbsences WHERE idAbsences = @p0", id));
            Assert.Equal(true, Db.Scalar("SELECT approved FROM Approvals WHERE typeOfApproval = 'absences' AND idGeneral = @p0", id));
            // The tracking log stores the outcome as the string "true", not a boolean.
            Assert.Equal("true", Db.Scalar("SELECT approvedRejected FROM TrackingRequests WHERE idGeneral = @p0", id));
            Assert.Contains("(R) 2024-05-06 09:00:00", Db.Scalar("SELECT descriptionEN FROM SystemAudit").ToString());
        }

        [Fact]
        public void J15_DurationLimitLockedDaysHolidaysDaysWithoutScheduleAndEdits()
        {
            Reason("R");
            // A reason that needs at least one day, used to show that shorter requests are refused
            // outright.
            Reason("MIN", "minDuration", 1);
            // Wednesday 8 May is a holiday, so a request across it skips that day without a status
            // code.
            Db.Insert("Holidays", "idHolidays", "H", "name", "Holiday", "day", 8, "month", 5, "year", 2024, "fixed", false, "halfDay", false,
                "holidayCity", "34e64f4f-07a3-4723-a660-27a1eef32f0d");
            // Tuesday is closed to everyone, while Thursday below is closed only to employees
            // acting for themselves.
            WorkResume(Mon.AddDays(1), "closed", true);
            WorkResume(Mon.AddDays(3), "closed", false, "closedToEmployees", true);
            Logic logic = scenario.Logic();

            // A 2-hour request for a reason of at least one day is refused whole.
            Assert.Equal(new object[] { -2 }, Request(logic, "MIN", Mon.AddHours(14), Mon.AddHours(16), out _));
            Assert.Empty(Absences());

            // Monday to Thursday: Tuesday is locked, Wednesday is a holiday and is skipped.
            Assert.Equal(new object[] { 0, -6, 0 }, Request(logic, "R", Mon.AddHours(9), Mon.AddDays(3).AddHours(18), out string ids));
            DataRow[] stored = Absences();
            // Monday and Thursday are stored, each starting at 09:00 after clamping.
            Assert.Equal(new object[] { Mon.AddHours(9), Mon.AddDays(3).AddHours(9) }, stored.Select(a => a["startDate"]).ToArray());
            Assert.Equal(string.Concat(stored.Select(a => a["idAbsences"] + ";")), ids);

            // Thursday is locked to the employees only: their own request is refused.
            Assert.Equal(new object[] { -6 }, Request(logic, "R", Mon.AddDays(3).AddHours(14), Mon.AddDays(3).AddHours(16), out _, actor: E));

            // An edit moves Thursday's absence; the day's resume then shows it.
            string thursday = stored[1]["idAbsences"].ToString();
            // insert false together with the absence id edits that record in place instead of
            // adding one.
            Assert.Equal(new object[] { 0 }, Request(logic, "R", Mon.AddDays(3).AddHours(10), Mon.AddDays(3).AddHours(12), out _, insert: false, idAbsence: thursday));
            DataRow edited = Absences()[1];
            Assert.Equal(new object[] { thursday, Mon.AddDays(3).AddHours(10), Mon.AddDays(3).AddHours(12), 2 }, Columns(edited, "idAbsences", "startDate", "endDate", "hours"));
            Assert.StartsWith("Editada em ", edited["comments"].ToString());
            // Only the text up to the first ')' is compared, because what follows holds the dates.
            DataRow audit = Db.Query("SELECT * FROM SystemAudit WHERE idSystemAuditType = '4a6e396f-1d89-4f5d-b315-097aa408b857'").Rows[0];
            Assert.Equal(new[] { "Alterou a ausência (R)", "Changed the absence (R)", "A modifié l'absence (R)", "Cambió la ausencia (R)" },
                Columns(audit, "descriptionPT", "descriptionEN", "descriptionFR", "descriptionES").Select(d => d.ToString().Substring(0, d.ToString().IndexOf(')') + 1)));
            // Refreshes Thursday's summary row from its absences.
            logic.Core.UpdateAbsencesInfo(E, Mon.AddDays(3));
            DataRow day = Db.Query("SELECT * FROM WorkResume WHERE date = @p0", Mon.AddDays(3)).Rows[0];
            // The summary shows the reason's name with times, its code, its name with the duration
            // 02:00, and its colours.
            Assert.Equal(new object[] { "Reason R 10:00-12:00", "R", "Reason R 02:00", "Red", "White" },
                Columns(day, "absenceDescription", "absenceDescriptionCode", "absenceDescriptionOnlyName", "backColor", "textColor"));

            // Consecutive days: a weekend with no schedule gives one whole-day record per day, at noon.
            Assert.Equal(new object[] { 0, 0 }, Request(logic, "R", Mon.AddDays(5).AddHours(9), Mon.AddDays(6).AddHours(18), out _, diasSeguidos: true));
            // Filtering on whole days leaves out the earlier partial-day records of Monday and
            // Thursday.
            Assert.Equal(new object[] { Mon.AddDays(5).AddHours(12), Mon.AddDays(6).AddHours(12) },
                Absences().Where(a => Convert.ToDouble(a["numberDays"]) == 1).Select(a => a["startDate"]).ToArray());
        }

        [Fact]
        public void J16_ARequestIsRefusedWithoutVacationBalanceAndChargedToAQuotaWithRoom()
        {
            Reason("V", "discountFromVacations", true);
            Reason("Q", "needContingent", true);
            // A total of 22 with 22 used leaves no vacation balance.
            VacationsResume(2024, 22, 22);
            // A monthly fixed quota of 10 days, tied to reason Q.
            Contingent("C", 1, 10, 1, 1, "Q");
            Logic logic = scenario.Logic();

            Assert.Equal(Refusal("CannotSelectMoreDaysThanTheDaysYouHaveAvailable"), Check(logic, "V", Mon.AddHours(9), Mon.AddDays(1).AddHours(18)));

            // Creates the quota's value row for May, so usedDays can be set before the check.
            logic.Core.CalcEmployeeContingent(E, null, Mon);
            Db.Exec("UPDATE EmployeesContingentValues SET usedDays = 8");
            // 8 used + 2 requested days = 10, which exactly fills the quota. The check passes and
            // charges the two days.
            Assert.Equal("", Check(logic, "Q", Mon.AddHours(9), Mon.AddDays(1).AddHours(18)));
            Assert.Equal(10.0, Value("C")["usedDays"]);

            // A reason the system adds (its limits left unset) passes; a vacation balance that cannot be read does not.
            Assert.Equal("", Check(logic, "64696ecc-4ffd-4e76-b646-67b947444cbb", Mon.AddHours(9), Mon.AddHours(18)));
            // With the table gone, the balance cannot be read, and the check returns a refusal
            // instead of passing.
            Db.Exec("DROP TABLE VacationsResume");
            Assert.NotEqual("", Check(logic, "V", Mon.AddHours(9), Mon.AddDays(1).AddHours(18)));
        }

        [Fact]
        public void J16_DayLimitsCountScheduledDaysAndQuotasAreCheckedInDaysOrHours()
        {
            Reason("V", "discountFromVacations", true);
            Reason("MIN", "minDuration", 3);
            Reason("MAX", "maxDuration", 2);
            Reason("Q", "needContingent", true);
            Reason("H", "needContingent", true);
            Reason("N", "needContingent", true);
            // 22 - 20 leaves a vacation balance of 2 days.
            VacationsResume(2024, 22, 20);
            // No CalcEmployeeContingent call is made here. The value rows read below come from the
            // checks themselves.
            Contingent("C", 1, 2, 1, 1, "Q");
            Contingent("CH", 1, 3, 7, 2, "H");
            Logic logic = scenario.Logic();
            DateTime fri = Mon.AddDays(4);

            // A vacation balance of 2 covers two days; an edit of three days is not checked against it.
            Assert.Equal("", Check(logic, "V", Mon.AddHours(9), Mon.AddDays(1).AddHours(18)));
            Assert.Equal("", Check(logic, "V", Mon.AddHours(9), Mon.AddDays(2).AddHours(18), insert: false));

            // Friday to Monday counts two scheduled days: the weekend is left out.
            Assert.Equal(Refusal("NotHaveTheMinimumNumberOfDaysSelectedToUseThisAbsence"), Check(logic, "MIN", fri.AddHours(9), fri.AddDays(3).AddHours(18)));
            Assert.Equal("", Check(logic, "MAX", fri.AddHours(9), fri.AddDays(3).AddHours(18)));
            // Monday to Wednesday counts 3 days, one more than the maximum of 2.
            Assert.Equal(Refusal("HaveSelectedMoreDaysThanAllowedToBeAbleToUseThisAbsenceReason"), Check(logic, "MAX", Mon.AddHours(9), Mon.AddDays(2).AddHours(18)));

            // N needs a contingent, but none is linked to it, so it is refused before any balance
            // check.
            Assert.Equal(Refusal("DoesNotHaveNecessaryQuotaToUseAbsence"), Check(logic, "N", Mon.AddHours(9), Mon.AddHours(18)));
            // Two scheduled days use up the 2-day quota.
            Assert.Equal("", Check(logic, "Q", fri.AddHours(9), fri.AddDays(3).AddHours(18)));
            Assert.Equal(Refusal("TheEmployeeHasNoBalanceToUseThisAbsence"), Check(logic, "Q", Mon.AddHours(9), Mon.AddHours(18)));
            // An edit is not checked, and it charges nothing: usedDays stays 2.
            Assert.Equal("", Check(logic, "Q", Mon.AddHours(9), Mon.AddHours(18), insert: false));
            Assert.Equal(2.0, Value("C")["usedDays"]);

            // An hours quota of 3: two hours pass, two more do not.
            Assert.Equal("", Check(logic, "H", Mon.AddHours(14), Mon.AddHours(16)));
            Assert.Equal(2.0, Value("CH")["usedHours"]);
            // 2 + 2 = 4 hours is more than the 3 available, so the request is refused.
            Assert.Equal(Refusal("TheEmployeeHasNoBalanceToUseThisAbsence"), Check(logic, "H", Mon.AddDays(1).AddHours(14), Mon.AddDays(1).AddHours(16)));
        }

        [Fact]
        public void J17_AMonthlyFixedQuotaGetsItsValueRowAndCountsTheAbsencesOfItsReason()
        {
            Reason("Q", "needContingent", true);
            Contingent("C", 1, 10, 1, 1, "Q");
            Logic logic = scenario.Logic();

            // A monthly quota gets a row for the calendar month of the given date, ending at
            // 23:59:59 on its last day.
            logic.Core.CalcEmployeeContingent(E, null, new DateTime(2024, 5, 15));
            Assert.Equal(new object[] { new DateTime(2024, 5, 1), new DateTime(2024, 5, 31, 23, 59, 59), 10, 10.0, 0.0 },
                Columns(Value("C"), "startDate", "endDate", "balanceDays", "balanceHours", "usedDays"));

            Request(logic, "Q", Mon.AddHours(9), Mon.AddHours(18), out _);
            // A 2-hour partial day counts as a whole day against a days quota, so usedDays reaches
            // 2.
            Request(logic, "Q", Mon.AddDays(1).AddHours(14), Mon.AddDays(1).AddHours(16), out _);
            Assert.Equal(2.0, Value("C")["usedDays"]);

            // Removing the partial-day absence gives back one day.
            logic.Core.DeleteEmployeeContingent("Q", E, Mon.AddDays(1).AddHours(14), Mon.AddDays(1).AddHours(16), false);
            Assert.Equal(1.0, Value("C")["usedDays"]);
        }

        [Fact]
        public void J17_BalancesFromExtraHoursAndLocationAndAnHoursQuotasUsage()
        {
            Reason("H", "needContingent", true);
            // Hour contingents with calcValues 2 to 6, each with fixed value 3 and no reason.
            foreach (int calcValues in new[] { 2, 3, 4, 5, 6 })
            {
                Contingent("C" + calcValues, calcValues, 3, 1, 2);
            }
            // An hours quota of 16 tied to reason H.
            Contingent("CH", 1, 16, 7, 2, "H");
            // Extra hours: 2 h on Sunday 3 March, 1h30 on Monday 4 March; 1h30 not approved on top of 8 h expected in February.
            WorkResume(new DateTime(2024, 3, 3), "extraHours", LogicScenario.Time(2), "expectedWorkHours", LogicScenario.Time(0), "efectiveWorkHours", LogicScenario.Time(2), "extraHoursAproved", true);
            WorkResume(new DateTime(2024, 3, 4), "extraHours", LogicScenario.Time(1, 30), "expectedWorkHours", LogicScenario.Time(8), "efectiveWorkHours", LogicScenario.Time(8), "extraHoursAproved", true);
            WorkResume(new DateTime(2024, 2, 5), "extraHours", LogicScenario.Time(1, 30), "expectedWorkHours", LogicScenario.Time(8), "efectiveWorkHours", LogicScenario.Time(8), "extraHoursAproved", false);
            // Away from the home area since the contingent's start: a grant of the fixed value.
            Db.Exec("UPDATE Employees SET humanResourcesArea = 'Lisboa'");
            Db.Exec("UPDATE Devices SET location = 'Porto'");
            Db.Insert("Moviments", "idMoviments", "M1", "date", new DateTime(2024, 1, 1, 9, 0, 0), "idEmployees", E, "device", LogicScenario.Device, "ignored", false);
            Logic logic = scenario.Logic();

            logic.Core.CalcEmployeeContingent(E, null, new DateTime(2024, 3, 15));
            // Each balance is one of the seeded amounts or a sum of them. 2.0 and 1.5 are single
            // days' extra hours, 3.5 = 2 + 1.5, and C6's 3.0 is the fixed value.
            Assert.Equal(new object[] { 2.0, 1.5, 3.5, 1.5, 3.0 }, new[] { 2, 3, 4, 5, 6 }.Select(c => Value("C" + c)["balanceHours"]).ToArray());
            // The location grant's row starts on the calculation date.
            Assert.Equal(new DateTime(2024, 3, 15), Value("C6")["startDate"]);
            Assert.Equal(new object[] { new DateTime(2024, 1, 1), 16.0 }, Columns(Value("CH"), "startDate", "balanceHours"));

            // A 14:00-16:30 request is charged as 2.5 hours.
            Request(logic, "H", Mon.AddHours(14), Mon.AddHours(16).AddMinutes(30), out _);
            Assert.Equal(2.5, Value("CH")["usedHours"]);
            logic.Core.DeleteEmployeeContingent("H", E, Mon.AddHours(14), Mon.AddHours(16).AddMinutes(30), false);
            Assert.Equal(0.0, Value("CH")["usedHours"]);

            // The location grant already given in its window leaves the quotas after it to be calculated: a monthly one from February gets its April row.
            Db.Insert("Contingent", "idContingent", "CM", "calcValues", 1, "fixedValue", 4.0, "period", 1, "daysOrHours", 1);
            Db.Insert("EmployeesContingent", "idEmployeesContingent", "ECCM", "idEmployees", E, "idContingent", "CM", "startDate", new DateTime(2024, 2, 1), "endDate", new DateTime(2024, 12, 31));
            logic.Core.CalcEmployeeContingent(E, null, new DateTime(2024, 4, 15));
            Assert.Equal(new DateTime(2024, 4, 1), Assert.Single(Db.Query("SELECT startDate FROM EmployeesContingentValues WHERE idContingent = 'CM'").Rows.Cast<DataRow>())[0]);
        }

        [Fact]
        public void J18_TheNewYearsTotalTakesTheCarryOverAndTheUsedDaysAreRefreshed()
        {
            int year = DateTime.Now.Year;
            DateTime lastYear = new DateTime(year - 1, 6, 3), february = new DateTime(year, 2, 2);
            // Sets the yearly vacation entitlement to 22 days.
            scenario.Setting("VacationsDays", "22");
            Reason("NEXT", "discountFromVacationsNextYear", true);
            Reason("V", "discountFromVacations", true);
            // 20 of last year's 22 days were used, which leaves 2 to carry over.
            VacationsResume(year - 1, 22, 20);
            Logic logic = scenario.Logic();
            // One day of last year's absence is charged to this year's vacations.
            logic.DbMethods.addEmployeeAbsences(E, lastYear.AddHours(9), lastYear.AddHours(18), 0, "NEXT", "", true, 8, 0, "", out _, true);

            logic.Core.CalcVacationsResume(E, year);
            // The new year's total is 22 - 1 = 21. The 2 carried days are stored in older and are
            // approved.
            Assert.Equal(new object[] { 21.0, 0.0, 2.0, true }, Columns(Resume(year), "total", "used", "older", "olderApproved"));

            for (int i = 0; i < 3; i++)
            {
                Db.Insert("Vacations", "idVacations", "VA" + i, "startDate", february.AddDays(i), "endDate", february.AddDays(i).AddHours(23), "numberDays", 1.0);
                Db.Insert("EmployeeVacations", "idEmployees", E, "idVacations", "VA" + i);
            }
            logic.DbMethods.addEmployeeAbsences(E, february.AddDays(7).AddHours(9), february.AddDays(7).AddHours(13), 0, "V", "", true, 4, 0, "", out _, true);
            logic.DbMethods.addEmployeeAbsences(E, february.AddDays(8).AddHours(9), february.AddDays(8).AddHours(13), 0, "V", "", true, 4, 0, "", out _, true);
            // After three vacation days and two 4-hour absences of a discounting reason are added,
            // the refresh gives used 4.0. total and older keep their values.
            logic.Core.RefreshVacationsResume(E, year, "-1");
            Assert.Equal(new object[] { 21.0, 4.0, 2.0 }, Columns(Resume(year), "total", "used", "older"));
        }

        [Fact]
        public void J18_JoinYearAndSeniorityRulesManualTotalsAndPastYears()
        {
            int year = DateTime.Now.Year;
            scenario.Setting("VacationsDays", "22");
            // Requiring approval of carried days leaves olderApproved false below.
            scenario.Setting("ApprovalOlderVacationsRequired", "true");
            // Dates are stored encrypted, so they are written through the same engine.
            Db.Exec("UPDATE Employees SET joinDate = @p0, publicFunctionJoinDate = @p1", Data.CryptorEngine.Encrypt(year + "-01-01"), Data.CryptorEngine.Encrypt("1900-01-01"));
            // Seniority brackets: VC1 gives one day per month worked in years 0 to 5, VC2 adds 2
            // days for years 0 to 50, and VC3 adds 7 days for years 5 to 50.
            Db.Insert("VacationsConfiguration", "idVacationsConfiguration", "VC1", "firstYear", 0, "lastYear", 5, "numberDaysToAdd", 0, "twoDayForEachMonthOfWork", false, "oneDayForEachMonthOfWork", true);
            Db.Insert("VacationsConfiguration", "idVacationsConfiguration", "VC2", "firstYear", 0, "lastYear", 50, "numberDaysToAdd", 2, "twoDayForEachMonthOfWork", false, "oneDayForEachMonthOfWork", false);
            Db.Insert("VacationsConfiguration", "idVacationsConfiguration", "VC3", "firstYear", 5, "lastYear", 50, "numberDaysToAdd", 7, "twoDayForEachMonthOfWork", false, "oneDayForEachMonthOfWork", false);
            Logic logic = scenario.Logic();

            // Joined on 1 January of this year: one day for each month left (11), plus 2 of the first bracket.
            logic.Core.CalcVacationsResume(E, year);
            Assert.Equal(new object[] { 13.0, 0.0, false }, Columns(Resume(year), "total", "older", "olderApproved"));

            // Ten years of service: 22 and the two brackets that hold 10 years.
            Db.Exec("UPDATE Employees SET joinDate = @p0", Data.CryptorEngine.Encrypt((year - 10) + "-01-01"));
            logic.Core.CalcVacationsResume(E, year);
            Assert.Equal(31.0, Resume(year)["total"]);

            // A summary marked as manually set keeps its total when it is recalculated.
            Db.Exec("UPDATE VacationsResume SET manualyClassified = 1, total = 30.5");
            logic.Core.CalcVacationsResume(E, year);
            Assert.Equal(30.5, Resume(year)["total"]);

            // A past year with no summary gets a row of zeros.
            logic.Core.CalcVacationsResume(E, year - 3);
            Assert.Equal(new object[] { 0.0, 0.0, 0.0 }, Columns(Resume(year - 3), "total", "used", "older"));
        }

        [Fact]
        public void J19_CountModeApprovesOnceEnoughSuperiorsHaveApproved()
        {
            Superiors();
            Reason("R");
            scenario.Setting("ApprovalAbsencesRequired", "true");
            // Count mode: the approval completes when 2 superiors have approved.
            scenario.Setting("RequiredNumberOfApprovals", "true");
            scenario.Setting("NumberOfApprovals", "2");
            Logic logic = scenario.Logic();
            // Stores an unapproved absence, and its id comes back in absence.
            logic.DbMethods.addEmployeeAbsences(E, Mon.AddHours(9), Mon.AddHours(18), 0, "R", "", false, 8, 0, "", out string absence, false);

            // One approval of the two needed is not enough.
            Assert.False(logic.Core.CheckApprovedOrNot(false, "absences", absence, S1, E, false, false, true));
            Assert.Equal(1, logic.Core.AddOrUpdateApprovals("absences", absence, S1, E, false, true));
            // A second approval by the same superior is rejected with -2.
            Assert.Equal(-2, logic.Core.AddOrUpdateApprovals("absences", absence, S1, E, false, true));
            Assert.True(logic.Core.CheckApprovedOrNot(false, "absences", absence, S2, E, false, false, true));
            Assert.Equal(1, logic.Core.AddOrUpdateApprovals("absences", absence, S2, E, true, true));

            DataRow approval = Assert.Single(Db.Query("SELECT * FROM Approvals").Rows.Cast<DataRow>());
            // One row accumulates both approvers, joined by ';'. Count mode leaves levelOfApproval
            // at 0.
            Assert.Equal(new object[] { "absences", S1 + ";" + S2, 2, 0, true }, Columns(approval, "typeOfApproval", "idEmployeesWhoApproved", "numberOfApprovals", "levelOfApproval", "approved"));
        }

        [Fact]
        public void J19_OwnRequestsTypesWithoutApprovalAndLevelMode()
        {
            Superiors();
            Reason("R");
            scenario.Setting("ApprovalAbsencesRequired", "true");
            scenario.Setting("ApprovalByLevels", "true");
            scenario.Setting("ApprovalByLevelsAbsences", "true");
            Logic logic = scenario.Logic();
            logic.DbMethods.addEmployeeAbsences(E, Mon.AddHours(9), Mon.AddHours(18), 0, "R", "", false, 8, 0, "", out string absence, false);

            // The employee's own request passes with the flag passed as true, and fails without
            // it.
            Assert.True(logic.Core.CheckApprovedOrNot(false, "absences", absence, E, E, true, false, true));
            Assert.False(logic.Core.CheckApprovedOrNot(false, "absences", absence, E, E, false, false, true));
            // No vacation approval setting is on, so the same id checked as "vacations" passes.
            Assert.True(logic.Core.CheckApprovedOrNot(false, "vacations", absence, S1, E, false, false, true));

            // Levels 1, 2 and 3: the top level approves.
            Assert.Equal(1, logic.Core.AddOrUpdateApprovals("absences", absence, E, E, false, false));
            Assert.False(logic.Core.CheckApprovedOrNot(false, "absences", absence, S1, E, false, false, true));
            Assert.Equal(1, logic.Core.AddOrUpdateApprovals("absences", absence, S1, E, false, true));
            Assert.False(logic.Core.CheckApprovedOrNot(false, "absences", absence, S2, E, false, false, true));
            // S3 holds the top level, so its approval completes the request even though level 2
            // was never given.
            Assert.True(logic.Core.CheckApprovedOrNot(false, "absences", absence, S3, E, false, false, true));
            Assert.Equal(1, logic.Core.AddOrUpdateApprovals("absences", absence, S3, E, true, true));
            // The approvers are joined by ';', and the level recorded is the one that approved
            // last.
            Assert.Equal(new object[] { S1 + ";" + S3, 3, true }, Columns(Db.Query("SELECT * FROM Approvals").Rows[0], "idEmployeesWhoApproved", "levelOfApproval", "approved"));

            // The reason's own levels "1,2": level 2 is enough; with "2,3" a new request waits at level 1.
            Db.Exec("UPDATE Reasons SET allSuperiorLevels = 0, customApprovalLevels = '1,2'");
            logic.DbMethods.addEmployeeAbsences(E, Mon.AddDays(1).AddHours(9), Mon.AddDays(1).AddHours(18), 0, "R", "", false, 8, 0, "", out string next, false);
            Assert.False(logic.Core.CheckApprovedOrNot(false, "absences", next, S1, E, false, false, true));
            Assert.True(logic.Core.CheckApprovedOrNot(false, "absences", next, S2, E, false, false, true));
            Db.Exec("UPDATE Reasons SET customApprovalLevels = '2,3'");
            logic.Core.AddOrUpdateApprovals("absences", next, E, E, false, false);
            // Under "2,3", the new request's approval row starts at level 1.
            Assert.Equal(1, Db.Scalar("SELECT levelOfApproval FROM Approvals WHERE idGeneral = @p0", next));
        }

        [Fact]
        public void J20_TheTrackingLogRecordsTheRequestAndWhoApprovedIt()
        {
            // In count mode, each approver is appended to the log instead of replacing the first.
            scenario.Setting("RequiredNumberOfApprovals", "true");
            Logic logic = scenario.Logic();

            logic.Core.CheckTrackingRequests("A1", "absences", E, true, false, S1);
            DataRow log = Assert.Single(Db.Query("SELECT * FROM TrackingRequests").Rows.Cast<DataRow>());
            // The same superior is recorded as both the one who made the request and the approver.
            Assert.Equal(new object[] { "absences", E, S1, "true", S1 }, Columns(log, "typeOfTracking", "idEmployeesRequest", "idEmployeesWhoMadeTheRequest", "approvedRejected", "idEmployeesApprovedRejected"));

            logic.Core.CheckTrackingRequests("A1", "absences", E, true, false, S2);
            logic.Core.CheckTrackingRequests("A1", "absences", E, false, true, S3);
            log = Assert.Single(Db.Query("SELECT * FROM TrackingRequests").Rows.Cast<DataRow>());
            // The deletion sets deleted to "True", with capital T, and records S3 as the one who
            // deleted.
            Assert.Equal(new object[] { S1 + ";" + S2, "True", S3 }, Columns(log, "idEmployeesApprovedRejected", "deleted", "idEmployeesDeleted"));
        }

        [Fact]
        public void J20_WithoutCountOrLevelsOnlyTheFirstActorIsKeptAndANewDeletionIsNotApproved()
        {
            Logic logic = scenario.Logic();
            // When no actor is passed, the logged-in employee, S1, is recorded.
            logic.Parameters.UserAutentication.IdEmployee = S1;

            logic.Core.CheckTrackingRequests("A1", "absences", E, true, false);
            logic.Core.CheckTrackingRequests("A1", "absences", E, true, false, S2);
            // Without count or level mode, the second approver is ignored and S1 stays.
            Assert.Equal(S1, Db.Scalar("SELECT idEmployeesApprovedRejected FROM TrackingRequests WHERE idGeneral = 'A1'"));

            logic.Core.CheckTrackingRequests("A2", "vacations", E, false, true, S2);
            // A log entry that starts as a deletion records approvedRejected as "false".
            Assert.Equal(new object[] { "false", "true", S2 }, Columns(Db.Query("SELECT * FROM TrackingRequests WHERE idGeneral = 'A2'").Rows[0], "approvedRejected", "deleted", "idEmployeesDeleted"));
        }
    }
}
