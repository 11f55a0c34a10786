/*
 * The tests call DataLayer directly on a fresh TestDb to check how exception and movement rows are
 * written, updated and filtered by the query methods. The constructor seeds employee E1 in
 * department D1 with differentParameters set and superior S1 at level 1, which the exception lists
 * filter on. Add writes a movement on Day at a whole hour with fixed device, user, coordinates and
 * zone. Dates and Hours turn result tables and expected hours into DateTime arrays so sets of rows
 * can be compared in order.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace TimeTrack.Tests
{
    // Jobs D5 (movement exceptions) and D6 (movement records, updates and queries) through the facade on a fresh database.
    public class MovimentsTests
    {
        private const string Entry = "47dbbf47-5a16-4c7b-85eb-f85f88e83cce", Exit = "15fdeb65-f005-4af2-bce3-b65007b2044a";
        private const string TaskStart = "84d060d0-e5a8-45f9-b867-5f3553d9418c", Access = "36fed3ea-aede-4fa4-b826-b2e647d372b4";
        private static readonly DateTime Day = new DateTime(2024, 5, 10);
        /// <summary>
        /// A new database per test instance, so counts such as getMovimentsCount see only the rows
        /// written by that test.
        /// </summary>
        private readonly TestDb db = new TestDb();
        private readonly DataLayer.DataLayer dataLayer;

        public MovimentsTests()
        {
            dataLayer = new DataLayer.DataLayer(db.ConnectionString);
            db.Insert("Employees", "idEmployees", "E1", "number", 7, "name", "Ana", "idDepartment", "D1", "differentParameters", true);
            // S1 is the only superior of E1; queries for S2 therefore return nothing.
            db.Insert("EmployeeSuperior", "idEmployees", "E1", "idEmployeesSuperior", "S1", "level", 1);
        }

        private string Add(int hour, string type, string workCode = "0", bool approved = true, bool isTime = true)
        {
            // isTime and !isTime fill the time and access flags, so each row is either a time
            // movement or an access movement, never both.
            return dataLayer.addMoviment(Day.AddHours(hour), "E1", type, "DEV", "", "U1", "", workCode, "38.7", "-9.1", approved, isTime, !isTime, true, 1, false, "Z1");
        }

        private static DateTime[] Dates(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => (DateTime)row["date"]).ToArray();
        }

        private static DateTime[] Hours(params int[] hours)
        {
            // Example: Hours(9, 18) gives Day at 09:00 and 18:00, matching rows written by Add(9,
            // ...) and Add(18, ...).
            return hours.Select(hour => Day.AddHours(hour)).ToArray();
        }

        [Fact]
        public void D5_ExceptionIsRecordedChangedAndReadBack()
        {
            string id = dataLayer.addException(Day, "E1", "M1", "24c92363-f52f-44f1-b8c0-c10a09961cd8", 1, "odd movements");
            // The exception is dated Day at midnight, yet a lookup at 15:00 the same day finds it,
            // so it matches on the day rather than the exact time.
            DataRow row = Assert.Single(dataLayer.GetEmployeeExceptionFromDate("E1", Day.AddHours(15)).Rows.Cast<DataRow>());
            Assert.Equal(id, row["idExceptions"]);
            Assert.Equal("odd movements", row["description"]);

            // Returns the number of rows changed; exceptionType reads back as the string "3",
            // while priority stays an integer.
            Assert.Equal(1, dataLayer.changeException(id, Day, "E1", "M2", 3, 2, "checked", true, false));
            row = Assert.Single(dataLayer.GetEmployeeExceptionFromDateInterval("E1", Day, Day.AddDays(1)).Rows.Cast<DataRow>());
            Assert.Equal("M2", row["idMoviments"]);
            Assert.Equal("3", row["exceptionType"]);
            Assert.Equal(2, row["priority"]);
            Assert.True((bool)row["trated"]);
        }

        [Fact]
        public void D5_NotTreatedListsLeaveOutTreatedIgnoredOtherDaysAndOtherSuperiors()
        {
            string first = dataLayer.addException(Day, "E1", "M1", "T", 1, "a");
            string second = dataLayer.addException(Day.AddDays(1), "E1", "M2", "T", 1, "b");
            Assert.Equal(2, dataLayer.GetNotTratedExceptions("S1").Rows.Count);
            Assert.Empty(dataLayer.GetNotTratedExceptions("S2").Rows);
            // The name fragment, department D1 and a range starting on the next day select only
            // the second exception; another name or department selects none.
            Assert.Equal(second, Assert.Single(dataLayer.GetNotTratedShowExceptions("S1", "an", "D1", Day.AddDays(1), Day.AddDays(2)).Rows.Cast<DataRow>())["idExceptions"]);
            Assert.Empty(dataLayer.GetNotTratedShowExceptions("S1", "Rui", "", Day, Day.AddDays(2)).Rows);
            Assert.Empty(dataLayer.GetNotTratedShowExceptions("S1", "", "D2", Day, Day.AddDays(2)).Rows);

            // Each setter returns the rows changed: 1 for an existing id, 0 for an unknown one.
            Assert.Equal(1, dataLayer.setExceptionTrated(first, true));
            Assert.Equal(1, dataLayer.setExceptionIgnored(second, true));
            Assert.Equal(0, dataLayer.setExceptionTrated("unknown", true));
            Assert.Empty(dataLayer.GetNotTratedExceptions("S1").Rows);
            // Treated exceptions are still returned by day, but the ignored one is not.
            Assert.Single(dataLayer.GetEmployeeExceptionFromDate("E1", Day).Rows);
            Assert.Empty(dataLayer.GetEmployeeExceptionFromDate("E1", Day.AddDays(1)).Rows);
        }

        [Fact]
        public void D6_MovementIsRecordedClassifiedAndReadBack()
        {
            // Read-back defaults: work code "0", approval level 0, time flag set, and the manual
            // and access flags cleared.
            string id = Add(9, Entry);
            DataRow row = Assert.Single(dataLayer.GetMoviment("E1", Day.AddHours(9)).Rows.Cast<DataRow>());
            Assert.Equal(id, row["idMoviments"]);
            Assert.Equal(Entry, row["movimentType"]);
            Assert.Equal("0", row["workCode"]);
            Assert.Equal(0, row["aprovmentLevel"]);
            Assert.True((bool)row["differentParameters"] && (bool)row["isTimeMoviment"]);
            Assert.False((bool)row["manualyClassified"] || (bool)row["isAccessMoviment"]);

            // The type update also sets the time flag false and the access flag true, as read back
            // below.
            Assert.Equal(1, dataLayer.updateMovimentInsertType(id, 0, false, true, Access));
            Assert.Equal(1, dataLayer.updateManualyClassified(id));
            Assert.Equal(1, dataLayer.updateMovimentWorkCode(id, "1234"));
            // An unknown id changes nothing and returns 0.
            Assert.Equal(0, dataLayer.updateMovimentType("unknown", Exit));
            row = dataLayer.GetMoviment("E1", Day.AddHours(9)).Rows[0];
            Assert.Equal(Access, row["movimentType"]);
            Assert.Equal("1234", row["workCode"]);
            Assert.True((bool)row["manualyClassified"] && (bool)row["isAccessMoviment"]);
            Assert.False((bool)row["isTimeMoviment"]);
        }

        [Fact]
        public void D6_TimeAndWorkCodeQueriesSplitTasksUnapprovedAndAccessMovements()
        {
            Add(9, Entry);
            Add(10, TaskStart, "1234");
            Add(11, Exit, approved: false);
            Add(12, Access, isTime: false);
            Add(18, Exit);

            // Only approved time movements without a work code are listed: the task at 10:00, the
            // unapproved exit at 11:00 and the access row at 12:00 are left out.
            DataTable time = dataLayer.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval("E1", Day, Day.AddDays(1));
            Assert.Equal(Hours(9, 18), Dates(time));
            // DataTable.Select filters the rows in memory; no listed row is marked ignored or
            // ignored for break time.
            Assert.Empty(time.Select("ignoreMove = true OR ignoreToBreakTime = true"));
            // The trailing true adds access movements (12:00); the All variant instead adds the
            // unapproved 11:00 movement.
            Assert.Equal(Hours(9, 12, 18), Dates(dataLayer.GetLastEmployeeMovimentsWithoutWorkCodeFrominterval("E1", Day, Day.AddDays(1), true)));
            Assert.Equal(Hours(9, 11, 18), Dates(dataLayer.GetAllEmployeeMovimentsWithoutWorkCodeFrominterval("E1", Day, Day.AddDays(1))));
            Assert.Equal(Hours(10), Dates(dataLayer.GetLastEmployeeMovimentsWorkCodeFrominterval("E1", Day, Day.AddDays(1))));
            Assert.Equal(Hours(10), Dates(dataLayer.GetLastEmployeeMovimentsFromintervalWithWorkCode("E1", Day, Day.AddDays(1), "1234")));
            Assert.Equal(Hours(10), Dates(dataLayer.GetLastMovimentFromDateTimeExteriorWork(1, "E1", Day.AddHours(18))));
            // This query still returns the unapproved 11:00 movement as the last one before 17:00.
            Assert.Equal(Hours(11), Dates(dataLayer.GetLastTimeMovementFromInterval(1, "E1", Day, Day.AddHours(17))));
            Assert.Equal(Hours(9, 10, 12, 18), Dates(dataLayer.GetLastEmployeeMovimentsFrominterval("E1", Day, Day.AddDays(1))));
            // Only the unapproved 11:00 movement is listed for approval.
            Assert.Equal(Hours(11), Dates(dataLayer.GetLastEmployeeMovimentsFromintervalToApprove("E1", Day, Day.AddDays(1))));
        }

        [Fact]
        public void D6_IgnoredDeletedAndOutOfIntervalMovementsAreNotListed()
        {
            string entry = Add(9, Entry);
            string exit = Add(18, Exit);
            Add(20, Exit);
            // The next movement after 09:00 is 18:00, and the last one before 18:00 is 09:00; the
            // interval starting at 10:00 lists 18:00 and 20:00.
            Assert.Equal(Hours(18), Dates(dataLayer.GetNextMovimentFromDateTime(1, "E1", Day.AddHours(9))));
            Assert.Equal(Hours(9), Dates(dataLayer.GetLastMovimentFromDateTime(1, "E1", Day.AddHours(18))));
            Assert.Equal(Hours(18, 20), Dates(dataLayer.GetLastEmployeeMovimentsFrominterval("E1", Day.AddHours(10), Day.AddDays(1))));

            // An ignored movement drops out of GetMoviment and the last-movement query, but
            // GetMovimentInDB still finds it.
            Assert.Equal(1, dataLayer.setMovimentIgnored(entry, true));
            Assert.Empty(dataLayer.GetMoviment("E1", Day.AddHours(9)).Rows);
            Assert.Single(dataLayer.GetMovimentInDB("E1", Day.AddHours(9)).Rows);
            Assert.Empty(dataLayer.GetLastMovimentFromDateTime(1, "E1", Day.AddHours(18)).Rows);

            // Setting deletedAt hides the row even from GetMovimentInDB; the count of 2 covers the
            // ignored entry and the 20:00 exit, but not the deleted one.
            db.Exec("UPDATE Moviments SET deletedAt = @p0 WHERE idMoviments = @p1", DateTime.Now, exit);
            Assert.Empty(dataLayer.GetMovimentInDB("E1", Day.AddHours(18)).Rows);
            Assert.Equal(Hours(20), Dates(dataLayer.GetLastMovimentFromDate("E1", Day)));
            Assert.Equal(2, dataLayer.getMovimentsCount());
        }

        [Fact]
        public void D6_MovementLogsAreWrittenAndReadByEmployeeAndDevice()
        {
            // Writing a log returns 1; the log before 18:00 is the 09:00 one, the device's latest
            // is 18:00, and the interval lists both.
            Assert.Equal(1, dataLayer.AddMovimentsLogs("E1", Day.AddHours(9), 10, 5, 2024, 1, "DEV"));
            dataLayer.AddMovimentsLogs("E1", Day.AddHours(18), 10, 5, 2024, 1, "DEV");
            Assert.Equal(Hours(9), Dates(dataLayer.GetLastMovimentLogFromDateTime(1, "E1", Day.AddHours(18))));
            Assert.Equal(Hours(18), Dates(dataLayer.GetDeviceLastMovimentLog("DEV")));
            Assert.Equal(Hours(9, 18), Dates(dataLayer.GetEmployeeAllMovimentsLogsFrominterval("E1", Day, Day.AddDays(1))));
        }
    }
}
