/*
 * Checks how Logic reads its global settings from the scenario database and when an employee's own
 * rows replace them through EmployeeParameters. Settings are written before scenario.Logic() is
 * called. Load then rebuilds EmployeeParameters from a freshly read employee row, so flipping the
 * employee flags between loads shows which source each value comes from. A second test covers the
 * Parameters converters, the month names and the department list built for queries.
 */
using System.Collections.Generic;
using System.Data;
using Data;
using time.track.logic;
using Xunit;

namespace TimeTrack.Tests
{
    // J29: the settings that Logic loads from the database, and the per-employee overrides.
    public class SettingsTests
    {
        /// <summary>
        /// xUnit creates one scenario per test, so settings written in one test never reach
        /// another.
        /// </summary>
        private readonly LogicScenario scenario = new LogicScenario();

        private EmployeeParameters Load(Logic logic)
        {
            var employeeParameters = new EmployeeParameters(logic);
            // The employee row is read again on each call, so UPDATEs made between loads take
            // effect.
            employeeParameters.GetEmployeeParameters(logic.DbMethods.getEmployee(LogicScenario.Employee, false), LogicScenario.Employee, true, true);
            return employeeParameters;
        }

        [Fact]
        public void J29_SettingsComeFromTheDatabaseAndEmployeeRowsOverrideThem()
        {
            scenario.Setting("AutomaticAnalyseMovs", "1");
            scenario.Setting("timeBetweenMovs", "60");
            scenario.Setting("VacationsDays", "22.5");
            scenario.Setting("ExtraHourNightShift", "22:00");
            scenario.Setting("HourPackageDayToUse", "23456");
            scenario.Setting("UseHourPackage", "true");
            // These flags tell the load to use the employee's own parameter and package rows
            // instead of the global settings.
            scenario.Db.Exec("UPDATE Employees SET differentParameters = 1, hoursPackage = 1, differentPackageHoursConfigurations = 1");
            // The employee's own parameters: a night-shift start of 21:00, and "30", which becomes
            // MinExtraHoursToExport below.
            new Employees { ConnectionString = scenario.Db.ConnectionString }.AddEmployeesParameters(LogicScenario.Employee, "21:00", "07:00", "30",
                true, true, true, true, true, false, "GMT", true, false, true, false, true, false, false);
            // An employee-level package value of 17, which replaces the global "23456" while
            // differentPackageHoursConfigurations is on.
            scenario.Db.Insert("EmployeesPackageHours", "idEmployeesPackageHours", "PH1", "idEmployees", LogicScenario.Employee, "name", "hourPackageDayToUse", "value", "17");

            Logic logic = scenario.Logic();
            Assert.True(logic.Parameters.AutomaticAnalyseMovs);
            Assert.Equal(60, logic.Parameters.TimeBetweenMovs);
            Assert.Equal(22.5, logic.Parameters.VacationsDays);
            // IgnoreHolidays was never set, so it reads false.
            Assert.False(logic.Parameters.IgnoreHolidays);
            Assert.Single(logic.Parameters.AllAuxTab.Schedules.Rows);

            EmployeeParameters employee = Load(logic);
            // 21 comes from the employee row, not from the global 22:00.
            Assert.Equal(21, employee.ExtraHourNightShift.Hour);
            Assert.True(employee.MandatoryToMake4Movements && employee.RequiredApprovalMovementsOutsideSchedule);
            Assert.Equal(30, employee.MinExtraHoursToExport);
            Assert.Equal("17", employee.HourPackageDayToUse);

            // With both flags off, the same load falls back to the global night start and the
            // global package days.
            scenario.Db.Exec("UPDATE Employees SET differentParameters = 0, differentPackageHoursConfigurations = 0");
            employee = Load(logic);
            Assert.Equal(22, employee.ExtraHourNightShift.Hour);
            Assert.False(employee.RequiredApprovalMovementsOutsideSchedule);
            // MandatoryToMake4Movements stays true in both loads, while
            // RequiredApprovalMovementsOutsideSchedule does not.
            Assert.True(employee.MandatoryToMake4Movements);
            Assert.Equal("23456", employee.HourPackageDayToUse);
        }

        [Fact]
        public void J29_ConvertersAndAuxiliaryLists()
        {
            Logic logic = scenario.Logic();
            // A one-row table with name and value columns, in the shape ConvertToBolean reads.
            var row = new DataTable { Columns = { "name", "value" } }.Rows.Add("x", "abc");
            Assert.True(logic.Parameters.ConvertToBolean(row));
            row["value"] = "False";
            Assert.False(logic.Parameters.ConvertToBolean(row));
            // The two converters disagree on "abc": the row converter gives true, the string
            // converter gives false.
            Assert.False(logic.Parameters.ConvertStringToBoolean("abc"));
            Assert.True(logic.Parameters.ConvertStringToBoolean("1"));
            Assert.Equal("es-ES", logic.Parameters.GetStringLanguage(Parameters.AppLanguage.es_ES));

            Assert.Equal(12, logic.Parameters.Months.Count);
            // The month names are in Portuguese, with January first.
            Assert.Equal("Janeiro", logic.Parameters.Months[0]);
            // The list is quoted so it can go straight into an SQL IN clause.
            Assert.Equal($"'{LogicScenario.Department}'", logic.Parameters.AllAuxTab.ListDepartments);

            logic.Parameters.AllAuxTab.Departments.Clear();
            // After Departments is cleared, the reload yields the single quoted id asserted here.
            logic.Parameters.LoadListDepartments();
            Assert.Equal("'88ef540a-3a00-4187-9cd8-89bd5877e692'", logic.Parameters.AllAuxTab.ListDepartments);
            logic.Parameters.UserAutentication.UserRoles = new Dictionary<string, string> { ["d6368de2-7c4b-4ca1-a3a1-9f4d8b74ca2d"] = "admin" };
            // With this admin role in UserRoles, the reload leaves the list empty.
            logic.Parameters.LoadListDepartments();
            Assert.Equal("", logic.Parameters.AllAuxTab.ListDepartments);
        }
    }
}
