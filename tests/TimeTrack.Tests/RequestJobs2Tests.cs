/*
 * Runs Logic.Core jobs against a fresh scenario database and checks their results: alert dispatch
 * to the mailbox, email and SMS queues, multilingual system audit rows, presence statistics, zone
 * lookup from coordinates, and the task production index. Each test first seeds rows through
 * scenario.Db with the private helpers, then builds a Logic with scenario.Logic() and calls one
 * Core method. It then asserts on the return value or on rows queried back. In a few tests rows
 * are inserted after Logic is built and the method is called again, and the new result shows those
 * lookups read the database at call time.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using time.track.logic;
using Xunit;

namespace TimeTrack.Tests
{
    // J21 alerts and mailbox, J22 system audit, J23 presence statistics, J24 zones, J25 task production index.
    public class RequestJobs2Tests
    {
        /// <summary>
        /// Alert type id that the J21 tests pass both to Alert, as the row's idAlertsType, and to
        /// needToSendAlert. The two must match for the alert row to be picked up.
        /// </summary>
        private const string AbsenceRequestOutcome = "b73c72d0-0f94-44cd-8a1c-74c43cf1f3fc";
        private const string AbsenceRequestSubmitted = "c843159b-7162-46b3-93fa-6620b5e95190";
        private const string AddAbsenceAudit = "4a6e396f-1d89-4f5d-b315-097aa408b855";
        /// <summary>
        /// Movement type ids handed to Movement as movimentType. Entry marks the arrivals in J23
        /// and BreakStart the later break.
        /// </summary>
        private const string Entry = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce";
        private const string BreakStart = "0570cc01-35b1-4060-a64b-dc047fcb5276";
        /// <summary>
        /// The request date passed to needToSendAlert. It appears as 2024-03-05 10:00:00 in mailbox
        /// messages and as 2024-03-05 10:00 in template bodies.
        /// </summary>
        private static readonly DateTime March5 = new DateTime(2024, 3, 5, 10, 0, 0);

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts on its own
        /// scenario database.
        /// </summary>
        private readonly LogicScenario scenario = new LogicScenario();

        /// <summary>
        /// Inserts the single EmployeesAlerts row "AL1" for the scenario employee, so it can be
        /// called only once per test. toEmployee sets both the employee's email and SMS flags, and
        /// toSuperior sets both superior flags and also mergeEmailsIntoOne. The bracketed
        /// placeholders in the templates are filled by needToSendAlert. In J21, [approvedDeleted]
        /// becomes the "aprovado" argument and [absencesVacationsMovements] becomes the last
        /// argument.
        /// </summary>
        private void Alert(string idAlertsType, bool toEmployee, bool toSuperior, string specificEmail, string specificSms)
        {
            scenario.Db.Insert("EmployeesAlerts", "idEmployeesAlerts", "AL1", "idEmployees", LogicScenario.Employee, "idAlertsType", idAlertsType,
                "sendToEmployees", toEmployee, "sendToEmployeesSMS", toEmployee, "sendToSuperior", toSuperior, "sendToSuperiorSMS", toSuperior,
                "sendToSpecificEmail", specificEmail, "sendToSpecificSMS", specificSms, "employeesSubjectTemplate", "Pedido [approvedDeleted]",
                "employeesBodyTemplate", "[name] ([number]): pedido de [date] [approvedDeleted]", "superiorSubjectTemplate", "Pedido de [name]",
                "superiorBodyTemplate", "[name] pediu [absencesVacationsMovements]", "mergeEmailsIntoOne", toSuperior);
        }

        /// <summary>
        /// Returns the first column of every row as a string, in the order the query gives. A
        /// database null becomes "", because DBNull.ToString() returns an empty string.
        /// </summary>
        private string[] Column(string sql)
        {
            return scenario.Db.Query(sql).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        /// <summary>
        /// Inserts one time movement with a fresh id on the scenario device. It is flagged
        /// approved, approved by the superior and not ignored, so the statistics count it.
        /// </summary>
        private void Movement(string idEmployee, DateTime date, string type)
        {
            scenario.Db.Insert("Moviments", "idMoviments", Guid.NewGuid().ToString(), "date", date, "idEmployees", idEmployee, "movimentType", type,
                "device", LogicScenario.Device, "approved", true, "approvedBySuperior", true, "isTimeMoviment", true, "isAccessMoviment", false, "ignored", false);
        }

        /// <summary>
        /// Fails the test unless the table has exactly one row, and returns that row.
        /// </summary>
        private static DataRow OneRow(DataTable table)
        {
            return Assert.Single(table.Rows.Cast<DataRow>());
        }

        /// <summary>
        /// Sorts the ids so the assertions do not depend on the order in which calcStatistics fills
        /// its lists. Every element must be a string, or Cast throws.
        /// </summary>
        private static string[] Ids(ArrayList list)
        {
            return list.Cast<string>().OrderBy(id => id).ToArray();
        }

        /// <summary>
        /// Builds a zone from three tables: an active Zones row with its hours, one Polygons row of
        /// the given type and radius, and one coordinate row per point. orderNumber keeps the
        /// points in the order given, which fixes the polygon's vertex sequence. A circle takes a
        /// single centre point, and a polygon with type "polygon" takes its vertices and an empty
        /// radius.
        /// </summary>
        private void Zone(string idZones, string name, DateTime startHour, DateTime endHour, string type, string radius, params string[] coordinates)
        {
            scenario.Db.Insert("Zones", "idZones", idZones, "name", name, "startHour", startHour, "endHour", endHour, "active", true);
            string idPolygons = Guid.NewGuid().ToString();
            scenario.Db.Insert("Polygons", "idPolygons", idPolygons, "idZones", idZones, "type", type, "radius", radius);
            for (int i = 0; i < coordinates.Length; i++)
            {
                scenario.Db.Insert("PolygonsCoordinates", "idPolygonsCoordinates", Guid.NewGuid().ToString(), "idPolygons", idPolygons, "coordinates", coordinates[i], "orderNumber", i);
            }
        }

        /// <summary>
        /// Inserts one production average for the scenario employee. The J25 tests place these rows
        /// just inside and just outside the averaging window.
        /// </summary>
        private void Production(DateTime date, double average)
        {
            scenario.Db.Insert("TaskManagementProduction", "idTaskManagementProduction", Guid.NewGuid().ToString(), "idEmployees", LogicScenario.Employee, "date", date, "average", average);
        }

        [Fact]
        public void J21_AnApprovedRequestPostsTheMailboxTextAndQueuesTheEmployeesEmailAndSms()
        {
            // There is no WHERE clause, so every employee row gets this email and phone. These are
            // the addresses the employee's email and SMS go to.
            scenario.Db.Exec("UPDATE Employees SET companyEmail = 'ana@x.pt', personalMobilePhone = '912345678'");
            // Turns on email and SMS to the employee, turns off the superiors, and adds one
            // specific email address and no specific SMS number.
            Alert(AbsenceRequestOutcome, true, false, "rh@x.pt", "");
            Logic logic = scenario.Logic();

            logic.Core.needToSendAlert(LogicScenario.Employee, AbsenceRequestOutcome, March5, "", "", "", "", "", "", "aprovado", "", "", "");

            var mailBox = scenario.Db.Query("SELECT message, toSuperiors FROM MailBox WHERE idEmployees = @p0 AND idAlertsType = @p1", LogicScenario.Employee, AbsenceRequestOutcome);
            // The mailbox gets a fixed message with the full date and time, and toSuperiors is
            // false because the message is addressed to the employee.
            Assert.Equal("O seu pedido de ausência foi aprovado no dia 2024-03-05 10:00:00", OneRow(mailBox)["message"]);
            Assert.Equal(false, mailBox.Rows[0]["toSuperiors"]);
            // Two emails are queued: one to the employee's company address and one to the specific
            // address. Ordering by emailTo makes row 0 the employee's email, which uses the
            // employee templates. Row 1 goes to the specific address and uses the superior
            // templates, as the assertion on its subject shows.
            var emails = scenario.Db.Query("SELECT emailTo, subject, body FROM AlertsEmail WHERE idEmployeesAlerts = 'AL1' ORDER BY emailTo");
            Assert.Equal(new[] { "ana@x.pt", "rh@x.pt" }, emails.Rows.Cast<DataRow>().Select(r => r["emailTo"].ToString()));
            Assert.Equal("Pedido aprovado", emails.Rows[0]["subject"]);
            Assert.Equal("Ana (12): pedido de 2024-03-05 10:00 aprovado", emails.Rows[0]["body"]);
            Assert.Equal("Pedido de Ana", emails.Rows[1]["subject"]);
            // Only the employee's phone is queued. The empty specific SMS string adds no number.
            Assert.Equal(new[] { "912345678" }, Column("SELECT phone FROM AlertsSMS"));
        }

        [Fact]
        public void J21_SuperiorsGetTheRequestWhenAtTheNextApprovalLevelAndInChargeOfItsType()
        {
            // These three settings turn on level-based approval for absences, so only superiors at
            // the next level receive the request.
            scenario.Setting("ApprovalByLevels", "true");
            scenario.Setting("ApprovalLevelUp", "true");
            scenario.Setting("ApprovalByLevelsAbsences", "true");
            // S1 approved at level 1; S2 (absences) and S4 (all types) are at level 2; S3 is at level 2 for vacations only.
            foreach (var (id, level, typeOfLevel) in new[] { ("S1", 1, "0"), ("S2", 2, "0"), ("S3", 2, "1"), ("S4", 2, "012") })
            {
                // The employee number comes from the id's digit, e.g. "S2" gives 20 + ('2' - '0')
                // = 22.
                scenario.AddEmployee(id, 20 + id[1] - '0', id, LogicScenario.Profile);
                scenario.Db.Exec("UPDATE Employees SET companyEmail = @p0, companyMobilePhone = @p1 WHERE idEmployees = @p2", id.ToLower() + "@x.pt", "91000000" + id[1], id);
                scenario.Db.Insert("EmployeeSuperior", "idEmployees", LogicScenario.Employee, "idEmployeesSuperior", id, "level", level, "typeOfLevel", typeOfLevel);
            }
            // An unfinished approval of ABS1 that S1 has already given at level 1. This makes
            // level 2 the next level.
            scenario.Db.Insert("Approvals", "idApprovals", "AP1", "typeOfApproval", "absences", "idGeneral", "ABS1", "idEmployeesWhoApproved", "S1",
                "numberOfApprovals", 1, "levelOfApproval", 1, "approved", false);
            // Alerts go to superiors only, with two specific SMS numbers separated by ';'.
            Alert(AbsenceRequestSubmitted, false, true, "", "960000001;960000002");
            Logic logic = scenario.Logic();

            // "ABS1;" names the request, matching the Approvals row, and the last argument fills
            // [absencesVacationsMovements] in the superior body.
            logic.Core.needToSendAlert(LogicScenario.Employee, AbsenceRequestSubmitted, March5, "", "", "", "", "", "ABS1;", "", "", "", "", "ausência 05/03");

            // Only one mailbox message is addressed to superiors, even though two superiors
            // qualify.
            Assert.Equal(new[] { "O funcionário Ana, com o número 12 submeteu um pedido de ausência na data 2024-03-05 10:00:00" }, Column("SELECT message FROM MailBox WHERE toSuperiors = 1"));
            var email = OneRow(scenario.Db.Query("SELECT emailTo, body, mergeEmailsIntoOne FROM AlertsEmail"));
            // A single merged email carries the qualifying addresses joined with a trailing ';'.
            // S1 is left out because its level is done, and S3 because its level covers only
            // vacations.
            Assert.Equal("s2@x.pt;s4@x.pt;", email["emailTo"]);
            Assert.Equal("Ana pediu ausência 05/03", email["body"]);
            Assert.Equal(true, email["mergeEmailsIntoOne"]);
            // The SMS queue holds the two qualifying superiors' mobiles plus both specific
            // numbers, split on ';'.
            Assert.Equal(new[] { "910000002", "910000004", "960000001", "960000002" }, Column("SELECT phone FROM AlertsSMS ORDER BY phone"));
        }

        [Fact]
        public void J22_AnAuditEntryIsWrittenInFourLanguagesExceptForTheSkippedUser()
        {
            Logic logic = scenario.Logic();

            // The four description arguments are the PT, EN, FR and ES texts, followed by the user
            // id and the app.
            logic.Core.addSystemAudit(AddAbsenceAudit, "(AB) 05/03 14:00 a 16:00 Ana", "(AB) 05/03 14:00 to 16:00 Ana", "(AB) 05/03 14:00 à 16:00 Ana", "(AB) 05/03 14:00 a 16:00 Ana", "U1", "APP");
            // This call uses the skipped user's id, so it must write nothing. OneRow below then
            // proves that only the first call's row exists.
            logic.Core.addSystemAudit(AddAbsenceAudit, "x", "x", "x", "x", "4a4ba34f-3395-4544-843c-db227dd9c1fc", "APP");

            var audit = OneRow(scenario.Db.Query("SELECT * FROM SystemAudit"));
            Assert.Equal("U1", audit["idUser"]);
            Assert.Equal(AddAbsenceAudit, audit["idSystemAuditType"]);
            // Each language's description is the audit type's own wording followed by the text
            // given for that language.
            Assert.Equal("Adicionou a ausência (AB) 05/03 14:00 a 16:00 Ana", audit["descriptionPT"]);
            Assert.Equal("Added the absence (AB) 05/03 14:00 to 16:00 Ana", audit["descriptionEN"]);
            Assert.Equal("A ajouté l'absence (AB) 05/03 14:00 à 16:00 Ana", audit["descriptionFR"]);
            Assert.Equal("Añadió la ausencia (AB) 05/03 14:00 a 16:00 Ana", audit["descriptionES"]);
            Assert.Equal("APP", audit["app"]);
        }

        // The statistics are taken at 10:00 of yesterday, so that the schedule's entry window (08:30-09:30) has closed whatever the time of the run.
        [Fact]
        public void J23_StatisticsSortTheWorkersAndKeepOneRowPerDay()
        {
            // Yesterday, so the whole day's schedule is in the past. The schedule is assigned to
            // this one day even if it falls on a weekend.
            DateTime day = DateTime.Today.AddDays(-1);
            scenario.AssignSchedule(day, day, weekdaysOnly: false);
            scenario.AddEmployee("B", 13, "Bruno", LogicScenario.Profile);
            scenario.AddEmployee("C", 14, "Carla", LogicScenario.Profile);
            scenario.AddEmployee("L", 15, "Luis", LogicScenario.Profile);
            scenario.AddEmployee("D", 16, "Diana", LogicScenario.Profile);
            scenario.AddEmployee("F", 17, "Filipe", "P2");   // no schedule: classified by today's last movement, an out
            // These two movements are today, not on the statistics day, so they count only for the
            // unscheduled employee F.
            Movement("F", DateTime.Today, Entry);
            Movement("F", DateTime.Today.AddSeconds(1), "15fdeb65-f005-4af2-bce3-b65007b2044a");
            // An arrival at 08:58 falls inside the 08:30-09:30 entry window, so the scenario
            // employee is in and on time.
            Movement(LogicScenario.Employee, day.AddHours(8).AddMinutes(58), Entry);
            // An arrival at 09:45 is after the window, so L is both in and late. B has no movement
            // and no leave, and ends up in LATEOUT.
            Movement("L", day.AddHours(9).AddMinutes(45), Entry);
            // The vacation covers the whole day and is linked to C, and the absence below is
            // linked to D. Each of these puts its employee in its own list rather than among the
            // missing.
            scenario.Db.Insert("Vacations", "idVacations", "V1", "startDate", day, "endDate", day.AddHours(23).AddMinutes(59), "numberDays", 1.0, "approved", true);
            scenario.Db.Insert("EmployeeVacations", "idEmployees", "C", "idVacations", "V1");
            scenario.Db.Insert("Reasons", "idReasons", "R1", "name", "Doctor", "abbreviation", "DR");
            scenario.Db.Insert("Absences", "idAbsences", "A1", "startDate", day, "endDate", day.AddHours(23), "numberDays", 1.0, "reason", "R1", "approved", true, "approvedBySuperior", true);
            scenario.Db.Insert("EmployeeAbsences", "idEmployee", "D", "idAbsences", "A1");
            Logic logic = scenario.Logic();
            // Pins the job's clock to 10:00 of the statistics day. Without this, the outcome would
            // depend on the time the test runs.
            logic.Core.DateToday = day.AddHours(10);

            logic.Core.calcStatistics();

            Assert.Equal(new[] { LogicScenario.Employee, "L" }, Ids(logic.Core.EmployeesIN));
            Assert.Equal(new[] { "L" }, Ids(logic.Core.EmployeesLATE));
            Assert.Equal(new[] { "B" }, Ids(logic.Core.EmployeesLATEOUT));
            Assert.Equal(new[] { "C" }, Ids(logic.Core.EmployeesVACANCIES));
            Assert.Equal(new[] { "D" }, Ids(logic.Core.EmployeesABCENSES));
            Assert.Equal(new[] { "F" }, Ids(logic.Core.EmployeesOthers));
            // The lists are also stored as ';'-joined ids in one Statistics row.
            var row = OneRow(scenario.Db.Query("SELECT * FROM [Statistics]"));
            Assert.Equal(LogicScenario.Employee + ";L", row["employeesIn"]);
            Assert.Equal("L", row["employeesLate"]);
            Assert.Equal("B", row["employeesLateOut"]);
            Assert.Equal("C", row["employeesVacancies"]);
            Assert.Equal("D", row["employeesAbsences"]);
            // The row's date is the run's calendar day, DateTime.Today, and not the pinned
            // DateToday.
            Assert.Equal(DateTime.Today, ((DateTime)row["date"]).Date);

            // A later run updates the same row: Ana went on a break.
            Movement(LogicScenario.Employee, day.AddHours(9).AddMinutes(50), BreakStart);
            logic.Core.calcStatistics();

            // The second run updates the existing row instead of adding one, so OneRow still
            // passes. The employee moves from employeesIn to employeesOnBreak.
            row = OneRow(scenario.Db.Query("SELECT * FROM [Statistics]"));
            Assert.Equal("L", row["employeesIn"]);
            Assert.Equal(LogicScenario.Employee, row["employeesOnBreak"]);
            Assert.Equal("", row["employeesFaults"]);
        }

        [Fact]
        public void J24_APositionInsideACircleGivesItsZone()
        {
            // A circle of radius "200" around one centre point, open 08:00-20:00, and every
            // employee is allowed it.
            Zone("Z1", "Lisboa", LogicScenario.Time(8), LogicScenario.Time(20), "circle", "200", "38.7223,-9.1393");
            Logic logic = scenario.Logic();

            // The query point is a few thousandths of a degree from the centre. This call passes
            // false as its fourth argument, and Z1 is expected whenever the test runs, even
            // outside Z1's hours.
            Assert.Equal("Z1", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "38.7230", "-9.1390", false));
        }

        [Fact]
        public void J24_PolygonsZoneHoursAndTheEmployeesOwnZones()
        {
            DateTime now = DateTime.Now;
            // Z1's hours start two hours after this one: a position inside it is outside its hours.
            Zone("Z1", "A", LogicScenario.Time(now.Hour + 2), LogicScenario.Time(now.Hour + 3), "circle", "200", "38.7223,-9.1393");
            // An all-day square polygon covering latitudes 41 to 42 and longitudes -8 to -7.
            Zone("Z2", "B", LogicScenario.Time(0), LogicScenario.Time(23, 59), "polygon", "", "41.0,-8.0", "41.0,-7.0", "42.0,-7.0", "42.0,-8.0");
            // An all-day circle that is not linked to the employee. It is used to show that the
            // employee's own zone list filters results.
            Zone("Z3", "C", LogicScenario.Time(0), LogicScenario.Time(23, 59), "circle", "5000", "40.0,-7.5");
            // Z4's hours cross midnight: from two minutes after this one to one minute after it, the next day.
            Zone("Z4", "D", LogicScenario.Time(now.Hour, now.Minute + 2), LogicScenario.Time(now.Hour, now.Minute + 1), "circle", "200", "45.0,-7.5");
            // With allowAllZones off, only the zones linked in EmployeesZones count for the
            // employee: Z1, Z2 and Z4.
            scenario.Db.Exec("UPDATE Employees SET allowAllZones = 0");
            scenario.Db.Insert("EmployeesZones", "idEmployeesZones", "EZ1", "idEmployees", LogicScenario.Employee, "idZones", "Z1");
            scenario.Db.Insert("EmployeesZones", "idEmployeesZones", "EZ2", "idEmployees", LogicScenario.Employee, "idZones", "Z2");
            scenario.Db.Insert("EmployeesZones", "idEmployeesZones", "EZ4", "idEmployees", LogicScenario.Employee, "idZones", "Z4");
            Logic logic = scenario.Logic();

            // The point is inside Z1, but Z1 is outside its hours, and the method signals this
            // with "-1" rather than "".
            Assert.Equal("-1", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "38.7230", "-9.1390"));
            // Comma decimals are accepted. 41,5 / -7,5 lies inside the Z2 square.
            Assert.Equal("Z2", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "41,5", "-7,5"));
            // Z4 is open now because its window runs from two minutes ahead through midnight to
            // one minute ahead.
            Assert.Equal("Z4", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "45.0", "-7.5"));
            // This point is in none of the zones, so the result is an empty string.
            Assert.Equal("", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "40.5", "-7.5"));
            // The point is inside Z3, but Z3 is not one of the employee's zones, so nothing is
            // returned.
            Assert.Equal("", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "40.0", "-7.5"));
            // With an empty employee id, no employee filter applies and Z3 is found.
            Assert.Equal("Z3", logic.Core.CheckActualEmployeeZone("", "40.0", "-7.5"));
            Assert.Equal("", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "0", "-7.5"));
            // Empty coordinates give "", not an error.
            Assert.Equal("", logic.Core.CheckActualEmployeeZone(LogicScenario.Employee, "", ""));
        }

        [Fact]
        public void J25_TheTasksIndexAveragesTheLastDays()
        {
            // The task's own index is type 1 with value 7.0. Passing -1 and 0 below lets this
            // index apply.
            scenario.Db.Insert("TaskManagement", "idTaskManagement", "T1", "code", "T1", "name", "Packing", "taskManagementIndexType", 1, "taskManagementIndexValue", 7.0);
            Production(new DateTime(2024, 3, 1, 23, 0, 0), 90);
            Production(new DateTime(2024, 3, 2, 8, 0, 0), 10);
            Production(new DateTime(2024, 3, 9, 18, 0, 0), 20);
            Production(new DateTime(2024, 3, 10, 8, 0, 0), 99);
            Logic logic = scenario.Logic();

            // Only the averages dated 2 March and 9 March count: (10 + 20) / 2 = 15. The 1 March
            // 23:00 row and the row on the calculation day itself fall outside the window.
            Assert.Equal(15.0, logic.Core.RecalcTaskManagementProduction(LogicScenario.Employee, new DateTime(2024, 3, 10, 15, 0, 0), "T1", -1, 0));
        }

        [Fact]
        public void J25_IndexTypesFixedAndMonthsAndTheEmployeesOwnIndex()
        {
            // This task has no index of its own, so the index type and value given in each call
            // decide the result.
            scenario.Db.Insert("TaskManagement", "idTaskManagement", "T1", "code", "T1", "name", "Packing");
            Production(new DateTime(2024, 1, 31, 12, 0, 0), 1);
            Production(new DateTime(2024, 2, 1, 8, 0, 0), 10);
            Production(new DateTime(2024, 3, 31, 18, 0, 0), 21);
            Production(new DateTime(2024, 4, 1, 8, 0, 0), 99);
            Logic logic = scenario.Logic();
            DateTime april15 = new DateTime(2024, 4, 15);

            // Type 0 returns the given value 3.5 unchanged.
            Assert.Equal(3.5, logic.Core.RecalcTaskManagementProduction(LogicScenario.Employee, april15, "T1", 0, 3.5));
            // Type -1 with no index on the task returns 0.
            Assert.Equal(0, logic.Core.RecalcTaskManagementProduction(LogicScenario.Employee, april15, "T1", -1, 0));
            // Type 2 with 2.7 averages only February and March: (10 + 21) / 2 = 15.5. The 31
            // January and 1 April rows are left out, so 2.7 is not raised to three months.
            Assert.Equal(15.5, logic.Core.RecalcTaskManagementProduction(LogicScenario.Employee, april15, "T1", 2, 2.7));

            scenario.Db.Insert("EmployeesTaskManagementIndex", "idEmployeesTaskManagementIndex", "I1", "idEmployees", LogicScenario.Employee, "idTaskManagement", "T1",
                "taskManagementIndexType", 2, "taskManagementIndexValue", 3.0);
            // The employee's own index (type 2, value 3) overrides the arguments. January to March
            // gives (1 + 10 + 21) / 3 = 10.666…, which is returned as 10.67.
            Assert.Equal(10.67, logic.Core.RecalcTaskManagementProduction(LogicScenario.Employee, april15, "T1", 0, 3.5));
        }
    }
}
