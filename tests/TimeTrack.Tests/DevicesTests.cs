/*
 * Exercises the device, PC movement log and construction queries of DataLayer.DataLayer against a
 * TestDb. Each test seeds rows through the data layer's own add methods or directly with
 * db.Insert, then checks lists, lookups and row counts. Assert.Equal compares boxed values with
 * Equals, so the checks depend on exact column types and row order. Lookups that find nothing are
 * expected to give an empty string, and changes, deletes and closes are expected to return the
 * number of rows they touched.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace TimeTrack.Tests
{
    // Jobs D4 (devices and PC movement logs) and D7 (constructions) through DataLayer.DataLayer on a fresh database.
    public class DevicesTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// TestDb; the field initializer runs before the constructor, which lets the constructor
        /// read db.ConnectionString.
        /// </summary>
        private readonly TestDb db = new TestDb();
        private readonly DataLayer.DataLayer dataLayer;

        public DevicesTests()
        {
            dataLayer = new DataLayer.DataLayer(db.ConnectionString);
        }

        /// <summary>
        /// Only name, code, machine number and IP vary, and every other argument is fixed; the
        /// first test checks some of those fixed values, such as cost center CC1, in the listed
        /// row. The returned id is what the lookups are compared with.
        /// </summary>
        private string AddDevice(string name, string code, int number, string ip)
        {
            return dataLayer.addDevices(name, "Gate", true, 1234, ip, 4370, 1, 9600, "ef7d0dac-8a14-409a-9ea6-55cbafc80aa2", true, number, false, 0, true, 60,
                "SN" + number, code, 0, 10, 0, "admin", "secret", false, 0, 0, true, false, false, false, false, "CC1", "B1", "M1", true, 0, false, true, 0,
                false, "", "", "", "", 0, false);
        }

        /// <summary>
        /// Reads the name column in row order, so an assertion on Names also checks the order the
        /// query returns.
        /// </summary>
        private string[] Names(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r["name"].ToString()).ToArray();
        }

        [Fact]
        public void D4_AddedDeviceIsListedAndFoundByCodeNumberAndId()
        {
            string id = AddDevice("Front door", "PC-7", 7, "10.0.0.7");

            DataTable all = dataLayer.getAllDevices();
            // System is listed though no test adds it, so the fresh database already holds that
            // device; here and below the expected orders are alphabetical by name.
            Assert.Equal(new[] { "Front door", "System" }, Names(all));
            DataRow device = all.Rows[0];
            Assert.Equal(new object[] { id, "Front door", "10.0.0.7", 7, true, true, "CC1" },
                new[] { "idDevices", "name", "ipAddress", "number", "isTimeDevice", "exclusiveTaskDevice", "idCostCenter" }.Select(c => device[c]).ToArray());
            Assert.Equal(id, dataLayer.GetIdDeviceByCode("PC-7"));
            Assert.Equal(id, dataLayer.getIdDeviceFromMachineNumber(7));
            Assert.Equal("10.0.0.7", dataLayer.GetIpDeviceFromIdDevice(id));
        }

        [Fact]
        public void D4_ChangedAndDeletedDevices()
        {
            string id = AddDevice("Front door", "PC-7", 7, "10.0.0.7");
            AddDevice("Back door", "PC-8", 8, "10.0.0.8");

            Assert.Equal(1, dataLayer.changeDevices(id, "Main door", "Hall", false, 0, "10.0.0.9", 4370, 1, 9600, "t", true, 9, false, 0, false, 60, "SN9", "PC-9",
                0, 10, 0, "", "", false, 0, 0, false, true, false, false, false, "CC2", "", "", false, 0, false, false, 0, false, "", "", "", "", 0, false));
            Assert.Equal("10.0.0.9", dataLayer.GetIpDeviceFromIdDevice(id));
            // The old code no longer matches after the change, and a lookup that finds nothing
            // gives an empty string rather than null.
            Assert.Equal("", dataLayer.GetIdDeviceByCode("PC-7"));
            Assert.Equal(new[] { "Back door", "Main door", "System" }, Names(dataLayer.getAllDevices()));

            Assert.Equal(1, dataLayer.delDevice(id));
            Assert.Equal(new[] { "Back door", "System" }, Names(dataLayer.getAllDevices()));
            Assert.Equal("", dataLayer.GetIdDeviceByCode("PC-9"));
            Assert.Equal("", dataLayer.getIdDeviceFromMachineNumber(9));
            Assert.Equal("", dataLayer.GetIpDeviceFromIdDevice(id));
            // A second delete of the same id touches no row and returns 0.
            Assert.Equal(0, dataLayer.delDevice(id));
        }

        [Fact]
        public void D4_DevicesByUserAreTheLinkedOnesStillInUse()
        {
            string front = AddDevice("Front door", "PC-7", 7, "10.0.0.7");
            string back = AddDevice("Back door", "PC-8", 8, "10.0.0.8");
            string gone = AddDevice("Old door", "PC-1", 1, "10.0.0.1");
            db.Insert("UsersDevices", "idUsers", "U1", "idDevices", front);
            db.Insert("UsersDevices", "idUsers", "U1", "idDevices", gone);
            // Of U1's links, this one carries deletedAt and the old door device is deleted just
            // below, so only the front door should remain; the U2 link shows that other users'
            // links are not counted.
            db.Insert("UsersDevices", "idUsers", "U1", "idDevices", back, "deletedAt", new DateTime(2024, 1, 1));
            db.Insert("UsersDevices", "idUsers", "U2", "idDevices", back);
            dataLayer.delDevice(gone);

            Assert.Equal(new[] { "Front door" }, Names(dataLayer.getDevicesByUser("U1")));
            Assert.Empty(dataLayer.getDevicesByUser("U3").Rows);
        }

        [Fact]
        public void D4_PcMovementLogsAreListedPerDeviceUntilImported()
        {
            Assert.Equal(1, dataLayer.AddPcMovimentLog(new DateTime(2024, 3, 1, 9, 0, 0), 1, "D1", 12, "login", "ana"));
            dataLayer.AddPcMovimentLog(new DateTime(2024, 3, 1, 8, 0, 0), 0, "D1", 13, "", "rui");
            dataLayer.AddPcMovimentLog(new DateTime(2024, 3, 1, 8, 30, 0), 0, "D2", 14, "", "eva");

            DataTable logs = dataLayer.GetPcMovementsLogs("D1");
            // D1's logs come back oldest first, 8:00 (13) before 9:00 (12), and the D2 log is left
            // out.
            Assert.Equal(new object[] { 13, 12 }, logs.Rows.Cast<DataRow>().Select(r => r["enrollNumber"]).ToArray());
            Assert.Equal(new DateTime(2024, 3, 1, 9, 0, 0), logs.Rows[1]["hora"]);
            Assert.Equal("ana", logs.Rows[1]["activeDirName"]);

            // Marking the 8:00 row imported drops it from the next listing, leaving only 12.
            Assert.Equal(1, dataLayer.SetImportedPcMov(logs.Rows[0]["idPcMovementsTemp"].ToString()));
            Assert.Equal(new object[] { 12 }, dataLayer.GetPcMovementsLogs("D1").Rows.Cast<DataRow>().Select(r => r["enrollNumber"]).ToArray());
        }

        [Fact]
        public void D7_ClosedConstructionLeavesTheActiveList()
        {
            db.Insert("Constructions", "idConstructions", "C1", "name", "Bridge", "active", true);
            db.Insert("Constructions", "idConstructions", "C2", "name", "School", "active", true);

            Assert.Equal(1, dataLayer.closeConstruction("C1"));
            Assert.Equal(new[] { "School" }, Names(dataLayer.getAllConstructions(true)));
            Assert.Equal(new[] { "Bridge" }, Names(dataLayer.getAllConstructions(false)));
            // Closing keeps the row with active set to false, so it is still found by id.
            Assert.False((bool)dataLayer.getConstructionsByID("C1").Rows[0]["active"]);
        }

        [Fact]
        public void D7_ConstructionsByStateNameAndId()
        {
            db.Insert("Constructions", "idConstructions", "C1", "name", "Bridge", "active", true);
            db.Insert("Constructions", "idConstructions", "C2", "name", "Bridge", "active", false);
            // C3 carries deletedAt, so it is missing from the by-name and all-active lists and
            // from the lookup by id, just like the unknown C9.
            db.Insert("Constructions", "idConstructions", "C3", "name", "Road", "active", true, "deletedAt", new DateTime(2024, 1, 1));

            Assert.Equal("C1", Assert.Single(dataLayer.getConstructionsName("Bridge", true).Rows.Cast<DataRow>())["idConstructions"]);
            Assert.Equal("C2", Assert.Single(dataLayer.getConstructionsName("Bridge", false).Rows.Cast<DataRow>())["idConstructions"]);
            Assert.Empty(dataLayer.getConstructionsName("Road", true).Rows);
            Assert.Equal(new[] { "Bridge" }, Names(dataLayer.getAllConstructions(true)));
            Assert.Empty(dataLayer.getConstructionsByID("C3").Rows);
            Assert.Empty(dataLayer.getConstructionsByID("C9").Rows);
            Assert.Equal(0, dataLayer.closeConstruction("C9"));
        }
    }
}
