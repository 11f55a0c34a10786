/*
 * Tests the real-time hour balance calls of DataLayer.DataLayer. Single entries are written and
 * read back by day. Per-type totals add up minutes but leave out other employees, other types,
 * later dates and deleted rows. Per-employee-and-type balance rows are updated in place.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace TimeTrack.Tests
{
    // Job D3 (real-time hour balance) through DataLayer.DataLayer on a fresh database.
    public class HoursPackageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each Fact, so every test gets its own TestDb and starts
        /// with no hour rows.
        /// </summary>
        private readonly DataLayer.DataLayer dataLayer = new DataLayer.DataLayer(new TestDb().ConnectionString);
        private static readonly DateTime Day = new DateTime(2024, 5, 10);

        [Fact]
        public void D3_AnEntryWrittenIsReadBackOnItsDay()
        {
            string id = dataLayer.InsertHourPackageRealTimeDB("E1", "1", Day.AddHours(18), 45);
            // The 18:00 entry is found by a query on the bare date, and Assert.Single also fails
            // if a second row appears.
            DataRow entry = Assert.Single(dataLayer.GetRealHourBalanceByEmployeeDate("E1", Day).Rows.Cast<DataRow>());
            Assert.Equal(new object[] { id, "1", Day.AddHours(18), 45 }, new[] { "idHoursPackageRealTime", "idType", "date", "minutes" }.Select(c => entry[c]).ToArray());
        }

        [Fact]
        public void D3_TotalsByTypeAndDateLeaveOutOtherTypesLaterAndDeletedEntries()
        {
            Assert.Equal(1, dataLayer.InsertHourBalanceDate("E1", "1", Day.AddHours(18), 30));
            string later = dataLayer.InsertHourPackageRealTimeDB("E1", "1", Day.AddDays(1).AddHours(18), 20);
            string deleted = dataLayer.InsertHourPackageRealTimeDB("E1", "1", Day.AddHours(19), 100);
            dataLayer.InsertHourPackageRealTimeDB("E1", "2", Day.AddHours(18), -15);
            dataLayer.InsertHourPackageRealTimeDB("E2", "1", Day.AddHours(18), 7);
            Assert.Equal(1, dataLayer.DeleteHourPackageRealDB(deleted));

            // Type 1 for E1 sums 30 + 20 = 50: the 100 is deleted, the -15 is type 2 and the 7
            // belongs to E2.
            Assert.Equal(50, dataLayer.GetRealHourBalanceByEmployeeTotalByType("E1", 1));
            // The cut-off of Day 23:00 keeps only the 30; the 20 falls a day later.
            Assert.Equal(30, dataLayer.GetRealHourBalanceByEmployeeTotalByTypeDT("E1", "1", Day.AddHours(23)).Rows[0]["minutes"]);
            // A cut-off at midnight comes before the 18:00 entry and gives no row at all, not a
            // zero row.
            Assert.Empty(dataLayer.GetRealHourBalanceByEmployeeTotalByTypeDT("E1", "1", Day).Rows);
            Assert.Equal(-15, Assert.Single(dataLayer.GetRealHourBalanceByEmployeeDateType("E1", Day, "2").Rows.Cast<DataRow>())["minutes"]);
            // Between Day and two days later E1 has 30, 20 and -15 left: three rows.
            Assert.Equal(3, dataLayer.GetRealHourBalanceByEmployeeBetweenDate("E1", Day, Day.AddDays(2)).Rows.Count);

            Assert.Equal(1, dataLayer.UpdateHourPackageRealDB(later, "E1", "2", Day.AddHours(20), 25));
            // Moving the 20 to type 2 as 25 leaves type 1 at 30 and makes type 2 -15 + 25 = 10.
            Assert.Equal(30, dataLayer.GetRealHourBalanceByEmployeeTotalByType("E1", 1));
            Assert.Equal(10, dataLayer.GetRealHourBalanceByEmployeeTotalByType("E1", 2));
        }

        [Fact]
        public void D3_TheBalanceOfAnEmployeeAndTypeIsUpdatedInPlace()
        {
            string id = dataLayer.InsertHourPackageRealTimeResumeDB("E1", "1", 30, Day);
            string other = dataLayer.InsertHourPackageRealTimeResumeDB("E1", "2", 5, Day);
            // Updating by employee and type returns the id of the existing row, which also takes
            // the new date.
            Assert.Equal(id, dataLayer.UpdateHourPackageRealResumeOfEmpAndTypeDB("E1", "1", 90, Day.AddDays(1)));
            // With no row for type 3 the call returns "-1", and the totals below show that it adds
            // none.
            Assert.Equal("-1", dataLayer.UpdateHourPackageRealResumeOfEmpAndTypeDB("E1", "3", 90, Day.AddDays(1)));
            Assert.Equal(other, dataLayer.UpdateHourPackageRealResumeDB(other, "E1", "2", 8));

            DataTable totals = dataLayer.GetRealHourBalanceByEmployeeTotal("E1");
            Assert.Equal(new object[] { 90, 8 }, totals.Rows.Cast<DataRow>().Select(r => r["minutes"]).ToArray());
            Assert.Equal(Day.AddDays(1), totals.Rows[0]["date"]);

            Assert.Equal(1, dataLayer.DeleteHourPackageRealResumeDB(other));
            Assert.Equal(id, Assert.Single(dataLayer.GetRealHourBalanceByEmployeeTotal("E1").Rows.Cast<DataRow>())["idHoursPackageRealTimeResume"]);
        }
    }
}
