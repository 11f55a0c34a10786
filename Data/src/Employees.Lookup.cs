/*
 * Reads employees by id, by number, by device number or by active RFID card, and lists the enabled
 * ones. It also reads and updates an employee's automatic in/out rows. getEmployee and
 * getAllEmployeesDetails share one column list, and every query here skips rows whose deletedAt is
 * set.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    public partial class Employees : MainObject
    {
        /// <summary>
        /// Shared select list for the two detail readers. Every column carries the alias e, so a
        /// column added here appears in both readers and only works where the Employees table is
        /// aliased as e.
        /// </summary>
        private const string SQL_Employee_Columns = "e.idEmployees, e.number, e.name, e.joinDate, e.publicFunctionJoinDate, e.humanResourcesArea, e.companyEmail, e.personalEmail, "
            + "e.companyMobilePhone, e.personalMobilePhone, e.differentParameters, e.differentTypeExtraHours, e.differentPackageHoursConfigurations, e.hoursPackage, "
            + "e.allowAllZones, e.removeLunchHour, e.removeLunchHourWithoutMoviments, e.idCountry, e.ignoreExtraHours, e.ignoreHolidays, e.workCity";

        // The join dates come encrypted, and decrypted when asked.
        public DataTable getEmployee(string idEmployee, bool decrypt)
        {
            DataTable employee = GetFromDBDataTable("SELECT " + SQL_Employee_Columns + " FROM Employees e WHERE e.deletedAt IS NULL AND e.idEmployees = @idEmployees",
                new SqlParameter("@idEmployees", idEmployee));
            // decryptEmployees runs only when decrypt is true and the read returned a table;
            // otherwise the table, or null, comes back exactly as read.
            return decrypt && employee != null ? decryptEmployees(employee) : employee;
        }

        // The enabled employees, with getEmployee's columns and the id once more as "id".
        public DataTable getAllEmployeesDetails()
        {
            // Only rows with enable = 1 are listed, ordered by number, and they are never passed
            // through decryptEmployees.
            return GetFromDBDataTable("SELECT e.idEmployees AS id, " + SQL_Employee_Columns + " FROM Employees e WHERE e.deletedAt IS NULL AND e.enable = 1 ORDER BY e.number");
        }

        public DataTable GetEmployeeFromNumber(int number)
        {
            return GetFromDBDataTable("SELECT idEmployees, number, name FROM Employees WHERE deletedAt IS NULL AND number = @number", new SqlParameter("@number", number));
        }

        public DataTable GetEmployeeFromDeviceNumber(int enrollNumber)
        {
            // enrollNumber is matched against the deviceNumber column, not against number.
            return GetFromDBDataTable("SELECT idEmployees, number, name FROM Employees WHERE deletedAt IS NULL AND deviceNumber = @deviceNumber", new SqlParameter("@deviceNumber", enrollNumber));
        }

        public DataTable GetEmployeeFromCardNumberWithoutUser(string cardNumber)
        {
            // The employee, link and card rows must all be active, and the card must be flagged
            // active. A card number linked to several employees yields one row per employee.
            return GetFromDBDataTable("SELECT e.idEmployees, e.number, e.name FROM Employees e, EmployeesRfidCards erc, RfidCards rc WHERE e.deletedAt IS NULL AND erc.deletedAt IS NULL AND rc.deletedAt IS NULL "
                + "AND erc.idEmployees = e.idEmployees AND erc.idRfidCards = rc.idRfidCards AND rc.active = 1 AND rc.number = @number", new SqlParameter("@number", cardNumber));
        }

        public DataTable GetEmployeesAutomaticInsOutsToProcess(string idEmployee)
        {
            // Returns every active row for the employee, with no test on lastRun or on the begin
            // and end dates; [time] is bracketed as a column name.
            return GetFromDBDataTable("SELECT idEmployeesAutomaticInsOuts, idEmployee, lastRun, beginDate, endDate, daysToRepeat, onlyAddIfHaveMovements, accordingToSchedule, [time], movimentType "
                + "FROM EmployeesAutomaticInsOuts WHERE deletedAt IS NULL AND idEmployee = @idEmployee", new SqlParameter("@idEmployee", idEmployee));
        }

        public int UpdateEmployeesAutomaticInsOutsLastRun(string idEmployeesAutomaticInsOuts, DateTime lastRun)
        {
            // Unlike the other writers, this returns the raw ExecuteNonQuery result rather than 0
            // or -1.
            return ExecuteNonQuery("UPDATE EmployeesAutomaticInsOuts SET lastRun = @lastRun, updatedAt = @now WHERE deletedAt IS NULL AND idEmployeesAutomaticInsOuts = @id",
                new SqlParameter("@id", idEmployeesAutomaticInsOuts), new SqlParameter("@lastRun", lastRun), new SqlParameter("@now", DateTime.Now));
        }
    }
}
