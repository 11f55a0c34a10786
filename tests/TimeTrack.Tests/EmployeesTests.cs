/*
 * Checks Data.Employees against a TestDb that the constructor seeds with one department, two
 * employees and two absence reasons. Each test adds its own rows with db.Insert or AddAbsence and
 * calls Employees methods. It then reads the results back from the returned tables, or straight
 * from the database through db.Query and db.Scalar. Several methods take employee or department
 * ids as ready-quoted text lists such as "'E1', 'E2'". Many update and delete methods are expected
 * to return 0 even when the change is made, so the checks that follow each call confirm the change
 * instead.
 */
using System;
using System.Data;
using System.Linq;
using Data;
using Xunit;

namespace TimeTrack.Tests
{
    // Jobs D9 to D14 through Data.Employees on a fresh database.
    public class EmployeesTests
    {
        /// <summary>
        /// Reason id given to the absences that DeleteAllEmployeesSystemFaults is expected to pick
        /// up; absences with reason R1 stay in place.
        /// </summary>
        private const string SystemFault = "64696ecc-4ffd-4e76-b646-67b947444cbb";
        private readonly TestDb db = new TestDb();
        private readonly Employees employees;

        public EmployeesTests()
        {
            employees = new Employees { ConnectionString = db.ConnectionString };
            db.Insert("Department", "idDepartment", "D1", "name", "Sales");
            // E1 with auxiliar "0101" is expected on the birthday list for 1 January 2024 only. E2
            // with "-1" is expected for both 1 and 2 January until UpdateEmployee changes E2.
            db.Insert("Employees", "idEmployees", "E1", "number", 1, "name", "Ana", "idDepartment", "D1", "enable", true, "typeOfApproval", 0, "auxiliar", "0101");
            db.Insert("Employees", "idEmployees", "E2", "number", 2, "name", "Rui", "idDepartment", "D1", "enable", true, "typeOfApproval", 3, "auxiliar", "-1");
            db.Insert("Reasons", "idReasons", "R1", "name", "Doctor");
            db.Insert("Reasons", "idReasons", "R2", "name", "Training");
        }

        /// <summary>
        /// Adds a two-hour absence for E1 and links it through EmployeeAbsences; approved fills
        /// both approval columns, so false leaves it pending for the admin lists.
        /// </summary>
        private void AddAbsence(string id, string reason, DateTime start, bool approved, string comments = "")
        {
            db.Insert("Absences", "idAbsences", id, "startDate", start, "endDate", start.AddHours(2), "numberDays", 0, "reason", reason, "comments", comments,
                "approved", approved, "approvedBySuperior", approved);
            db.Insert("EmployeeAbsences", "idEmployee", "E1", "idAbsences", id);
        }

        [Fact]
        public void D9_RequestsOverviewAndAbsencesToApprove()
        {
            AddAbsence("A1", "R1", new DateTime(2024, 5, 10, 9, 0, 0), false);
            db.Insert("TrackingRequests", "idTrackingRequests", "T1", "typeOfTracking", "absences", "idGeneral", "A1", "idEmployeesRequest", "E1",
                "idEmployeesWhoMadeTheRequest", "E1", "dateRequest", new DateTime(2024, 3, 15));

            // With the last argument false, the March range is matched against the request date of
            // 15 March; with true, as in the next test, it is matched against the absence itself
            // on 10 May.
            DataTable requests = employees.getTrackingRequestsCompleteByEmployeeAndDate("'E1'", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), false);
            DataRow request = Assert.Single(requests.Rows.Cast<DataRow>());
            Assert.Equal("absences", request["typeOfTracking"]);
            Assert.Equal("Ana", request["name"]);
            // No approval has been recorded, and the unset approvedRejected column comes back as
            // an empty string.
            Assert.Equal("", request["approvedRejected"]);

            DataTable toApprove = employees.GetAbsencesToApproveAdmin("E1").Tables[0];
            Assert.Equal("Doctor", Assert.Single(toApprove.Rows.Cast<DataRow>())["nameReason"]);

            // Returns 0 although the reason does change, as the by-date list below shows Training.
            Assert.Equal(0, employees.UpdateAbsencesReason("A1", "R2"));
            toApprove = employees.GetAbsencesToApproveAdminByDate("E1", new DateTime(2024, 5, 1), new DateTime(2024, 5, 31)).Tables[0];
            Assert.Equal("Training", Assert.Single(toApprove.Rows.Cast<DataRow>())["nameReason"]);
        }

        [Fact]
        public void D9_TrackingRequestsBySearchDateAndApprover()
        {
            AddAbsence("A1", "R1", new DateTime(2024, 5, 10, 9, 0, 0), false);
            db.Insert("TrackingRequests", "idTrackingRequests", "T1", "typeOfTracking", "absences", "idGeneral", "A1", "idEmployeesRequest", "E1",
                "idEmployeesWhoMadeTheRequest", "E1", "dateRequest", new DateTime(2024, 3, 15), "approvedRejected", "true",
                "idEmployeesApprovedRejected", "E2", "dateApprovedRejected", new DateTime(2024, 3, 16));

            Assert.Empty(employees.getTrackingRequestsCompleteByEmployeeAndDate("'E1'", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), true).Rows);
            DataRow byOccurrence = Assert.Single(employees.getTrackingRequestsCompleteByEmployeeAndDate("'E1'", new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), true).Rows.Cast<DataRow>());
            // nameEmployeeApprove is the name of idEmployeesApprovedRejected, here E2, Rui.
            Assert.Equal("Rui", byOccurrence["nameEmployeeApprove"]);
            Assert.Equal(new DateTime(2024, 3, 16), byOccurrence["dateApprovedRejected"]);

            // The department form filters on the employees of D1, so E1's request is found through
            // its department.
            DataRow byDepartment = Assert.Single(employees.getTrackingRequestsCompleteByDepartmentsAndDate("'D1'", new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), false).Rows.Cast<DataRow>());
            Assert.Equal("E1", byDepartment["idEmployeesRequest"]);
            Assert.Equal("Rui", byDepartment["nameEmployeeApprove"]);
        }

        [Fact]
        public void D9_ApprovedAbsencesAreNotToApprove()
        {
            AddAbsence("A1", "R1", new DateTime(2024, 5, 10, 9, 0, 0), true);
            // An approved absence is not waiting for approval.
            Assert.Empty(employees.GetAbsencesToApproveAdmin("E1").Tables[0].Rows);
            AddAbsence("A2", "R1", new DateTime(2024, 6, 10, 9, 0, 0), false);
            // A2 is pending but dated 10 June, outside the May range.
            Assert.Empty(employees.GetAbsencesToApproveAdminByDate("E1", new DateTime(2024, 5, 1), new DateTime(2024, 5, 31)).Tables[0].Rows);
        }

        [Fact]
        public void D9_DeleteAllEmployeesSystemFaultsOnlyTakesUncommentedFaultsInThePeriod()
        {
            AddAbsence("A1", "R1", new DateTime(2024, 5, 10, 9, 0, 0), true);
            AddAbsence("A2", SystemFault, new DateTime(2024, 5, 11, 9, 0, 0), true);
            AddAbsence("A3", SystemFault, new DateTime(2024, 5, 12, 9, 0, 0), true, "justified");
            AddAbsence("A4", SystemFault, new DateTime(2024, 6, 12, 9, 0, 0), true);

            // Only A2 matches: A1 has reason R1, A3 has a comment and A4 falls in June. The range
            // ends at 23:59:59, so the whole of 31 May counts.
            employees.DeleteAllEmployeesSystemFaults("'E1'", new DateTime(2024, 5, 1), new DateTime(2024, 5, 31, 23, 59, 59));

            var deleted = db.Query("SELECT idAbsences FROM Absences WHERE deletedAt IS NOT NULL").Rows.Cast<DataRow>().Select(r => r[0]).ToArray();
            Assert.Equal(new object[] { "A2" }, deleted);
            // The delete marks the absence with deletedAt but leaves all four EmployeeAbsences
            // links undeleted.
            Assert.Equal(4, db.Scalar("SELECT COUNT(*) FROM EmployeeAbsences WHERE deletedAt IS NULL"));
        }

        [Fact]
        public void D9_VacationsToApproveOverallAndOlderVacations()
        {
            // Here approved is false and approvedBySuperior is true, and V1 is expected on the
            // admin's to-approve list.
            db.Insert("Vacations", "idVacations", "V1", "startDate", new DateTime(2024, 8, 1), "endDate", new DateTime(2024, 8, 2), "numberDays", 2,
                "approved", false, "approvedBySuperior", true);
            db.Insert("EmployeeVacations", "idEmployees", "E1", "idVacations", "V1");
            db.Insert("VacationsResume", "idVacationsResume", "VR1", "idEmployee", "E1", "year", 2024, "total", 22, "used", 0, "older", 3, "olderApproved", false);

            Assert.Equal("V1", Assert.Single(employees.GetVacationsToApproveAdmin("E1").Tables[0].Rows.Cast<DataRow>())["idVacations"]);
            Assert.Single(employees.GetVacationsByDepartment("D1", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)).Rows);
            // The overall summary is per year: the 2024 resume row is found, and 2023 has none.
            Assert.Single(employees.GetEmployeesVacationsOverall("'E1'", 2024).Tables[0].Rows);
            Assert.Empty(employees.GetEmployeesVacationsOverall("'E1'", 2023).Tables[0].Rows);

            // The older column is read as a double, so the expected value must be 3.0, not 3.
            Assert.Equal(3.0, Assert.Single(employees.GetOlderVacationsToApprove("E1", 2024).Tables[0].Rows.Cast<DataRow>())["older"]);
            employees.UpdateVacationsResumeOlderApproved("VR1", true);
            // Once olderApproved is set, the resume no longer appears.
            Assert.Empty(employees.GetOlderVacationsToApprove("E1", 2024).Tables[0].Rows);
        }

        [Fact]
        public void D10_EmployeeRecordsAndHierarchy()
        {
            Assert.Equal(0, employees.UpdateEmployee("E1", 11, "Ana Sá", new DateTime(1990, 1, 1), true, "RH11", 1));
            Assert.Equal(0, employees.UpdateEmployeeInfo("E1", 1, 0, true, false, true, true));
            Assert.Equal(0, employees.UpdateEmployeeMaritalStatus("E1", 2));
            Assert.Equal(0, employees.UpdateEmployeeGender("E1", 2));
            Assert.Equal(0, employees.UpdateEmployeePackageHoursDifferentConfigurations("E1", true));
            db.Insert("Department", "idDepartment", "D2", "name", "Support");
            Assert.Equal(0, employees.UpdateEmployeeDepartment("E1", "D2"));

            // Reads the raw row without Employees, so the checks see the stored column values and
            // types.
            DataRow stored = db.Query("SELECT * FROM Employees WHERE idEmployees = 'E1'").Rows[0];
            Assert.Equal(11, stored["number"]);
            Assert.Equal("RH11", stored["rhEmployeeNumber"]);
            Assert.Equal(2, stored["gender"]);
            Assert.Equal(2, stored["maritalStatus"]);
            Assert.Equal(1, stored["removeLunchHour"]);
            Assert.True((bool)stored["ignoreHolidays"] && (bool)stored["differentPackageHoursConfigurations"]);
            Assert.False((bool)stored["ignoreExtraHours"]);
            Assert.Equal("D2", employees.GetEmployeeDepartment("E1").Rows[0]["idDepartment"]);

            db.Insert("EmployeeSuperior", "idEmployees", "E1", "idEmployeesSuperior", "E2", "level", 1, "typeOfLevel", "0");
            DataRow superior = Assert.Single(employees.GetAllEmployeeSuperior("'E1'").Rows.Cast<DataRow>());
            Assert.Equal("Rui", superior["nameSup"]);
            // The subordinate list shows the name set by UpdateEmployee above, Ana Sá, not the
            // seeded Ana.
            Assert.Equal("Ana Sá", Assert.Single(employees.GetAllEmployeeSubordinate("'E2'").Rows.Cast<DataRow>())["name"]);
            // Of the two ids, only E2 has no EmployeeSuperior row, since E1's superior was just
            // added.
            Assert.Equal("Rui", Assert.Single(employees.GetAllEmployeeWithoutSuperior("'E1', 'E2'").Rows.Cast<DataRow>())["name"]);
        }

        [Fact]
        public void D10_DateOfBirthIsStoredEncryptedAndBirthdaysMatchTheAuxiliarColumn()
        {
            employees.UpdateEmployee("E1", 1, "Ana", new DateTime(1990, 1, 1), true, "", 1);
            string stored = db.Scalar("SELECT dateBirth FROM Employees WHERE idEmployees = 'E1'").ToString();
            // The stored dateBirth does not contain the year as text, yet the birthday list
            // returns it as the plain string 1990-01-01 00:00:00, so the value is turned back on
            // the way out.
            Assert.DoesNotContain("1990", stored);

            DataTable birthdays = employees.GetEmployeesListOfBirthday(new DateTime(2024, 1, 1));
            Assert.Equal(new[] { "E1", "E2" }, birthdays.Rows.Cast<DataRow>().Select(r => r["idEmployees"].ToString()).ToArray());
            Assert.Equal("1990-01-01 00:00:00", birthdays.Rows[0]["dateBirth"]);
            Assert.Equal(new[] { "E2" }, employees.GetEmployeesListOfBirthday(new DateTime(2024, 1, 2)).Rows.Cast<DataRow>().Select(r => r["idEmployees"]).ToArray());

            employees.UpdateEmployee("E2", 2, "Rui", new DateTime(1980, 1, 1), false, "", 1);
            // After this update, E2 is no longer listed on 1 January.
            Assert.Equal(new[] { "E1" }, employees.GetEmployeesListOfBirthday(new DateTime(2024, 1, 1)).Rows.Cast<DataRow>().Select(r => r["idEmployees"]).ToArray());
        }

        [Fact]
        public void D10_And_D14_DetailAccessFlagsFollowTheBiometricsAndTheirCleanUp()
        {
            db.Exec("UPDATE Employees SET password = '1234' WHERE idEmployees = 'E1'");
            db.Insert("EmployeesRfidCards", "idEmployeesRfidCards", "C1", "idEmployees", "E1", "idRfidCards", "RC1");
            db.Insert("EmployeesFaceVisibleLight", "idEmployees", "E1");
            db.Insert("EmployeesBioPhoto", "idEmployees", "E1");
            db.Insert("Palm", "idEmployees", "E1");

            DataRow ana = employees.GetEmployeesDetailAccess().Rows[0];
            // password is a bool saying whether a password is set, while passwordData carries the
            // password text itself.
            Assert.Equal(typeof(bool), ana.Table.Columns["password"].DataType);
            // card comes from the EmployeesRfidCards row, and faceVisibleLight, bioPhoto and
            // hasPalm come from their own rows; fingerPrint and face are false because nothing was
            // inserted for them.
            Assert.Equal(new object[] { true, true, false, false, true, true, true, "1234" },
                new[] { "password", "card", "fingerPrint", "face", "faceVisibleLight", "bioPhoto", "hasPalm", "passwordData" }.Select(c => ana[c]).ToArray());
            // E2 has no password, so its flag is false.
            Assert.False((bool)employees.GetEmployeesDetailAccess().Rows[1]["password"]);

            Assert.Equal(0, employees.DeleteEmployeeFaceVisibleLightAll("E1"));
            Assert.Equal(0, employees.DeleteEmployeeBioPhotoAll("E1"));
            Assert.Equal(0, employees.DeleteEmployeePalmAll("E1"));
            ana = employees.GetEmployeesDetailAccess().Rows[0];
            // The three delete-all calls return 0, but all three flags turn false.
            Assert.False((bool)ana["faceVisibleLight"] || (bool)ana["bioPhoto"] || (bool)ana["hasPalm"]);
        }

        [Fact]
        public void D11_EmployeeSettingsAndLinks()
        {
            Assert.Equal(0, employees.AddEmployeesParameters("E1", "22:00", "06:00", "30", true, false, true, false, false, false, "0", true, false, false, false, true, false, true));
            DataTable parameters = employees.GetEmployeesParameters("E1");
            // The call stores 17 name/value rows, and boolean settings come back as text such as
            // "1".
            Assert.Equal(17, parameters.Rows.Count);
            Assert.Equal("22:00", parameters.Select("name = 'initHourNightShift'")[0]["value"]);
            Assert.Equal("1", parameters.Select("name = 'mandatoryToMake4Movements'")[0]["value"]);
            employees.DeleteEmployeesParameters("E1");
            // DeleteEmployeesParameters removes all 17 rows.
            Assert.Empty(employees.GetEmployeesParameters("E1").Rows);

            db.Insert("Zones", "idZones", "Z1", "name", "Lisbon");
            string idEmployeesZones = employees.AddEmployeesZones("E1", "Z1");
            Assert.Equal("Lisbon", Assert.Single(employees.GetEmployeesZones("E1").Rows.Cast<DataRow>())["name"]);
            Assert.Equal(0, employees.DeleteEmployeesZones(idEmployeesZones));
            Assert.Empty(employees.GetEmployeesZones("E1").Rows);

            db.Insert("TaskManagement", "idTaskManagement", "TM1", "code", "55", "name", "Painting");
            string idTask = employees.AddEmployeesTaskManagement("E1", "TM1");
            // codeName joins the task's code and name with " - ".
            Assert.Equal("55 - Painting", Assert.Single(employees.GetEmployeesTaskManagement("E1").Rows.Cast<DataRow>())["codeName"]);
            employees.DeleteEmployeesTaskManagement(idTask);
            Assert.Empty(employees.GetEmployeesTaskManagement("E1").Rows);

            string idNotAllow = employees.AddEmployeesNotAllowVacations("E1", new DateTime(2024, 8, 1), new DateTime(2024, 8, 31));
            // endDate comes back as a DateTime.
            Assert.Equal(new DateTime(2024, 8, 31), Assert.Single(employees.GetEmployeesNotAllowVacations("E1").Rows.Cast<DataRow>())["endDate"]);
            employees.DeleteEmployeesNotAllowVacations(idNotAllow);
            Assert.Empty(employees.GetEmployeesNotAllowVacations("E1").Rows);
        }

        [Fact]
        public void D12_TeleworkPicturesByPeriodAndByMovementOption()
        {
            byte[] picture = { 1, 2, 3, 255 };
            Assert.Equal(1, employees.SaveTeleworkPictures("in.jpg", picture, "E1", new DateTime(2024, 5, 10, 9, 0, 0), 1, "M1"));
            employees.SaveTeleworkPictures("out.jpg", picture, "E1", new DateTime(2024, 5, 10, 18, 0, 0), 0, "M1");

            DataTable pictures = employees.GetTeleworkPictures("'E1'", new DateTime(2024, 5, 10), new DateTime(2024, 5, 10, 23, 59, 59));
            // Both pictures of 10 May come back, in then out, and the bytes, 255 included, match
            // the saved array.
            Assert.Equal(new[] { "in.jpg", "out.jpg" }, pictures.Rows.Cast<DataRow>().Select(r => r["imageName"]).ToArray());
            Assert.Equal(picture, pictures.Rows[0]["imageBytes"]);
            Assert.Empty(employees.GetTeleworkPictures("'E1'", new DateTime(2024, 5, 11), new DateTime(2024, 5, 12)).Rows);

            // Option 0 returns both pictures of M1, option 1 only the one saved with 1 (in.jpg),
            // and option 2 only the one saved with 0 (out.jpg).
            Assert.Equal(2, employees.GetTeleworkPicturesByMovement("M1", 0).Rows.Count);
            Assert.Equal("in.jpg", Assert.Single(employees.GetTeleworkPicturesByMovement("M1", 1).Rows.Cast<DataRow>())["imageName"]);
            Assert.Equal("out.jpg", Assert.Single(employees.GetTeleworkPicturesByMovement("M1", 2).Rows.Cast<DataRow>())["imageName"]);
        }

        [Fact]
        public void D13_VisitorsToNotifyUntilNotified()
        {
            db.Insert("Visitors", "idVisitors", "VI1", "number", 7, "name", "Guest", "email", "g@x.pt");
            db.Insert("VisitorsNotification", "idVisitorsNotification", "VN1", "idVisitors", "VI1", "idEmployees", "E1", "notify", true);
            db.Insert("VisitorsNotification", "idVisitorsNotification", "VN2", "idVisitors", "VI1", "idEmployees", "E2", "notify", false);

            // Only VN1 has notify set, so only Ana's notification is listed; after
            // UpdateVisitorsNotification it is gone.
            DataRow visitor = Assert.Single(employees.GetVisitorsToNotify().Rows.Cast<DataRow>());
            Assert.Equal("Ana", visitor["employeeName"]);
            Assert.Equal(0, employees.UpdateVisitorsNotification("VN1"));
            Assert.Empty(employees.GetVisitorsToNotify().Rows);
        }

        [Fact]
        public void D14_TerminalCommandsAreQueued()
        {
            string id = employees.addUserToDevice("12", "Ana", "0", "", "99", "1", "1", "SN1", "-1", "DEV1", "U1");
            string command = db.Scalar("SELECT COMMAND FROM CommandsGRPS WHERE idCommandsGRPS = @p0", id).ToString();
            // Fields are tab-separated. With "-1" as the ninth argument, the card comes from the
            // fifth argument, written in brackets as [99], while "777" in the second call gives
            // Card=777.
            Assert.Equal("DATA UPDATE USERINFO PIN=12\tName=Ana\tPri=0\tPasswd=\tCard=[99]\tGrp=1\tTZ=1", command);
            // Besides the CommandsGRPS text, a Commands row is queued for DEV1 whose parameters
            // begin with the PIN and True.
            DataRow queued = db.Query("SELECT idDevice, idTypeCommand, parameters FROM Commands").Rows[0];
            Assert.Equal("DEV1", queued["idDevice"]);
            Assert.StartsWith("12|True", queued["parameters"].ToString());

            employees.addUserToDevice("12", "Ana", "0", "", "99", "1", "1", "SN1", "777", "DEV1", "U1");
            employees.addUserFPToDevice("12", "0", "1", "ABCD", "SN1", "DEV1", "U1");
            // Ordering by createdAt gives the first user command, then the second one with
            // Card=777, then the fingerprint command, whose Size=4 is the length of ABCD.
            var commands = db.Query("SELECT COMMAND FROM CommandsGRPS WHERE STATE = 0 AND serialNumber = 'SN1' ORDER BY createdAt").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
            Assert.Contains("Card=777", commands[1]);
            Assert.Equal("DATA UPDATE FINGERTMP PIN=12\tFID=0\tSize=4\tValid=1\tTMP=ABCD", commands[2]);
        }
    }
}
